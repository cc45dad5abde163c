using System.IO;
using System.Linq;

namespace AGATHA_Library.DataAccess.TextFile
{
    /// <summary>
    /// Writes a text table in the format TextTableReader reads.
    /// </summary>
    public static class TextTableWriter
    {
        /// <summary>
        /// Writes the reader's headers as <c>#%key=value</c> lines, then the header line (the ID
        /// column, named idColumnName, first), then every row of the reader, tab-separated.
        /// </summary>
        public static void Write(TextWriter writer, TextTableReader reader, string idColumnName)
        {
            foreach (var header in reader.Headers)
                writer.WriteLine($"#%{header.Key}={header.Value}");
            writer.WriteLine(string.Join("\t", new[] { idColumnName }.Concat(reader.Columns.Select(c => c.Name))));
            foreach (var row in reader.Rows)
                writer.WriteLine(string.Join("\t", new[] { row.ID }.Concat(row.Values)));
        }
    }
}
