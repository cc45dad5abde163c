using System.Xml.Serialization;

namespace AGATHA_Library
{
    /// <summary>
    /// A workflow listed by an analysis configuration file (element <c>Workflow</c> under
    /// <c>Workflows</c>, see <see cref="AnalysisConfiguration"/>).
    /// </summary>
    public class AnalysisWorkflow
    {
        /// <summary>
        /// Gets or sets the name shown to the user.
        /// </summary>
        [XmlAttribute]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the workflow name, matched against the workflow keys of the steps.
        /// </summary>
        [XmlAttribute]
        public string WorkflowName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the workflow can be displayed.
        /// </summary>
        [XmlAttribute]
        public bool Displayable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the workflow is visible.
        /// </summary>
        [XmlAttribute]
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the workflow uses threshold settings.
        /// </summary>
        [XmlAttribute]
        public bool ShowThresholdSettings { get; set; }

        /// <summary>
        /// Gets or sets the algorithms the workflow runs, as the workflow service reads them.
        /// </summary>
        [XmlAttribute]
        public string Algorithms { get; set; }

        /// <summary>
        /// Gets or sets the disk clean-up rule of the workflow, as the workflow service reads it.
        /// </summary>
        [XmlAttribute]
        public string DiskCleanup { get; set; }
    }
}
