/*
 * Keeps the settingsItemsControl width matched to the surrounding ScrollViewer, limits value text
 * boxes to digit input, and selects the last combo box entry when the view loads. The Loaded,
 * SizeChanged and ScrollChanged handlers all call ResizeSettingsItemsControl. The scroll handler
 * uses _prevVerticalScrollVisble so that it resizes only when the vertical scroll bar appears or
 * disappears.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AGATHA_Library;
using AGATHA_Resources;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// Interaction logic for AnalysisSettingsView.xaml
    /// </summary>
    public partial class AnalysisSettingsView : UserControl
    {
        /// <summary>
        /// Holds the last seen visibility of the vertical scroll bar. It starts false, which
        /// matches a view that has no scroll bar yet.
        /// </summary>
        private bool _prevVerticalScrollVisble = false;
        
        public AnalysisSettingsView()
        {
            InitializeComponent();
        }

        private void ScrollViewer_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            ResizeSettingsItemsControl(sender as ScrollViewer);
        }
        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            ResizeSettingsItemsControl(sender as ScrollViewer);
        }

        private void ResizeSettingsItemsControl(ScrollViewer sv)
        {
            try
            {
                // Should never happen
                if (sv == null || settingsItemsControl == null)
                    return;

                // The width is floored at 200 before anything is subtracted. Example: an
                // ActualWidth of 150 becomes 200. If a vertical scroll bar 17 units wide is
                // visible, that drops to 183, and subtracting the 11-unit panelNameWidth sets the
                // control to 172.
                double scrollViewerWidth = Math.Max(sv.ActualWidth, 200);
                if (double.IsNaN(scrollViewerWidth) || double.IsInfinity(scrollViewerWidth))
                    return;
                
                // Exclude scroll bar width from content
                if (sv.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                    scrollViewerWidth -= System.Windows.SystemParameters.VerticalScrollBarWidth;
                
                double panelNameWidth = 11;

                // Math.Max keeps the assigned width from going below zero, because WPF rejects a
                // negative Width.
                settingsItemsControl.Width = Math.Max(0, scrollViewerWidth - panelNameWidth);
            }
            catch
            {
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                ScrollViewer sv = sender as ScrollViewer;
                if (sv != null)
                {

                    // Was Changed
                    if (_prevVerticalScrollVisble == false && sv.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                    {
                        // Only a change in visibility triggers a resize. Ordinary scrolling raises
                        // ScrollChanged far more often than the bar appears or disappears.
                        _prevVerticalScrollVisble = true;

                        // Notify settings items control so they sized accordingly
                        ResizeSettingsItemsControl(sv);
                    }
                    else if (_prevVerticalScrollVisble == true && sv.ComputedVerticalScrollBarVisibility != Visibility.Visible)
                    {
                        _prevVerticalScrollVisble = false;

                        // Notify settings items control so they sized accordingly
                        ResizeSettingsItemsControl(sv);
                    }
                }
            }
            catch
            {
            }
        }

        private void textBoxValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled throws away the typed text. Char.IsDigit accepts any
            // Unicode decimal digit, not only ASCII 0-9.
            e.Handled = !(TextBoxTextAllowed(e.Text));
        }

        private bool TextBoxTextAllowed(string val)
        {
            // TrueForAll returns true for an empty array, so input with no characters is allowed.
            return Array.TrueForAll(val.ToCharArray(), c => Char.IsDigit(c) || Char.IsControl(c));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the last configuration pair. An empty collection gives an index of -1, which
            // leaves nothing selected.
            comboBox.SelectedIndex = (comboBox.ItemsSource as ObservableCollection<Pair<string, IAnalysisConfiguration>>).Count - 1;
        }
    }
}
