using System.IO;
using System.Xml.Serialization;

namespace AGATHA_Library
{
    /// <summary>
    /// A configuration kept in a file of its own. Its name is the file name without extension,
    /// and it is a default when the file sits in an array package folder; none of these is stored
    /// in the file.
    /// </summary>
    public abstract class ConfigurationFile
    {
        /// <summary>
        /// Gets or sets the configuration name.
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the full path of the configuration file.
        /// </summary>
        [XmlIgnore]
        public string ConfigPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is a default configuration of an array
        /// package.
        /// </summary>
        [XmlIgnore]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Takes the name, path and default flag from the file the configuration was read from.
        /// </summary>
        protected void SetFile(string filePath)
        {
            Name = Path.GetFileNameWithoutExtension(filePath);
            ConfigPath = Path.GetFullPath(filePath);
            IsDefault = ArrayType.TryRead(Path.GetDirectoryName(ConfigPath), out _);
        }
    }
}
