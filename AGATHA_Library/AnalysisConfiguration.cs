using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace AGATHA_Library
{
    /// <summary>
    /// An analysis configuration: the file parameters of each analysis step, and the workflows
    /// the configuration offers.
    /// </summary>
    public interface IAnalysisConfiguration
    {
        /// <summary>
        /// Gets or sets the configuration name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the full path of the configuration file.
        /// </summary>
        string ConfigPath { get; set; }

        /// <summary>
        /// Gets a value indicating whether this is a default configuration of an array package.
        /// </summary>
        bool IsDefault { get; }

        /// <summary>
        /// Gets the analysis steps.
        /// </summary>
        List<Step> Steps { get; }

        /// <summary>
        /// Gets the workflows the configuration offers; null when it lists none.
        /// </summary>
        IEnumerable<WorkflowMode> Workflows { get; }

        /// <summary>
        /// Gets a copy of the configuration that shares its steps and is not a default.
        /// </summary>
        IAnalysisConfiguration Clone();
    }

    /// <summary>
    /// An analysis configuration file (<c>.analysis_settings</c>), written by XmlSerializer of this
    /// class:
    /// <code>
    /// &lt;AnalysisConfiguration&gt;
    ///   &lt;Steps&gt;
    ///     &lt;Step Name="..." Display="..." Visible="true"&gt;
    ///       &lt;WorkflowKeys&gt;&lt;Key&gt;workflow name&lt;/Key&gt;&lt;/WorkflowKeys&gt;
    ///       &lt;AnalysisFiles&gt;&lt;File Name="..." Display="..." FileName="..." ... /&gt;&lt;/AnalysisFiles&gt;
    ///     &lt;/Step&gt;
    ///   &lt;/Steps&gt;
    ///   &lt;Workflows&gt;&lt;Workflow WorkflowName="..." DisplayName="..." ... /&gt;&lt;/Workflows&gt;
    /// &lt;/AnalysisConfiguration&gt;
    /// </code>
    /// Name, ConfigPath and IsDefault are not stored (see <see cref="ConfigurationFile"/>). A file
    /// value that is a bare file name is relative to the array package folder. The template of an array
    /// package (see <see cref="CreateBlankAnalysisConfiguration"/>) is its first
    /// <c>.analysis_settings</c> file by file name (ignoring case).
    /// </summary>
    [XmlRoot("AnalysisConfiguration")]
    public class AnalysisConfiguration : ConfigurationFile, IAnalysisConfiguration
    {
        private const string FileExtension = ".analysis_settings";
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(AnalysisConfiguration));

        /// <summary>
        /// Gets the analysis steps.
        /// </summary>
        [XmlArrayItem("Step")]
        public List<Step> Steps { get; private set; } = new List<Step>();

        /// <summary>
        /// Gets or sets the workflows the configuration offers; null when it lists none.
        /// </summary>
        [XmlArrayItem("Workflow")]
        public List<WorkflowMode> Workflows { get; set; }

        IEnumerable<WorkflowMode> IAnalysisConfiguration.Workflows => Workflows;

        /// <summary>
        /// Gets a copy of the configuration that shares its steps and is not a default, so edits
        /// to the steps reach both.
        /// </summary>
        public IAnalysisConfiguration Clone()
        {
            var clone = (AnalysisConfiguration)MemberwiseClone();
            clone.IsDefault = false;
            return clone;
        }

        /// <summary>
        /// XmlSerializer reads a list the file leaves out as an empty list; Workflows and the steps'
        /// WorkflowKeys are null when the file lists none.
        /// </summary>
        private void ClearEmptyLists()
        {
            if (Workflows?.Count == 0)
                Workflows = null;
            foreach (var step in Steps.Where(s => s.WorkflowKeys?.Count == 0))
            {
                step.WorkflowKeys = null;
            }
        }

        /// <summary>
        /// Reads an analysis configuration file; one in an array package folder is a default.
        /// Returns false when the file is missing or is not an analysis configuration.
        /// </summary>
        public static bool TryRead(string filePath, out AnalysisConfiguration config)
        {
            if (!XmlFile.TryRead(_serializer, filePath, out config))
                return false;

            config.ClearEmptyLists();
            config.SetFile(filePath);
            return true;
        }

        /// <summary>
        /// Reads every analysis configuration file in the folder; a file that is no analysis
        /// configuration is left out.
        /// </summary>
        public static List<AnalysisConfiguration> ReadAll(string folder)
        {
            var configs = new List<AnalysisConfiguration>();
            foreach (var file in Directory.GetFiles(folder, "*" + FileExtension))
            {
                if (TryRead(file, out AnalysisConfiguration config))
                    configs.Add(config);
            }

            return configs;
        }

        /// <summary>
        /// Writes the configuration to <paramref name="filePath"/>; a file value in the array
        /// package folder <paramref name="arrayTypePath"/> is written as a bare file name. The
        /// configuration itself is left unchanged.
        /// </summary>
        public static void SaveConfiguration(AnalysisConfiguration config, string filePath, string arrayTypePath)
        {
            AnalysisConfiguration copy;
            using (var text = new StringWriter())
            {
                _serializer.Serialize(text, config);
                using (var reader = new StringReader(text.ToString()))
                {
                    copy = (AnalysisConfiguration)_serializer.Deserialize(reader);
                }
            }

            copy.ClearEmptyLists();
            var arrayFolder = Path.TrimEndingDirectorySeparator(arrayTypePath);
            foreach (var file in copy.Steps.SelectMany(s => s.AnalysisFiles))
            {
                if (!string.IsNullOrEmpty(file.FileName) &&
                    string.Equals(Path.GetDirectoryName(file.FileName), arrayFolder, StringComparison.OrdinalIgnoreCase))
                {
                    file.FileName = Path.GetFileName(file.FileName);
                }
            }

            using (var writer = new StreamWriter(filePath))
            {
                _serializer.Serialize(writer, copy);
            }
        }

        /// <summary>
        /// Gets the configuration template of the array package in <paramref name="arrayTypePath"/>
        /// with every file value cleared: its steps and workflows, and the template's name, with
        /// ConfigPath set to <paramref name="configPath"/>. Returns null when the package has no
        /// template. The template is the package's first <c>.analysis_settings</c> file by file name;
        /// <paramref name="arrayTypeName"/> does not take part in the choice.
        /// </summary>
        public static AnalysisConfiguration CreateBlankAnalysisConfiguration(string configPath, string arrayTypeName, string arrayTypePath)
        {
            if (!Directory.Exists(arrayTypePath))
                return null;

            var template = Directory.GetFiles(arrayTypePath, "*" + FileExtension)
                .OrderBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();
            if (template == null || !TryRead(template, out AnalysisConfiguration config))
                return null;

            foreach (var file in config.Steps.SelectMany(s => s.AnalysisFiles))
            {
                file.FileName = null;
            }

            config.ConfigPath = configPath;
            return config;
        }
    }
}
