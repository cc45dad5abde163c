using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace AGATHA_Library
{
    /// <summary>
    /// A threshold configuration file (<c>.ax_thresholds</c>), written by XmlSerializer of this
    /// class:
    /// <code>
    /// &lt;ThresholdConfiguration Version="..." AnalysisCategory="..."&gt;
    ///   &lt;Categories&gt;
    ///     &lt;Category Name="..." Display="..."&gt;
    ///       &lt;WorkflowKeys&gt;&lt;Key&gt;workflow name&lt;/Key&gt;&lt;/WorkflowKeys&gt;
    ///       &lt;Thresholds&gt;
    ///         &lt;Threshold Name="..." DataType="float" Default="..." Value="..." Min="0" ...&gt;
    ///           &lt;Operands&gt;&lt;Operand&gt;&amp;gt;=&lt;/Operand&gt;&lt;/Operands&gt;
    ///           &lt;ListOptions&gt;&lt;Option&gt;...&lt;/Option&gt;&lt;/ListOptions&gt;
    ///         &lt;/Threshold&gt;
    ///       &lt;/Thresholds&gt;
    ///     &lt;/Category&gt;
    ///   &lt;/Categories&gt;
    /// &lt;/ThresholdConfiguration&gt;
    /// </code>
    /// Name, ConfigPath and IsDefault are not stored (see <see cref="ConfigurationFile"/>). Version is
    /// required.
    /// </summary>
    [XmlRoot("ThresholdConfiguration")]
    public class ThresholdConfiguration : ConfigurationFile
    {
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(ThresholdConfiguration));

        /// <summary>
        /// Gets or sets the format version.
        /// </summary>
        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the array category the configuration is for (empty for none).
        /// </summary>
        [XmlAttribute]
        public string AnalysisCategory { get; set; }

        /// <summary>
        /// Gets the threshold steps.
        /// </summary>
        [XmlArrayItem("Category")]
        public List<ThresholdStep> Categories { get; private set; } = new List<ThresholdStep>();

        /// <summary>
        /// Reads a threshold configuration file; one in an array package folder is a default.
        /// Returns false when the file is missing or is not a threshold configuration.
        /// </summary>
        public static bool TryRead(string filePath, out ThresholdConfiguration config)
        {
            if (!XmlFile.TryRead(_serializer, filePath, out config))
                return false;

            // XmlSerializer reads a list the file leaves out as an empty list; a step's WorkflowKeys
            // are null when the file lists none.
            foreach (var step in config.Categories.Where(c => c.WorkflowKeys?.Count == 0))
            {
                step.WorkflowKeys = null;
            }

            config.SetFile(filePath);
            return true;
        }

        /// <summary>
        /// Writes the configuration to <paramref name="filePath"/>.
        /// </summary>
        public static void Save(ThresholdConfiguration config, string filePath)
        {
            using (var writer = new StreamWriter(filePath))
            {
                _serializer.Serialize(writer, config);
            }
        }
    }

    /// <summary>
    /// A threshold step (element <c>Category</c> under <c>Categories</c>, see
    /// <see cref="ThresholdConfiguration"/>).
    /// </summary>
    public class ThresholdStep
    {
        /// <summary>
        /// Gets or sets the step name.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name shown to the user.
        /// </summary>
        [XmlAttribute]
        public string Display { get; set; }

        /// <summary>
        /// Gets or sets the names of the workflows that show the step; null when the file gives none
        /// (a legacy step, shown by its name).
        /// </summary>
        [XmlArrayItem("Key")]
        public List<string> WorkflowKeys { get; set; }

        /// <summary>
        /// Gets the thresholds of the step.
        /// </summary>
        [XmlArrayItem("Threshold")]
        public List<Threshold> Thresholds { get; private set; } = new List<Threshold>();
    }
}
