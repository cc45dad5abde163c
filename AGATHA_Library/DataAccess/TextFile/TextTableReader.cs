using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace AGATHA_Library.DataAccess.TextFile
{
    /// <summary>
    /// Reads a text table: optional <c>#%key=value</c> lines (the Headers), one tab-separated
    /// header line, then tab-separated rows; a table whose FileName ends in <c>.csv</c> is
    /// comma-separated instead. The ID column is the column named by the ID name or
    /// by one of its aliases; it is known by the ID name, and Columns are the other columns. The
    /// rows are held in memory, where they can be added and deleted.
    /// </summary>
    public class TextTableReader : IDisposable
    {
        #region Private members

        private readonly Stream _stream;
        private readonly string[] _idColumnAliases;
        private readonly List<TextTableRow> _rows = new List<TextTableRow>();
        private int _position = -1;

        #endregion

        #region Constructor

        /// <summary>
        /// A reader of the table in stream (read by Initialize). idColumnAliases may be null.
        /// </summary>
        public TextTableReader(Stream stream, string idColumnName, string[] idColumnAliases)
        {
            _stream = stream;
            IDColumnName = idColumnName;
            _idColumnAliases = idColumnAliases ?? new string[0];
        }

        #endregion

        #region Public members

        /// <summary>
        /// Raised by Initialize for each data row it skips: one with a blank ID or the wrong
        /// number of fields.
        /// </summary>
        public event Action<RowValidationEventArgs> OnInvalidRow;

        /// <summary>
        /// The file the table was read from; set it before Initialize for a <c>.csv</c> file.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The <c>#%key=value</c> lines (keys ignore case).
        /// </summary>
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The name the ID column is known by, whichever alias the file uses.
        /// </summary>
        public string IDColumnName { get; }

        /// <summary>
        /// The columns other than the ID column, in file order.
        /// </summary>
        public TextTableColumn[] Columns { get; private set; } = new TextTableColumn[0];

        /// <summary>
        /// All rows held.
        /// </summary>
        public IEnumerable<TextTableRow> Rows => _rows;

        /// <summary>
        /// The row MoveNext moved to, or null before the first and after the last.
        /// </summary>
        public TextTableRow Current => _position >= 0 && _position < _rows.Count ? _rows[_position] : null;

        /// <summary>
        /// Reads the whole table from the stream and closes it. Throws when the header line has
        /// no column named by the ID name or an alias.
        /// </summary>
        public void Initialize()
        {
            using (var reader = new StreamReader(_stream))
            {
                var line = reader.ReadLine();
                while (line != null && line.StartsWith("#%", StringComparison.Ordinal))
                {
                    var separator = line.IndexOf('=');
                    if (separator < 0)
                        Headers[line.Substring(2)] = string.Empty;
                    else
                        Headers[line.Substring(2, separator - 2)] = line.Substring(separator + 1);
                    line = reader.ReadLine();
                }

                var delimiter = FileName != null && FileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) ? ',' : '\t';
                var names = line?.Split(delimiter) ?? new string[0];
                var idIndex = Array.FindIndex(names, n => string.Equals(n, IDColumnName, StringComparison.OrdinalIgnoreCase) ||
                    _idColumnAliases.Any(a => string.Equals(n, a, StringComparison.OrdinalIgnoreCase)));
                if (idIndex < 0)
                    throw new Exception($"The table has no column named {string.Join(" or ", new[] { IDColumnName }.Concat(_idColumnAliases))}.");
                Columns = names.Where((n, i) => i != idIndex).Select(n => new TextTableColumn(n)).ToArray();

                var rowIndex = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0)
                        continue;
                    var fields = line.Split(delimiter);
                    if (fields.Length != names.Length)
                        OnInvalidRow?.Invoke(new RowValidationEventArgs(rowIndex, RowValidationSeverity.Error, RowValidationErrorType.WrongFieldCount));
                    else if (string.IsNullOrWhiteSpace(fields[idIndex]))
                        OnInvalidRow?.Invoke(new RowValidationEventArgs(rowIndex, RowValidationSeverity.Warning, RowValidationErrorType.BlankId));
                    else
                        _rows.Add(new TextTableRow(fields[idIndex], fields.Where((f, i) => i != idIndex).ToArray()));
                    rowIndex++;
                }
            }
        }

        /// <summary>
        /// Moves Current to the next row; false after the last.
        /// </summary>
        public bool MoveNext()
        {
            if (_position < _rows.Count)
                _position++;
            return _position < _rows.Count;
        }

        /// <summary>
        /// Moves back before the first row.
        /// </summary>
        public void Reset()
        {
            _position = -1;
        }

        /// <summary>
        /// Adds a row; values are one for each of Columns (null gives an empty value).
        /// </summary>
        public void CreateRow(string id, object[] values)
        {
            _rows.Add(new TextTableRow(id, values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray()));
        }

        /// <summary>
        /// Deletes the rows whose ID is id (ignoring case).
        /// </summary>
        public void DeleteRow(string id)
        {
            _rows.RemoveAll(r => string.Equals(r.ID, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Closes the stream and drops the rows.
        /// </summary>
        public void Dispose()
        {
            _stream.Dispose();
            _rows.Clear();
            _position = -1;
        }

        #endregion

        #region Internal members

        /// <summary>
        /// Index in a row's values of the column named name (ignoring case), or -1.
        /// </summary>
        internal int ColumnIndex(string name)
        {
            return Array.FindIndex(Columns, c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion
    }
}
