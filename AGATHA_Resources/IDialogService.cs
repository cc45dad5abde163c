using System;

namespace AGATHA_Resources
{
    /// <summary>
    /// Shows messages, dialogs, file pickers and progress to the user. Every member may be called
    /// from a background thread.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Shows a message with the given buttons; true when the user answers OK or Yes.
        /// </summary>
        bool ShowMessage(string message, string caption = null, DialogButtons buttons = DialogButtons.Ok, bool isWarning = false);

        /// <summary>
        /// Shows the content (a WPF element) in a modal window with the given buttons; true when
        /// the user closes it with OK or Yes. Content that is an IValidateDialog must pass its
        /// validation before OK closes the window.
        /// </summary>
        bool ShowDialog(string title, object content, DialogButtons buttons = DialogButtons.OkCancel, double width = double.NaN,
            double height = double.NaN, bool resizable = false, bool centerOnOwner = false, bool topmost = false);

        /// <summary>
        /// Shows an exception to the user.
        /// </summary>
        void ShowException(Exception ex);

        /// <summary>
        /// Lets the user pick one file; the filter is a dialog filter ("Text (*.txt)|*.txt") or a
        /// comma-separated list of patterns.
        /// </summary>
        bool ShowSelectFileDialog(string title, string filter, out string path, string initialPath);

        /// <summary>
        /// Lets the user pick one file matching one of the patterns (for example "*.txt;*.csv").
        /// </summary>
        bool ShowSelectFileDialog(string title, string[] filters, out string path, string initialPath);

        /// <summary>
        /// Lets the user pick files matching one of the patterns; hands back the folder they came
        /// from in initialPath.
        /// </summary>
        bool ShowSelectFilesDialog(string title, string[] filters, ref string[] paths, ref string initialPath);

        /// <summary>
        /// Lets the user pick a folder.
        /// </summary>
        bool ShowSelectFolderDialog(string title, out string path, string initialPath = null);

        /// <summary>
        /// Lets the user name a file to save, with a dialog filter.
        /// </summary>
        bool ShowSaveFileDialogWithFilter(string title, string filter, string initialPath, out string fileName);

        /// <summary>
        /// Marks the start of a long process, with a wait cursor if asked.
        /// </summary>
        void BeginProcess(bool showWaitCursor);

        /// <summary>
        /// Marks the end of a long process started by BeginProcess.
        /// </summary>
        void EndProcess(bool showWaitCursor);

        /// <summary>
        /// Sets the progress of the current process, from 0 to 1.
        /// </summary>
        double Progress { set; }

        /// <summary>
        /// Shows or hides the progress.
        /// </summary>
        bool ShowProgress { set; }
    }
}
