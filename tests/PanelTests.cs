/*
 * Drives the analysis settings and threshold panel view models over a copy of the example library,
 * checking what they list, show, fill in, refuse, restore and hand back. Both panels are built on
 * the same ViewProperty values for array type, workflow and loaded batch. A test changes those
 * values and then calls the panel members in the order the helpers follow. The analysis panel
 * reports each configuration it applies through a callback that stores it in _appliedConfig, which
 * ChooseWorkflow then reads. Dialogs are recorded rather than shown, so their messages can be
 * asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGATHA_AnalysisSetup;
using AGATHA_Library;
using AGATHA_Resources;
using Xunit;

namespace AGATHA_Tests
{
    /// <summary>
    /// The analysis settings and threshold panels on a copy of the example library, sharing their
    /// array type and workflow values as AnalysisSetupVM shares them.
    /// </summary>
    public class PanelTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own library copy and profile, deleted again in Dispose.
        /// </summary>
        private readonly ExampleProfile _example = new ExampleProfile();
        private readonly RecordingDialogService _dialogs = new RecordingDialogService();
        private readonly ViewProperty<IArrayType> _arrayType = new ViewProperty<IArrayType>();
        private readonly ViewProperty<WorkflowMode> _workflow = new ViewProperty<WorkflowMode>();
        /// <summary>
        /// The batch value starts as an explicit null; no batch is loaded until a test sets one.
        /// </summary>
        private readonly ViewProperty<IAnalysisResult> _suitcase = new ViewProperty<IAnalysisResult>(null);
        private readonly AnalysisSettingsVM _settings;
        private readonly ThresholdSettingsVM _thresholds;
        /// <summary>
        /// Overwritten by the analysis panel's callback whenever it applies a configuration.
        /// </summary>
        private IAnalysisConfiguration _appliedConfig;

        public PanelTests()
        {
            _settings = new AnalysisSettingsVM(_dialogs, _example.Config, _example.Library, _arrayType, _workflow, _suitcase, c => _appliedConfig = c);
            _thresholds = new ThresholdSettingsVM(_dialogs, _example.Config, _example.Library, _arrayType, _workflow, _suitcase, false);
        }

        public void Dispose() => _example.Dispose();

        /// <summary>
        /// What AnalysisSetupVM.CurrentArrayType does when the user picks an array type.
        /// </summary>
        private void ChooseArrayType(string packageName)
        {
            var arrayType = _example.Library.GetArrayByPackage(packageName);
            // The shared workflow is cleared first, so the new array type is set while no workflow
            // is chosen.
            _workflow.Property = null;
            _arrayType.Property = arrayType;
            // The analysis panel is set and reloaded right after the shared value changes; the
            // threshold panel is put into Initializing before its array type is set.
            _settings.CurrentArrayType = arrayType;
            _settings.Reload();
            _thresholds.Initializing = true;
            _thresholds.CurrentArrayType = arrayType;
        }

        /// <summary>
        /// What AnalysisSetupVM.CurrentWorkflowMode does with a workflow of the applied
        /// configuration, or with a legacy workflow when the configuration lists none.
        /// </summary>
        private void ChooseWorkflow(string workflowName)
        {
            // Single throws unless the applied configuration lists the name exactly once. A
            // configuration with no workflows gives null, and the mode below then takes the bare
            // name, shows thresholds and has HasWorkflowKeys false.
            var workflow = _appliedConfig.Workflows?.Single(w => w.WorkflowName == workflowName);
            _thresholds.Initializing = true;
            _workflow.Property = new WorkflowMode
            {
                WorkflowName = workflowName,
                DisplayName = workflow?.DisplayName ?? workflowName,
                ShowThresholdSettings = workflow?.ShowThresholdSettings ?? true,
                HasWorkflowKeys = workflow != null
            };
            // Unlike ChooseArrayType, this helper switches Initializing back off once the workflow
            // is set.
            _thresholds.Initializing = false;
        }

        /// <summary>
        /// Single throws unless exactly one parameter of that name exists across all steps.
        /// </summary>
        private FileParameterVM Parameter(string name) => _settings.Steps.SelectMany(s => s.Parameters).Single(p => p.Name == name);

        private string[] VisibleSteps<T>(List<StepVM<T>> steps) => steps.Where(s => s.IsVisible).Select(s => s.StepName).ToArray();

        private List<StepVM<ThresholdBaseVm>> LoadDefaultThresholds()
        {
            // Single fails unless exactly one listed configuration is a default; the panel's Steps
            // are read only after CurrentThreshold is set.
            _thresholds.CurrentThreshold = _thresholds.ThresholdConfigurations.Single(c => c.IsDefault);
            return _thresholds.Steps;
        }

        private void SaveThresholds(string name, Action<ThresholdConfiguration> edit)
        {
            // Starts from the first threshold configuration of the example package, applies the
            // edit and saves it in the profile's threshold folder, where the panels are expected
            // to list it.
            var config = _example.Config.GetAllThresholdConfigs(ExampleProfile.Package).First();
            edit(config);
            ThresholdConfiguration.Save(config, Path.Combine(_example.Config.GetProfileThresholdConfigsDir(), name + ".ax_thresholds"));
        }

        [Fact]
        public void ChoosingAnArrayType_ListsItsConfigurationsAndBuildsTheSteps()
        {
            // A panel may set the first array type while the shared value still holds none.
            _settings.CurrentArrayType = _example.Library.GetArrayByPackage(ExampleProfile.Package);
            // Setting the panel's array type is expected to write the shared value as well.
            Assert.Equal(ExampleProfile.Package, _arrayType.Property.PackageName);
            ChooseArrayType(ExampleProfile.Package);

            // Each configuration is listed as a tuple whose Item1 is its name; only the package
            // default exists so far.
            Assert.Equal(new[] { "ExampleArray_Default" }, _settings.Configurations.Select(c => c.Item1));
            Assert.Equal("ExampleArray_Default", _settings.CurrentConfiguration.Name);
            Assert.Equal(new[] { "probeset_genotyping", "copy_number_discovery", "copynumber_ref_file", "snp_summarisation" },
                _settings.Steps.Select(s => s.StepName));
            // A bare file name, while reference-file below holds a full path.
            Assert.Equal("ExampleArray_genotyping.xml", Parameter("arg-file").Value);
            // The arg-file offers the package's analysis XMLs; the reference file its models, by path.
            Assert.Equal(new[] { "ExampleArray_cn.xml", "ExampleArray_genotyping.xml" }, Parameter("arg-file").FileNames);
            Assert.Equal(Path.Combine(_example.LibraryFolder, ExampleProfile.Package, "ExampleArray.cn_models"), Parameter("reference-file").Value);
            // No workflow is chosen yet, so no step is visible.
            Assert.Empty(VisibleSteps(_settings.Steps));
            // The applied configuration is the package default, which lists four workflows.
            Assert.Equal(4, _appliedConfig.Workflows.Count());

            // The configuration in use is remembered in the profile and selected again on the next load.
            AnalysisConfiguration.SaveConfiguration((AnalysisConfiguration)_settings.CurrentConfiguration,
                Path.Combine(_example.Config.GetProfileAnalysisConfigsDir(), "Mine.analysis_settings"), _arrayType.Property.Path);
            // Reloading makes "Mine" appear in the list; selecting it and saving profile settings
            // stores the choice, and the next load finds it selected again.
            ChooseArrayType(ExampleProfile.Package);
            _settings.SelectedTuple = _settings.Configurations.Single(c => c.Item1 == "Mine");
            _settings.SaveProfileSettings();
            ChooseArrayType(ExampleProfile.Package);
            Assert.Equal("Mine", _settings.CurrentConfiguration.Name);
        }

        [Fact]
        public void AWorkflow_ShowsItsStepsAndHidesTheOthers_KeyedAndLegacy()
        {
            ChooseArrayType(ExampleProfile.Package);
            // The default configuration lists this workflow, so keyed steps decide visibility: one
            // analysis step and the id_cn threshold step.
            ChooseWorkflow("copy_number_discovery");
            Assert.Equal(new[] { "copy_number_discovery" }, VisibleSteps(_settings.Steps));
            Assert.Equal(new[] { "id_cn" }, VisibleSteps(LoadDefaultThresholds()));

            // A saved configuration that lists no workflows and keys no step takes the legacy rules.
            AnalysisConfiguration.TryRead(_settings.CurrentConfiguration.ConfigPath, out var legacy);
            legacy.Workflows = null;
            legacy.Steps.ForEach(s => s.WorkflowKeys = null);
            var legacyPath = Path.Combine(_example.Config.GetProfileAnalysisConfigsDir(), "Legacy.analysis_settings");
            // Saved to the profile folder as "Legacy", then picked by name after a reload.
            AnalysisConfiguration.SaveConfiguration(legacy, legacyPath, _arrayType.Property.Path);
            ChooseArrayType(ExampleProfile.Package);
            _settings.SelectedTuple = _settings.Configurations.Single(c => c.Item1 == "Legacy");
            Assert.Null(_appliedConfig.Workflows);
            // With no workflows listed, ChooseWorkflow builds a mode with HasWorkflowKeys false,
            // and the legacy GENOTYPING rules show only snp_summarisation.
            ChooseWorkflow(WorkflowType.GENOTYPING.ToString());
            Assert.Equal(new[] { "snp_summarisation" }, VisibleSteps(_settings.Steps));

            // A listed workflow over steps that declare no keys takes the legacy rules too.
            legacy.Workflows = new List<WorkflowMode> { new WorkflowMode { WorkflowName = WorkflowType.GENOTYPING.ToString(), DisplayName = "Genotyping" } };
            AnalysisConfiguration.SaveConfiguration(legacy, legacyPath, _arrayType.Property.Path);
            ChooseArrayType(ExampleProfile.Package);
            _settings.SelectedTuple = _settings.Configurations.Single(c => c.Item1 == "Legacy");
            ChooseWorkflow(WorkflowType.GENOTYPING.ToString());
            Assert.Equal(new[] { "snp_summarisation" }, VisibleSteps(_settings.Steps));
        }

        [Fact]
        public void BatchConfiguration_IsSelectedWhileTheBatchIsLoaded_AndUnloadingReturnsToTheList()
        {
            var batch = Path.Combine(_example.Folder, "batch.analysis_settings");
            File.Copy(Path.Combine(_example.LibraryFolder, ExampleProfile.Package, "ExampleArray_Default.analysis_settings"), batch);
            // The batch is set before the array type, so loading selects the batch entry named
            // SUITCASE_CONFIG_NAME.
            _suitcase.Property = new BatchResult(batch);
            ChooseArrayType(ExampleProfile.Package);
            Assert.Equal(SettingsPanelVM.SUITCASE_CONFIG_NAME, _settings.SelectedTuple.Item1);

            // The shared value is cleared before unloading; the only remaining configuration, the
            // package default, is then selected and applied again.
            _suitcase.Property = null;
            _settings.UnloadSuitcaseConfig();

            // Same checks for the very tuple instance held in the list, not merely an equal one.
            Assert.Same(_settings.Configurations.Single(), _settings.SelectedTuple);
            Assert.Equal("ExampleArray_Default", _appliedConfig.Name);
        }

        [Fact]
        public void ChoosingAnArgFile_FillsTheOtherParametersFromItsAnalysisXml()
        {
            ChooseArrayType(ExampleProfile.Package);
            ChooseWorkflow("probeset_genotyping");
            // Clearing arg-file first makes the later assignment a real change; the old values
            // given to the dependent parameters show they are overwritten from the XML.
            Parameter("arg-file").Value = null;
            Parameter("ps2snp-file").Value = null;
            Parameter("snp-priors-input-file").Value = "old priors.txt";
            Parameter("probeset-ids").Value = "old ids.txt";

            Parameter("arg-file").Value = "ExampleArray_genotyping.xml";

            Assert.Equal("ExampleArray.ps2snp_map.ps", Parameter("ps2snp-file").Value);
            Assert.Equal("ExampleArray.snp_priors.txt", Parameter("snp-priors-input-file").Value);
            Assert.Equal("ExampleArray.probeset_ids.txt", Parameter("probeset-ids").Value);
            // A found XML shows no message.
            Assert.Empty(_dialogs.Messages);

            // An arg-file that does not exist shows exactly one message, which names it.
            Parameter("arg-file").Value = "missing.xml";
            Assert.Contains("missing.xml", _dialogs.Messages.Single());
        }

        [Fact]
        public void Verify_RefusesAMissingRequiredValueOfAVisibleStep()
        {
            ChooseArrayType(ExampleProfile.Package);
            ChooseWorkflow("copy_number_discovery");
            // Clearing arg-file leaves Verify passing, while clearing reference-file below fails
            // it with a message naming the Reference model.
            Parameter("arg-file").Value = null;
            Assert.True(_settings.Verify(out _));

            Parameter("reference-file").Value = null;

            Assert.False(_settings.Verify(out string message));
            Assert.Contains("Reference model", message);
        }

        [Fact]
        public void AnalysisSettings_RestorePutsTheLoadedValuesBack_AndGetCurrentConfigCarriesTheEdits()
        {
            ChooseArrayType(ExampleProfile.Package);
            ChooseWorkflow("probeset_genotyping");
            Parameter("probeset-ids").Value = "edited ids.txt";
            // A single edit marks the panel as changed.
            Assert.True(_settings.HasChanged);

            // GetCurrentConfig carries the edit into a non-default configuration; Restore then
            // brings back the loaded value and clears HasChanged.
            var config = _settings.GetCurrentConfig();

            Assert.False(config.IsDefault);
            Assert.Equal("edited ids.txt", config.Steps[0].AnalysisFiles.Single(f => f.Name == "probeset-ids").FileName);
            _settings.RestoreCommand.Execute(null);
            Assert.Equal("ExampleArray.probeset_ids.txt", Parameter("probeset-ids").Value);
            Assert.False(_settings.HasChanged);
        }

        [Fact]
        public void ThresholdPanel_ListsOnlyTheConfigurationsOfTheArrayCategoryAndWorkflow()
        {
            // Both saved copies start from the package's threshold configuration, and only the
            // first changes its category, so only the second is listed beside the default.
            SaveThresholds("Other category", c => c.AnalysisCategory = "OtherCN");
            SaveThresholds("Same category", c => { });
            ChooseArrayType(ExampleProfile.Package);
            ChooseWorkflow("probeset_genotyping");
            Assert.Equal(new[] { "ExampleArray_Default", "Same category" }, _thresholds.ThresholdConfigurations.Select(c => c.Name));

            // An array of no category lists the configurations of no category whose steps suit
            // the workflow: keyed steps for a keyed workflow, legacy steps for a legacy one.
            var plain = Path.Combine(_example.LibraryFolder, "Plain_r1");
            Directory.CreateDirectory(plain);
            // This descriptor has no ArrayCategory, so the array has no category.
            File.WriteAllText(Path.Combine(plain, "array_type.descriptor"), "<ArrayType ArrayTypeName=\"PlainArray\" DisplayName=\"Plain\" />");
            // The package default analysis configuration is copied in so the new package has
            // workflows to choose from.
            File.Copy(Path.Combine(_example.LibraryFolder, ExampleProfile.Package, "ExampleArray_Default.analysis_settings"), Path.Combine(plain, "Plain.analysis_settings"));
            SaveThresholds("Keyed", c => c.AnalysisCategory = null);
            SaveThresholds("Legacy", c => { c.AnalysisCategory = null; c.Categories.ForEach(s => s.WorkflowKeys = null); });
            ChooseArrayType("Plain_r1");
            ChooseWorkflow("probeset_genotyping");
            // Under the keyed probeset_genotyping workflow only Keyed is listed; the
            // configurations that carry a category are left out.
            Assert.Equal(new[] { "Keyed" }, _thresholds.ThresholdConfigurations.Select(c => c.Name));
            // A bare mode with HasWorkflowKeys false is set directly, and Reload called, because
            // ChooseWorkflow would throw on a name the applied configuration does not list.
            _workflow.Property = new WorkflowMode { WorkflowName = WorkflowType.V1GenomicCNWorkflow.ToString() };
            _thresholds.Reload();
            Assert.Equal(new[] { "Legacy" }, _thresholds.ThresholdConfigurations.Select(c => c.Name));
            _thresholds.CurrentThreshold = _thresholds.ThresholdConfigurations.Single();
            // Under the legacy rules this workflow shows only the id_cn step.
            Assert.Equal(new[] { "id_cn" }, VisibleSteps(_thresholds.Steps));
        }

        [Fact]
        public void ThresholdPanel_GivesEachThresholdTheEditorOfItsDataType()
        {
            ChooseArrayType(ExampleProfile.Package);
            ChooseWorkflow("probeset_genotyping");

            // Parameters of the first threshold step, in file order.
            var sampleQc = LoadDefaultThresholds()[0].Parameters;

            // Each data type gets its own editor; the fourth, list-all, is built as a
            // ListAllThresholdVm.
            Assert.Equal(new[] { ThresholdTypeEnum.Float, ThresholdTypeEnum.ListSingle, ThresholdTypeEnum.CheckList, ThresholdTypeEnum.ListAll },
                sampleQc.Select(p => p.ThresholdType));
            Assert.IsType<ListAllThresholdVm>(sampleQc[3]);
        }

        [Fact]
        public void FloatThreshold_RefusesAnOutOfRangeValue_RestoreAndGetCurrentConfig()
        {
            ChooseArrayType(ExampleProfile.Package);
            ChooseWorkflow("probeset_genotyping");
            // The first step's only float threshold, which loads as 97.
            var callRate = LoadDefaultThresholds()[0].Parameters.OfType<FloatThresholdVm>().Single();

            // 150 is above the bound of 100 that the message names.
            callRate.CurrentValue = "150";

            Assert.Equal("Value cannot be greater than 100", callRate.ErrorMessage);
            Assert.False(_thresholds.Verify(out string message));
            Assert.Equal(callRate.ErrorMessage, message);
            // While the value is refused, GetCurrentConfig still carries the loaded 97.
            Assert.Equal("97", _thresholds.GetCurrentConfig().Categories[0].Thresholds[0].Value);
            // 1e30 gets the general invalid-value message, not the greater-than-100 one.
            callRate.CurrentValue = "1e30";
            Assert.Equal("Please enter a valid value", callRate.ErrorMessage);

            // An in-range value passes Verify and is carried exactly as typed, "90.5"; Restore
            // then returns to 97 and clears HasChanged.
            callRate.CurrentValue = "90.5";
            Assert.True(_thresholds.Verify(out _));
            Assert.Equal("90.5", _thresholds.GetCurrentConfig().Categories[0].Thresholds[0].Value);
            _thresholds.RestoreCommand.Execute(null);
            Assert.Equal("97", callRate.CurrentValue);
            Assert.False(_thresholds.HasChanged);
        }

        /// <summary>
        /// A loaded batch that carries the analysis configuration in the given file and no other part.
        /// </summary>
        private sealed class BatchResult : IAnalysisResult
        {
            private readonly string _analysisConfigPath;
            public BatchResult(string analysisConfigPath) => _analysisConfigPath = analysisConfigPath;
            public string ArrayTypeName => "ExampleArray";
            public string ArrayTypePackageName => ExampleProfile.Package;
            public IDialogService DialogService { set { } }
            /// <summary>
            /// The batch folder is the folder holding the configuration copy, and FilePath gives
            /// that same folder.
            /// </summary>
            public string DirectoryPath => Path.GetDirectoryName(_analysisConfigPath);
            public string FilePath => DirectoryPath;
            public WorkflowMode WorkflowMode => null;
            /// <summary>
            /// The file is read again on each call, and null is returned when it cannot be read.
            /// </summary>
            public IAnalysisConfiguration GetAnalysisConfiguration() => AnalysisConfiguration.TryRead(_analysisConfigPath, out var config) ? config : null;
            public ThresholdConfiguration GetThresholdConfiguration() => null;
            /// <summary>
            /// No part exists, so the panels find nothing else in the batch.
            /// </summary>
            public bool PartExists(string partPath) => false;
            public void Dispose() { }
        }

        /// <summary>
        /// A dialog service that records the messages shown and answers no.
        /// </summary>
        private sealed class RecordingDialogService : IDialogService
        {
            public List<string> Messages { get; } = new List<string>();
            public double Progress { set { } }
            public bool ShowProgress { set { } }

            /// <summary>
            /// Every message is recorded and answered false, so any yes-or-no question is declined.
            /// </summary>
            public bool ShowMessage(string message, string caption = null, DialogButtons buttons = DialogButtons.Ok, bool isWarning = false)
            {
                Messages.Add(message);
                return false;
            }

            public bool ShowDialog(string title, object content, DialogButtons buttons = DialogButtons.OkCancel, double width = double.NaN,
                double height = double.NaN, bool resizable = false, bool centerOnOwner = false, bool topmost = false) => false;
            /// <summary>
            /// Exceptions are recorded by their message, so they can be asserted alongside ordinary
            /// messages.
            /// </summary>
            public void ShowException(Exception ex) => Messages.Add(ex.Message);
            /// <summary>
            /// The assignment sets path to null and compares it with null, giving false, so every
            /// file and folder picker reports a cancel with a null result.
            /// </summary>
            public bool ShowSelectFileDialog(string title, string filter, out string path, string initialPath) => (path = null) != null;
            public bool ShowSelectFileDialog(string title, string[] filters, out string path, string initialPath) => (path = null) != null;
            public bool ShowSelectFilesDialog(string title, string[] filters, ref string[] paths, ref string initialPath) => false;
            public bool ShowSelectFolderDialog(string title, out string path, string initialPath = null) => (path = null) != null;
            public bool ShowSaveFileDialogWithFilter(string title, string filter, string initialPath, out string fileName) => (fileName = null) != null;
            public void BeginProcess(bool showWaitCursor) { }
            public void EndProcess(bool showWaitCursor) { }
        }
    }
}
