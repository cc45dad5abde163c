using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace AGATHA_Library
{
    /// <summary>
    /// Writes batch folders (see <see cref="BatchManifest"/>), records the batches in the profile
    /// file <c>batches.xml</c> (XmlSerializer: <c>&lt;Batches&gt;&lt;WorkflowInfo&gt;&lt;BatchName&gt;...&lt;/BatchName&gt;&lt;/WorkflowInfo&gt;&lt;/Batches&gt;</c>)
    /// and starts on each the analysis engine that the profile setting <c>analysis.engine</c> names.
    /// </summary>
    public class WorkflowService : IWorkflowService
    {
        #region Private

        private const string SampleInfoPart = @"AxiomAnalysisSuiteData\sample_info.txt";
        private const string SampleAttributesPart = "sample_attributes.txt";
        private const string SampleArrPart = "sample_arr.zip";
        private static readonly XmlSerializer _batchesSerializer = new XmlSerializer(typeof(List<WorkflowInfo>), new XmlRootAttribute("Batches"));

        private readonly IConfigurationService _configurationService;

        /// <summary>
        /// The batches file, in the profile folder (the folder of the setup init file).
        /// </summary>
        private string BatchesPath => Path.Combine(Path.GetDirectoryName(_configurationService.AnalysisSetupInitFilePath), "batches.xml");

        /// <summary>
        /// The batch as CreateWorkflow was given it, as far as StartWorkflow needs it.
        /// </summary>
        private sealed class Workflow : IWorkflow
        {
            public string BatchName { get; set; }
            public IArrayType ArrayType { get; set; }
            public WorkflowMode WorkflowMode { get; set; }
            public string FinalOutputPath { get; set; }
            public List<string> CelFiles { get; set; }
            public IAnalysisConfiguration AnalysisConfiguration { get; set; }
            public ThresholdConfiguration ThresholdConfiguration { get; set; }
            public string SamplesAndAttributesPath { get; set; }
            public string SampleArrPath { get; set; }
        }

        #endregion

        /// <summary>
        /// Creates the workflow service of the profile.
        /// </summary>
        public WorkflowService(IConfigurationService configurationService)
        {
            _configurationService = configurationService;
        }

        /// <summary>
        /// Creates the workflow of a batch: its samples, configurations and output folder. The
        /// ids, the result file, the library path, the rerun flag and the source workflow are not
        /// kept.
        /// </summary>
        public IWorkflow CreateWorkflow(Guid workflowId, string batchName, IArrayType arrayType, WorkflowMode workflowMode,
            string outputSuitcaseFile, string finalOutputPath, List<string> celFiles, IAnalysisConfiguration analysisConfiguration,
            ThresholdConfiguration thresholdConfiguration, string libraryPath, bool isRerun, IWorkflow sourceWorkflow,
            string samplesAndAttributesPath, string sampleArrPath, Guid sessionId)
        {
            return new Workflow
            {
                BatchName = batchName,
                ArrayType = arrayType,
                WorkflowMode = workflowMode,
                FinalOutputPath = finalOutputPath,
                CelFiles = celFiles,
                AnalysisConfiguration = analysisConfiguration,
                ThresholdConfiguration = thresholdConfiguration,
                SamplesAndAttributesPath = samplesAndAttributesPath,
                SampleArrPath = sampleArrPath
            };
        }

        /// <summary>
        /// Writes the batch folder, records the batch and starts the analysis engine on it, without
        /// waiting. Throws, before anything is written, when the setting analysis.engine is not set.
        /// </summary>
        public void StartWorkflow(IWorkflow workflow)
        {
            var engine = _configurationService.GetCurrentProfileSetting("analysis.engine");
            if (string.IsNullOrWhiteSpace(engine))
                throw new Exception("The analysis engine is not set (profile setting analysis.engine).");

            var batch = (Workflow)workflow;
            var folder = Directory.CreateDirectory(batch.FinalOutputPath).FullName;
            var manifest = new BatchManifest
            {
                BatchName = batch.BatchName,
                ArrayTypePackageName = batch.ArrayType.PackageName,
                ArrayTypeName = batch.ArrayType.ArrayTypeName,
                WorkflowMode = batch.WorkflowMode,
                CelFiles = batch.CelFiles
            };
            using (var writer = new StreamWriter(Path.Combine(folder, BatchManifest.FileName)))
            {
                BatchManifest.Serializer.Serialize(writer, manifest);
            }

            AnalysisConfiguration.SaveConfiguration((AnalysisConfiguration)batch.AnalysisConfiguration,
                Path.Combine(folder, BatchManifest.AnalysisConfigurationPart), batch.ArrayType.Path);
            if (batch.ThresholdConfiguration != null)
                ThresholdConfiguration.Save(batch.ThresholdConfiguration, Path.Combine(folder, BatchManifest.ThresholdConfigurationPart));

            var sampleInfo = BatchManifest.PartPath(folder, SampleInfoPart);
            Directory.CreateDirectory(Path.GetDirectoryName(sampleInfo));
            File.WriteAllLines(sampleInfo, new[] { "cel_files\tcel_filepath" }
                .Concat(batch.CelFiles.Select(f => Path.GetFileName(f) + "\t" + Path.GetFullPath(f))));
            if (!string.IsNullOrEmpty(batch.SamplesAndAttributesPath))
                File.Copy(batch.SamplesAndAttributesPath, BatchManifest.PartPath(folder, SampleAttributesPart));
            if (!string.IsNullOrEmpty(batch.SampleArrPath))
                File.Copy(batch.SampleArrPath, BatchManifest.PartPath(folder, SampleArrPart));

            var batches = GetAllWorkflowInfos().ToList();
            batches.Add(new WorkflowInfo { BatchName = batch.BatchName });
            using (var writer = new StreamWriter(BatchesPath))
            {
                _batchesSerializer.Serialize(writer, batches);
            }

            var start = new ProcessStartInfo(engine) { UseShellExecute = false };
            start.ArgumentList.Add(folder);
            Process.Start(start)?.Dispose();
        }

        /// <summary>
        /// Gets every recorded batch.
        /// </summary>
        public IEnumerable<WorkflowInfo> GetAllWorkflowInfos()
        {
            return XmlFile.TryRead(_batchesSerializer, BatchesPath, out List<WorkflowInfo> batches) ? batches : new List<WorkflowInfo>();
        }
    }
}
