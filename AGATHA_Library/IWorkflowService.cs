using System;
using System.Collections.Generic;

namespace AGATHA_Library
{
    /// <summary>
    /// A batch analysis that the workflow service has created and can start; only that service
    /// reads it.
    /// </summary>
    public interface IWorkflow
    {
    }

    /// <summary>
    /// A batch recorded by the workflow service.
    /// </summary>
    public class WorkflowInfo
    {
        /// <summary>
        /// Gets or sets the batch name.
        /// </summary>
        public string BatchName { get; set; }
    }

    /// <summary>
    /// Creates batch analyses, starts them and keeps the list of batches.
    /// </summary>
    public interface IWorkflowService
    {
        /// <summary>
        /// Creates the workflow of a batch: its samples, configurations and output folder.
        /// </summary>
        IWorkflow CreateWorkflow(Guid workflowId, string batchName, IArrayType arrayType, WorkflowMode workflowMode,
            string outputSuitcaseFile, string finalOutputPath, List<string> celFiles, IAnalysisConfiguration analysisConfiguration,
            ThresholdConfiguration thresholdConfiguration, string libraryPath, bool isRerun, IWorkflow sourceWorkflow,
            string samplesAndAttributesPath, string sampleArrPath, Guid sessionId);

        /// <summary>
        /// Writes the batch folder, records the batch and starts the analysis engine on it.
        /// </summary>
        void StartWorkflow(IWorkflow workflow);

        /// <summary>
        /// Gets every recorded batch.
        /// </summary>
        IEnumerable<WorkflowInfo> GetAllWorkflowInfos();
    }
}
