using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace AGATHA_Resources
{
    /// <summary>
    /// A sample (CEL) file of the analysis, with its array type.
    /// </summary>
    public class InputFile : BaseVM
    {
        private const string ArrayTypeParameter = "affymetrix-array-type";

        private bool _isSelected;

        #region Constructors

        /// <summary>
        /// Initializes the file with the array type read from its header; the type is empty when
        /// the file is not a generic CEL file or cannot be read.
        /// </summary>
        public InputFile(string filePath)
            : this(filePath, ReadArrayType(filePath))
        {
        }

        /// <summary>
        /// Initializes the file with the given array type.
        /// </summary>
        public InputFile(string filePath, string arrayTypeName)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
            ArrayType = arrayTypeName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the file name of the path.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Gets the full path of the file.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Gets the array type name of the file.
        /// </summary>
        public string ArrayType { get; }

        /// <summary>
        /// Gets or sets whether the file is selected in the sample list.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        #endregion

        #region CEL header

        /// <summary>
        /// Reads the array type of a generic CEL file (all integers big-endian): magic byte 59,
        /// version byte 1, data group count, first data group position, then the file header.
        /// </summary>
        private static string ReadArrayType(string filePath)
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(filePath)))
                {
                    if (reader.ReadByte() != 59 || reader.ReadByte() != 1)
                        return string.Empty;
                    ReadInt32(reader); // data group count
                    ReadInt32(reader); // first data group position
                    return FindArrayType(reader) ?? string.Empty;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads a file header and, until the array type is found, its parent headers; gives null
        /// when neither holds it.
        /// </summary>
        private static string FindArrayType(BinaryReader reader)
        {
            ReadBytes(reader); // data type id
            ReadBytes(reader); // file id
            ReadText(reader); // creation time
            ReadText(reader); // locale
            var parameterCount = ReadInt32(reader);
            string arrayType = null;
            for (var i = 0; i < parameterCount; i++)
            {
                var name = ReadText(reader);
                var value = ReadBytes(reader);
                ReadText(reader); // type
                if (arrayType == null && string.Equals(name, ArrayTypeParameter, StringComparison.OrdinalIgnoreCase))
                    arrayType = Encoding.BigEndianUnicode.GetString(value).TrimEnd('\0');
            }
            if (arrayType != null)
                return arrayType;
            var parentCount = ReadInt32(reader);
            for (var i = 0; i < parentCount && arrayType == null; i++)
                arrayType = FindArrayType(reader);
            return arrayType;
        }

        private static int ReadInt32(BinaryReader reader)
        {
            return BinaryPrimitives.ReadInt32BigEndian(reader.ReadBytes(4));
        }

        private static byte[] ReadBytes(BinaryReader reader)
        {
            return reader.ReadBytes(ReadInt32(reader));
        }

        private static string ReadText(BinaryReader reader)
        {
            return Encoding.BigEndianUnicode.GetString(reader.ReadBytes(2 * ReadInt32(reader)));
        }

        #endregion
    }
}
