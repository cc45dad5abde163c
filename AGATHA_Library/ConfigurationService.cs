using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace AGATHA_Library
{
    /// <summary>
    /// A setting of the profile settings file: a key, the array package it belongs to (none when
    /// null) and its value.
    /// </summary>
    [XmlType("Setting")]
    public class ProfileSetting
    {
        /// <summary>
        /// Gets or sets the setting key.
        /// </summary>
        [XmlAttribute]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the array package name; null for a setting of no package.
        /// </summary>
        [XmlAttribute]
        public string Package { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        [XmlAttribute]
        public string Value { get; set; }
    }

    /// <summary>
    /// The profile kept in one folder: the settings file <c>settings.xml</c> (written by
    /// XmlSerializer: <c>&lt;Settings&gt;&lt;Setting Key="folders.library" Value="..." /&gt;&lt;Setting Key="..." Package="..." Value="..." /&gt;&lt;/Settings&gt;</c>),
    /// the saved configurations in the sub-folders <c>analysis_configs</c> and
    /// <c>threshold_configs</c>, the setup init file, and the folders <c>temp</c> and
    /// <c>output</c>. The setting <c>folders.library</c> names the array library.
    /// </summary>
    public class ConfigurationService : IConfigurationService
    {
        #region Private

        private const string LibraryKey = "folders.library";
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(List<ProfileSetting>), new XmlRootAttribute("Settings"));

        private readonly string _profileFolder;
        private readonly string _settingsPath;
        private readonly List<ProfileSetting> _settings;

        private ProfileSetting Find(string key, string packageName)
        {
            return _settings.FirstOrDefault(s => string.Equals(s.Key, key, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(s.Package, packageName, StringComparison.OrdinalIgnoreCase));
        }

        private string ProfileSubfolder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(_profileFolder, name)).FullName;
        }

        private static HashSet<string> StepNames(AnalysisConfiguration config)
        {
            return new HashSet<string>(config.Steps.Select(s => s.Name), StringComparer.OrdinalIgnoreCase);
        }

        #endregion

        /// <summary>
        /// Opens the profile in the folder, creating the folder when missing, and loads its settings.
        /// </summary>
        public ConfigurationService(string profileFolder)
        {
            _profileFolder = Directory.CreateDirectory(profileFolder).FullName;
            _settingsPath = Path.Combine(_profileFolder, "settings.xml");
            _settings = XmlFile.TryRead(_serializer, _settingsPath, out List<ProfileSetting> settings) ? settings : new List<ProfileSetting>();
        }

        /// <summary>
        /// Gets the path of the file through which another program asks for a reanalysis: the
        /// text table <c>analysis_setup_init.txt</c> in the profile folder.
        /// </summary>
        public string AnalysisSetupInitFilePath => Path.Combine(_profileFolder, "analysis_setup_init.txt");

        /// <summary>
        /// Gets the output folder used when none is set: the profile's <c>output</c> folder, created
        /// when missing.
        /// </summary>
        public string DefaultOutputPath => ProfileSubfolder("output");

        /// <summary>
        /// Gets the folder for temporary output: the profile's <c>temp</c> folder, created when
        /// missing.
        /// </summary>
        public string TempDirectory => ProfileSubfolder("temp");

        /// <summary>
        /// Raised after the setting folders.library has changed.
        /// </summary>
        public event Action LibraryPathChanged;

        /// <summary>
        /// Gets a setting, for an array package or for none; null when it is not set.
        /// </summary>
        public string GetCurrentProfileSetting(string key, string packageName = null)
        {
            return Find(key, packageName)?.Value;
        }

        /// <summary>
        /// Sets a setting, for an array package or for none, and saves the settings.
        /// </summary>
        public void SetCurrentProfileSetting(string key, string value, string packageName = null)
        {
            var setting = Find(key, packageName);
            if (setting == null)
            {
                setting = new ProfileSetting { Key = key, Package = packageName };
                _settings.Add(setting);
            }

            var changed = setting.Value != value;
            setting.Value = value;
            using (var writer = new StreamWriter(_settingsPath))
            {
                _serializer.Serialize(writer, _settings);
            }

            if (changed && packageName == null && string.Equals(key, LibraryKey, StringComparison.OrdinalIgnoreCase))
                LibraryPathChanged?.Invoke();
        }

        /// <summary>
        /// Gets the settings that belong to no array package.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetConfiguration()
        {
            return _settings.Where(s => s.Package == null).Select(s => new KeyValuePair<string, string>(s.Key, s.Value)).ToList();
        }

        /// <summary>
        /// Gets the folder of the saved analysis configurations, created when missing.
        /// </summary>
        public string GetProfileAnalysisConfigsDir()
        {
            return ProfileSubfolder("analysis_configs");
        }

        /// <summary>
        /// Gets the folder of the saved threshold configurations, created when missing.
        /// </summary>
        public string GetProfileThresholdConfigsDir()
        {
            return ProfileSubfolder("threshold_configs");
        }

        /// <summary>
        /// Gets the saved analysis configurations of the array type. A saved configuration does not
        /// record its array type; it belongs to every array package that has a configuration of its
        /// own with the same step names (ignoring case and order), since the panel saves a
        /// configuration with the steps of the package configuration it was edited from.
        /// </summary>
        public IEnumerable<IAnalysisConfiguration> GetProfileAnalysisConfigs(IArrayType arrayType)
        {
            var stepNames = AnalysisConfiguration.ReadAll(arrayType.Path).Select(StepNames).ToList();
            return AnalysisConfiguration.ReadAll(GetProfileAnalysisConfigsDir())
                .Where(c => stepNames.Any(n => n.SetEquals(StepNames(c))))
                .ToList();
        }

        /// <summary>
        /// Gets the threshold configurations of the array package: its own defaults (the
        /// <c>.ax_thresholds</c> files in &lt;folders.library&gt;/&lt;packageName&gt;), then every
        /// saved one (the threshold panel keeps those of the package's array category).
        /// </summary>
        public IEnumerable<ThresholdConfiguration> GetAllThresholdConfigs(string packageName)
        {
            var files = new List<string>();
            var library = GetCurrentProfileSetting(LibraryKey);
            var packageFolder = string.IsNullOrEmpty(library) ? null : Path.Combine(library, packageName);
            if (Directory.Exists(packageFolder))
                files.AddRange(Directory.GetFiles(packageFolder, "*.ax_thresholds"));
            files.AddRange(Directory.GetFiles(GetProfileThresholdConfigsDir(), "*.ax_thresholds"));

            var configs = new List<ThresholdConfiguration>();
            foreach (var file in files)
            {
                if (ThresholdConfiguration.TryRead(file, out ThresholdConfiguration config))
                    configs.Add(config);
            }

            return configs;
        }
    }
}
