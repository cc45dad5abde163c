using System;
using System.IO;
using System.Xml.Serialization;

namespace AGATHA_Library
{
    /// <summary>
    /// Reads the configuration files written by XmlSerializer.
    /// </summary>
    internal static class XmlFile
    {
        /// <summary>
        /// Reads a file with the given serializer. Returns false when the file is missing,
        /// unreadable or of another form.
        /// </summary>
        internal static bool TryRead<T>(XmlSerializer serializer, string filePath, out T value) where T : class
        {
            value = null;
            if (!File.Exists(filePath))
                return false;

            try
            {
                using (var stream = File.OpenRead(filePath))
                {
                    value = (T)serializer.Deserialize(stream);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                return false;
            }

            return true;
        }
    }
}
