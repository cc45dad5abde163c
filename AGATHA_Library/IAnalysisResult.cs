using System;
using AGATHA_Resources;

namespace AGATHA_Library
{
    /// <summary>
    /// An opened batch result: what the workflow service wrote in the batch folder. It holds the
    /// batch lock until disposed.
    /// </summary>
    public interface IAnalysisResult : IDisposable
    {
        /// <summary>
        /// Gets the array type name of the batch.
        /// </summary>
        string ArrayTypeName { get; }

        /// <summary>
        /// Gets the array package name of the batch.
        /// </summary>
        string ArrayTypePackageName { get; }

        /// <summary>
        /// Sets the dialog service the result reports through.
        /// </summary>
        IDialogService DialogService { set; }

        /// <summary>
        /// Gets the folder that holds the result's parts.
        /// </summary>
        string DirectoryPath { get; }

        /// <summary>
        /// Gets the path of the result: the batch folder.
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// Gets the workflow the batch was run with.
        /// </summary>
        WorkflowMode WorkflowMode { get; }

        /// <summary>
        /// Gets the analysis configuration the batch was run with; null when it has none.
        /// </summary>
        IAnalysisConfiguration GetAnalysisConfiguration();

        /// <summary>
        /// Gets the threshold configuration the batch was run with; null when it has none.
        /// </summary>
        ThresholdConfiguration GetThresholdConfiguration();

        /// <summary>
        /// Gets whether the result has the part, named relative to DirectoryPath with '\'.
        /// </summary>
        bool PartExists(string partPath);
    }
}
