using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using Microsoft.Win32;

namespace AGATHA_Resources
{
    /// <summary>
    /// WPF implementation of IDialogService. Every member runs on the application's UI thread,
    /// waiting for it when called from another thread.
    /// </summary>
    public class DialogService : IDialogService
    {
        #region Fields

        private double _progress;
        private bool _showProgress;

        #endregion

        #region Messages and dialogs

        /// <summary>
        /// Shows a message box with the given buttons and a warning or information icon; true
        /// when the user answers OK or Yes.
        /// </summary>
        public bool ShowMessage(string message, string caption = null, DialogButtons buttons = DialogButtons.Ok, bool isWarning = false)
        {
            return OnUiThread(() =>
            {
                var result = MessageBox.Show(message, caption ?? string.Empty, ToMessageBoxButton(buttons),
                    isWarning ? MessageBoxImage.Warning : MessageBoxImage.Information);
                return result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
            });
        }

        /// <summary>
        /// Shows the content (a FrameworkElement) above the buttons in a modal window owned by the
        /// main window; true when the user closes it with OK or Yes. A NaN width or height sizes
        /// the window to its content. Content that is an IValidateDialog closes on OK only when
        /// Validate passes; otherwise its error is shown and the window stays.
        /// </summary>
        public bool ShowDialog(string title, object content, DialogButtons buttons = DialogButtons.OkCancel, double width = double.NaN,
            double height = double.NaN, bool resizable = false, bool centerOnOwner = false, bool topmost = false)
        {
            return OnUiThread(() =>
            {
                var window = new Window
                {
                    Title = title,
                    Owner = Application.Current.MainWindow,
                    Width = width,
                    Height = height,
                    SizeToContent = (double.IsNaN(width) ? SizeToContent.Width : SizeToContent.Manual) |
                                    (double.IsNaN(height) ? SizeToContent.Height : SizeToContent.Manual),
                    ResizeMode = resizable ? ResizeMode.CanResize : ResizeMode.NoResize,
                    WindowStartupLocation = centerOnOwner ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                    Topmost = topmost,
                    ShowInTaskbar = false
                };

                var buttonPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(8)
                };
                var okButton = new Button
                {
                    Content = buttons == DialogButtons.YesNo ? "Yes" : "OK",
                    IsDefault = true,
                    MinWidth = 75
                };
                okButton.Click += (sender, e) =>
                {
                    if (content is IValidateDialog validateDialog && !validateDialog.Validate(out string error))
                    {
                        MessageBox.Show(window, error, title, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    window.DialogResult = true;
                };
                buttonPanel.Children.Add(okButton);
                if (buttons != DialogButtons.Ok)
                {
                    // A cancel button closes a modal window with DialogResult false by itself.
                    buttonPanel.Children.Add(new Button
                    {
                        Content = buttons == DialogButtons.YesNo ? "No" : "Cancel",
                        IsCancel = true,
                        MinWidth = 75,
                        Margin = new Thickness(8, 0, 0, 0)
                    });
                }

                var panel = new DockPanel();
                DockPanel.SetDock(buttonPanel, Dock.Bottom);
                panel.Children.Add(buttonPanel);
                panel.Children.Add((FrameworkElement)content);
                window.Content = panel;

                return window.ShowDialog() == true;
            });
        }

        /// <summary>
        /// Shows the exception's message in a message box.
        /// </summary>
        public void ShowException(Exception ex)
        {
            ShowMessage(ex.Message, "Error", DialogButtons.Ok, true);
        }

        #endregion

        #region File and folder dialogs

        /// <summary>
        /// Lets the user pick one file; the filter is a dialog filter (with '|') used as is, or a
        /// comma-separated list of patterns.
        /// </summary>
        public bool ShowSelectFileDialog(string title, string filter, out string path, string initialPath)
        {
            var paths = OnUiThread(() => ShowFileDialog(new OpenFileDialog(), title, ToFilter(filter), initialPath));
            path = paths?[0];
            return paths != null;
        }

        /// <summary>
        /// Lets the user pick one file; each filter is a pattern list ("*.txt;*.csv") or an
        /// extension (".CEL").
        /// </summary>
        public bool ShowSelectFileDialog(string title, string[] filters, out string path, string initialPath)
        {
            var paths = OnUiThread(() => ShowFileDialog(new OpenFileDialog(), title, ToFilter(filters), initialPath));
            path = paths?[0];
            return paths != null;
        }

        /// <summary>
        /// Lets the user pick files; on OK gives the chosen paths and, in initialPath, the folder
        /// of the first one.
        /// </summary>
        public bool ShowSelectFilesDialog(string title, string[] filters, ref string[] paths, ref string initialPath)
        {
            var folder = initialPath;
            var chosen = OnUiThread(() => ShowFileDialog(new OpenFileDialog { Multiselect = true }, title, ToFilter(filters), folder));
            if (chosen == null)
                return false;
            paths = chosen;
            initialPath = Path.GetDirectoryName(chosen[0]);
            return true;
        }

        /// <summary>
        /// Lets the user pick a folder, starting in initialPath when it exists.
        /// </summary>
        public bool ShowSelectFolderDialog(string title, out string path, string initialPath = null)
        {
            path = OnUiThread(() =>
            {
                var dialog = new OpenFolderDialog { Title = title };
                if (Directory.Exists(initialPath))
                    dialog.InitialDirectory = initialPath;
                return dialog.ShowDialog() == true ? dialog.FolderName : null;
            });
            return path != null;
        }

        /// <summary>
        /// Lets the user name a file to save; the filter is taken as by ShowSelectFileDialog.
        /// </summary>
        public bool ShowSaveFileDialogWithFilter(string title, string filter, string initialPath, out string fileName)
        {
            var paths = OnUiThread(() => ShowFileDialog(new SaveFileDialog(), title, ToFilter(filter), initialPath));
            fileName = paths?[0];
            return paths != null;
        }

        #endregion

        #region Process and progress

        /// <summary>
        /// Shows the wait cursor when asked.
        /// </summary>
        public void BeginProcess(bool showWaitCursor)
        {
            if (showWaitCursor)
                OnUiThread(() => { Mouse.OverrideCursor = Cursors.Wait; });
        }

        /// <summary>
        /// Puts the normal cursor back when asked.
        /// </summary>
        public void EndProcess(bool showWaitCursor)
        {
            if (showWaitCursor)
                OnUiThread(() => { Mouse.OverrideCursor = null; });
        }

        /// <summary>
        /// Sets the progress, from 0 to 1, shown in the main window's task-bar button.
        /// </summary>
        public double Progress
        {
            set
            {
                OnUiThread(() =>
                {
                    _progress = value;
                    UpdateTaskbarProgress();
                });
            }
        }

        /// <summary>
        /// Shows or hides the progress in the main window's task-bar button.
        /// </summary>
        public bool ShowProgress
        {
            set
            {
                OnUiThread(() =>
                {
                    _showProgress = value;
                    UpdateTaskbarProgress();
                });
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Shows the file dialog; the chosen paths, or null when the user cancels.
        /// </summary>
        private static string[] ShowFileDialog(FileDialog dialog, string title, string filter, string initialPath)
        {
            dialog.Title = title;
            dialog.Filter = filter;
            if (Directory.Exists(initialPath))
                dialog.InitialDirectory = initialPath;
            return dialog.ShowDialog() == true ? dialog.FileNames : null;
        }

        /// <summary>
        /// A dialog filter kept as is, or a comma-separated pattern list turned into one entry.
        /// </summary>
        private static string ToFilter(string filter)
        {
            if (string.IsNullOrEmpty(filter) || filter.Contains('|'))
                return filter;
            return ToFilterEntry(filter.Split(','));
        }

        /// <summary>
        /// One dialog filter entry for each pattern list ("*.txt;*.csv") or extension (".CEL").
        /// </summary>
        private static string ToFilter(string[] filters)
        {
            return string.Join("|", filters.Select(f => ToFilterEntry(f.Split(';'))));
        }

        /// <summary>
        /// One dialog filter entry for the patterns; an extension such as ".CEL" becomes "*.CEL".
        /// </summary>
        private static string ToFilterEntry(string[] patterns)
        {
            var list = string.Join(";", patterns.Select(p => p.Trim()).Select(p => p.StartsWith(".") ? "*" + p : p));
            return $"Files ({list})|{list}";
        }

        private static MessageBoxButton ToMessageBoxButton(DialogButtons buttons)
        {
            switch (buttons)
            {
                case DialogButtons.OkCancel:
                    return MessageBoxButton.OKCancel;
                case DialogButtons.YesNo:
                    return MessageBoxButton.YesNo;
                default:
                    return MessageBoxButton.OK;
            }
        }

        /// <summary>
        /// Shows the progress values in the main window's task-bar button.
        /// </summary>
        private void UpdateTaskbarProgress()
        {
            var window = Application.Current.MainWindow;
            if (window.TaskbarItemInfo == null)
                window.TaskbarItemInfo = new TaskbarItemInfo();
            window.TaskbarItemInfo.ProgressValue = _progress;
            window.TaskbarItemInfo.ProgressState = _showProgress ? TaskbarItemProgressState.Normal : TaskbarItemProgressState.None;
        }

        /// <summary>
        /// Runs the function on the UI thread, waiting for it when called from another thread.
        /// </summary>
        private static T OnUiThread<T>(Func<T> action)
        {
            var dispatcher = Application.Current.Dispatcher;
            return dispatcher.CheckAccess() ? action() : dispatcher.Invoke(action);
        }

        /// <summary>
        /// Runs the action on the UI thread, waiting for it when called from another thread.
        /// </summary>
        private static void OnUiThread(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        #endregion
    }
}
