/*
 * View model for the threshold settings panel. It lists the threshold configurations that fit the
 * current array type, category and workflow mode, turns the selected one into step view models
 * with typed parameter editors, and writes edits back to disk. Reload fills
 * ThresholdConfigurations, appends any suitcase configuration, then picks the last-used or default
 * entry. Setting CurrentThreshold rebuilds Steps through LoadThresholdConfig, which ends by
 * calling ShowOrHideSteps to set step visibility. The profile key "last.threshold.config.file",
 * stored per package name, links Reload, OnWorkflowModeChanged, Save and the expanded-state
 * methods. The constructor calls Reload, so the base services and array type must already be
 * usable.
 */
using AGATHA_Library;
using AGATHA_Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;


namespace AGATHA_AnalysisSetup
{
    public class ThresholdSettingsVM : SettingsPanelVM
    {
        /// <summary>
        /// Starts as an empty list so that Steps is never null before a configuration loads.
        /// </summary>
        private List<StepVM<ThresholdBaseVm>> _steps = new List<StepVM<ThresholdBaseVm>>(0);
        public ICommand RestoreCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand SaveAsCommand { get; private set; }

        public List<StepVM<ThresholdBaseVm>> Steps
        {
            get
            {
                return _steps;
            }
            private set
            {
                _steps = value;
                OnPropertyChanged(nameof(Steps));
            }
        }

        public ObservableCollection<ThresholdConfiguration> ThresholdConfigurations { get; private set; }

        /// <summary>
        /// When true, Reload runs even without an array type property and stops after the suitcase
        /// configuration is added. The stored last-used selection is skipped.
        /// </summary>
        public bool IsReanalyze { get; set; }

        private ThresholdConfiguration _currentThreshold;
        public ThresholdConfiguration CurrentThreshold
        {
            get
            {
                return _currentThreshold;
            }
            set
            {
                _currentThreshold = value;
                OnPropertyChanged(nameof(CurrentThreshold));
                // The steps are rebuilt on every assignment, even when the same object is assigned
                // again. Assigning null empties Steps.
                LoadThresholdConfig(_currentThreshold);
            }
        }

        public bool Initializing { get; set; }

        /// <summary>
        /// Holds the ViewProperty wrapper itself, not its value, so Reload and Save can check and
        /// read .Property at the time they run.
        /// </summary>
        private readonly ViewProperty<IArrayType> _currentArrayType;

        public ThresholdSettingsVM(IDialogService dialogService, IConfigurationService configService, ILibraryService libraryService, ViewProperty<IArrayType> arrayType, ViewProperty<WorkflowMode> workflowMode, ViewProperty<IAnalysisResult> inputSuitcase, bool isReanalyze)
            : base(dialogService, configService, libraryService, arrayType, workflowMode, inputSuitcase)
        {
            Initializing = true;
            IsReanalyze = isReanalyze;
            _currentArrayType = arrayType;
            RestoreCommand = new GenericCommand(Restore, true);
            SaveCommand = new GenericCommand(() => Save(false), true);
            SaveAsCommand = new GenericCommand(() => Save(true), true);
            ThresholdConfigurations = new ObservableCollection<ThresholdConfiguration>();
            // Reload throws if the array type cannot be found in the library, and that exception
            // leaves the constructor.
            Reload();
        }

        public void LoadThresholdConfig(ThresholdConfiguration thresholdConfig)
        {
            if (thresholdConfig == null)
            {
                // A fresh empty list replaces the old one, so bound views see no steps rather than
                // stale ones.
                Steps = new List<StepVM<ThresholdBaseVm>>(0);
                return;
            }
            var tempSteps = new List<StepVM<ThresholdBaseVm>>(thresholdConfig.Categories.Count);

            foreach (ThresholdStep thresholdStep in thresholdConfig.Categories)
            {
                // Copying WorkflowKeys into a HashSet removes duplicate keys. A null key list is
                // kept as null, which ShowOrHideSteps treats as a legacy step.
                var step = new StepVM<ThresholdBaseVm>(thresholdStep.Name, thresholdStep.Display, true, thresholdStep.WorkflowKeys == null ? null : new HashSet<string>(thresholdStep.WorkflowKeys));
                foreach (Threshold threshold in thresholdStep.Thresholds)
                {
                    // The editor type is chosen by DataType, compared case-insensitively. A
                    // threshold whose DataType matches none of the branches gets no editor, but
                    // its step is still added.
                    if (threshold.DataType.Equals("float", StringComparison.OrdinalIgnoreCase))
                        step.Parameters.Add(new FloatThresholdVm(threshold, OnThresholdValueChanged));
                    else if (threshold.DataType.Equals("list-single", StringComparison.OrdinalIgnoreCase) || threshold.DataType.Equals("list-multi", StringComparison.OrdinalIgnoreCase))
                        step.Parameters.Add(new ListThresholdVm(threshold, OnThresholdValueChanged));
                    else if (threshold.DataType.Equals("list-all", StringComparison.OrdinalIgnoreCase))
                        step.Parameters.Add(new ListAllThresholdVm(threshold, OnThresholdValueChanged, _dialogService));
                    else if (threshold.DataType.Equals("check-list", StringComparison.OrdinalIgnoreCase))
                        step.Parameters.Add(new CheckListThresholdVm(_dialogService, threshold, OnThresholdValueChanged));
                }
                tempSteps.Add(step);
            }
            Steps = tempSteps;

            ShowOrHideSteps();
        }

        private void OnThresholdValueChanged(ThresholdBaseVm threshold)
        {
        }

        public void ShowOrHideSteps()
        {
            if (WorkflowMode.Property == null)
                return;

            // If any step lacks workflow keys, the whole configuration is handled as legacy.
            // Visibility then comes from the legacy workflow type mapped onto the four
            // IdCn/IdPt/IdCnCn/IdCnPt step names. Example: V3GenomicPTWorkflow shows IdPt and
            // IdCnPt and hides IdCn, IdCnCn and every other step.
            if (Steps.Any(ss => ss.WorkflowKeys == null) == true)
            {
                var showIdCn = false;
                var showIdPt = false;
                var showIdCnCn = false;
                var showIdCnPt = false;
                if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.V1GenomicCNWorkflow) == true)
                {
                    showIdCn = true;
                    showIdPt = true;
                    showIdCnPt = true;
                }
                else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.V3GenomicPTWorkflow) == true)
                {
                    showIdPt = true;
                    showIdCnPt = true;
                }
                else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.V1CytogenomicCNWorkflow) == true)
                {
                    showIdCn = true;
                }
                else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.V2CytogenomicCNWorkflow) == true)
                {
                    showIdPt = true;
                    showIdCnCn = true;
                }
                else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.V2CytogenomicPTWorkflow) == true)
                {
                    showIdCnCn = true;
                }
                else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.V3MethylationWorkflow) == true)
                {
                    showIdCnPt = true;
                }
                else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.V3CytoCNVWorkflow) == true)
                {
                    // Returning here leaves every step's current visibility as it was.
                    return; //do nothing, should ignore this.
                }
                else
                {
                    var message = "A legacy threshold settings file is being used with an updated analysis settings configuration. Please use an updated thresholds file.\nThresholds will be reset to either blank or if a known valid file last used exists, will be reloaded.\nIf the file you are attempting to use is a saved threshold file, please selected the appropriate (default) threshold file, make your changes and save it, then proceed.";
                    _dialogService.ShowMessage(message, "Updated Thresholds Required", DialogButtons.OK);
                    // Clearing the selection runs LoadThresholdConfig(null), which swaps Steps for
                    // an empty list. The loop below therefore has nothing to visit.
                    CurrentThreshold = null;
                }

                foreach (var stepVm in Steps)
                {
                    if (stepVm.StepName.Equals(StepEnum.IdCn.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        stepVm.IsVisible = showIdCn;
                    else if (stepVm.StepName.Equals(StepEnum.IdPt.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        stepVm.IsVisible = showIdPt;
                    else if (stepVm.StepName.Equals(StepEnum.IdCnCn.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        stepVm.IsVisible = showIdCnCn;
                    else if (stepVm.StepName.Equals(StepEnum.IdCnPt.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        stepVm.IsVisible = showIdCnPt;
                    else
                        stepVm.IsVisible = false;
                }
            }
            else
            {
                foreach (var stepVm in Steps)
                {
                    if (stepVm.WorkflowKeys == null)
                    {
                        stepVm.IsVisible = false;
                    }
                    else
                    {
                        // A keyed step is visible when any of its keys equals the current
                        // WorkflowName, ignoring case. Example: keys {"A","B"} with workflow "b"
                        // make the step visible.
                        stepVm.IsVisible = WorkflowMode != null && stepVm.WorkflowKeys.Any(wfk => wfk.Equals(WorkflowMode?.Property.WorkflowName, StringComparison.OrdinalIgnoreCase) == true);
                    }
                }
            }
        }

        /// <summary>
        /// Raised when <see cref="WorkflowMode"/> property changed.
        /// </summary>
        protected override void OnWorkflowModeChanged()
        {
            base.OnWorkflowModeChanged();
            // Only the first workflow mode change while Initializing restores the last-used
            // configuration. Later changes only refresh visibility.
            if (Initializing)
            {
                if (ThresholdConfigurations.Count == 0 && CurrentArrayType != null)
                {
                    Reload();
                }
                // With no configurations, the method returns before Initializing is cleared or
                // visibility is updated. A later workflow change will try the restore again.
                if (ThresholdConfigurations.Count == 0)
                    return;
                var lastThrreshold = _configService.GetCurrentProfileSetting("last.threshold.config.file", CurrentArrayType.PackageName);
                if (string.IsNullOrEmpty(lastThrreshold) == false)
                {
                    // Matches on ConfigPath ignoring case. No match sets CurrentThreshold to null,
                    // which empties Steps.
                    CurrentThreshold = ThresholdConfigurations.FirstOrDefault(w => w.ConfigPath.Equals(lastThrreshold, StringComparison.OrdinalIgnoreCase) == true);
                    OnPropertyChanged(nameof(CurrentThreshold));
                }
                // Cleared only after a restore attempt, so later workflow changes keep the user's
                // selection.
                Initializing = false;
            }
            ShowOrHideSteps();
        }

        protected override void OnArrayTypeChanged()
        {
            base.OnArrayTypeChanged();
            // Changing the array type rebuilds the list and selection from scratch. It can throw
            // if the new array is missing from the library.
            Reload();
        }

        public void Reload()
        {
            ResourcesUtils.ClearObservableCollection(ThresholdConfigurations);

            // Outside reanalysis, an array type is required. Without one the list stays empty and
            // no selection is made.
            if (!IsReanalyze && _currentArrayType.Property == null)
            {
                ResourcesUtils.ClearObservableCollection(ThresholdConfigurations);
                return;
            }

            // Throws when there is no array type or the library service returns no path for its
            // name. Callers such as the constructor and OnArrayTypeChanged do not catch this.
            if (CurrentArrayType == null || string.IsNullOrEmpty(_libraryService.GetPathByName(CurrentArrayType?.ArrayTypeName)) == true)
            {
                throw new Exception("Array not found in current library folder. Please resolve and try again.");
            }

            var configs = _configService.GetAllThresholdConfigs(CurrentArrayType.PackageName);
            foreach (var thresholdConfig in configs)
            {
                // The filter works as follows. When both categories are blank, workflow-key style
                // must match: a keyed workflow accepts configurations with any keyed step, and a
                // non-keyed workflow accepts those with any unkeyed step. When both categories are
                // set, they must be equal ignoring case. A configuration whose category is blank
                // on only one side is excluded. If WorkflowMode.Property is null, no
                // blank-category configuration is added.
                if (string.IsNullOrWhiteSpace(ArrayCategory) == true && string.IsNullOrWhiteSpace(thresholdConfig.AnalysisCategory) == true)
                {
                    if (WorkflowMode?.Property != null && WorkflowMode.Property.HasWorkflowKeys == true)
                    {
                        if (thresholdConfig.Categories.Any(s => s.WorkflowKeys != null) == true)
                        {
                            ThresholdConfigurations.Add(thresholdConfig);
                            continue;
                        }
                    }
                    if (WorkflowMode != null && WorkflowMode.Property != null && WorkflowMode.Property.HasWorkflowKeys == false)
                    {
                        if (thresholdConfig.Categories.Any(s => s.WorkflowKeys == null) == true)
                        {
                            ThresholdConfigurations.Add(thresholdConfig);
                        }
                    }
                }
                else if (string.IsNullOrWhiteSpace(ArrayCategory) == false && string.IsNullOrWhiteSpace(thresholdConfig.AnalysisCategory) == false)
                {
                    if (ArrayCategory.Equals(thresholdConfig.AnalysisCategory, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        ThresholdConfigurations.Add(thresholdConfig);
                    }
                }
            }
            // Any suitcase configuration is appended last and becomes the current one. In
            // reanalysis the method stops here, leaving that selection in place.
            LoadSuitcaseConfig();
            if (IsReanalyze == true)
            {
                return;
            }

            string lastUsedThreshold = string.Empty;
            if (_currentArrayType?.Property != null)
            {
                lastUsedThreshold = _configService.GetCurrentProfileSetting("last.threshold.config.file", _currentArrayType.Property.PackageName);
            }
            ThresholdConfiguration currentThreshold = null;
            if (!string.IsNullOrEmpty(lastUsedThreshold))
            {
                currentThreshold = ThresholdConfigurations.FirstOrDefault(t => t.ConfigPath.Equals(lastUsedThreshold, StringComparison.OrdinalIgnoreCase) == true);
                if (currentThreshold == null)
                {
                    // Fallback when the stored path is no longer listed. It picks a default
                    // configuration stored in the array type's own folder, but only if exactly one
                    // exists. Zero or several matches leave no selection.
                    var defaultOptions = ThresholdConfigurations.Where(t => System.IO.Path.GetDirectoryName(t.ConfigPath).Equals(_currentArrayType.Property.Path, StringComparison.OrdinalIgnoreCase) && t.IsDefault == true).ToArray();
                    if (defaultOptions.Length == 1)
                    {
                        currentThreshold = defaultOptions.ElementAt(0);
                    }
                    if (currentThreshold == null)
                    {
                        CurrentThreshold = null;
                    }
                }
                if (currentThreshold == null && InputSuitcase != null)
                {
                    var thresholdConfig = InputSuitcase.GetThresholdConfiguration();
                    if (thresholdConfig != null)
                    {
                        if (thresholdConfig.Version.Equals("0.0.2", StringComparison.OrdinalIgnoreCase) == true)
                        {
                            return;
                        }
                    }
                }
            }
            CurrentThreshold = currentThreshold;
        }

        private void Restore()
        {
            if (CurrentThreshold == null)
                return;
            foreach (var step in Steps)
            {
                foreach (var param in step.Parameters)
                {
                    // Resets every parameter in every step, visible or not, to the value it had
                    // when loaded or last saved.
                    param.CurrentValue = param.OriginalValue;
                }
            }
        }

        public ThresholdConfiguration GetCurrentConfig()
        {
            if (CurrentThreshold == null)
                return null;
            // IsDefault is always false on the copy. A saved copy is then not reserved, so a plain
            // Save on it overwrites the file instead of forcing Save As.
            var thresholdConfig = new ThresholdConfiguration
            {
                AnalysisCategory = CurrentThreshold.AnalysisCategory,
                ConfigPath = CurrentThreshold.ConfigPath,
                Name = CurrentThreshold.Name,
                Version = CurrentThreshold.Version,
                IsDefault = false
            };
            foreach (var step in Steps)
            {
                var thresholdStep = new ThresholdStep
                {
                    Name = step.StepName,
                    Display = step.StepDisplayName,
                    WorkflowKeys = step.WorkflowKeys == null ? null : new List<string>(step.WorkflowKeys)
                };
                foreach (var thresholdVm in step.Parameters)
                {
                    // Each parameter view model turns its current state back into a Threshold
                    // through GetThreshold.
                    thresholdStep.Thresholds.Add(thresholdVm.GetThreshold());
                }
                thresholdConfig.Categories.Add(thresholdStep);
            }
            // Configurations of version "0.0.2" produce null instead of a configuration.
            if (thresholdConfig.Version.Equals("0.0.2", StringComparison.OrdinalIgnoreCase) == false)
            {
                return thresholdConfig;
            }
            return null;
        }

        public void LoadSuitcaseConfig()
        {
            if (InputSuitcase != null)
            {
                // Removing the previous suitcase entry first keeps at most one entry named
                // SUITCASE_CONFIG_NAME in the list.
                UnloadSuitcaseConfig();
                var suitcaseConfig = InputSuitcase.GetThresholdConfiguration();
                if (suitcaseConfig != null)
                {
                    if (suitcaseConfig.Version.Equals("0.0.2", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        // The name is blanked on the object returned by InputSuitcase, and that
                        // configuration is not offered.
                        suitcaseConfig.Name = string.Empty;
                        return;
                        //do not add these thresholds, they are not supported
                    }
                    suitcaseConfig.Name = SUITCASE_CONFIG_NAME;
                    ThresholdConfigurations.Add(suitcaseConfig);
                    // LastOrDefault returns the entry just added, so the suitcase configuration
                    // becomes current and its steps load.
                    CurrentThreshold = ThresholdConfigurations.LastOrDefault();
                }
            }
        }

        public void UnloadSuitcaseConfig()
        {
            // The suitcase entry is found by its reserved name, compared ignoring case.
            var suitcaseConfig = ThresholdConfigurations.FirstOrDefault(p => p.Name.Equals(SUITCASE_CONFIG_NAME, StringComparison.OrdinalIgnoreCase));
            if (suitcaseConfig != null)
            {
                var remove = CurrentThreshold == suitcaseConfig;
                ThresholdConfigurations.Remove(suitcaseConfig);
                if (remove == true)
                {
                    // If the removed entry was selected, selection falls back to the default named
                    // "human". When no such default exists it becomes null, which empties Steps.
                    CurrentThreshold = ThresholdConfigurations.FirstOrDefault(p => p.IsDefault && p.Name.Equals("human", StringComparison.OrdinalIgnoreCase));
                }
            }
        }

        public bool Verify(out string message)
        {
            foreach (var step in Steps)
            {
                // Hidden steps are not checked, so errors in parameters for other workflows do not
                // block saving.
                if (step.IsVisible)
                {
                    var parameter = step.Parameters.FirstOrDefault(p => p.HasError);
                    if (parameter != null)
                    {
                        // Reports only the first invalid parameter, taken from the first visible
                        // step that has one. On success the message is null.
                        message = parameter.ErrorMessage;
                        return false;
                    }
                }
            }
            message = null;
            return true;
        }

        public void Save(bool saveAs)
        {
            try
            {
                string errorMsg;
                // Validation runs before either save path. On failure the message is shown and
                // nothing is written.
                if (!Verify(out errorMsg))
                {
                    _dialogService.ShowMessage(errorMsg);
                    return;
                }

                if (saveAs)
                {
                    // The dialog receives the names of user configurations and of reserved ones,
                    // default or suitcase. It suggests the current name only when that name is not
                    // reserved.
                    var inputDialog = new FileNameInputDialog(
                        ThresholdConfigurations.Where(c => !IsConfigNameReserved(c)).Select(s => s.Name).ToList(),
                        ThresholdConfigurations.Where(c => IsConfigNameReserved(c)).Select(c => c.Name).ToList(),
                        CurrentThreshold == null || IsConfigNameReserved(CurrentThreshold) == true ? null : CurrentThreshold.Name
                    );

                    if (_dialogService.ShowDialog("Save Threshold Configuration", inputDialog))
                    {
                        // Save As always writes to the profile's threshold folder with the
                        // ".ax_thresholds" extension. Example: entering "mine" writes
                        // mine.ax_thresholds there.
                        var filePath = System.IO.Path.Combine(_configService.GetProfileThresholdConfigsDir(), inputDialog.FileName + ".ax_thresholds");
                        if (File.Exists(filePath) && !_dialogService.ShowMessage($"The threshold configuration \"{inputDialog.FileName}\" already exists. Do you want to override?", "Save Threshold Configuration", DialogButtons.OKCancel))
                        {
                            return;
                        }
                        OnSave(GetCurrentConfig(), filePath);
                        // Storing the new path before Reload makes Reload select the file that was
                        // just saved.
                        _configService.SetCurrentProfileSetting("last.threshold.config.file", filePath, _currentArrayType.Property.PackageName);
                        Reload();
                    }
                }
                else
                {
                    // Default, pathless or reserved configurations cannot be overwritten, so the
                    // request is redirected to Save As.
                    if (CurrentThreshold == null || CurrentThreshold.IsDefault || String.IsNullOrEmpty(CurrentThreshold.ConfigPath) || IsConfigNameReserved(CurrentThreshold) == true)
                    {
                        Save(true);
                    }
                    else
                    {
                        OnSave(GetCurrentConfig(), CurrentThreshold.ConfigPath);
                        foreach (var step in Steps)
                        {
                            foreach (var param in step.Parameters)
                            {
                                // After an in-place save, the current values become the new
                                // originals. HasChanged then reports false and Restore returns to
                                // the saved state.
                                param.OriginalValue = param.CurrentValue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during validation, the dialog, writing or reloading is shown to the
                // user rather than thrown.
                _dialogService.ShowMessage(string.Format("An error occurred while saving configuration:\n{0}", ex.Message));
            }
        }

        private void OnSave(ThresholdConfiguration config, string filePath)
        {
            ThresholdConfiguration.Save(config, filePath);
        }

        private bool IsConfigNameReserved(ThresholdConfiguration config)
        {
            // A configuration is reserved if it is a default or carries the suitcase name,
            // compared with the case-sensitive Equals.
            return config.IsDefault || config.Name.Equals(SUITCASE_CONFIG_NAME);
        }

        public bool HasChanged
        {
            get
            {
                // Only visible steps count, so edits in hidden steps do not mark the panel as
                // changed.
                return Steps.Where(s => s.IsVisible == true).Any(s => s.Parameters.Any(p => p.HasChanged));
            }
        }

        public void SaveProfileBasedSettingsForThresholdsExpandedParamters()
        {
            foreach (var step in Steps)
            {
                // The expanded state is saved per step name with a null package, so it is shared
                // across array types.
                _configService.SetCurrentProfileSetting($"threshold.{step.StepName}.expanded", step.IsExpanded.ToString(), null);
            }
        }

        public void LoadProfileBasedSettingsForThresholdsExpandedParamters()
        {
            foreach (var step in Steps)
            {
                step.IsExpanded = GetProfileSettingBoolean($"threshold.{step.StepName}.expanded");
            }
            if (_currentThreshold != null && _currentArrayType.Property != null)
            {
                // Also records the current configuration's path as last used for the array type's
                // package. Reload and OnWorkflowModeChanged read that path.
                _configService.SetCurrentProfileSetting("last.threshold.config.file", _currentThreshold.ConfigPath, _currentArrayType.Property.PackageName);
            }
        }

        private bool GetProfileSettingBoolean(string key)
        {
            // A null key gives false without reading the profile.
            if (key == null || key.ToUpper() == "FALSE")
                return false;
            var value = _configService.GetCurrentProfileSetting(key, null);
            // A missing or empty setting gives false. Any other text goes to bool.Parse, which
            // throws unless the text is "True" or "False" in any letter case.
            return string.IsNullOrEmpty(value) ? false : bool.Parse(value);
        }
    }
}
