using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace AGATHA_Library
{
    /// <summary>
    /// A workflow the user can pick, as an analysis configuration lists it (element <c>Workflow</c>
    /// under <c>Workflows</c>, see <see cref="AnalysisConfiguration"/>). <see cref="ToString"/> gives a one-line XML form
    /// (<c>&lt;WorkflowMode WorkflowName="..." DisplayName="..." ... /&gt;</c>, by XmlSerializer of
    /// this class) that <see cref="Deserialize"/> reads back. Two modes are equal when their
    /// WorkflowName and DisplayName are equal, ignoring case.
    /// </summary>
    public class WorkflowMode
    {
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(WorkflowMode));

        /// <summary>
        /// Gets or sets the name shown to the user.
        /// </summary>
        [XmlAttribute]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the workflow name.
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
        /// Gets or sets a value indicating whether the workflow came from a configuration's own
        /// list, so steps are shown by their workflow keys.
        /// </summary>
        [XmlAttribute]
        public bool HasWorkflowKeys { get; set; }

        /// <summary>
        /// Gets or sets the algorithms the workflow runs.
        /// </summary>
        [XmlAttribute]
        public string Algorithms { get; set; }

        /// <summary>
        /// Gets or sets the disk clean-up rule of the workflow.
        /// </summary>
        [XmlAttribute]
        public string DiskCleanup { get; set; }

        /// <summary>
        /// Gets a value indicating whether this is the given legacy workflow: WorkflowName equals
        /// the member's name, ignoring case.
        /// </summary>
        public bool IsLegacyEqual(WorkflowType workflowType)
        {
            return string.Equals(WorkflowName, workflowType.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads a workflow mode from the form <see cref="ToString"/> gives.
        /// </summary>
        public static WorkflowMode Deserialize(string serialized)
        {
            using (var reader = new StringReader(serialized))
            {
                return (WorkflowMode)_serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Gives the one-line XML form that <see cref="Deserialize"/> reads.
        /// </summary>
        public override string ToString()
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            using (var text = new StringWriter())
            {
                using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    _serializer.Serialize(writer, this, namespaces);
                }

                return text.ToString();
            }
        }

        /// <summary>
        /// Compares WorkflowName and DisplayName, ignoring case.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is WorkflowMode other &&
                string.Equals(WorkflowName, other.WorkflowName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets a hash code consistent with <see cref="Equals(object)"/>.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(WorkflowName ?? string.Empty) ^
                StringComparer.OrdinalIgnoreCase.GetHashCode(DisplayName ?? string.Empty);
        }
    }
}
