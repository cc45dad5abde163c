/*
 * Backs a settings panel that lists the analysis configurations for the current array type, turns
 * the selected one into editable step and file-parameter rows, and writes edits back to
 * configuration files. Reload empties the list, and LoadConfigurations fills it with library
 * defaults, profile configurations and, when present, a suitcase configuration, selecting one
 * along the way. Selecting a configuration runs GenerateSteps to rebuild Steps and calls the
 * owner's AnalysisSettingsConfigChanged delegate. ShowOrHideSteps then sets step visibility from
 * the workflow mode and restores each step's expanded state from profile settings. Two flags mute
 * the value-changed and selection callbacks while the class changes values or the list itself.
 * Save and GetCurrentConfig build a configuration from the rows, and OnSave writes it to disk and
 * selects it.
 */
using AGATHA_Library;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// ViewModel for the analysis settings panel.
    /// </summary>
    public class AnalysisSettingsVM : SettingsPanelVM
    {

        /// <summary>
        /// Set for the whole of ApplyConfiguration and Restore. While true,
        /// OnAnalysisFileValueChanged returns at once, so values written by the code itself do not
        /// load an arg-file, overwrite sibling rows or show read errors.
        /// </summary>
        private bool _ignoreFileValueChanged;
        /// <summary>
        /// While true, OnCurrentConfigurationChanged does nothing, so selection changes neither
        /// rebuild Steps nor notify the owner. Reload sets it around clearing the list, and Save
        /// keeps it set until its finally block.
        /// </summary>
        private bool _ignoreCurrentConfigurationChanged;
        /// <summary>
        /// Reset to an empty list by Reload and filled by LoadConfigurations. GenerateSteps reads
        /// it without a null check for cn-arg-file and ps-summarisation-arg-file rows, so Reload
        /// must run before any step generation, which the constructor ensures.
        /// </summary>
        private List<APTAnalysisXML> _cnanalysisXmls;

        /// <summary>
        /// Gets the ICommand that saves the configuration under a new name.
        /// </summary>
        public ICommand SaveAsCommand { get; private set; }

        /// <summary>
        /// Gets the ICommand that restores the previous parameter values.
        /// </summary>
        public ICommand RestoreCommand { get; private set; }

        /// <summary>
        /// Gets the ICommand that saves the current configuration.
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Starts as an empty list rather than null. Reload sets it to null, and HasChanged,
        /// ShowOrHideSteps and GetCurrentConfig check for that case.
        /// </summary>
        private List<StepVM<FileParameterVM>> _steps = new List<StepVM<FileParameterVM>>(0);

        /// <summary>
        /// Gets or sets the list of analysis steps.
        /// </summary>
        public List<StepVM<FileParameterVM>> Steps
        {
            get { return _steps; }
            private set
            {
                _steps = value;
                // Raised only when the whole list is replaced. Changes inside the list are
                // reported by the step and parameter view models themselves.
                OnPropertyChanged(nameof(Steps));
            }
        }

        /// <summary>
        /// Gets the list of analysis configurations.
        /// </summary>
        public ObservableCollection<Pair<string, IAnalysisConfiguration>> Configurations { get; }

        /// <summary>
        /// Gets a boolean value if its re-analysis
        /// </summary>
        public bool IsReanalysis { get; set; }

        /// <summary>
        /// Written directly by GenerateSteps, which does not go through the setter, so that path
        /// raises no change notification.
        /// </summary>
        private Pair<string, IAnalysisConfiguration> _selectedTuple;

        /// <summary>
        /// Gets or sets selected the analysis configuration.
        /// </summary>
        public Pair<string, IAnalysisConfiguration> SelectedTuple
        {
            get { return _selectedTuple; }
            set
            {
                // Choosing the pair that is already selected returns here, so it does not rebuild
                // the rows or notify the owner again.
                if (_selectedTuple == value)
                    return;

                _selectedTuple = value;
                // CurrentConfiguration is derived from this field, so both names are raised
                // together.
                OnPropertyChanged(nameof(CurrentConfiguration), nameof(SelectedTuple));

                // A null selection also takes this branch, because its Item1 reads as null.
                // OnCurrentConfigurationChanged rebuilds the steps unless
                // _ignoreCurrentConfigurationChanged is set.
                if (_selectedTuple?.Item1 != SUITCASE_CONFIG_NAME)
                {
                    OnCurrentConfigurationChanged();
                }
                else
                {
                    // For the suitcase entry the rows are rebuilt here regardless of
                    // _ignoreCurrentConfigurationChanged. The next call then rebuilds them again
                    // and notifies the owner only when the flag is clear.
                    Steps = GenerateSteps(CurrentConfiguration);
                    OnCurrentConfigurationChanged();
                }
            }
        }

        /// <summary>
        /// Gets the current analysis configuration.
        /// </summary>
        public IAnalysisConfiguration CurrentConfiguration => _selectedTuple?.Item2;

        /// <summary>
        /// Gets a value indicating whether list of steps has been changed.
        /// </summary>
        public bool HasChanged => Steps?.Where(s => s.IsVisible == true)
            .Any(s => s.Parameters.Any(p => p.HasChanged == true)) == true;

        /// <summary>
        /// Analysis Settings Configuration event handler
        /// </summary>
        private readonly AnalysisSettingsConfigChanged _analysisConfigChanged;

        /// <summary>
        /// Describes the functional format of analysisConfigStep
        /// </summary>
        /// <param name="config"></param>
        public delegate void AnalysisSettingsConfigChanged(IAnalysisConfiguration config);

        /// <summary>
        /// Initializes a new instance <see cref="AnalysisSettingsVM"/> class.
        /// </summary>
        public AnalysisSettingsVM(IDialogService dialogService,
                IConfigurationService configService, ILibraryService libraryService,
                ViewProperty<IArrayType> arrayType, ViewProperty<WorkflowMode> workflowMode,
                ViewProperty<IAnalysisResult> inputSuitcase, AnalysisSettingsConfigChanged analysisConfigChanged)
            : base(dialogService, configService, libraryService, arrayType, workflowMode, inputSuitcase)
        {
            // The base constructor has already run by this point, so CurrentArrayType and the
            // services are available to the Reload call below.
            _analysisConfigChanged = analysisConfigChanged;
            RestoreCommand = new GenericCommand(() => Restore());
            SaveCommand = new GenericCommand(() => Save(false));
            SaveAsCommand = new GenericCommand(() => Save(true));
            // Created before Reload, which clears this collection and then fills it.
            Configurations = new ObservableCollection<Pair<string, IAnalysisConfiguration>>();
            Reload();
        }

        /// <summary>
        /// Creates a blank analysis configuration for the given path.
        /// </summary>
        private IAnalysisConfiguration CreateBlankConfiguration(string path)
        {
            return AnalysisConfiguration.CreateBlankAnalysisConfiguration(path, CurrentArrayType.ArrayTypeName, CurrentArrayType.Path);
        }

        /// <summary>
        /// Generates analysis steps from the given configuration.
        /// </summary>
        private List<StepVM<FileParameterVM>> GenerateSteps(IAnalysisConfiguration config = null)
        {
            // Without an array type there is no folder to search and no blank template, so callers
            // get an empty list rather than null.
            if (CurrentArrayType == null)
                return new List<StepVM<FileParameterVM>>(0);

            // When no configuration is passed, a blank template for the array type is used, built
            // with an empty path.
            var analysisConfig = config ?? AnalysisConfiguration.CreateBlankAnalysisConfiguration(string.Empty, CurrentArrayType.ArrayTypeName, CurrentArrayType.Path);
            if (analysisConfig == null)
                return new List<StepVM<FileParameterVM>>(0);

            // Assigns the backing field directly, so no change notification fires and the setter's
            // regeneration does not recurse. The selected pair is kept when it holds this config, so
            // it stays the one listed in Configurations; a call with no config selects a blank one.
            if (_selectedTuple?.Item2 != analysisConfig)
                _selectedTuple = new Pair<string, IAnalysisConfiguration>(analysisConfig.Name, analysisConfig);
            // There is one StepVM per configuration step, in the configuration's order.
            var steps = new List<StepVM<FileParameterVM>>(analysisConfig.Steps.Count);

            foreach (var step in analysisConfig.Steps)
            {
                // WorkflowKeys are copied into a set for the Contains test in ShowOrHideSteps. A
                // null stays null, and that null is what marks a step as using the legacy
                // show/hide and profile-key rules.
                var stepVM = new StepVM<FileParameterVM>(step.Name, step.Display, step.Visible, 
                    step.WorkflowKeys != null ? new HashSet<string>(step.WorkflowKeys) : null);

                foreach (var file in step.AnalysisFiles)
                {
                    // Each row gets both handlers, so browse clicks and value edits come back to
                    // OnAnalysisFileBrowse and OnAnalysisFileValueChanged.
                    var fileVM = new FileParameterVM(file, step.Name, OnAnalysisFileBrowse, OnAnalysisFileValueChanged);

                    // Each row's choice list is filled according to its parameter name, compared
                    // ignoring case. Rows with any other name fall to the final else branch.
                    if (file.Name.EqualsOrdinalIngnorCase("arg-file"))
                    {
                        // A "list" control lists matching files from the array type folder. Any
                        // other arg-file control lists the library's analysis XMLs for the row's
                        // extensions.
                        if (!string.IsNullOrEmpty(fileVM?.ControlType) && fileVM.ControlType.Equals("list", StringComparison.OrdinalIgnoreCase))
                        {
                            var uniqueFiles = new HashSet<string>();

                            if (!string.IsNullOrEmpty(fileVM.Extensions))
                            {
                                // Extensions holds comma-separated search patterns, and empty
                                // entries are dropped. For example, "*.a,*.b" gives two searches
                                // of the top folder only. A file matched by both patterns is
                                // listed once because the set removes duplicates.
                                var extensions = fileVM.Extensions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (var pattern in extensions)
                                {
                                    var list = Directory.GetFiles(CurrentArrayType.Path, pattern);
                                    foreach (var path in list)
                                    {
                                        // Only bare file names are listed.
                                        // OnAnalysisFileValueChanged later matches a chosen name
                                        // back to a file by its name.
                                        uniqueFiles.Add(Path.GetFileName(path));
                                    }
                                }
                            }
                            fileVM.FileNames = uniqueFiles.ToList();
                        }
                        else
                        {
                            // The list shows file names only. The value-changed handler looks each
                            // name up again in this same library source.
                            var argFiles = _libraryService.GetAnalysisXMLs(CurrentArrayType, file.Extensions);
                            fileVM.FileNames = argFiles.Select(x => Path.GetFileName(x.FilePath)).ToList();
                        }
                    }
                    else if (file.Name.EqualsOrdinalIngnorCase("cn-arg-file"))
                    {
                        // Both cn-arg-file and ps-summarisation-arg-file offer the same list,
                        // loaded once per Reload.
                        fileVM.FileNames = _cnanalysisXmls.Select(x => Path.GetFileName(x.FilePath)).ToList();
                    }
                    else if (file.Name.EqualsOrdinalIngnorCase("ps-summarisation-arg-file"))
                    {
                        fileVM.FileNames = _cnanalysisXmls.Select(x => Path.GetFileName(x.FilePath)).ToList();
                    }
                    else if (file.Name.EqualsOrdinalIngnorCase("reference-file"))
                    {
                        // Unlike the other lists, this one holds full paths and searches all
                        // subfolders. The stored value must therefore be turned into a full path
                        // before it can be matched.
                        fileVM.FileNames = Directory.GetFiles(CurrentArrayType.Path, "*.cn_models", SearchOption.AllDirectories).ToList();
                        // A bare name is taken as relative to the array type folder. For example,
                        // "x.cn_models" becomes Path.Combine(arrayPath, "x.cn_models"). A file
                        // that sits in a subfolder but is stored as a bare name matches nothing,
                        // and Value becomes null.
                        if (!string.IsNullOrEmpty(file.FileName))
                        {
                            var val = file.FileName;
                            if (string.IsNullOrEmpty(Path.GetDirectoryName(file.FileName)))
                            {
                                val = Path.Combine(CurrentArrayType.Path, file.FileName);
                            }

                            fileVM.Value = fileVM.FileNames.FirstOrDefault(s => s.Equals(val, StringComparison.OrdinalIgnoreCase));
                            // PreviousValue is set to the same value, so the row does not count as
                            // changed in HasChanged.
                            fileVM.PreviousValue = fileVM.Value;
                        }
                    }
                    else
                    {
                        // The names are compared with case here, unlike the other branches. Only a
                        // hint or inbred genotypes/read-inbred entry copies its flags, value and
                        // display settings from the model onto the row.
                        if ((file.IsInbred || file.IsHint) &&
                            (file.Name.Equals("genotypes") || file.Name.Equals("read-inbred")))
                        {
                            fileVM.IsHint = file.IsHint;
                            fileVM.IsInbred = file.IsInbred;
                            fileVM.IsHintOrInbred = file.IsHintOrInbred;
                            fileVM.Value = file.FileName;
                            fileVM.IsVisible = file.Visible;
                            fileVM.Extensions = file.Extensions;
                            fileVM.Required = file.Required;
                            fileVM.Enabled = file.Enabled;
                        }

                        // A stored file that no longer exists is cleared. A bare name is checked
                        // inside the array type folder.
                        if (!string.IsNullOrEmpty(file.FileName))
                        {
                            var val = file.FileName;
                            if (string.IsNullOrEmpty(Path.GetDirectoryName(file.FileName)))
                            {
                                val = Path.Combine(CurrentArrayType.Path, file.FileName);
                            }

                            if (!File.Exists(val))
                            {
                                // This clears the name on the configuration object itself, not
                                // only on the row. The configuration held in Configurations
                                // therefore loses the missing file as well.
                                file.FileName = null;
                                fileVM.Value = null;
                                fileVM.PreviousValue = null;
                            }
                        }

                        // This is the same directory scan as for a list-type arg-file: bare names,
                        // top folder only, duplicates removed.
                        if (!string.IsNullOrEmpty(fileVM?.ControlType) && fileVM.ControlType.Equals("list", StringComparison.OrdinalIgnoreCase))
                        {
                            var uniqueFiles = new HashSet<string>();

                            if (!string.IsNullOrEmpty(fileVM.Extensions))
                            {
                                var extensions = fileVM.Extensions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (var pattern in extensions)
                                {
                                    var list = Directory.GetFiles(CurrentArrayType.Path, pattern);
                                    foreach (var path in list)
                                    {
                                        uniqueFiles.Add(Path.GetFileName(path));
                                    }
                                }
                            }
                            fileVM.FileNames = uniqueFiles.ToList();
                        }
                    }
                    // Rows keep the configuration's file order within each step.
                    stepVM.Parameters.Add(fileVM);
                }

                steps.Add(stepVM);
            }
           
            return steps;
        }

        /// <summary>
        /// Called when the array type has been changed.
        /// </summary>
        protected override void OnArrayTypeChanged()
        {
            // This only passes the call to the base class. The steps are rebuilt when Reload is
            // called.
            base.OnArrayTypeChanged();
        }

        /// <summary>
        ///  Reload Configurations and Steps based on the current array type.
        /// </summary>
        public void Reload()
        {
            // The list is replaced before LoadConfigurations appends to it, so repeated reloads do
            // not build up duplicates.
            _cnanalysisXmls = new List<APTAnalysisXML>();
            // Any selection change raised while the collection empties neither rebuilds the rows
            // nor notifies the owner.
            _ignoreCurrentConfigurationChanged = true;
            ResourcesUtils.ClearObservableCollection(Configurations);
            _ignoreCurrentConfigurationChanged = false;
            // The rows from the previous array type are dropped before anything is loaded.
            Steps = null;


            /// IF there is no current array type, return immediatly.
            if (CurrentArrayType == null)
            {
                Steps = null;
                // The owner is told with null that no configuration applies.
                _analysisConfigChanged?.Invoke(null);
                return;
            }

            // LoadConfigurations has already selected a configuration by this point. The path it
            // returns decides whether that choice is replaced.
            var lastAnalysisConfig = LoadConfigurations();

            if (!string.IsNullOrWhiteSpace(lastAnalysisConfig))
            {
                // For a reanalysis the suitcase entry wins whatever path is stored. Otherwise the
                // entry whose ConfigPath equals the stored path, ignoring case, is chosen. The
                // stored value is a file path, as written by Save and SaveProfileSettings.
                var selectedItem = IsReanalysis
                    ? Configurations.FirstOrDefault(c => c.Item2 != null &&
                                               c.Item2.Name.EqualsOrdinalIngnorCase(SUITCASE_CONFIG_NAME))
                    : Configurations.FirstOrDefault(c => c.Item2 != null &&
                                               c.Item2.ConfigPath.EqualsOrdinalIngnorCase(lastAnalysisConfig));

                // If nothing matches, the selection made inside LoadConfigurations stays.
                if (selectedItem != null)
                {
                    SelectedTuple = selectedItem;
                }
            }
            else
            {
                // With no stored path, the first entry's values are copied into the current rows
                // without changing SelectedTuple. Because of the ordering in LoadConfigurations,
                // that first entry is a default one whenever any default exists. An empty list
                // passes null, which clears every row.
                ApplyConfiguration(Configurations.FirstOrDefault()?.Item2);
            }

            // Visibility and expanded state are applied only after the final rows exist. Each
            // selection change above replaced Steps.
            ShowOrHideSteps();
            // HasChanged is derived from the rows, which have all just been replaced.
            OnPropertyChanged(nameof(HasChanged));
        }

        /// <summary>
        /// Load Default and installed profile configuraitons and generate steps based on it.
        /// </summary>
        public string LoadConfigurations()
        {
            /// Get all cn analysis xml files.
            _cnanalysisXmls.AddRange(_libraryService.GetCnAnalysisXMLs(CurrentArrayType));
            /// Generate the steps
            Steps = GenerateSteps();

            // Library defaults come first and profile configurations are appended. Both are read
            // for the current array type, which must not be null.
            var configs = _libraryService.GetDefaultAnalysisConfigs(CurrentArrayType).ToList();
            configs.AddRange(_configService.GetProfileAnalysisConfigs(CurrentArrayType));

            // The last used configuration is stored per package name of the array type.
            var lastAnalysisConfig = _configService.GetCurrentProfileSetting("last.analysis.config.file",
                CurrentArrayType.PackageName);

            /// Add config files to the configuration collection.
            foreach (var config in configs
                .OrderBy(c => c.Name)
                .OrderByDescending(c => c.IsDefault))
            {
                // The later OrderByDescending becomes the main sort key and the earlier Name sort
                // stays within each group. Defaults are listed first, and each group is in name
                // order.
                var item = new Pair<string, IAnalysisConfiguration>(config.Name, config);
                // GenerateSteps() above replaced _selectedTuple with a blank template. So the
                // entry selected here is one whose name equals that template's name, and selecting
                // it rebuilds the rows through the setter.
                if (config.Name.Equals(CurrentConfiguration.Name))
                {
                    // The pair is selected before it is added to Configurations.
                    SelectedTuple = item;
                }
                Configurations.Add(item);
            }

            // A suitcase configuration, if there is one, is appended last and selected, which
            // replaces any selection made above.
            LoadSuitcaseConfig();
            // May be null when nothing was stored. Reload treats null or white space as no stored
            // choice.
            return lastAnalysisConfig;
        }

        /// <summary>
        /// Show or hide steps based on the workflow mode.
        /// </summary>
        private void ShowOrHideSteps()
        {
            // With no rows there is nothing to show, hide or expand, and the profile settings are
            // not read.
            if (Steps == null || Steps.Count == 0)
                return;

            /// If workflow is null hide all steps.
            if (WorkflowMode.Property == null && Steps.Count > 0)
            {
                // With no workflow every step is hidden, and expanded state is not restored.
                foreach (var step in Steps)
                {
                    step.IsVisible = false;
                }

                return;
            }

            if (WorkflowMode.Property == null)
                return;

            /// If there are generic workflowkeys specified in the config file, use the new way to show/hide steps.
            if (WorkflowMode.Property.HasWorkflowKeys)
            {
                bool found = false;
                // Only steps that declare keys are changed here. Steps without keys keep their
                // previous visibility.
                var steps = Steps.Where(step => step.WorkflowKeys != null);

                foreach (var step in steps)
                {
                    found = true;
                    // A step is shown only if its keys contain the workflow name and its
                    // configured Visible flag is true. For example, keys {"A","B"} with workflow
                    // "B" and Visible true shows it, while workflow "C" hides it.
                    step.IsVisible = step.WorkflowKeys.Contains(WorkflowMode.Property.WorkflowName) && step.Visible;
                }

                // If no step declares keys, fall through to the legacy rules even though the
                // workflow says it has keys.
                if (found)
                {
                    // Keyed steps were found, so expanded state is read under the step-name key
                    // scheme.
                    LoadProfileBasedSettingsForAnalysisExpandedParamters();
                    return;
                }
            }

            /// IF there is no workflow keys then use the legacy way to hide/show steps.

            var showAff = false;
            // These flags start false, so any legacy workflow not listed below hides every step.
            var showSnp = false;
            var showCN = false;

            // The workflow is known to be non-null by this point.
            if (WorkflowMode.Property != null)
            {
                // SNP_CN shows all three step kinds. CN_ONLY and GENOTYPING show SNP
                // summarisation. EXPRESSION shows Affy summarisation. CN processing is shown in
                // each case only when ArrayCategory is non-empty.
                if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.SNP_CN))
                {
                    showAff = true;
                    showSnp = true;
                    showCN = !string.IsNullOrEmpty(ArrayCategory);
                }
                else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.CN_ONLY))
                {
                    showSnp = true;
                    showCN = !string.IsNullOrEmpty(ArrayCategory);
                }
                else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.EXPRESSION))
                {
                    showAff = true;
                    showCN = !string.IsNullOrEmpty(ArrayCategory);
                }
                else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.GENOTYPING))
                {
                    showSnp = true;
                    showCN = !string.IsNullOrEmpty(ArrayCategory);
                }
            }

            foreach (var step in Steps)
            {
                // Every step maps to a legacy kind. Any kind other than the three handled below,
                // such as SnpPosteriors or SnpFilter, is hidden in this scheme.
                switch (Step.GetLegacyName(step.StepName))
                {
                    case StepEnum.AffySummarisation:
                        step.IsVisible = showAff;
                        break;
                    case StepEnum.SnpSummarisation:
                        step.IsVisible = showSnp;
                        break;
                    case StepEnum.CnProcessing:
                        step.IsVisible = showCN;
                        break;
                    default:
                        step.IsVisible = false;
                        break;
                }
            }

            // Runs after visibility is set, under whichever key scheme
            // LoadProfileBasedSettingsForAnalysisExpandedParamters picks from the steps.
            LoadProfileBasedSettingsForAnalysisExpandedParamters();
        }

        /// <summary>
        /// Applies the given configuration on the panel.
        /// </summary>
        private void OnCurrentConfigurationChanged()
        {
            // Set by Reload and Save, so list edits and re-selection during those operations leave
            // the rows and the owner alone.
            if (_ignoreCurrentConfigurationChanged)
                return;

            // The rows are rebuilt from the selected configuration, or from a blank template when
            // the selection is null.
            Steps = GenerateSteps(CurrentConfiguration);

            // The owner receives the new configuration, which may be null.
            _analysisConfigChanged?.Invoke(CurrentConfiguration);
        }

        /// <summary>
        /// Applies the given configuration on the panel.
        /// </summary>
        public void ApplyConfiguration(IAnalysisConfiguration config)
        {
            // Suppresses the value-changed handler while values are copied in, so an arg-file
            // value does not pull its parameters over the values being applied.
            _ignoreFileValueChanged = true;

            // A null configuration empties every row's current and previous value. Hint-or-inbred
            // rows go back to the hint state.
            if (config == null)
            {
                foreach (var step in Steps)
                {
                    foreach (var file in step.Parameters)
                    {
                        file.PreviousValue = null;
                        file.Value = null;

                        if (file.IsHintOrInbred)
                        {
                            file.IsHint = true;
                            file.IsInbred = false;
                        }
                    }
                }
            }
            else
            {
                // Configuration steps are matched to rows by name, ignoring case. Steps with no
                // matching row are skipped.
                foreach (var step in config.Steps)
                {
                    var stepVM = Steps.FirstOrDefault(s => s.StepName.EqualsOrdinalIngnorCase(step.Name));
                    if (stepVM == null)
                        continue;

                    foreach (var file in step.AnalysisFiles)
                    {




                        // Parameters are matched by name, ignoring case, and null means the row is
                        // absent.
                        var paramVM = stepVM.Parameters.FirstOrDefault(p => p.Name.EqualsOrdinalIngnorCase(file.Name));

                        if (!string.IsNullOrEmpty(paramVM?.ControlType) && paramVM.ControlType.Equals("list", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!string.IsNullOrEmpty(paramVM.Extensions))
                            {
                                var extensions = paramVM.Extensions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                var uniqueFiles = new HashSet<string>();

                                foreach (var pattern in extensions)
                                {
                                    var list = Directory.GetFiles(CurrentArrayType.Path, pattern);
                                    foreach (var path in list)
                                    {
                                        uniqueFiles.Add(path);
                                    }
                                }
                            }
                        }
                        else if (file.IsHintOrInbred)
                        {
                            // A genotypes row and a read-inbred row are the same hint-or-inbred
                            // slot. If the configuration names the other form, the existing row is
                            // renamed to match it so that the value can be applied.
                            if (paramVM == null && file.Name.EqualsOrdinalIngnorCase("read-inbred"))
                            {
                                paramVM = stepVM.Parameters.FirstOrDefault(p => p.Name.EqualsOrdinalIngnorCase("genotypes"));
                                // If neither form of the row exists in this step, the entry is
                                // skipped.
                                if (paramVM == null)
                                    continue;

                                paramVM.Name = "read-inbred";
                            }
                            else if (paramVM == null && file.Name.EqualsOrdinalIngnorCase("genotypes"))
                            {
                                paramVM = stepVM.Parameters.FirstOrDefault(p => p.Name.EqualsOrdinalIngnorCase("read-inbred"));
                                if (paramVM == null)
                                    continue;

                                paramVM.Name = "genotypes";
                            }
                        }

                        // PreviousValue and Value receive the same value, so applied values do not
                        // count as changes.
                        if (paramVM != null)
                        {
                            paramVM.PreviousValue = file.FileName;
                            paramVM.Value = file.FileName;
                        }
                    }
                }

                // The owner is notified only for a non-null configuration. The null path above
                // only clears the rows.
                _analysisConfigChanged?.Invoke(config);
            }

            OnPropertyChanged(nameof(HasChanged));

            // No try/finally surrounds this method, so the flag is cleared only when the method
            // completes normally.
            _ignoreFileValueChanged = false;
        }

        /// <summary>
        /// Gets the current configuration from the steps.
        /// </summary>
        /// <param name="current">true if want to return current config else false</param>
        public IAnalysisConfiguration GetCurrentConfig(bool current = false)
        {

            // With current set, the selected configuration object itself is returned unchanged.
            // Its values are not rebuilt from the rows.
            if (current)
            {
                return CurrentConfiguration;
            }

            if (CurrentArrayType == null)
                return null;

            // Otherwise a fresh blank template for the array type is filled from the rows.
            var config = AnalysisConfiguration.CreateBlankAnalysisConfiguration(string.Empty, 
                CurrentArrayType.ArrayTypeName, CurrentArrayType.Path);

            if (config == null)
                return null;

            // Marking it as not default keeps IsConfigNameReserved from treating the result as
            // reserved.
            config.IsDefault = false;

            foreach (var step in config.Steps)
            {
                // Template steps without a matching row keep their blank values.
                var stepVM = Steps?.FirstOrDefault(s => step.Name.EqualsOrdinalIngnorCase(s.StepName));

                if (stepVM == null)
                    continue;

                foreach (var file in step.AnalysisFiles)
                {
                    var paramVM = stepVM.Parameters.FirstOrDefault(p => p.Name.EqualsOrdinalIngnorCase(file.Name));

                    // The template entry is renamed to whichever hint-or-inbred form the row
                    // currently has, with matching flags and a fixed file-dialog filter. This
                    // happens even when neither form is found.
                    if (paramVM == null && file.Name.EqualsOrdinalIngnorCase("read-inbred"))
                    {
                        paramVM = stepVM.Parameters.FirstOrDefault(p => p.Name.EqualsOrdinalIngnorCase("genotypes"));

                        file.Name = "genotypes";
                        file.IsHint = true;
                        file.IsInbred = false;
                        file.IsHintOrInbred = true;
                        file.Extensions = "All (*.txt,*.tsv)|*.txt;*.tsv|Text (*.txt)|*.txt|Tab Separated (*.tsv)|*.tsv";
                    }
                    else if (paramVM == null && file.Name.EqualsOrdinalIngnorCase("genotypes"))
                    {
                        paramVM = stepVM.Parameters.FirstOrDefault(p => p.Name.EqualsOrdinalIngnorCase("read-inbred"));

                        // This mirrors the branch above in the other direction: the template entry
                        // becomes read-inbred and is marked inbred rather than hint.
                        file.Name = "read-inbred";
                        file.IsHint = false;
                        file.IsInbred = true;
                        file.IsHintOrInbred = true;
                        file.Extensions = "All (*.txt,*.tsv)|*.txt;*.tsv|Text (*.txt)|*.txt|Tab Separated (*.tsv)|*.tsv";
                    }
                    else if (paramVM != null && file.Name.EqualsOrdinalIngnorCase("arg-file"))
                    {
                        if (!string.IsNullOrEmpty(paramVM?.ControlType) && paramVM.ControlType.Equals("list", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!string.IsNullOrEmpty(paramVM.Extensions))
                            {
                                var extensions = paramVM.Extensions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                var uniqueFiles = new HashSet<string>();

                                foreach (var pattern in extensions)
                                {
                                    var list = Directory.GetFiles(CurrentArrayType.Path, pattern);
                                    foreach (var path in list)
                                    {
                                        uniqueFiles.Add(path);
                                    }
                                }
                            }
                        }
                    }


                    if (paramVM != null)
                    {
                        // The row's value, which may be null, becomes the entry's file name.
                        // Entries with no row keep their template value.
                        file.FileName = paramVM.Value;
                    }
                }
            }

            return config;
        }

        /// <summary>
        /// Event handler for File Browse.
        /// </summary>
        /// <param name="file"></param>
        private void OnAnalysisFileBrowse(FileParameterVM file)
        {
            // Without a row or an array type there is no folder to start the dialog in.
            if (file == null || CurrentArrayType == null)
                return;

            // The posteriors output file is written rather than read, so it gets a save dialog
            // starting at the default output path. Every other row gets an open dialog starting in
            // the array type folder.
            if (file.Name.EqualsOrdinalIngnorCase("snp-posteriors-output-file"))
            {
                if (_dialogService.ShowSaveFileDialogWithFilter(file.Description, file.Extensions, _configService.DefaultOutputPath, out string fileName))
                {
                    // The value changes only when the dialog is confirmed, and that change reaches
                    // OnAnalysisFileValueChanged through the row.
                    file.Value = fileName;
                }
            }
            else
            {
                if (_dialogService.ShowSelectFileDialog(file.Description,
                    file.Extensions, out string filePath, CurrentArrayType.Path))
                {
                    file.Value = filePath;
                }
            }
        }

        /// <summary>
        /// Event handler for analysis file value changes.
        /// </summary>
        /// <param name="file"></param>
        private void OnAnalysisFileValueChanged(FileParameterVM file)
        {
            // Ignored while ApplyConfiguration or Restore write values. Without an array type
            // there is no folder in which to resolve names.
            if (file == null || CurrentArrayType == null || _ignoreFileValueChanged)
                return;

            // Only an arg-file change has follow-on effects on other rows. Every change still ends
            // by refreshing HasChanged.
            if (file.Name.EqualsOrdinalIngnorCase("arg-file"))
            {
                // First expects a step whose name matches the row's StepType, ignoring case, and
                // throws if there is none.
                var step = Steps.First(s => s.StepName.Equals(file.StepType, StringComparison.OrdinalIgnoreCase));

                // Clearing the arg-file leaves the other rows as they are.
                if (!string.IsNullOrWhiteSpace(file.Value))
                {
                    // The chosen name is first looked up among the library's analysis XMLs for the
                    // row's extensions and this step type, matching on file name.
                    var argFile = _libraryService.GetAnalysisXMLs(CurrentArrayType, file.Extensions,
                        file.StepType).FirstOrDefault(a => Path.GetFileName(a.FilePath).EqualsOrdinalIngnorCase(file.Value));

                    if (argFile == null)
                    {
                        // If the library has no match, the name is read as a file in the array
                        // type folder. A file that fails to read, or that names another array
                        // type, is treated as not found.
                        if (APTAnalysisXML.TryRead(Path.Combine(CurrentArrayType.Path, file.Value), out argFile) == false)
                        {
                            argFile = null;
                        }
                        else
                        {
                            if (!CurrentArrayType.ArrayTypeName.EqualsOrdinalIngnorCase(argFile.ArrayType))
                            {
                                argFile = null;
                            }
                        }
                    }

                    if (argFile == null)
                    {
                        // An unreadable file is reported, and the rows are left unchanged.
                        _dialogService.ShowMessage($"An error occurred while reading {file.Value}");
                    }
                    else
                    {
                        var ps2snpFile = step.Parameters.FirstOrDefault(p => p.Name.EqualsOrdinalIngnorCase("ps2snp-file"));
                        if (ps2snpFile != null)
                        {
                            // The map file name is built from the chip type. For example, chip
                            // type "X" gives "X.ps2snp_map.ps" in the array type folder. The row
                            // is set only if that file exists, and only its bare name is stored.
                            var path = Path.Combine(CurrentArrayType.Path, string.Concat(argFile.ChipType, ".", "ps2snp_map.ps"));
                            if (File.Exists(path))
                            {
                                ps2snpFile.Value = Path.GetFileName(path);
                            }
                        }

                        var snpPriorsInputFile = step.Parameters.FirstOrDefault(p => p.Name.EqualsOrdinalIngnorCase("snp-priors-input-file"));
                        if (snpPriorsInputFile != null)
                        {
                            // Priors and probeset values chosen for the earlier arg-file are
                            // cleared.
                            snpPriorsInputFile.Value = null;
                        }

                        var probesetIds = step.Parameters.FirstOrDefault(p => p.Name.EqualsOrdinalIngnorCase("probeset-ids"));
                        if (probesetIds != null)
                        {
                            probesetIds.Value = null;
                        }

                        /// FileParameter for reference-file fetch all *.cn_models files from this array type by default.
                        foreach (var parameter in argFile.Parameters)
                        {
                            // Each name/value pair from the arg-file sets the row of that name in
                            // the same step. Names with no row are ignored.
                            var paramVM = step.Parameters.FirstOrDefault(p => p.Name.EqualsOrdinalIngnorCase(parameter.Item1));

                            if (paramVM != null)
                            {
                                // The reference-file row keeps its own value, because its list
                                // holds full paths of the array type's model files.
                                if (!paramVM.Name.Equals("reference-file", StringComparison.OrdinalIgnoreCase))
                                {
                                    paramVM.Value = parameter.Item2;
                                }
                            }
                        }
                    }
                }
            }

            // Raised for every handled change, including ones that skipped the arg-file logic.
            OnPropertyChanged(nameof(HasChanged));
        }

        /// <summary>
        /// Gets the parameter based on the given step and parameterName.
        /// </summary>
        public FileParameterVM GetParameter(string stepName, string paramName)
        {
            // Only steps with the given name, ignoring case, are searched. The first matching
            // parameter is returned, or null if none matches.
            return Steps.Where(step => step.StepName.Equals(stepName, StringComparison.OrdinalIgnoreCase))
                .SelectMany(step => step.Parameters, (step, p) => p)
                .FirstOrDefault(p => p.Name.Equals(paramName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Restors parameters to their previous values.
        /// </summary>
        private void Restore()
        {
            if (CurrentArrayType == null)
                return;

            // Restoring writes many values, so the value-changed handler is muted and an arg-file
            // restore does not cascade.
            _ignoreFileValueChanged = true;
            foreach (var step in Steps)
            {
                foreach (var param in step.Parameters)
                {
                    // Every row in every step is restored, hidden or not.
                    param.Value = param.PreviousValue;
                }
            }

            _ignoreFileValueChanged = false;
        }

        /// <summary>
        /// Saves parameters.
        /// </summary>
        /// <param name="saveAs">true if wants to show the save as dialog else false</param>
        public void Save(bool saveAs)
        {
            try
            {
                // Set before the early returns so that the finally block clears it on every exit,
                // including the recursive Save below.
                _ignoreCurrentConfigurationChanged = true;

                if (CurrentArrayType == null)
                    return;

                // Rows in visible steps must pass Verify before any dialog or file write.
                if (!Verify(out string message))
                {
                    _dialogService.ShowMessage(message);
                    return;
                }

                /// Save As
                if (saveAs)
                {
                    // Default and suitcase names are passed to the name dialog separately from the
                    // user's own names.
                    var currentConfigs = Configurations
                        .Where(c => c.Item2 != null && !IsConfigNameReserved(c.Item2));

                    var reservedConfigs = Configurations
                        .Where(c => c.Item2 != null && IsConfigNameReserved(c.Item2));

                    var configurationNames = currentConfigs.Select(s => s.Item2.Name).ToList();
                    var reservedConfigurationNames = reservedConfigs.Select(c => c.Item2.Name).ToList();

                    // The current name is offered as the starting value only when it is not
                    // reserved.
                    var currentConfigName = CurrentConfiguration != null && !IsConfigNameReserved(CurrentConfiguration) ?
                        CurrentConfiguration.Name : null;

                    var nameInputDialog = new FileNameInputDialog(configurationNames, reservedConfigurationNames, currentConfigName);
                    if (!_dialogService.ShowDialog("Save Analysis Configuration", nameInputDialog))
                    {
                        return;
                    }

                    var fileName = nameInputDialog.FileName;
                    // The file goes in the profile's configuration folder. For example, the name
                    // "MyRun" becomes MyRun.analysis_settings in that folder.
                    var filePath = Path.Combine(_configService.GetProfileAnalysisConfigsDir(), fileName + ".analysis_settings");

                    // An existing file is overwritten only after the user answers Yes.
                    if (File.Exists(filePath))
                    {
                        if (!_dialogService.ShowMessage(
                            string.Format("The analysis configuration \"{0}\" already exists. Do you want to override?",
                            fileName),
                            "Save Analysis Configuration",
                            DialogButtons.YesNo))
                        {
                            return;
                        }
                    }

                    // This returns the selected configuration object, so the clone below holds the
                    // values that object carries.
                    var config = GetCurrentConfig(true);
                    // The clone becomes the new file's configuration, while the source entry stays
                    // a separate object.
                    var newConfig = config.Clone();
                    AnalysisConfiguration tempConfig;

                    // A source with no readable file of its own keeps its entry as it is. First
                    // throws when no entry has this name; the catch below reports it as a save error.
                    if (AnalysisConfiguration.TryRead(config.ConfigPath, out tempConfig))
                        Configurations.First(f => f.Item1.EqualsOrdinalIngnorCase(config.Name)).Item2 = tempConfig;
                    // The clone takes the new path. OnSave then replaces its name with the file
                    // name.
                    newConfig.ConfigPath = filePath;
                    newConfig.Name = CurrentConfiguration?.Name;

                    // OnSave writes the file, lists the clone if no entry has its name and path,
                    // and selects it.
                    OnSave(newConfig, filePath);
                    // Stores the file path, which Reload compares against ConfigPath.
                    _configService.SetCurrentProfileSetting("last.analysis.config.file", filePath,
                        CurrentArrayType.PackageName);

                    // Save As ends here. The rows' PreviousValue were updated by OnSave for
                    // visible steps only.
                    return;
                }

                /// Save
                if (string.IsNullOrWhiteSpace(CurrentConfiguration?.ConfigPath) ||
                    IsConfigNameReserved(CurrentConfiguration))
                {
                    // A configuration with no path, or a default or suitcase one, cannot be
                    // overwritten, so Save falls through to Save As.
                    Save(saveAs: true);
                }
                else
                {
                    // The selected configuration is rewritten in place at its existing path.
                    var path = CurrentConfiguration.ConfigPath;
                    var config = GetCurrentConfig(true);
                    config.ConfigPath = path;
                    config.Name = CurrentConfiguration.Name;

                    // Because this is the same object, OnSave renames it from its file name and
                    // then finds and selects the entry with that name and path.
                    OnSave(config, path);

                    SelectedTuple.Item2 = config;

                    // After an in-place save, every row in every step counts as saved, including
                    // rows in hidden steps.
                    foreach (var step in Steps)
                    {
                        foreach (var param in step.Parameters)
                        {
                            param.PreviousValue = param.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the First lookup in Save As, is reported in a message
                // instead of being thrown.
                _dialogService.ShowMessage($"An error occurred while saving configuration:\n{ex.Message}");
            }
            finally
            {
                _ignoreCurrentConfigurationChanged = false;
            }
        }

        /// <summary>
        /// Loads suitcase analysis configuration with the config profiles and sets the selected tuple.
        /// </summary>
        public void LoadSuitcaseConfig()
        {
            // Without a suitcase input the list is left as it is, including any suitcase entry
            // already in it.
            if (InputSuitcase == null)
                return;

            // Any earlier suitcase entry is removed first, so at most one exists.
            UnloadSuitcaseConfig();

            // A suitcase that holds no configuration leaves the entry removed.
            var config = InputSuitcase.GetAnalysisConfiguration();

            if (config == null)
                return;

            // Renaming the returned object marks it as reserved for IsConfigNameReserved and for
            // the setter's suitcase branch.
            config.Name = SUITCASE_CONFIG_NAME;
            Configurations.Add(new Pair<string, IAnalysisConfiguration>(config.Name, config));
            // The suitcase entry is last in the list. Selecting it runs the setter's suitcase
            // branch, which rebuilds the rows even while changes are suppressed.
            SelectedTuple = Configurations.LastOrDefault();
            // Raised again after selection, even though the setter already raised both names.
            OnPropertyChanged(nameof(CurrentConfiguration), nameof(SelectedTuple));
        }

        /// <summary>
        /// Unloads suitcase analysis configuration form the existing analysis configurations.
        /// </summary>
        public void UnloadSuitcaseConfig()
        {
            /// If last analysis configuration is suitcase remove it.
            var prevConfig = Configurations.FirstOrDefault(p => p.Item2 != null && 
                                        p.Item2.Name.EqualsOrdinalIngnorCase(SUITCASE_CONFIG_NAME));

            // With no suitcase entry there is nothing to remove, and the selection is kept.
            if (prevConfig == null)
                return;

            // Checked before removal, because afterwards the entry can no longer be compared
            // against the list.
            var reset = SelectedTuple == prevConfig;
            Configurations.Remove(prevConfig);

            if (reset)
            {
                // The selection moves to the first remaining entry, or to null for an empty list,
                // and the setter rebuilds the rows.
                SelectedTuple = Configurations.FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the configuration is a default or suitcase configuration.
        /// </summary>
        /// <param name="config">The configuration to check</param>
        private bool IsConfigNameReserved(IAnalysisConfiguration config)
        {
            // Defaults and the suitcase entry cannot be overwritten by Save. Unlike the lookups
            // elsewhere, this name comparison is case-sensitive. The config must not be null.
            return config.IsDefault ||
                config.Name.Equals(SUITCASE_CONFIG_NAME);
        }

        /// <summary>
        /// Event handler for Save
        /// </summary>
        /// <param name="config"></param>
        /// <param name="filePath"></param>
        private void OnSave(IAnalysisConfiguration config, string filePath)
        {
            // The name always comes from the file name. For example, ".../MyRun.analysis_settings"
            // becomes "MyRun".
            config.Name = Path.GetFileNameWithoutExtension(filePath);
            // Only rows in visible steps are marked as saved. Rows in hidden steps keep their old
            // PreviousValue.
            foreach (var step in Steps.FindAll(s => s.IsVisible))
            {
                foreach (var file in step.Parameters.FindAll(f => f.Value != f.PreviousValue))
                {
                    file.PreviousValue = file.Value;
                }
            }

            /// Save
            AnalysisConfiguration.SaveConfiguration(config as AnalysisConfiguration, filePath, CurrentArrayType.Path);

            // A config name plus path that is already listed is not added twice. The listed pair
            // takes the saved config and is selected.
            var pair = Configurations.FirstOrDefault(i => i.Item1.EqualsOrdinalIngnorCase(config.Name) &&
                                     i.Item2.ConfigPath.EqualsOrdinalIngnorCase(config.ConfigPath));
            // If no entry has this name and path, the saved configuration is added as a new entry.
            if (pair == null)
            {
                pair = new Pair<string, IAnalysisConfiguration>(config.Name, config);
                Configurations.Add(pair);
            }

            // An existing entry takes the saved object, and selecting it rebuilds the rows unless
            // Save has suppressed that.
            pair.Item2 = config;
            SelectedTuple = pair;
        }

        /// <summary>
        /// Called when WorkflowMode has been changed.
        /// </summary>
        protected override void OnWorkflowModeChanged()
        {
            // Visibility depends on the workflow, so it is recomputed after the base class handles
            // the change.
            base.OnWorkflowModeChanged();
            ShowOrHideSteps();
        }

        /// <summary>
        /// Verifys parameteres for the current steps based on the validation values.
        /// </summary>
        /// <param name="message">Outputs the message</param>
        public bool Verify(out string message)
        {
            // Without an array type nothing can be saved, and the message says so.
            if (CurrentArrayType == null)
            {
                message = "Array type is not set.";
                return false;
            }

            // Hidden steps are never checked, so their rows may stay empty.
            foreach (var step in Steps)
            {
                if (!step.IsVisible)
                    continue;

                foreach (var file in step.Parameters)
                {
                    // Only an empty or null value fails here, so a value of spaces passes this
                    // check and is caught below.
                    if (file.Required && string.IsNullOrEmpty(file.Value))
                    {
                        message = $"A parameter value is required for '{file.Description}'.";
                        return false;
                    }

                    // The checks below apply only to blank values, including whitespace-only ones.
                    if (string.IsNullOrWhiteSpace(file.Value))
                    {
                        // A checked row that reports an error fails with the row's own message.
                        if (file.IsChecked && file.HasError)
                        {
                            message = file.Message;
                            return false;
                        }

                        // An arg-file or priors input is demanded even when the row is not marked
                        // Required.
                        if (file.Name.EqualsOrdinalIngnorCase("arg-file") ||
                            file.Name.EqualsOrdinalIngnorCase("snp-priors-input-file"))
                        {
                            message = $"Please select {file.Description} for {step.StepDisplayName}.";
                            return false;
                        }
                    }
                }
            }

            // A null message with true means every visible row passed.
            message = null;
            return true;
        }

        /// <summary>
        /// Saves default values for visible analysis steps
        /// </summary>
        public void SaveProfileSettings()
        {
            // Legacy scheme, when no step has workflow keys: only the five known step types get a
            // stored expanded flag. Any other step's state is not saved in this branch.
            if (!Steps.Any(w => w.WorkflowKeys != null))
            {
                // The legacy scheme stores the expanded flag only for the five known step types,
                // with keys built from each type's attribute name.
                foreach (var step in Steps)
                {
                    if (step.StepName.Equals(
                            EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.AffySummarisation).Name,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        SetProfileSetting($"analysis.{EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.AffySummarisation).Name}.expanded",
                           step.IsExpanded.ToString());
                    }
                    else if (step.StepName.Equals(EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.SnpPosteriors).Name,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        SetProfileSetting($"analysis.{EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.SnpPosteriors).Name}.expanded",
                            step.IsExpanded.ToString());
                    }
                    else if (step.StepName.Equals(EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.SnpSummarisation).Name,
                        StringComparison.OrdinalIgnoreCase))
                    {
                        SetProfileSetting($"analysis.{EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.SnpSummarisation).Name}.expanded",
                            step.IsExpanded.ToString());
                    }
                    else if (step.StepName.Equals(EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.SnpFilter).Name,
                        StringComparison.OrdinalIgnoreCase))
                    {
                        SetProfileSetting($"analysis.{EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.SnpFilter).Name}.expanded",
                            step.IsExpanded.ToString());
                    }
                    else if (step.StepName.Equals(EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.CnProcessing).Name,
                       StringComparison.OrdinalIgnoreCase))
                    {
                        SetProfileSetting($"analysis.{EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.CnProcessing).Name}.expanded",
                           step.IsExpanded.ToString());
                    }
                }
            }
            else
            {
                /// If there are generic workflowkeys specified in the config file, 
                /// use the step.Name-based keys to store the expanded state of the steps.
                foreach (var step in Steps)
                {
                    // In the step-name scheme every step's state is stored, whether the step is
                    // shown or hidden.
                    SetProfileSetting($"analysis.{step.StepName}.expanded", step.IsExpanded.ToString());
                }
            }

            // Stores the config path, which Reload compares against ConfigPath.
            var configPath = CurrentConfiguration?.ConfigPath;
            // Unlike the expanded flags, this setting is stored per package name, so
            // CurrentArrayType must not be null. A null selection stores a null path.
            _configService.SetCurrentProfileSetting("last.analysis.config.file", configPath,
                CurrentArrayType.PackageName);
        }

        /// <summary>
        /// Sets a setting in the current profile settings.
        /// </summary>
        /// <param name="key">The name of the setting.</param>
        /// <param name="value">The value of the setting.</param>
        private void SetProfileSetting(string key, string value)
        {
            // Called without a package name, so expanded flags are shared across array types in
            // the profile.
            _configService.SetCurrentProfileSetting(key, value);
        }

        private bool GetProfileBool(string key)
        {
            // A missing setting reads as false, and so does a stored "false" in any letter case.
            return GetProfileSettingBoolean(_configService.GetCurrentProfileSetting(key));
        }

        private HashSet<string> GetAnalysisExpnaded()
        {
            // Collects every profile key of the form analysis.<name>.expanded whose value is true.
            // Because of short-circuiting, bool.Parse runs only on matching keys, and it throws if
            // such a value is not true or false.
            var keys = _configService.GetConfiguration()
                  .Where(ex => ex.Key.StartsWith("analysis.") && ex.Key.EndsWith(".expanded") && bool.Parse(ex.Value))
                  .Select(val => val.Key).ToList();

            return new HashSet<string>(keys);
        }

        /// <summary>
        /// Set the profile-based settings the analysis-expanded parameters
        /// </summary>
        private void LoadProfileBasedSettingsForAnalysisExpandedParamters()
        {
            // The set is read even when the legacy branch below is taken, and that branch does not
            // use it.
            var expandedValues = GetAnalysisExpnaded();

            // The branch must match the one SaveProfileSettings takes, or expanded state is
            // written under one key scheme and read under the other: any step with keys picks the
            // step-name scheme.
            if (Steps.Any(source => source.WorkflowKeys != null))
            {
                /// If there are generic workflowkeys specified in the config file, 
                /// use the step.Name-based keys to read the expanded state of the steps.
                foreach (var stepVM in Steps)
                {
                    // A step whose key is absent, or stored false, is collapsed.
                    stepVM.IsExpanded = expandedValues.Contains($"analysis.{stepVM.StepName}.expanded");
                }
            }
            else
            {
                // Legacy steps other than the five known types keep their current expanded state.
                foreach (var stepVM in Steps)
                {
                    if (stepVM.StepName.Equals(EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.AffySummarisation).Name,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        // Each known type reads its own key, so this matches what
                        // SaveProfileSettings writes in the same scheme.
                        stepVM.IsExpanded = GetProfileBool($"analysis.{EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.AffySummarisation).Name}.expanded");
                    }
                    else if (stepVM.StepName.Equals(EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.SnpPosteriors).Name,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        stepVM.IsExpanded = GetProfileBool($"analysis.{EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.SnpPosteriors).Name}.expanded");
                    }
                    else if (stepVM.StepName.Equals(EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.SnpSummarisation).Name,
                        StringComparison.OrdinalIgnoreCase))
                    {
                        stepVM.IsExpanded = GetProfileBool($"analysis.{EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.SnpSummarisation).Name}.expanded");
                    }
                    else if (stepVM.StepName.Equals(EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.SnpFilter).Name,
                        StringComparison.OrdinalIgnoreCase))
                    {
                        stepVM.IsExpanded = GetProfileBool($"analysis.{EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.SnpFilter).Name}.expanded");
                    }
                    else if (stepVM.StepName.Equals(EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.CnProcessing).Name,
                       StringComparison.OrdinalIgnoreCase))
                    {
                        stepVM.IsExpanded = GetProfileBool($"analysis.{EnumExtensions.GetAttribute<StepTypeAttribute>(StepEnum.CnProcessing).Name}.expanded");
                    }
                }
            }
        }


        /// <summary>
        /// Gets whether a profile-based setting value is true or false
        /// </summary>
        private bool GetProfileSettingBoolean(string value)
        {
            // Any non-null value other than "FALSE", compared after upper-casing, counts as true.
            // For example, "yes" and "True" give true, while "false" and null give false.
            return value != null &&
                   value.ToUpper() != "FALSE";
        }
    }
}
