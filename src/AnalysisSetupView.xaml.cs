/*
 * Code-behind that hides or shows the threshold-settings area and mirrors the data grid's
 * multi-selection into each InputFile's IsSelected flag. To hide the area, it sets columns 3 and 4
 * of mainGrid to zero pixels after saving their widths, and it restores those widths when the area
 * is shown again. Column updates run on grid load and whenever OnShowThresholdSettingsChanged is
 * invoked. Both paths read the AnalysisSetupVM from DataContext and do nothing without one. A
 * first-run flag and the last ShowThresholdSettings value seen decide whether any width actually
 * changes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AGATHA_Resources;

namespace AGATHA_AnalysisSetup
{
    public partial class AnalysisSetupView : UserControl
    {
        /// <summary>
        /// Set while selection flags are being rewritten, so a SelectionChanged raised during that
        /// work returns at once instead of running the copy again.
        /// </summary>
        private bool _ignoreDataGridSelectionChanged = false;

        public AnalysisSetupView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Widths put back when thresholds are shown again; they are overwritten with the live
        /// widths each time the columns are collapsed.
        /// </summary>
        private GridLength _originalSplitterWidth = new GridLength(1, GridUnitType.Auto);
        private GridLength _originalThresholdWidth = new GridLength(1, GridUnitType.Star);
        /// <summary>
        /// True until the first call that passes the DataContext and column-count checks; that call
        /// can only collapse, never restore.
        /// </summary>
        private bool _initializing = true;

        private void mainGrid_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateColumnWidths();
        }

        private void UpdateColumnWidths()
        {
            if (!(this.DataContext is AnalysisSetupVM vm))
                return;

            // The fixed column indices below assume exactly five columns, so any other layout is
            // left untouched.
            if (mainGrid?.ColumnDefinitions == null || mainGrid.ColumnDefinitions.Count != 5)
                return;

            const int splitterColumn = 3;
            const int thresholdColumn = 4;

            if (_initializing)
            {
                _initializing = false;
                // At start-up the columns still have their XAML widths, so they need collapsing
                // only when thresholds are hidden.
                if (!vm.ShowThresholdSettings)
                {
                    // Save original widths
                    _originalSplitterWidth = mainGrid.ColumnDefinitions[splitterColumn].Width;
                    _originalThresholdWidth = mainGrid.ColumnDefinitions[thresholdColumn].Width;

                    // Collapse columns
                    mainGrid.ColumnDefinitions[splitterColumn].Width = new GridLength(0, GridUnitType.Pixel);
                    mainGrid.ColumnDefinitions[thresholdColumn].Width = new GridLength(0, GridUnitType.Pixel);
                }
            }
            else if (_prevShowThresholdSettings != vm.ShowThresholdSettings)
            {
                // Reached only on a real change of ShowThresholdSettings, so a repeated
                // notification with the same value cannot overwrite the saved widths with zeros.
                if (vm.ShowThresholdSettings)
                {
                    // Restore
                    mainGrid.ColumnDefinitions[splitterColumn].Width = _originalSplitterWidth;
                    mainGrid.ColumnDefinitions[thresholdColumn].Width = _originalThresholdWidth;
                }
                else
                {
                    // Save and collapse
                    _originalSplitterWidth = mainGrid.ColumnDefinitions[splitterColumn].Width;
                    _originalThresholdWidth = mainGrid.ColumnDefinitions[thresholdColumn].Width;

                    mainGrid.ColumnDefinitions[splitterColumn].Width = new GridLength(0, GridUnitType.Pixel);
                    mainGrid.ColumnDefinitions[thresholdColumn].Width = new GridLength(0, GridUnitType.Pixel);
                }
            }

            // Recorded on every call, including the first, so the next change is detected against
            // the start-up value.
            _prevShowThresholdSettings = vm.ShowThresholdSettings;
        }

        public void OnShowThresholdSettingsChanged(object sender, DatabindableEventArgs e)
        {
            UpdateColumnWidths();
        }

        private bool _prevShowThresholdSettings = false;

        private void _inputDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ignoreDataGridSelectionChanged || _inputDataGrid == null)
                return;

            if (!(DataContext is AnalysisSetupVM vm))
                return;

            // Flags are rebuilt from scratch: every sample is cleared, then each row currently
            // selected in the grid is set. For example, moving the selection from A and B to A and
            // C leaves A and C true and B false.
            _ignoreDataGridSelectionChanged = true;

            // Clear all IsSelected
            foreach (InputFile input in vm.SamplesCollection)
                input.IsSelected = false;

            // Set from grid's current selection
            foreach (var item in _inputDataGrid.SelectedItems)
            {
                ((InputFile)item).IsSelected = true;
            }

            _ignoreDataGridSelectionChanged = false;
        }



    }
}
