using System;
using System.Xml.Serialization;

namespace AGATHA_Library
{
    /// <summary>
    /// An array package of the library.
    /// </summary>
    public interface IArrayType
    {
        /// <summary>
        /// Gets the array type name, as sample files and analysis XMLs name it.
        /// </summary>
        string ArrayTypeName { get; }

        /// <summary>
        /// Gets the package name: the name of the package folder.
        /// </summary>
        string PackageName { get; }

        /// <summary>
        /// Gets the name shown to the user.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the full path of the package folder.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Gets the analysis category of the array (empty for none).
        /// </summary>
        string ArrayCategory { get; }
    }

    /// <summary>
    /// An array package read from the descriptor file <c>array_type.descriptor</c> in the package
    /// folder, written by XmlSerializer of this class:
    /// <c>&lt;ArrayType ArrayTypeName="..." DisplayName="..." ArrayCategory="..." /&gt;</c>.
    /// PackageName (the folder name) and Path (the folder's full path) are not stored. Two array
    /// types are equal when their package names are equal, ignoring case.
    /// </summary>
    [XmlRoot("ArrayType")]
    public class ArrayType : IArrayType
    {
        private const string DescriptorFileName = "array_type.descriptor";
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(ArrayType));

        /// <summary>
        /// Gets or sets the array type name.
        /// </summary>
        [XmlAttribute]
        public string ArrayTypeName { get; set; }

        /// <summary>
        /// Gets the package name: the name of the package folder.
        /// </summary>
        [XmlIgnore]
        public string PackageName { get; private set; }

        /// <summary>
        /// Gets or sets the name shown to the user.
        /// </summary>
        [XmlAttribute]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets the full path of the package folder.
        /// </summary>
        [XmlIgnore]
        public string Path { get; private set; }

        /// <summary>
        /// Gets or sets the analysis category of the array.
        /// </summary>
        [XmlAttribute]
        public string ArrayCategory { get; set; }

        /// <summary>
        /// Reads the descriptor of a package folder. Returns false when the folder has no readable
        /// descriptor.
        /// </summary>
        public static bool TryRead(string packageFolder, out ArrayType arrayType)
        {
            var folder = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(packageFolder));
            var descriptor = System.IO.Path.Combine(folder, DescriptorFileName);
            if (!XmlFile.TryRead(_serializer, descriptor, out arrayType))
                return false;

            arrayType.PackageName = System.IO.Path.GetFileName(folder);
            arrayType.Path = folder;
            return true;
        }

        /// <summary>
        /// Compares the package names, ignoring case.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is IArrayType other &&
                string.Equals(PackageName, other.PackageName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets a hash code consistent with <see cref="Equals(object)"/>.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(PackageName ?? string.Empty);
        }
    }
}
