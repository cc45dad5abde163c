using System;
using System.Collections.Generic;

namespace AGATHA_Library
{
    /// <summary>
    /// The user's profile: its settings, saved configurations and folders.
    /// </summary>
    public interface IConfigurationService
    {
        /// <summary>
        /// Gets the path of the file through which another program asks for a reanalysis.
        /// </summary>
        string AnalysisSetupInitFilePath { get; }

        /// <summary>
        /// Gets the output folder used when none is set.
        /// </summary>
        string DefaultOutputPath { get; }

        /// <summary>
        /// Gets the folder for temporary output.
        /// </summary>
        string TempDirectory { get; }

        /// <summary>
        /// Raised after the setting folders.library has changed.
        /// </summary>
        event Action LibraryPathChanged;

        /// <summary>
        /// Gets a setting, for an array package or for none; null when it is not set.
        /// </summary>
        string GetCurrentProfileSetting(string key, string packageName = null);

        /// <summary>
        /// Sets a setting, for an array package or for none, and saves the settings.
        /// </summary>
        void SetCurrentProfileSetting(string key, string value, string packageName = null);

        /// <summary>
        /// Gets the settings that belong to no array package.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> GetConfiguration();

        /// <summary>
        /// Gets the folder of the saved analysis configurations, created when missing.
        /// </summary>
        string GetProfileAnalysisConfigsDir();

        /// <summary>
        /// Gets the folder of the saved threshold configurations, created when missing.
        /// </summary>
        string GetProfileThresholdConfigsDir();

        /// <summary>
        /// Gets the saved analysis configurations of the array type.
        /// </summary>
        IEnumerable<IAnalysisConfiguration> GetProfileAnalysisConfigs(IArrayType arrayType);

        /// <summary>
        /// Gets the threshold configurations of the array package: its own defaults, then the
        /// saved ones.
        /// </summary>
        IEnumerable<ThresholdConfiguration> GetAllThresholdConfigs(string packageName);
    }
}
