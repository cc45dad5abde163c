using System;
using System.IO;
using AGATHA_Resources;

namespace AGATHA_Library
{
    /// <summary>
    /// A batch folder that the workflow service wrote (see <see cref="BatchManifest"/>), opened
    /// for reanalysis. Unless opened read-only it holds the batch lock until disposed.
    /// </summary>
    public class AnalysisResult : IAnalysisResult
    {
        #region Private

        private readonly BatchManifest _manifest;
        private readonly bool _readOnly;

        private AnalysisResult(string folder, BatchManifest manifest, bool readOnly)
        {
            FilePath = folder;
            _manifest = manifest;
            _readOnly = readOnly;
        }

        #endregion

        /// <summary>
        /// Opens the batch folder; unless readOnly, takes its batch lock. Throws when the folder
        /// holds no batch manifest.
        /// </summary>
        public static IAnalysisResult Open(string filePath, IDialogService dialogService, bool readOnly)
        {
            var folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(filePath));
            if (!XmlFile.TryRead(BatchManifest.Serializer, Path.Combine(folder, BatchManifest.FileName), out BatchManifest manifest))
                throw new Exception($"The folder {folder} holds no analysis batch.");

            if (!readOnly)
                GlobalConfiguration.Lock(folder);
            return new AnalysisResult(folder, manifest, readOnly) { DialogService = dialogService };
        }

        /// <summary>
        /// Gets the array type name of the batch.
        /// </summary>
        public string ArrayTypeName => _manifest.ArrayTypeName;

        /// <summary>
        /// Gets the array package name of the batch.
        /// </summary>
        public string ArrayTypePackageName => _manifest.ArrayTypePackageName;

        /// <summary>
        /// Sets the dialog service the result reports through.
        /// </summary>
        public IDialogService DialogService { private get; set; }

        /// <summary>
        /// Gets the folder that holds the result's parts: the batch folder.
        /// </summary>
        public string DirectoryPath => FilePath;

        /// <summary>
        /// Gets the path of the result: the batch folder.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Gets the workflow the batch was run with.
        /// </summary>
        public WorkflowMode WorkflowMode => _manifest.WorkflowMode;

        /// <summary>
        /// Reads the analysis configuration the batch was run with; null when it has none.
        /// </summary>
        public IAnalysisConfiguration GetAnalysisConfiguration()
        {
            return AnalysisConfiguration.TryRead(Path.Combine(FilePath, BatchManifest.AnalysisConfigurationPart), out AnalysisConfiguration config) ? config : null;
        }

        /// <summary>
        /// Reads the threshold configuration the batch was run with; null when it has none.
        /// </summary>
        public ThresholdConfiguration GetThresholdConfiguration()
        {
            return ThresholdConfiguration.TryRead(Path.Combine(FilePath, BatchManifest.ThresholdConfigurationPart), out ThresholdConfiguration config) ? config : null;
        }

        /// <summary>
        /// Gets whether the batch folder has the part (a file or folder), named with '\'.
        /// </summary>
        public bool PartExists(string partPath)
        {
            var path = BatchManifest.PartPath(FilePath, partPath);
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// Releases the batch lock, unless the result was opened read-only.
        /// </summary>
        public void Dispose()
        {
            if (!_readOnly)
                GlobalConfiguration.Unlock(FilePath);
        }
    }
}
