using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;

namespace AGATHA_Resources
{
    /// <summary>
    /// Helpers for collections, names, folders and text shared by the suite's views.
    /// </summary>
    public static class ResourcesUtils
    {
        /// <summary>
        /// Characters that no file, configuration or batch name may hold, on any system.
        /// </summary>
        private static readonly char[] IllegalCharacters = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// Removes every item of the collection.
        /// </summary>
        public static void ClearObservableCollection<T>(this ObservableCollection<T> collection)
        {
            collection.Clear();
        }

        /// <summary>
        /// Gets whether the name is free of illegal characters (the ones above and control
        /// characters); when it is not, gives the first one found.
        /// </summary>
        public static bool CheckForIllegalCharacter(this string value, out char illegalChar)
        {
            foreach (var c in value)
            {
                if (Array.IndexOf(IllegalCharacters, c) >= 0 || char.IsControl(c))
                {
                    illegalChar = c;
                    return false;
                }
            }
            illegalChar = default(char);
            return true;
        }

        /// <summary>
        /// Gets whether a file can be written in the folder, by writing and deleting one; when it
        /// cannot, gives the reason.
        /// </summary>
        public static bool CheckWriteAccess(string path, out string error)
        {
            try
            {
                var probe = Path.Combine(path, Path.GetRandomFileName());
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                error = $"The folder \"{path}\" cannot be written to: {ex.Message}";
                return false;
            }
        }

        /// <summary>
        /// Creates the folder if it does not exist; false when it cannot be created.
        /// </summary>
        public static bool TryCreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the text to a temporary file named after the title and opens it in Notepad.
        /// </summary>
        public static void OpenTextInNotepad(string text, string title)
        {
            var filePath = Path.Combine(Path.GetTempPath(), title + ".txt");
            File.WriteAllText(filePath, text);
            Process.Start(new ProcessStartInfo("notepad.exe", $"\"{filePath}\"") { UseShellExecute = true });
        }
    }
}
