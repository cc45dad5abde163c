using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AGATHA_Library.DataAccess.TextFile;

namespace AGATHA_Library
{
    /// <summary>
    /// A sample of a batch: its CEL file name and the path the file was read from.
    /// </summary>
    public class SampleInfo
    {
        private SampleInfo(string fileName, string filePath)
        {
            FileName = fileName;
            FilePath = filePath;
        }

        /// <summary>
        /// The CEL file name.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// The CEL file path.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Reads a batch's sample information, fully, before it returns. The text form is a text
        /// table with ID column cel_files (the file name) and a cel_filepath column; the binary
        /// form, written with BinaryWriter, is a count (Int32) then each file name and path.
        /// </summary>
        public static IEnumerable<SampleInfo> ReadFrom(Stream stream, bool isBinary)
        {
            var infos = new List<SampleInfo>();
            if (isBinary)
            {
                using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
                {
                    var count = reader.ReadInt32();
                    for (var i = 0; i < count; i++)
                        infos.Add(new SampleInfo(reader.ReadString(), reader.ReadString()));
                }
                return infos;
            }

            using (var table = new TextTableReader(stream, "cel_files", null))
            {
                table.Initialize();
                var pathIndex = table.ColumnIndex("cel_filepath");
                infos.AddRange(table.Rows.Select(r => new SampleInfo(r.ID, r.Values[pathIndex])));
            }
            return infos;
        }
    }
}
