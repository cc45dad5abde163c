/*
 * Base for settings panel view models: it holds the dialog, configuration and library services
 * plus shared ViewProperty objects for array type, workflow mode and input suitcase. The
 * constructor subscribes to array-type and workflow-mode changes and forwards them to virtual
 * hooks that subclasses override. Disposal unhooks both subscriptions and clears those fields, so
 * these properties must not be used afterwards.
 */
using AGATHA_Resources;
using AGATHA_Library;

using System;


using Microsoft.Win32;

namespace AGATHA_AnalysisSetup
{
	public abstract class SettingsPanelVM : DisposableVM
	{
        public const string SUITCASE_CONFIG_NAME = "Batch Configuration";

        //=======================================================================//
        #region Protected members

        protected readonly IDialogService _dialogService;
		protected IConfigurationService _configService;
		protected readonly ILibraryService _libraryService;

        private ViewProperty<IArrayType> _arrayType;
        protected ViewProperty<WorkflowMode> WorkflowMode;

		private readonly ViewProperty<IAnalysisResult> _inputSuitcase;

        #endregion

        //=======================================================================//
        #region Public Properties

        public IArrayType CurrentArrayType
        {
            get { return _arrayType.Property; }
            set
            {
                // Assigning an equal array type skips the write; a null value is always written.
                if (value != null && value.Equals(_arrayType.Property))
                    return;
                _arrayType.Property = value;
            }
        }

        /// <summary>
        /// Depends on WorkflowMode, which OnDispose sets to null, so reading this after disposal
        /// fails.
        /// </summary>
        public string CurrentWorkflowType { get { return WorkflowMode.Property.WorkflowName; } }

        protected IAnalysisResult InputSuitcase { get { return _inputSuitcase.Property; } }

        protected string ArrayCategory
        {
            get
            {
                // Null when no array type is set.
                return CurrentArrayType?.ArrayCategory;
            }
        }

        #endregion

        //=======================================================================//
        #region Constructor

        protected SettingsPanelVM(IDialogService dialogService, IConfigurationService configService, ILibraryService libraryService, ViewProperty<IArrayType> arrayType, ViewProperty<WorkflowMode> workflowMode, ViewProperty<IAnalysisResult> inputSuitcase)
		{
            _dialogService = dialogService;
            _configService = configService;
            _libraryService = libraryService;

            _arrayType = arrayType;
            // These handlers keep this panel reachable from the shared properties until OnDispose
            // removes them.
            _arrayType.PropertyChanged += arrayType_PropertyChanged;
            WorkflowMode = workflowMode;
            WorkflowMode.PropertyChanged += workflowMode_PropertyChanged;
            // The input suitcase is only read through InputSuitcase; no change handler is attached
            // to it, so it needs no unhooking.
            _inputSuitcase = inputSuitcase;
        }

        #endregion

        private void arrayType_PropertyChanged()
        {
            OnArrayTypeChanged();
        }

        private void workflowMode_PropertyChanged()
        {
            OnWorkflowModeChanged();
        }

        /// <summary>
        /// Empty by default; subclasses override it to react to a new array type.
        /// </summary>
        protected virtual void OnArrayTypeChanged() { }

        protected virtual void OnWorkflowModeChanged()
        {
        }

        protected override void OnDispose()
        {
            // The null checks let OnDispose run more than once without failing; base.OnDispose
            // runs after both handlers are removed.
            if (_arrayType != null)
            {
                _arrayType.PropertyChanged -= arrayType_PropertyChanged;
                _arrayType = null;
            }
            if (WorkflowMode != null)
            {
                WorkflowMode.PropertyChanged -= workflowMode_PropertyChanged;
                WorkflowMode = null;
            }
            base.OnDispose();
        }
    }
}
