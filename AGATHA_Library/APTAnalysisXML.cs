using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace AGATHA_Library
{
    /// <summary>
    /// An analysis XML of an array package: the analysis parameters an arg file gives to the steps
    /// of a configuration. Its form:
    /// <code>
    /// &lt;AnalysisXML ChipType="..." ArrayType="..." StepType="probeset_genotyping"&gt;
    ///   &lt;Parameter Name="snp-priors-input-file" Value="..." /&gt;
    /// &lt;/AnalysisXML&gt;
    /// </code>
    /// ArrayType is the array type name of the package; the attribute StepType names the analysis
    /// configuration step (Step.Name) the file belongs to. A missing attribute reads as null.
    /// </summary>
    public class APTAnalysisXML
    {
        private const string RootName = "AnalysisXML";

        private APTAnalysisXML()
        {
        }

        /// <summary>
        /// Gets the path of the file.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Gets the chip type.
        /// </summary>
        public string ChipType { get; private set; }

        /// <summary>
        /// Gets the array type name.
        /// </summary>
        public string ArrayType { get; private set; }

        /// <summary>
        /// Gets the name of the analysis step the file belongs to.
        /// </summary>
        public string StepType { get; private set; }

        /// <summary>
        /// Gets the parameters as (name, value) pairs.
        /// </summary>
        public IEnumerable<Tuple<string, string>> Parameters { get; private set; }

        /// <summary>
        /// Reads an analysis XML. Returns false when the file is missing, unreadable or not an
        /// analysis XML.
        /// </summary>
        public static bool TryRead(string filePath, out APTAnalysisXML analysisXml)
        {
            analysisXml = null;
            if (!File.Exists(filePath))
                return false;

            XElement root;
            try
            {
                root = XDocument.Load(filePath).Root;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException)
            {
                return false;
            }

            if (root.Name != RootName)
                return false;

            analysisXml = new APTAnalysisXML
            {
                FilePath = filePath,
                ChipType = (string)root.Attribute("ChipType"),
                ArrayType = (string)root.Attribute("ArrayType"),
                StepType = (string)root.Attribute("StepType"),
                Parameters = root.Elements("Parameter")
                    .Select(p => Tuple.Create((string)p.Attribute("Name"), (string)p.Attribute("Value")))
                    .ToList()
            };
            return true;
        }
    }
}
