/*
 * Holds one setup step: its name, display name, a list of typed parameters and an optional set of
 * workflow keys, with two visibility flags of which only IsVisible notifies bindings on change.
 */
using System.Collections.Generic;
using AGATHA_Resources;

namespace AGATHA_AnalysisSetup
{
	public class StepVM<T> : BaseVM
	{
		//=======================================================================//
		#region Public Properties
		public string StepName { get; private set; }

		public string StepDisplayName { get; private set; }

		public List<T> Parameters { get; private set; }

		/// <summary>
		/// Plain property: changing it raises no change notification.
		/// </summary>
		public bool IsExpanded { get; set; }

		/// <summary>
		/// Null when the constructor gets no key set; the given set is stored by reference.
		/// </summary>
		public HashSet<string> WorkflowKeys { get; private set; }

        #endregion


        //=======================================================================//
        #region private members

        private bool _isVisible = true;


        #endregion

        #region Public bindable properties
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Assigning the current value returns early, so no needless notification is
                // raised.
                if (_isVisible == value)
                    return;
                _isVisible = value;

                OnPropertyChanged("IsVisible");

            }
        }
        /// <summary>
        /// Separate from IsVisible: set by the constructor, not kept in step with IsVisible, and
        /// raises no notification.
        /// </summary>
        public bool Visible { get; set; }
        #endregion

        //=======================================================================//
        public StepVM(string stepName, string stepDisplayName, bool visible, HashSet<string> workflowsKeys = null)
		{
			StepName = stepName;
			StepDisplayName = stepDisplayName;
			// Parameters always starts empty.
			Parameters = new List<T>();
			WorkflowKeys = workflowsKeys;
            Visible = visible;
		}
	}
}
