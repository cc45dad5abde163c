namespace AGATHA_Library.DataAccess.TextFile
{
    /// <summary>
    /// A column of a text table other than its ID column.
    /// </summary>
    public class TextTableColumn
    {
        internal TextTableColumn(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The column name, as in the header line.
        /// </summary>
        public string Name { get; }
    }
}
