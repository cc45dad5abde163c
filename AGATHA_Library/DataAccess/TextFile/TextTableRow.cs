namespace AGATHA_Library.DataAccess.TextFile
{
    /// <summary>
    /// A data row of a text table: its ID and one value for each of the reader's Columns.
    /// </summary>
    public class TextTableRow
    {
        internal TextTableRow(string id, string[] values)
        {
            ID = id;
            Values = values;
        }

        /// <summary>
        /// The value of the ID column.
        /// </summary>
        public string ID { get; set; }

        internal string[] Values { get; }
    }
}
