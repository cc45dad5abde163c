/*
 * Dialog content that lets the user pick or type a file name and checks it before it is accepted.
 * A private view model, used as DataContext, holds the existing names as FileNames along with the
 * current text. The host reads FileName and calls Validate, which hands the check to the view
 * model. Blank names are rejected, and so are names containing a character flagged by
 * ResourcesUtils.CheckForIllegalCharacter and names that match a default configuration regardless
 * of case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using AGATHA_Resources;
using AGATHA_Library;

namespace AGATHA_AnalysisSetup
{
    public partial class FileNameInputDialog : UserControl, IValidateDialog
    {
        private readonly FileNameInputDialogVM _vm;

        public FileNameInputDialog(
            List<string> existingFileNames,
            List<string> defaultNames,
            string initialFileName)
        {
            InitializeComponent();
            _vm = new FileNameInputDialogVM(existingFileNames, defaultNames, initialFileName);
            DataContext = _vm;
        }

        public string FileName => _vm.SelectedFileName;

        public bool Validate(out string error)
        {
            return _vm.Validate(out error);
        }

        /// <summary>
        /// Gives the combo box keyboard focus once it has loaded, so the user can type straight
        /// away.
        /// </summary>
        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox)?.Focus();
        }

        private class FileNameInputDialogVM : BaseVM
        {
            private string _selectedFileName;
            private readonly List<string> _defaultNames;

            public string SelectedFileName
            {
                get => _selectedFileName;
                set
                {
                    // An equal value raises no PropertyChanged.
                    if (_selectedFileName == value) return;
                    _selectedFileName = value;
                    OnPropertyChanged(nameof(SelectedFileName));
                }
            }

            public List<string> FileNames { get; private set; }

            public FileNameInputDialogVM(List<string> existingFileNames, List<string> defaultNames, string initialFileName)
            {
                FileNames = existingFileNames;
                _defaultNames = defaultNames;
                // Assigned to the field rather than the property, so no change notification fires
                // during construction.
                _selectedFileName = initialFileName;
            }

            public bool Validate(out string error)
            {
                // Checks run in this order and return the first failure; error is null only on
                // success.
                if (string.IsNullOrWhiteSpace(SelectedFileName))
                {
                    error = "Please enter a name";
                    return false;
                }

                if (!ResourcesUtils.CheckForIllegalCharacter(SelectedFileName, out char invalidChar))
                {
                    error = $"The character {invalidChar} is not allowed.";
                    return false;
                }

                // Matching ignores case, so with a default named "Standard" the input "standard"
                // is rejected. Names in FileNames are not checked here, so picking an existing one
                // passes.
                if (_defaultNames.Any(n => n.Equals(SelectedFileName, StringComparison.OrdinalIgnoreCase)))
                {
                    error = $"Cannot use the name \"{SelectedFileName}\" because it is a default configuration.";
                    return false;
                }

                error = null;
                return true;
            }
        }
    }
}
