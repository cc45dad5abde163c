using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace AGATHA_Library
{
    /// <summary>
    /// The manifest of a batch folder, <c>batch_manifest.xml</c>, written by XmlSerializer of this
    /// class:
    /// <code>
    /// &lt;BatchManifest BatchName="..." ArrayTypePackageName="..." ArrayTypeName="..."&gt;
    ///   &lt;WorkflowMode WorkflowName="..." DisplayName="..." ... /&gt;
    ///   &lt;CelFiles&gt;&lt;CelFile&gt;full path&lt;/CelFile&gt;&lt;/CelFiles&gt;
    /// &lt;/BatchManifest&gt;
    /// </code>
    /// Beside it the batch folder holds <c>analysis.analysis_settings</c>, <c>thresholds.ax_thresholds</c>
    /// (when the batch has thresholds), <c>AxiomAnalysisSuiteData\sample_info.txt</c> (the part the tab
    /// reads back), and the attribute table <c>sample_attributes.txt</c> and the ARR zip
    /// <c>sample_arr.zip</c> when the batch has them.
    /// </summary>
    [XmlRoot("BatchManifest")]
    public class BatchManifest
    {
        internal const string FileName = "batch_manifest.xml";
        internal const string AnalysisConfigurationPart = "analysis.analysis_settings";
        internal const string ThresholdConfigurationPart = "thresholds.ax_thresholds";
        internal static readonly XmlSerializer Serializer = new XmlSerializer(typeof(BatchManifest));

        /// <summary>
        /// Gets or sets the batch name.
        /// </summary>
        [XmlAttribute]
        public string BatchName { get; set; }

        /// <summary>
        /// Gets or sets the array package name.
        /// </summary>
        [XmlAttribute]
        public string ArrayTypePackageName { get; set; }

        /// <summary>
        /// Gets or sets the array type name.
        /// </summary>
        [XmlAttribute]
        public string ArrayTypeName { get; set; }

        /// <summary>
        /// Gets or sets the workflow the batch is run with.
        /// </summary>
        public WorkflowMode WorkflowMode { get; set; }

        /// <summary>
        /// Gets or sets the CEL files of the batch.
        /// </summary>
        [XmlArrayItem("CelFile")]
        public List<string> CelFiles { get; set; }

        /// <summary>
        /// Gets the path of a part of the batch folder, named with '\'.
        /// </summary>
        internal static string PartPath(string batchFolder, string part)
        {
            return Path.Combine(batchFolder, part.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
