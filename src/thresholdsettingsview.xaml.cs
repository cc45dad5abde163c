/*
 * Keeps the threshold items panel as wide as its surrounding ScrollViewer. The panel never gets
 * less than 280 device-independent units, and it is narrowed by the system scroll bar width while
 * the vertical scroll bar shows. Loaded and SizeChanged always recompute the width. ScrollChanged
 * recomputes it only when the bar's visibility flips, tracked in _prevVerticalScrollVisble.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AGATHA_Library;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// Interaction logic for ThresholdSettingsView.xaml
    /// </summary>
    public partial class ThresholdSettingsView : UserControl
    {
        #region Constructor

        public ThresholdSettingsView()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Narrower panel width if the vertical scroll bar is visible
        /// </summary>
        bool _prevVerticalScrollVisble = false;
        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeThresholdItemsControl(sender as ScrollViewer);
        }

        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            ResizeThresholdItemsControl(sender as ScrollViewer);
        }

        /// <summary>
        /// Errors are swallowed, so a failed resize leaves the previous width.
        /// </summary>
        private void ResizeThresholdItemsControl(ScrollViewer sv)
        {
            try
            {
                if (sv == null || thresholdItemsControl == null)
                    return;
                // The width is floored at 280 before adjustments. With ActualWidth 250, a visible
                // bar and a bar width of 17, 280 − 17 − 11 gives 252.
                double width = Math.Max(sv.ActualWidth, 280);
                if (double.IsNaN(width) || double.IsInfinity(width))
                    return;
                if (sv.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    width -= SystemParameters.VerticalScrollBarWidth;
                }
                // Math.Max keeps the assigned width from going negative.
                thresholdItemsControl.Width = Math.Max(0, width - 11);
            }
            catch
            {

            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (sender is ScrollViewer sv)
                {
                    var currentVis = sv.ComputedVerticalScrollBarVisibility;
                    // Scrolling alone leaves visibility unchanged and does nothing; only a change
                    // of visibility against the stored flag triggers a resize.
                    if (!_prevVerticalScrollVisble && currentVis == Visibility.Visible)
                    {
                        _prevVerticalScrollVisble = true;
                        //set size
                        ResizeThresholdItemsControl(sv);
                    }
                    else if (_prevVerticalScrollVisble && currentVis != Visibility.Visible)
                    {
                        _prevVerticalScrollVisble = false;
                        //set size
                        ResizeThresholdItemsControl(sv);
                    }
                }
            }
            catch
            {

            }
        }

        #endregion
    }
}
