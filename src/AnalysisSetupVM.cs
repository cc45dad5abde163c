/*
 * Drives the new-analysis tab: it gathers sample CEL files from file dialogs, attribute text
 * tables, .arr selections or a setup init file watched on disk, picks the array type and workflow
 * mode, and then validates and starts an analysis through the workflow service. The array type,
 * the workflow mode and the loaded suitcase live in ViewProperty objects shared with the settings
 * and threshold view models, so changing them here also drives what those models reload. Every
 * import path ends in OnAddFiles, which sorts paths into accepted, missing, duplicate, mismatched
 * and failed groups before filling SamplesCollection and extending the attribute table held in
 * _reader. RunAnalysis checks the inputs, writes temporary attribute and .arr archive files,
 * creates and starts the workflow, and then resets the form for the next batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using AGATHA_Library;
using AGATHA_Library.DataAccess.TextFile;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using System.Windows;
using System.Windows.Input;
using System.Collections.Specialized;
using WorkflowMode = AGATHA_Library.WorkflowMode;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// Tab view model for setting up a new analysis or reanalyzing an existing suitcase. It
    /// coordinates the AnalysisSettingsVM and ThresholdSettingsVM children, which it creates in the
    /// constructor and disposes in OnDispose.
    /// </summary>
    public class AnalysisSetupVM : TabVM
    {
        /// <summary>
        /// Array types offered by the library; GetArrayTypeObj may append types that the library
        /// resolves on demand.
        /// </summary>
        private List<IArrayType> _arrayTypes;
        private readonly IDialogService _dialogService;
        private IConfigurationService _configurationService;
        private readonly ILoggingService _loggingService;
        private readonly ILibraryService _libraryService;
        private readonly IWorkflowService _workflowService;
        /// <summary>
        /// This holder, the workflow mode holder and the suitcase holder are passed by reference to
        /// Settings and Thresholds, so all three view models read the same current values.
        /// </summary>
        private readonly ViewProperty<IArrayType> _currentArrayType = new ViewProperty<IArrayType>();
        private readonly ViewProperty<WorkflowMode> _currentWorkFlowMode = new ViewProperty<WorkflowMode>();
        /// <summary>
        /// Holds the suitcase opened for reanalysis, or null for a fresh analysis; it is only
        /// replaced through the InputSuitcase setter, which disposes the old value.
        /// </summary>
        private readonly ViewProperty<IAnalysisResult> _inputSuitcase = new ViewProperty<IAnalysisResult>(null);
        private string _batchName;
        /// <summary>
        /// Path of the imported samples-and-attributes text file; RunAnalysis only exports the
        /// attribute table when this is set, and it is cleared whenever the sample list becomes
        /// empty.
        /// </summary>
        private string _sampleAttributeFile;
        /// <summary>
        /// The attribute table from the last text import, kept open so rows can be deleted when
        /// samples are removed, added as CEL files are imported, and finally written out by
        /// RunAnalysis.
        /// </summary>
        private TextTableReader _reader;
        /// <summary>
        /// Collects the invalid-row reports raised by _reader during Initialize, so that
        /// AddFilesByTxt can report them in one message afterwards.
        /// </summary>
        private readonly List<RowValidationEventArgs> _tableReaderErrors = new List<RowValidationEventArgs>();
        private string _outputPath;
        private FileSystemWatcher _fileWatcher;
        /// <summary>
        /// Cached from the configuration service at construction; the file watcher filters its
        /// events to this file name.
        /// </summary>
        private readonly string _setupInitFilePath;
        /// <summary>
        /// Guards CheckForSetupInitFile against running again while an earlier call is still
        /// handling the init file, since the watcher can raise several events for one write.
        /// </summary>
        private bool _processingInitFile;
        private bool _pathBrowseShow = true;
        /// <summary>
        /// CEL paths whose sibling .arr files were chosen in AddFilesByArr; RunAnalysis zips the
        /// matching .arr files and then sets this list to null, and AddFilesByArr recreates it on
        /// demand.
        /// </summary>
        private List<string> _sampleArrFiles = new List<string>();

        public ObservableCollection<InputFile> SamplesCollection { get; private set; }
        public ICommand AddFilesCommand { get; }
        public ICommand AddFilesByTxtCommand { get; }
        public ICommand AddFilesByArrCommand { get; }
        public ICommand RemoveFilesCommand { get; }
        public ICommand BrowseCommand { get; }
        public ICommand RunAnalysisCommand { get; }

        public ICommand AddSampleAttributeFileCommand { get; private set; }
        public AnalysisSettingsVM Settings { get; private set; }
        public ThresholdSettingsVM Thresholds { get; private set; }

        /// <summary>
        /// Changing the array type first offers to save modified settings and thresholds, then
        /// clears the workflow mode and pushes the new type into both child view models so they
        /// reload for it.
        /// </summary>
        public IArrayType CurrentArrayType
        {
            get { return _currentArrayType.Property; }
            set
            {

                // CheckHasChanged skips these prompts on the very first assignment and right after
                // the user declines to save in RunAnalysis.
                if (CheckHasChanged && Settings.HasChanged)
                {
                    if (_dialogService.ShowMessage("Analysis settings have been modified, do you want to save? If no, your changes will be lost.",
                       "Analysis Settings Changed", DialogButtons.YesNo, false))
                    {
                        // Passes true only when the current configuration is not the default one.
                        Settings.Save(!Settings.CurrentConfiguration.IsDefault);
                    }
                }
                if (CheckHasChanged && Thresholds.HasChanged)
                {
                    if (_dialogService.ShowMessage("Thresholds have been modified, do you want to save? If no, your changes will be lost.",
                        "Threshold Settings Changed", DialogButtons.YesNo, false))
                    {
                        Thresholds.Save(true);
                    }
                }

                // Thresholds is told whether a suitcase is loaded before it receives the new array
                // type, so it can reload in reanalysis mode.
                Thresholds.IsReanalyze = IsSuitcaseLoaded;
                // Clearing the mode runs its setter, which also refreshes the output path and
                // raises ShowThresholdSettingsChanged; DetermineWorkflowModes later picks a new
                // mode.
                CurrentWorkflowMode = null;

                // The shared holder is updated before Settings and Thresholds are told, because
                // both read the array type from this same holder while reloading.
                _currentArrayType.Property = value;
                OnPropertyChanged("CurrentArrayType");
                Settings.CurrentArrayType = value;
                Settings.Reload();

                // Thresholds stays in initializing state after this assignment; the next
                // CurrentWorkflowMode assignment or OnAnalysisSettingsConfigChanged sets it back
                // to false.
                Thresholds.Initializing = true;
                Thresholds.CurrentArrayType = value;

                // From now on, any later array type change checks for unsaved settings.
                CheckHasChanged = true;
            }
        }

        /// <summary>
        /// Starts false, so the first array type assignment never prompts; RunAnalysis sets it to
        /// false when the user chooses not to save.
        /// </summary>
        private bool CheckHasChanged { get; set; }


       
        /// <summary>
        /// Rebuilds WorkflowModes for the current array type and configuration, then picks a mode:
        /// first the one stored in the loaded suitcase, otherwise the last one used for this
        /// package from the profile, otherwise the legacy "none" mode.
        /// </summary>
        private void DetermineWorkflowModes(IAnalysisConfiguration configuration = null)
        {
            // Without an explicit configuration it asks Settings for the current one; the
            // null-conditional covers calls made before Settings exists.
            var config = configuration ?? Settings?.GetCurrentConfig(false);
            WorkflowModes.ClearObservableCollection();
            if (CurrentWorkflowMode != null)
                CurrentWorkflowMode = null;

            // With no array type or configuration the list stays empty and no mode is selected.
            if (_currentArrayType?.Property == null)
                return;
            if (config == null)
                return;
            // A configuration without its own workflow list falls back to every WorkflowType enum
            // value whose WorkflowAttribute has UIShow set, using the attribute description as the
            // display name.
            if (config.Workflows == null)
            {
                foreach (WorkflowType w in Enum.GetValues(typeof(WorkflowType)).Cast<WorkflowType>())
                {
                    var attr = w.GetAttribute<WorkflowAttribute>();
                    if (attr.UIShow == true)
                    {
                        WorkflowModes.Add(new WorkflowMode()
                        {
                            DisplayName = attr.Description,
                            WorkflowName = w.ToString(),
                            Displayable = attr.UIShow,
                            Visible = attr.UIShow,
                            ShowThresholdSettings = true,
                            HasWorkflowKeys = false
                        });
                    }
                }
            } else
            {
                // Workflows defined by the configuration are copied as they are, including
                // algorithms and disk cleanup, and marked as having workflow keys.
                foreach (var w in config.Workflows)
                {
                    WorkflowModes.Add(new WorkflowMode()
                    {
                        DisplayName = w.DisplayName,
                        WorkflowName = w.WorkflowName,
                        Displayable = w.Displayable,
                        Visible = w.Visible,
                        ShowThresholdSettings = w.ShowThresholdSettings,
                        HasWorkflowKeys = true,
                        Algorithms = w.Algorithms,
                        DiskCleanup = w.DiskCleanup
                    });
                }
            }
            OnPropertyChanged("WorkflowModes");

            // In reanalysis the suitcase's mode is matched by display name and set directly on the
            // shared holder, skipping the CurrentWorkflowMode setter; if nothing matches, the
            // profile lookup below is used instead.
            if (InputSuitcase?.WorkflowMode != null)
            {
                _currentWorkFlowMode.Property = WorkflowModes.FirstOrDefault(x => x.DisplayName == InputSuitcase.WorkflowMode.DisplayName);
                OnPropertyChanged("CurrentWorkflowMode");
                if (_currentWorkFlowMode.Property != null)
                    return;
            }

            // The profile value is keyed by the array type's package name and is written by
            // RunAnalysis as CurrentWorkflowMode.ToString(), so it is read back through
            // WorkflowMode.Deserialize.
            var lastUsedWorkflowType = _configurationService.GetCurrentProfileSetting("last.workflow.mode", CurrentArrayType.PackageName);
            if (!string.IsNullOrEmpty(lastUsedWorkflowType))
            {
                // If the stored mode is no longer offered, the mode that is legacy-equal to
                // WorkflowType.none is chosen; if neither exists the selection becomes null.
                var workflow = WorkflowModes.FirstOrDefault(w => w.Equals(WorkflowMode.Deserialize(lastUsedWorkflowType))) ??
                               WorkflowModes.FirstOrDefault(w => w.IsLegacyEqual(WorkflowType.none));
                CurrentWorkflowMode = workflow;

            }
        }

        /// <summary>
        /// Setting the mode keeps Thresholds in initializing state only while the shared holder
        /// changes, then notifies the view that threshold visibility may have changed and
        /// recomputes the output path.
        /// </summary>
        public WorkflowMode CurrentWorkflowMode
        {
            get
            {
                return _currentWorkFlowMode.Property;
            }
            set
            {

                if (Thresholds != null)
                    Thresholds.Initializing = true;
                _currentWorkFlowMode.Property = value;
                OnPropertyChanged("CurrentWorkflowMode");
                if (Thresholds != null)
                    Thresholds.Initializing = false;
                ShowThresholdSettingsChanged?.Invoke(this, DatabindableEventArgs.Empty);
                SetOutputPath();
            }
        }

        /// <summary>
        /// Chooses the output folder from the current mode. For copynumber_ref_creation the path
        /// browser is hidden, and the view is notified while the field holds the array type's
        /// custom folder. The field is then replaced by the temp directory without another
        /// notification. Both values are written to the field directly, so neither reaches the
        /// profile. For every other case, including a null mode or array type, the saved profile
        /// folder is restored.
        /// </summary>
        private void SetOutputPath()
        {

            if (CurrentWorkflowMode != null && CurrentArrayType != null)
            {
                if (CurrentWorkflowMode.WorkflowName.Equals("copynumber_ref_creation", StringComparison.OrdinalIgnoreCase))
                {
                    // Example: with the array type path C:\lib\A, the view is notified while the
                    // field holds C:\lib\A\custom, and the field then keeps the configured temp
                    // directory for GetFinalOutputPath.
                    PathBrowseShow = false;
                    _outputPath = Path.Combine(this.CurrentArrayType.Path, "custom");
                    OnPropertyChanged("OutputPath");
                    _outputPath = _configurationService.TempDirectory;
                    return;
                }
            }
            PathBrowseShow = true;
            // Reads the profile setting again instead of keeping the previous value, so leaving
            // reference-creation mode restores the user's folder.
            _outputPath = _configurationService.GetCurrentProfileSetting("folders.analysis.output", null);
            OnPropertyChanged("OutputPath");
        }

        public bool IsSuitcaseLoaded
        {
            get { return _inputSuitcase.Property != null; }
        }

        /// <summary>
        /// Setting a different suitcase disposes the previous one first. Setting null also tells
        /// Settings and Thresholds to drop the suitcase configuration, which is why callers clear
        /// it when the sample list empties or an analysis starts.
        /// </summary>
        public IAnalysisResult InputSuitcase
        {
            get
            {
                return _inputSuitcase.Property;
            }
            private set
            {
                // Assigning the same instance again returns early, so a suitcase is never disposed
                // while it is still the current value.
                if (_inputSuitcase.Property == value)
                    return;

                if (_inputSuitcase.Property != null)
                {
                    _inputSuitcase.Property.Dispose();
                    _inputSuitcase.Property = null;
                }

                _inputSuitcase.Property = value;
                if (_inputSuitcase.Property == null)
                {
                    Settings?.UnloadSuitcaseConfig();
                    Thresholds?.UnloadSuitcaseConfig();
                }
                OnPropertyChanged("InputSuitcase", "IsSuitcaseLoaded");
            }
        }


        public List<IArrayType> ArrayTypes
        {
            get
            {
                return _arrayTypes;
            }
            private set
            {
                _arrayTypes = value;
                OnPropertyChanged("ArrayTypes");
            }
        }

        public ObservableCollection<WorkflowMode> WorkflowModes { get; private set; }

        /// <summary>
        /// Raw user text; GetBatchName trims it before it is validated or used in any path.
        /// </summary>
        public string BatchName
        {
            get
            {
                return _batchName;
            }
            set
            {
                if (_batchName == value)
                    return;

                _batchName = value;
                OnPropertyChanged("BatchName");
            }
        }

        /// <summary>
        /// A user-set output folder is saved to the profile at once. SetOutputPath writes the field
        /// directly, which avoids saving the reference-creation folders.
        /// </summary>
        public string OutputPath
        {
            get
            {
                return _outputPath;
            }
            set
            {
                if (_outputPath == value)
                    return;

                _outputPath = value;
                _configurationService.SetCurrentProfileSetting("folders.analysis.output", _outputPath);
                OnPropertyChanged("OutputPath");

            }
        }

        public event EventHandler<DatabindableEventArgs> ShowThresholdSettingsChanged;

        /// <summary>
        /// True when no mode is selected. It is always false for copynumber_ref_creation, and
        /// otherwise follows the mode's own ShowThresholdSettings flag. RunAnalysisCheck and
        /// RunAnalysis use it to decide whether thresholds are verified, saved and passed to the
        /// workflow.
        /// </summary>
        public bool ShowThresholdSettings
        {
            get
            {
                return CurrentWorkflowMode == null || (!CurrentWorkflowMode.IsLegacyEqual(WorkflowType.copynumber_ref_creation) && CurrentWorkflowMode.ShowThresholdSettings);
            }
        }

        public bool PathBrowseShow
        {
            get
            {
                return _pathBrowseShow;
            }
            set
            {
                _pathBrowseShow = value;
                OnPropertyChanged("PathBrowseShow");
            }
        }

        /// <summary>
        /// Array type string of the first sample, or null when there are no samples;
        /// Files_CollectionChanged raises its change notification on every collection edit.
        /// </summary>
        public string CollectionFirstArrayType
        {
            get
            {
                if (SamplesCollection != null && SamplesCollection.Count != 0)
                    return SamplesCollection.First().ArrayType;
                return null;
            }
        }

        /// <summary>
        /// Callback handed to AnalysisSettingsVM; when the analysis configuration changes, the
        /// workflow list is rebuilt from it and Thresholds is reloaded, with the initializing flag
        /// held true throughout.
        /// </summary>
        public void OnAnalysisSettingsConfigChanged(IAnalysisConfiguration config)
        {
            if (Thresholds != null)
                Thresholds.Initializing = true;
            WorkflowModes.ClearObservableCollection();
            DetermineWorkflowModes(config);
            Thresholds?.Reload();
            Thresholds?.ShowOrHideSteps();
            Thresholds?.LoadProfileBasedSettingsForThresholdsExpandedParamters();
            ShowThresholdSettingsChanged?.Invoke(this, DatabindableEventArgs.Empty);
            if (Thresholds != null)
                Thresholds.Initializing = false;
        }

        /// <summary>
        /// Order matters here: OutputPath is resolved before the child view models exist, Settings
        /// and Thresholds must exist before CheckForSetupInitFile because reanalysis uses them, and
        /// the watcher is only started after the startup check.
        /// </summary>
        public AnalysisSetupVM(IDialogService dialogService, IConfigurationService configurationService, ILoggingService loggingService, ILibraryService libraryService, IWorkflowService workflowService)
            : base("New Analysis")
        {
            _dialogService = dialogService;
            _configurationService = configurationService;
            _setupInitFilePath = _configurationService.AnalysisSetupInitFilePath;

            // OnDispose removes this handler again.
            _configurationService.LibraryPathChanged += OnLibraryPathChanged;

            _libraryService = libraryService;
            _loggingService = loggingService;
            _workflowService = workflowService;
            AddFilesCommand = new GenericCommand(AddFiles);
            RemoveFilesCommand = new GenericCommand(OnRemoveFiles);
            BrowseCommand = new GenericCommand(OnBrowse);
            RunAnalysisCommand = new GenericCommand(RunAnalysis);

            AddFilesByTxtCommand = new GenericCommand(AddFilesByTxt);
            AddFilesByArrCommand = new GenericCommand(AddFilesByArr);

            WorkflowModes = new ObservableCollection<WorkflowMode>();
            SamplesCollection = new ObservableCollection<InputFile>();
            // Keeps InputSuitcase and CollectionFirstArrayType in step with every add, remove or
            // clear.
            SamplesCollection.CollectionChanged += Files_CollectionChanged;

            ArrayTypes = _libraryService.GetArrayTypes().ToList();


            string outputPath = _configurationService.GetCurrentProfileSetting("folders.analysis.output", null);
            // A missing saved folder, or one that cannot be created, falls back to the service's
            // default output path.
            if (string.IsNullOrWhiteSpace(outputPath) || !ResourcesUtils.TryCreateDirectory(outputPath))
            {
                outputPath = _configurationService.DefaultOutputPath;
            }
            // Goes through the setter, so the resolved folder is also saved to the profile.
            this.OutputPath = outputPath;
            this.Settings = new AnalysisSettingsVM(_dialogService, _configurationService, _libraryService, _currentArrayType, _currentWorkFlowMode, _inputSuitcase, OnAnalysisSettingsConfigChanged);
            this.Thresholds = new ThresholdSettingsVM(_dialogService, _configurationService, _libraryService, _currentArrayType, _currentWorkFlowMode, _inputSuitcase, false);
            // Handles an init file that already exists at startup, since the watcher below only
            // reports later changes.
            CheckForSetupInitFile();
            // Watches the whole folder that holds the init file; FileWatcherEvent ignores every
            // other file name.
            _fileWatcher = new FileSystemWatcher(Path.GetDirectoryName(_configurationService.AnalysisSetupInitFilePath));
            _fileWatcher.Created += FileWatcherEvent;
            _fileWatcher.Changed += FileWatcherEvent;
            _fileWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Lets the user pick .arr files and queues the same-named .CEL file beside each one,
        /// remembering it so that RunAnalysis can package the .arr files with the workflow.
        /// </summary>
        private void AddFilesByArr()
        {
            if (_sampleArrFiles == null)
                _sampleArrFiles = new List<string>();

            string defaultPath = _configurationService.GetCurrentProfileSetting("last.arr.folder", null);
            string[] paths = null;
            // The dialog updates defaultPath by reference, and the updated folder is saved as
            // last.arr.folder for next time.
            if (!_dialogService.ShowSelectFilesDialog("Import Samples and Attributes by ARR", new[] { "*.arr" },
                ref paths, ref defaultPath))
            {
                return;
            }

            _configurationService.SetCurrentProfileSetting("last.arr.folder", defaultPath);
            var filePaths = new List<string>();
            foreach (var path in paths)
            {
                // Any selected path that does not end in .arr, in any letter case, is ignored.
                if (Path.GetExtension(path).Equals(".arr", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Example: C:\data\s1.arr becomes C:\data\s1.CEL; if that CEL file is missing,
                    // OnAddFiles reports it as missing.
                    var file = Path.ChangeExtension(path, ".CEL");
                    filePaths.Add(file);
                    // The list keeps no duplicates across repeated imports, so each .arr file is
                    // archived only once.
                    if (!_sampleArrFiles.Contains(file))
                        _sampleArrFiles.Add(file);
                }
            }

            OnAddFiles(filePaths.ToArray());
        }

        /// <summary>
        /// Imports samples from a txt or csv table. Each row ID names a CEL file, and the table is
        /// kept in _reader as the sample attribute table that later travels with the workflow.
        /// </summary>
        private void AddFilesByTxt()
        {
            string defaultPath = _configurationService.GetCurrentProfileSetting("last.satxt.folder", null);
            string path;
            if (!_dialogService.ShowSelectFileDialog("Import Samples and Attributes by Txt", new[] { "*.txt;*.csv" },
                out path, defaultPath))
            {
                return;
            }

            _configurationService.SetCurrentProfileSetting("last.satxt.folder", Path.GetDirectoryName(path));
            try
            {
                var filePaths = new List<string>();
                var dir = Path.GetDirectoryName(path);
                // Only one attribute table is kept; a new import disposes the previous reader, and
                // with it any rows that reader held.
                _reader?.Dispose();
                _reader = new TextTableReader(File.OpenRead(path), "cel_files", new[] { "Sample Filename" });
                _tableReaderErrors.Clear();
                _reader.FileName = path;
                // The handler is attached before Initialize so that row validation problems found
                // while loading are collected; it is removed again in the finally block.
                _reader.OnInvalidRow += OnInvalidRow;
                _reader.Initialize();
                
                // Validation errors are logged and shown once, but the import still goes on with
                // the rows that were read.
                if (_tableReaderErrors.Any())
                {
                    var sb = new StringBuilder();
                    var rowErrorGroups = _tableReaderErrors.GroupBy(args => args.Severity);
                    foreach (var rowErrorsBySeverity in rowErrorGroups)
                    {
                        sb.AppendLine($"Severity: [{rowErrorsBySeverity.Key}]");
                        foreach (var err in rowErrorsBySeverity)
                        {
                            // RowIndex is zero-based, so row 0 is printed as "Data row #1   " with
                            // the number padded to four characters.
                            sb.AppendLine($"Data row #{(err.RowIndex + 1).ToString().PadRight(4)}: '{err.ErrorType}'");
                        }
                    }

                    _loggingService.LogMessage($"Error while importing files: {sb}");
                    _dialogService.ShowMessage("Error while importing files, some or all files are missing. Please, review import file prior to running analysis.", "Import Samples and Attributes by Txt", DialogButtons.Ok, true);
                }
                _tableReaderErrors.Clear();
                // The table only counts as an attribute file when it has at least one column;
                // otherwise RunAnalysis exports nothing for it.
                _sampleAttributeFile = _reader.Columns.Length >= 1 ? path : null;

                while (_reader.MoveNext())
                {
                    string fileName = _reader.Current?.ID.Trim();
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // Example: an ID of "s1" becomes "s1.CEL", while "s1.cel" is left
                        // unchanged because the comparison ignores case.
                        if (!fileName.EndsWith(".CEL", StringComparison.OrdinalIgnoreCase))
                            fileName += ".CEL";
                        // IDs that already contain a directory separator are used as written.
                        if (fileName.Contains(Path.DirectorySeparatorChar) || fileName.Contains(Path.AltDirectorySeparatorChar))
                        {
                            filePaths.Add(fileName);
                            _reader.Current.ID = fileName;
                        }
                        else
                        {
                            // Bare file names are resolved against the folder of the text file, so
                            // "s1.CEL" in C:\imp\list.txt becomes C:\imp\s1.CEL.
                            var fixedPath = Path.Combine(dir, fileName);
                            filePaths.Add(fixedPath);
                            // The row ID is rewritten to the resolved path, so DeleteRow in the
                            // remove methods and the export in RunAnalysis match samples by full
                            // path.
                            _reader.Current.ID = fixedPath;
                        }
                    }
                }
                OnAddFiles(filePaths.ToArray());
            }
            catch (Exception ex)
            {
                _loggingService.LogException(ex);
                _dialogService.ShowMessage(ex.Message, "Import CEL Files by Txt", DialogButtons.Ok, false);
            }
            finally
            {
                // Only the event handler is removed here; the reader stays open because later
                // steps still use it.
                if (_reader != null)
                    _reader.OnInvalidRow -= OnInvalidRow;
            }
        }

        public void OnInvalidRow(RowValidationEventArgs arg)
        {
            if (arg == null)
                return;
            _tableReaderErrors.Add(arg);
        }

        /// <summary>
        /// An empty sample list drops any loaded suitcase, which also unloads its configuration
        /// from Settings and Thresholds.
        /// </summary>
        void Files_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (SamplesCollection.Count == 0)
                InputSuitcase = null;

            OnPropertyChanged("CollectionFirstArrayType");
        }

        /// <summary>
        /// Watcher events arrive off the UI thread, so the check is queued onto the WPF dispatcher,
        /// where it can touch the window and bound collections.
        /// </summary>
        private void FileWatcherEvent(object sender, FileSystemEventArgs e)
        {
            if (e.Name != null && e.Name.Equals(Path.GetFileName(_setupInitFilePath), StringComparison.OrdinalIgnoreCase))
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(CheckForSetupInitFile));
            }
        }

        /// <summary>
        /// Opens the init file with FileShare.None so no other process can change it during the
        /// read, reads the resultFilePath and agathaViewerProcessID headers, brings the main window
        /// forward, and collects each row ID in lower case.
        /// </summary>
        private void ReadSetupInitFile(out string resultFilePath, out HashSet<string> fileNames, out string agathaViewerProcessId)
        {
            fileNames = new HashSet<string>();
            resultFilePath = null;
            using (var reader =
                new AGATHA_Library.DataAccess.TextFile.TextTableReader(
                    File.Open(_setupInitFilePath, FileMode.Open, FileAccess.Read, FileShare.None), "cel_files", null))
            {
                reader.Initialize();
                reader.Headers.TryGetValue("resultFilePath", out resultFilePath);
                reader.Headers.TryGetValue("agathaViewerProcessID", out agathaViewerProcessId);
                if (!Application.Current.MainWindow.IsVisible)
                    Application.Current.MainWindow.Show();
                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                Application.Current.MainWindow.Activate();
                Application.Current.MainWindow.Topmost = true;
                // Switching Topmost on and then off raises the window above others without leaving
                // it pinned on top.
                Application.Current.MainWindow.Topmost = false;
                Application.Current.MainWindow.Focus();
                // IDs are lower-cased so PopulateSetupFromSuitcase can match sample file names
                // without regard to case.
                while (reader.MoveNext())
                    fileNames.Add(reader.Current.ID.ToLower());
            }
        }

        /// <summary>
        /// Loads a suitcase for reanalysis when the init file is present and not locked. Whatever
        /// happens, the finally block deletes the init file and clears the reanalysis flags, so
        /// each init file is handled at most once.
        /// </summary>
        private void CheckForSetupInitFile()
        {
            // A locked file is still being written; a later watcher event retries once it is
            // released.
            if (!File.Exists(_setupInitFilePath) || AGATHA_Library.Utils.IsFileLocked(_setupInitFilePath) || _processingInitFile)
                return;
            try
            {
                _processingInitFile = true;
                string resultFilePath = null;
                HashSet<string> fileNames = null;
                string processId = null;
                // The read runs inside Utils.MutexLock under the named mutex, so it does not
                // overlap other code that takes the same mutex.
                Utils.MutexLock(() =>
                {
                    ReadSetupInitFile(out resultFilePath, out fileNames, out processId);
                }, "AGATHA_SETUP_INIT_FILE_MUTEX", 3);

                // Without an existing result folder or at least one file name nothing is loaded,
                // and the finally block still deletes the init file.
                if (string.IsNullOrWhiteSpace(resultFilePath) || !Directory.Exists(resultFilePath) || fileNames == null || fileNames.Count == 0)
                {
                    return;
                }
                IsActive = true;
                Application.Current.MainWindow.Activate();

                // The user is only asked when samples are already listed; cancelling keeps the
                // current setup and still deletes the init file.
                if (SamplesCollection.Count > 0 && !_dialogService.ShowMessage("The current CEL files and configurations will be cleared in order to reanalyze the selected files.",
                        "Reanalyze", DialogButtons.OkCancel, false))
                {
                    return;
                }
                PopulateSetupFromSuitcase(resultFilePath, fileNames);
            }
            catch (Exception ex)
            {
                // On any failure the form is reset to a fresh analysis: samples and suitcase
                // cleared, settings and thresholds reloaded, the default output folder restored
                // and the batch name removed.
                var msg = $"An error occurred while loading Batch: {ex.Message}";
                _loggingService.LogMessage(msg);
                _dialogService.ShowMessage(msg, null, DialogButtons.Ok, false);
                
                //Clear to return to clean slate
                SamplesCollection.ClearObservableCollection();
                InputSuitcase = null;
                Settings.IsReanalysis = false;
                Settings.Reload();
                Thresholds.Reload();
                OutputPath = _configurationService.DefaultOutputPath;
                BatchName = null;
            }
            finally
            {
                Utils.TryDeleteFile(_setupInitFilePath);
                Thresholds.IsReanalyze = false;
                _processingInitFile = false;
            }
        }

        /// <summary>
        /// Resolves an array type string to an object, searching ArrayTypes by package name (first
        /// match) or by array type name (last match) and falling back to the library service.
        /// Throws when nothing is found.
        /// </summary>
        private IArrayType GetArrayTypeObj(string arrayType, bool isPackageName)
        {
            var arrayTypeObj = isPackageName ? ArrayTypes.FirstOrDefault(c => c.PackageName.Equals(arrayType, StringComparison.OrdinalIgnoreCase)) :
                ArrayTypes.LastOrDefault(c => c.ArrayTypeName.Equals(arrayType, StringComparison.OrdinalIgnoreCase)); //Subs need to follow base.
            if (arrayTypeObj == null)
            {
                if (isPackageName)
                    arrayTypeObj = _libraryService.GetArrayByPackage(arrayType);
                else
                    arrayTypeObj = _libraryService.GetArrayByArrayName(arrayType);
                if (arrayTypeObj != null)
                {
                    // ArrayTypes may only be modified on the UI thread, so a call from another
                    // thread hands the add to the dispatcher and waits for it.
                    if (Application.Current.Dispatcher.CheckAccess())
                        ArrayTypes.Add(arrayTypeObj);
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ArrayTypes.Add(arrayTypeObj);
                        });
                    }
                }
            }

            // The exception message is shown by callers, either through the catch in OnAddFiles or
            // the one in CheckForSetupInitFile.
            if (arrayTypeObj == null)
            {
                throw new Exception($"The array type {arrayType} cannot be found in current library folder.");
            }
            return arrayTypeObj;
        }


        /// <summary>
        /// Replaces the current samples with those of an existing suitcase. It opens the suitcase,
        /// checks that its CEL locations and array type can be found, switches the array type and
        /// output folder to the suitcase's, and adds only the samples whose file names were
        /// requested.
        /// </summary>
        private void PopulateSetupFromSuitcase(string suitcaseFilePath, HashSet<string> fileNames)
        {
            SamplesCollection.ClearObservableCollection();

            // Assigning through the setter disposes any suitcase loaded earlier.
            InputSuitcase = AnalysisResult.Open(suitcaseFilePath, _dialogService, false);
            InputSuitcase.DialogService = _dialogService;
            Thresholds.IsReanalyze = true;
            // When the text sample table exists it must have a cel_filepath column; otherwise the
            // load fails, and CheckForSetupInitFile resets the form.
            if (InputSuitcase.PartExists(@"AxiomAnalysisSuiteData\sample_info.txt"))
            {
                using (var reader = new StreamReader(Path.Combine(InputSuitcase.DirectoryPath, @"AxiomAnalysisSuiteData\sample_info.txt")))
                {
                    using (
                        var sampleReader = new AGATHA_Library.DataAccess.TextFile.TextTableReader(reader.BaseStream, "cel_files", null)
                        )
                    {
                        sampleReader.Initialize();
                        if (!sampleReader.Columns.Any(c => c.Name.Equals("cel_filepath", StringComparison.OrdinalIgnoreCase)))
                            throw new Exception("The cel file(s) location cannot be determined.");
                    }
                }
            }
            IArrayType arrayType = _libraryService.GetArrayByPackage(InputSuitcase.ArrayTypePackageName);
            if (arrayType == null)
            {
                throw new Exception($"The array type {InputSuitcase.ArrayTypePackageName} cannot be found in current library folder.");
            }

            // The output folder becomes the folder holding the suitcase, which is also saved to
            // the profile by the OutputPath setter below.
            string outputDir = Path.GetDirectoryName(InputSuitcase.FilePath);

            // IsReanalysis is true only while the array type switch reloads Settings, so the
            // reload can take the suitcase's configuration; it is reset once the samples are
            // added.
            Settings.IsReanalysis = true;

            // Goes through the CurrentArrayType setter, so the save prompts, workflow reset and
            // reloads all run for the suitcase's array type.
            CurrentArrayType = GetArrayTypeObj(InputSuitcase.ArrayTypePackageName, true);

            OutputPath = outputDir;
            Thresholds.LoadSuitcaseConfig();

            foreach (var info in ReadSampleInfos())
            {
                // Example: the init file lists "s1.cel" and the suitcase holds S1.CEL and S2.CEL;
                // only S1.CEL is added, at the path recorded in the suitcase.
                if (fileNames.Contains(info.FileName.ToLower()))
                    SamplesCollection.Add(new InputFile(info.FilePath, InputSuitcase.ArrayTypeName));
            }
            Settings.IsReanalysis = false;
        }

        /// <summary>
        /// Reads the suitcase's sample list, using the binary sample_info.bin when it exists and
        /// the text sample_info.txt otherwise, and telling SampleInfo.ReadFrom which format it has.
        /// </summary>
        private IEnumerable<AGATHA_Library.SampleInfo> ReadSampleInfos()
        {
            var isBinary = InputSuitcase.PartExists(@"AxiomAnalysisSuiteData\sample_info.bin");
            using (
                var sampleInfoReader =
                    new StreamReader(Path.Combine(InputSuitcase.DirectoryPath,
                        isBinary
                            ? @"AxiomAnalysisSuiteData\sample_info.bin"
                            : @"AxiomAnalysisSuiteData\sample_info.txt")))
            {
                return AGATHA_Library.SampleInfo.ReadFrom(sampleInfoReader.BaseStream, isBinary);
            }
        }

        /// <summary>
        /// A new library folder can make every loaded array type and sample invalid, so selection
        /// and samples are cleared before the list is reloaded and the children reloaded.
        /// </summary>
        private void OnLibraryPathChanged()
        {
            CurrentArrayType = null;
            SamplesCollection.ClearObservableCollection();
            ArrayTypes = _libraryService.GetArrayTypes().ToList();
            Settings.Reload();
            Thresholds.Reload();
            this.SetOutputPath();
        }

        /// <summary>
        /// Returns false with a message for the first problem found. When both the general checks
        /// and the batch-name checks fail, the batch-name message is the one returned. Settings
        /// and, where shown, Thresholds are then verified. Missing sample files also make it fail,
        /// and RunAnalysis then removes them.
        /// </summary>
        private bool RunAnalysisCheck(out string error)
        {
            // Checks run against the trimmed name; a name of only spaces becomes empty and counts
            // as blank.
            var validBatchName = GetBatchName();
            error = null;

            if (CurrentWorkflowMode == null)
                error = "Please select the workflow mode.";
            else if (SamplesCollection.Count <= 0)
                error = "Please import CEL files for analysis.";
            else if (CurrentArrayType == null)
                error = "Please select the array type.";
            else if (string.IsNullOrWhiteSpace(OutputPath))
                error = "Please specify the output folder.";
            else if (!OutputPath.IsEnglish())
                error = "The Output Folder cannot contain non-US English characters.";
            else if (OutputPath.IndexOfAny(Path.GetInvalidPathChars().ToArray()) > -1)
                error = "Invalid character(s) in path.\n" + OutputPath;

            // This chain runs even when an earlier check already set an error, and an error here
            // replaces the earlier one.
            if (string.IsNullOrWhiteSpace(validBatchName))
                error = "Batch Name cannot be blank.";
            else if (!validBatchName.IsEnglish())
                error = "The Batch Name cannot contain non-US English characters.";
            else if (!validBatchName.CheckForIllegalCharacter(out char illegalChar))
                error = $"The character '{illegalChar}' is not allowed for Batch name.\n{validBatchName}.";
            else if (validBatchName.StartsWith(".") || validBatchName.EndsWith(".") || validBatchName.Equals(".", StringComparison.OrdinalIgnoreCase))
                error = "The Batch name can not start with, end with, or only contain a dot character.";
            else if (Thresholds.CurrentThreshold == null && ShowThresholdSettings)
                error = "Please select a Threshold Configuration from the drop down list in the Threshold Settings Pane. If missing threshold settings, please use the NetAffx Library file updater to download threshold files.";
            else if (!string.IsNullOrEmpty(_sampleAttributeFile) && !File.Exists(_sampleAttributeFile))
                error = "A samples and attrbitues file was used and is now missing.";

            if (error != null) return false;
            if (!Settings.Verify(out error))
            {
                error = "Invalid Analysis Configurations:\n" + error;
                return false;
            }

            if (ShowThresholdSettings && !Thresholds.Verify(out error))
            {
                error = "Invalid Threshold Configurations:\n" + error;
                return false;
            }

            // Missing files are listed by file name only; RunAnalysis shows the message and then
            // drops them through RemoveMissingFiles.
            var missingFiles = SamplesCollection.Where(f => !File.Exists(f.FilePath)).Select(f2 => f2.FileName).ToList();
            if (missingFiles.Count > 0)
            {
                error = $"The following file(s) cannot be found and will be removed from the set to be analyzed:\n{string.Join("\n", missingFiles.Select(f => Path.GetFileName(f)))}";
            }
            return error == null;
        }

        private string GetBatchName()
        {
            return BatchName?.Trim();
        }

        /// <summary>
        /// Example: OutputPath C:\out and BatchName " b1 " give C:\out\b1.suitcase here and
        /// C:\out\b1 from GetFinalOutputPath.
        /// </summary>
        private string GetOutputSuitcaseFilePath() => Path.Combine(OutputPath, GetBatchName() + ".suitcase");

        private string GetFinalOutputPath() => Path.Combine(OutputPath, GetBatchName());

        /// <summary>
        /// Validates the setup, runs the workflow-specific checks and confirmations, saves or
        /// discards configuration changes, writes the temporary attribute and .arr files, and
        /// starts a new workflow. It then resets the form. Any exception along the way is only
        /// shown in a message box.
        /// </summary>
        private void RunAnalysis()
        {
            try
            {
                // The file list is taken before validation, so missing files are still listed here
                // and go into the workflow unless validation fails first.
                var selectedFiles = SamplesCollection.Select(f => f.FilePath).ToList();
                if (!RunAnalysisCheck(out string error))
                {
                    _dialogService.ShowMessage(error, "Run Analysis", DialogButtons.Ok, false);
                    RemoveMissingFiles();
                    return;
                }
                
                if(CurrentWorkflowMode.WorkflowName.Equals("copy_number_discovery"))
                {
                    // Warns when the reference file's gender counts fall under the two limits
                    // passed in; the user can still go on by choosing OK.
                    if(Utils.ReferenceModelGenderCheck(Settings.GetParameter("copy_number_discovery", "reference-file").Value, out Utils.ReferenceModelGenderInfo info, 40, 40) == false)
                    {
                        if(!_dialogService.ShowMessage($"Warning: The Reference File supplied contains below recommended number of samples (at least {info.MinMales} male and {info.MinFemales} female), or unknown gender samples.\n\n" +
                           $"Sample number is {info.Males} male, {info.Females} female, and {info.Unknown} unknown.",
                                "Analysis Warning...", DialogButtons.OkCancel, false))
                            return;
                    }
                }

                var batchName = GetBatchName();
                if (CurrentWorkflowMode.WorkflowName.Equals("copynumber_ref_creation", StringComparison.OrdinalIgnoreCase))
                {
                    // In reference-creation mode, an optional fixed CN region calls file is
                    // checked against the selected CEL paths; declining the warning opens the list
                    // of unmatched files in Notepad and stops.
                    var fixedRegionFileParam = Settings.GetParameter("copynumber_ref_file", "fixed-cn-region-calls-file");
                    if (!string.IsNullOrEmpty(fixedRegionFileParam?.Value))
                    {
                        var missingFiles =
                            Utils.FixedCnRegionCallsFileCheck(fixedRegionFileParam.Value,
                                new HashSet<string>(selectedFiles));
                        if (missingFiles?.Count > 0)
                        {
                            if (!_dialogService.ShowMessage(
                                    $"Warning: {missingFiles.Count} of the {selectedFiles.Count} CEL files have no entries in the CN Region Calls file. These files will be assumed to be copy neutral for all copy number regions. Do you wish to continue?",
                                    "Analysis Warning...", DialogButtons.OkCancel, false))
                            {
                                ResourcesUtils.OpenTextInNotepad(string.Join(Environment.NewLine, missingFiles), "Missing CEL Files");
                                return;
                            }
                        }
                    }

                    // Example: array type path C:\lib\A and batch b1 give
                    // C:\lib\A\custom\b1.cn_models; an existing file blocks the run, so a new
                    // batch name is needed.
                    var expectedReferenceFilePath = Path.Combine(CurrentArrayType.Path, "custom",
                        $"{batchName}.cn_models");
                    if (File.Exists(expectedReferenceFilePath))
                    {
                        _dialogService.ShowMessage($"The reference file \"{expectedReferenceFilePath}\" already exists.", "Run Analysis", DialogButtons.Ok, false);
                        return;
                    }

                    // Fewer than 80 samples only asks for confirmation; OK goes on.
                    if (selectedFiles.Count < 80 &&
                        !_dialogService.ShowMessage(
                            $"It is recommended to use at least 80 samples when creating a reference model file. Currently {selectedFiles.Count} selected.",
                            "Run Analysis", DialogButtons.OkCancel, false))
                    {
                        return;
                    }
                }

                var outputSuitcaseFile = GetOutputSuitcaseFilePath();
                // Reanalysis is recognized when the loaded suitcase's path equals the batch folder
                // that the new run would write to.
                var isReanalyzingSuitCase = IsSuitcaseLoaded && InputSuitcase.FilePath.Equals(GetFinalOutputPath(), StringComparison.OrdinalIgnoreCase);
                // An existing batch folder always stops the run here, with a message that depends
                // on who holds the folder.
                if (Directory.Exists(GetFinalOutputPath()))
                {
                    if (GlobalConfiguration.IsMyLock(GetFinalOutputPath()))
                    {
                        _dialogService.ShowMessage("Batch is currently in use.", "Batch In Use", DialogButtons.Ok, false);
                        return;
                    }
                    if (GlobalConfiguration.IsFileLocked(GetFinalOutputPath(), out IntPtr lockingProcessId))
                    {
                        // Reanalyzing into the suitcase's own folder needs a new batch name.
                        if (isReanalyzingSuitCase)
                        {
                            if (_dialogService.ShowMessage("Error: A new batch name is needed when reanalyzing an existing batch.", "Batch exists", DialogButtons.Ok, false))
                                return;
                        }
                        if (_dialogService.ShowMessage(
                            "Batch is currently in use by another application.\n\nWould you like to display the application?",
                            "Batch In Use", DialogButtons.YesNo, false))
                        {
                            // The user can bring the locking application's window to the front.
                            GlobalConfiguration.BringToFront(lockingProcessId);
                        }
                        return;
                    }
                    
                    _dialogService.ShowMessage(
                        $"The Batch folder \"{GetFinalOutputPath()}\" already exists.", "Run Analysis", DialogButtons.Ok, false);
                        return;
                }

                // Batch names must be unique amongst all entries in the dashboard
                var usedBatchNames = _workflowService.GetAllWorkflowInfos();
                // Names are compared without regard to case, so "B1" clashes with an existing
                // "b1".
                if (usedBatchNames.Any(w => w.BatchName.Equals(batchName, StringComparison.OrdinalIgnoreCase)))
                {
                    _dialogService.ShowMessage($"Batch name {batchName} already in use by Dashboard.\n\nIf you wish to use this batch name, you will need to remove the batch from the Dashboard.", "Run Analysis.", DialogButtons.Ok, false);
                    return;
                }

                if(CurrentWorkflowMode.WorkflowName.Equals("probeset_genotyping", StringComparison.OrdinalIgnoreCase) ||
                    CurrentWorkflowMode.WorkflowName.Equals("automated_qc", StringComparison.OrdinalIgnoreCase))
                {
                    // For genotyping and automated QC, an empty ps2snp-file parameter of the
                    // probeset_genotyping step asks the user whether to go on; the description's
                    // "(recommended)" suffix is dropped from the prompt.
                    var ps2snpParam = Settings.Steps.First(s => s.StepName.Equals("probeset_genotyping", StringComparison.OrdinalIgnoreCase)).Parameters.FirstOrDefault(p => p.Name.Equals("ps2snp-file"));
                    if (ps2snpParam != null && string.IsNullOrWhiteSpace(ps2snpParam.Value))
                    {
                        if(!_dialogService.ShowMessage($"It is recommended for {ps2snpParam.Description.Replace(" (recommended)", string.Empty)} to be set before running analysis. Do you want to proceed without setting it?", "Run Analysis", DialogButtons.YesNo, false))
                        {
                            return;
                        }
                    }
                }
                

                // Declining to save clears CheckHasChanged, so the reset of the array type after
                // the run does not ask the same question again.
                if (Settings.HasChanged)
                {
                    if (_dialogService.ShowMessage("The current analysis configuration has not been saved. Do you want to save the current analysis configuration before proceeding?",
                     "Save Analysis Configuration", DialogButtons.YesNo, false))
                    {
                        Settings.Save(Settings.CurrentConfiguration.IsDefault);
                    }
                    else
                    {
                        CheckHasChanged = false;
                    }
                }


                // Threshold changes are only offered for saving when thresholds apply to this
                // workflow.
                if (ShowThresholdSettings && Thresholds.HasChanged)
                {
                    if (_dialogService.ShowMessage("The current threshold configuration has not been saved. Do you want to save the current threshold configuration before proceeding?",
                "Save Threshold Configuration", DialogButtons.YesNo, false))
                    {
                        Thresholds.Save(true);
                    }
                    else
                    {
                        CheckHasChanged = false;
                    }
                }

                // The profile records the configuration, thresholds and mode used, keyed by
                // package name, so DetermineWorkflowModes and the children can preselect them for
                // this array type next time.
                Thresholds.SaveProfileBasedSettingsForThresholdsExpandedParamters();
                Settings.SaveProfileSettings();
                var analysisConfigFilePath = Path.Combine(_configurationService.GetProfileAnalysisConfigsDir(), Settings.CurrentConfiguration.ConfigPath);
                _configurationService.SetCurrentProfileSetting("last.analysis.config.file", analysisConfigFilePath, this.CurrentArrayType.PackageName);
                if (!string.IsNullOrEmpty(Thresholds.GetCurrentConfig()?.ConfigPath))
                    _configurationService.SetCurrentProfileSetting("last.threshold.config.file", Thresholds.GetCurrentConfig().ConfigPath, _currentArrayType.Property.PackageName);
                _configurationService.SetCurrentProfileSetting("last.workflow.mode", CurrentWorkflowMode.ToString(), this._currentArrayType.Property.PackageName);

                // Temporary files are only created for an imported attribute table or for chosen
                // .arr files; otherwise null is passed to the workflow.
                string samplesAndAttrsPath = string.IsNullOrEmpty(_sampleAttributeFile) ? null : Path.GetTempFileName();
                string sampleArrPath = _sampleArrFiles == null || _sampleArrFiles.Count == 0 ? null : Path.GetTempFileName();
                if (_reader != null && !string.IsNullOrEmpty(samplesAndAttrsPath))
                {
                    using (var writer = new StreamWriter(samplesAndAttrsPath))
                    {
                        // The reader is rewound before the table, including rows added or deleted
                        // since import, is written out with its ID column.
                        _reader.Reset();
                        TextTableWriter.Write(writer, _reader, _reader.IDColumnName);
                    }
                }
                // The reader is disposed even when no table was written, since the form is reset
                // below.
                _reader?.Dispose();
                if (_sampleArrFiles != null && _sampleArrFiles.Count > 0)
                {
                    using (var outputStream = new FileStream(sampleArrPath, FileMode.Create))
                    {
                        using (var zipArchive = new ZipArchive(outputStream, ZipArchiveMode.Create, true))
                        {
                            foreach (var arrFile in _sampleArrFiles)
                            {
                                // Stored entries hold .CEL paths, so each is mapped back to its
                                // .arr file and added to the zip under its file name only.
                                var arr = Path.ChangeExtension(arrFile, ".arr");
                                using (Stream zipStream = zipArchive.CreateEntry(Path.GetFileName(arr)).Open())
                                {
                                    using (var bw = new BinaryWriter(zipStream))
                                    {
                                        bw.Write(File.ReadAllBytes(arr));
                                    }
                                }
                            }
                        }
                    }
                }

                // Each run gets new GUIDs, the trimmed batch name, the suitcase and batch folder
                // paths and the selected files. The full analysis configuration is passed, but
                // thresholds only when they apply.
                var workflow =
                    _workflowService.CreateWorkflow(
                        Guid.NewGuid(),
                        batchName,
                        this.CurrentArrayType,
                        this.CurrentWorkflowMode,
                        outputSuitcaseFile,
                        GetFinalOutputPath(),
                        selectedFiles,
                        Settings.GetCurrentConfig(true),
                        ShowThresholdSettings ? Thresholds.GetCurrentConfig() : null,
                        _libraryService.GetPathByPackage(CurrentArrayType.PackageName),
                        false,
                        null,
                        samplesAndAttrsPath,
                        sampleArrPath,
                        Guid.NewGuid());

                // The suitcase is released before the workflow starts.
                InputSuitcase = null;
                _workflowService.StartWorkflow(workflow);

                // Clearing the samples fires Files_CollectionChanged, which finds the suitcase
                // already released.
                SamplesCollection.ClearObservableCollection();
                BatchName = null;
                _sampleAttributeFile = null;
                if (_sampleArrFiles != null)
                {
                    _sampleArrFiles.Clear();
                    _sampleArrFiles = null;
                }
                // The shared holder is cleared first; the CurrentArrayType setter below then
                // resets the workflow mode and reloads the children with no array type.
                _currentArrayType.Property = null;
                CurrentArrayType = null;
                Settings.Reload();
                Thresholds.Initializing = true;
                Thresholds.Reload();

                // With no mode selected, this restores the profile output folder and the path
                // browser.
                SetOutputPath();
            }
            catch (Exception ex)
            {
                _dialogService.ShowMessage(ex.Message, "Analysis Error", DialogButtons.Ok, false);
            }
        }

        /// <summary>
        /// Only folders that pass the write-access check become the output path, and through the
        /// setter they are saved to the profile.
        /// </summary>
        private void OnBrowse()
        {
            string path;
            if (!_dialogService.ShowSelectFolderDialog("Select Output Folder", out path, initialPath: OutputPath))
                return;
            if (!ResourcesUtils.CheckWriteAccess(path, out string error))
            {
                _dialogService.ShowMessage(error, "Output Folder Browser", DialogButtons.Ok, false);
                return;
            }
            OutputPath = path;
        }

        /// <summary>
        /// Drops samples whose files no longer exist, removing their rows from the attribute table
        /// as well.
        /// </summary>
        private void RemoveMissingFiles()
        {
            for (int i = 0; i < SamplesCollection.Count; i++)
            {
                if (!File.Exists(SamplesCollection[i].FilePath))
                {
                    _reader?.DeleteRow(SamplesCollection[i].FilePath);
                    // The index steps back after a removal so the item that moves into this slot
                    // is checked too; with A (missing), B, removing A at 0 brings B to 0, and i
                    // returns to 0.
                    SamplesCollection.RemoveAt(i--);
                }
            }
            // An empty list leaves no samples for the attribute table to describe, so the reader
            // and its file path are dropped.
            if (SamplesCollection.Count == 0)
            {
                _reader?.Dispose();
                _reader = null;
                _sampleAttributeFile = null;
            }
        }

        /// <summary>
        /// Removes the samples ticked in the view, using the same index step-back and the same
        /// empty-list cleanup as RemoveMissingFiles.
        /// </summary>
        private void OnRemoveFiles()
        {
            for (int i = 0; i < SamplesCollection.Count; i++)
            {
                if (SamplesCollection[i].IsSelected)
                {
                    _reader?.DeleteRow(SamplesCollection[i].FilePath);
                    SamplesCollection.RemoveAt(i--);
                }
            }
            if (SamplesCollection.Count == 0)
            {
                _reader?.Dispose();
                _reader = null;
                _sampleAttributeFile = null;
            }
        }

        /// <summary>
        /// Sorts the given paths into accepted, missing, duplicate, wrong-array-type and failed
        /// files while updating the progress dialog. The completion delegate then picks an array
        /// type when none is selected, reports each problem group, adds the accepted files, and
        /// gives every new file a row in the attribute table.
        /// </summary>
        private void OnAddFiles(string[] filePaths)
        {
            var files = new List<InputFile>();
            var failedFiles = new List<string>();
            var duplicatedFiles = new List<string>();
            var differentArrayTypes = new List<string>();
            var missingFiles = new List<string>();
            // Duplicates are found by file name alone in lower case, so C:\a\S1.CEL and
            // D:\b\s1.cel count as the same sample.
            var addedFileNames = new HashSet<string>(SamplesCollection.Select(f => f.FileName.ToLower()).ToList());
            // The array type of existing samples is the starting point; a selected array type
            // overrides it, and an empty value means the first readable file decides.
            var currentArrayType = SamplesCollection.Count > 0 ? SamplesCollection.First().ArrayType : string.Empty;
            if (CurrentArrayType != null)
            {
                currentArrayType = string.IsNullOrEmpty(CurrentArrayType.ArrayTypeName) ? string.Empty : this.CurrentArrayType.ArrayTypeName;

                // With an array type but no mode yet, the workflow list is built now so a mode can
                // be preselected.
                if (CurrentWorkflowMode == null)
                    DetermineWorkflowModes(null);
            }
            _dialogService.BeginProcess(true);
            _dialogService.Progress = 0;
            _dialogService.ShowProgress = true;
            // The first delegate fills the local lists; the second gets any exception from it and,
            // if there is none, applies the results.
            TaskHelper.RunAsync(
                () =>
                {
                    for (var i = 0; i < filePaths.Length; i++)
                    {
                        var file = filePaths[i];
                        try
                        {
                            var lowerFileName = Path.GetFileName(file).ToLower();
                            if (!File.Exists(file))
                            {
                                missingFiles.Add(Path.GetFileName(file));
                            }
                            else if (addedFileNames.Contains(lowerFileName))
                            {
                                duplicatedFiles.Add(Path.GetFileName(file));
                            }
                            else
                            {
                                var sample = new InputFile(file);
                                // A file whose array type cannot be read from its header is
                                // reported as failed.
                                if (string.IsNullOrWhiteSpace(sample.ArrayType))
                                {
                                    failedFiles.Add(Path.GetFileName(file));
                                }
                                else if (!string.IsNullOrEmpty(currentArrayType) &&
                                         !currentArrayType.Equals(sample.ArrayType))
                                {
                                    var arrayType = _libraryService.GetArrayByArrayName(sample.ArrayType);
                                    var display = arrayType == null ? sample.ArrayType : arrayType.DisplayName;
                                    differentArrayTypes.Add($"[{display}] - {Path.GetFileName(file)}");
                                }
                                else
                                {
                                    // The first accepted file fixes the array type for the rest;
                                    // with files of types X, X and Y and none chosen, the two X
                                    // files are added and the Y file is reported.
                                    addedFileNames.Add(lowerFileName);
                                    files.Add(sample);
                                    if (string.IsNullOrEmpty(currentArrayType))
                                        currentArrayType = sample.ArrayType;
                                }
                            }
                            // Progress is the fraction of paths done; after the second of three
                            // files it is 2/3, about 0.667.
                            _dialogService.Progress = (i + 1) / Convert.ToDouble(filePaths.Length);
                        }
                        catch
                        {
                            failedFiles.Add(Path.GetFileName(file));
                        }
                    }
                    // Missing files get a single general message; their names are not listed.
                    if (missingFiles.Count > 0)
                    {
                        _dialogService.ShowMessage("Error while importing files, some or all files are missing. Please provide a path for Sample Filename.", null, DialogButtons.Ok, false);
                    }
                },
                (ex) =>
                {
                    // The busy state and progress bar are always cleared first, even when the work
                    // failed.
                    _dialogService.EndProcess(true);
                    _dialogService.Progress = 1;
                    _dialogService.ShowProgress = false;
                    if (ex != null)
                    {
                        _dialogService.ShowException(ex);
                        return;
                    }
                    // If files were accepted and no array type is selected, the type is resolved
                    // by array type name; failure stops here, and none of the accepted files are
                    // added.
                    if (files.Count > 0 && CurrentArrayType == null)
                    {
                        try
                        {
                            this.CurrentArrayType = GetArrayTypeObj(currentArrayType, false);
                            DetermineWorkflowModes(null);
                        }
                        catch (Exception tex)
                        {
                            _dialogService.ShowMessage(tex.Message, null, DialogButtons.Ok, false);
                            return;
                        }
                    }
                    if (failedFiles.Count > 0)
                    {
                        _dialogService.ShowMessage(
                            $"The following file(s) cannot be added, Please review batch prior to running analysis:\n{string.Join(Environment.NewLine, failedFiles)}",
                            null, DialogButtons.Ok, false);
                    }
                    if (differentArrayTypes.Count > 0)
                    {
                        _dialogService.ShowMessage(
                            $"The following file(s) cannot be added because of different array type:\n{string.Join(Environment.NewLine, differentArrayTypes)}",
                            null, DialogButtons.Ok, false);
                    }
                    if (duplicatedFiles.Count > 0)
                    {
                        _dialogService.ShowMessage(
                            $"The following file(s) have already been added:\n{string.Join(Environment.NewLine, duplicatedFiles)}",
                            null, DialogButtons.Ok, false);
                    }
                    // Accepted files are added one by one, and each add fires
                    // Files_CollectionChanged.
                    files.ForEach(f => SamplesCollection.Add(f));
                    if(_reader != null)
                    {
                        // New rows get an array sized to the table's columns, filled with the
                        // default value of each element.
                        var vals = new object[_reader.Columns.Length];
                        var knownAttrubtes = new HashSet<string>();
                        foreach (var row in _reader.Rows)
                        {
                            // Existing rows are matched by file name, so a file already in the
                            // table keeps its attributes.
                            knownAttrubtes.Add(Path.GetFileName(row.ID));
                        }
                        
                        files.ForEach(f =>
                        {
                            if (!knownAttrubtes.Contains(Path.GetFileName(f.FilePath)))
                            {
                                _reader.CreateRow(f.FilePath, vals);
                            }
                        });
                    }
                    // If nothing ended up in the list, a table just imported by AddFilesByTxt is
                    // dropped again.
                    if (SamplesCollection.Count == 0)
                    {
                        _reader?.Dispose();
                        _reader = null;
                        _sampleAttributeFile = null;
                    }
                });
        }

        /// <summary>
        /// Standard CEL import; the dialog's last folder is saved to the profile only when at least
        /// one file was chosen.
        /// </summary>
        private void AddFiles()
        {
            var defaultPath = _configurationService.GetCurrentProfileSetting("last.cel.folder", null);
            string[] paths = null;
            if (_dialogService.ShowSelectFilesDialog("Add CEL Files", new[] { ".CEL" },
                ref paths, ref defaultPath) && paths != null && paths.Length > 0)
            {
                _configurationService.SetCurrentProfileSetting("last.cel.folder", defaultPath);
                OnAddFiles(paths);
            }
        }

        protected override FrameworkElement CreateView()
        {
            var view = new AnalysisSetupView();
            // The view changes threshold panel visibility whenever ShowThresholdSettingsChanged is
            // raised.
            ShowThresholdSettingsChanged += view.OnShowThresholdSettingsChanged;
            return view;
        }

        /// <summary>
        /// Releases the watcher, child view models, service subscription, attribute reader and
        /// suitcase. Settings and Thresholds are set to null before InputSuitcase, so the suitcase
        /// setter's null-conditional calls do not touch the disposed children.
        /// </summary>
        protected override void OnDispose()
        {
            if (_fileWatcher != null)
            {
                _fileWatcher.Created -= FileWatcherEvent;
                _fileWatcher.Changed -= FileWatcherEvent;
                _fileWatcher.Dispose();
                _fileWatcher = null;
            }
            Settings?.Dispose();
            this.Settings = null;
            Thresholds?.Dispose();
            Thresholds = null;
            if (_configurationService != null)
            {
                _configurationService.LibraryPathChanged -= OnLibraryPathChanged;
                _configurationService = null;
            }

            if (SamplesCollection != null)
            {
                SamplesCollection.CollectionChanged -= Files_CollectionChanged;
                SamplesCollection = null;
            }
            _reader?.Dispose();
            InputSuitcase = null;
            base.OnDispose();
        }
    }
}
