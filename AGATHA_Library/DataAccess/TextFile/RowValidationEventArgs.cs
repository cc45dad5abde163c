using System;

namespace AGATHA_Library.DataAccess.TextFile
{
    /// <summary>
    /// How much a skipped row matters: a row with no ID names no sample (Warning); a row with the
    /// wrong number of fields drops a sample's attributes (Error).
    /// </summary>
    public enum RowValidationSeverity
    {
        Warning,
        Error
    }

    /// <summary>
    /// Why a row was skipped.
    /// </summary>
    public enum RowValidationErrorType
    {
        BlankId,
        WrongFieldCount
    }

    /// <summary>
    /// A data row that TextTableReader skipped.
    /// </summary>
    public class RowValidationEventArgs : EventArgs
    {
        internal RowValidationEventArgs(int rowIndex, RowValidationSeverity severity, RowValidationErrorType errorType)
        {
            RowIndex = rowIndex;
            Severity = severity;
            ErrorType = errorType;
        }

        /// <summary>
        /// Zero-based index of the row among the data rows (the header line not counted).
        /// </summary>
        public int RowIndex { get; }

        /// <summary>
        /// How much the skipped row matters.
        /// </summary>
        public RowValidationSeverity Severity { get; }

        /// <summary>
        /// Why the row was skipped.
        /// </summary>
        public RowValidationErrorType ErrorType { get; }
    }
}
