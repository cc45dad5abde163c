/*
 * Tests the text table reader and writer as a sample list is read: the reader gets the ID column
 * name cel_files and the alias "Sample Filename", reports invalid rows through OnInvalidRow and
 * skips them. Written output is read back to show a round trip keeps header entries, columns and
 * rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AGATHA_Library.DataAccess.TextFile;
using Xunit;

namespace AGATHA_Tests
{
    public class TextTableTests
    {
        /// <summary>
        /// The "#%" line is a header entry; data row 1 has a blank ID, row 2 lacks a field, and the
        /// empty line is neither returned nor reported.
        /// </summary>
        private const string SampleList =
            "#%resultFilePath=/out/B1\n" +
            "Sample Filename\tgender\tage\n" +
            "S01.CEL\tmale\t30\n" +
            "\tfemale\t31\n" +
            "S03.CEL\tfemale\n" +
            "\n" +
            "S04.CEL\tfemale\t33\n";

        /// <summary>
        /// FileName and the handler are set before Initialize; the file extension decides the
        /// separator, as the .CSV test shows.
        /// </summary>
        private static TextTableReader Read(string text, List<RowValidationEventArgs> errors = null, string fileName = "list.txt")
        {
            // Read as AnalysisSetupVM.AddFilesByTxt reads a sample list.
            var reader = new TextTableReader(new MemoryStream(Encoding.UTF8.GetBytes(text)), "cel_files", new[] { "Sample Filename" });
            reader.FileName = fileName;
            if (errors != null)
                reader.OnInvalidRow += errors.Add;
            reader.Initialize();
            return reader;
        }

        private static List<string> Ids(TextTableReader reader)
        {
            var ids = new List<string>();
            while (reader.MoveNext())
                ids.Add(reader.Current.ID);
            return ids;
        }

        [Fact]
        public void SampleListIsReadThroughAliasAndInvalidRowsAreReportedAndSkipped()
        {
            var errors = new List<RowValidationEventArgs>();
            using (var reader = Read(SampleList, errors))
            {
                Assert.Equal("/out/B1", reader.Headers["resultFilePath"]);
                Assert.Equal("cel_files", reader.IDColumnName);
                Assert.Equal(new[] { "gender", "age" }, reader.Columns.Select(c => c.Name));
                Assert.Equal(new[] { "S01.CEL", "S04.CEL" }, Ids(reader));
                // The blank ID is a warning and the short row an error; both rows are skipped.
                Assert.Equal(new[] { (1, RowValidationSeverity.Warning, RowValidationErrorType.BlankId), (2, RowValidationSeverity.Error, RowValidationErrorType.WrongFieldCount) },
                    errors.Select(e => (e.RowIndex, e.Severity, e.ErrorType)));
            }
        }

        [Fact]
        public void CsvSampleListIsCommaSeparatedAndWrittenBackWithTabs()
        {
            var errors = new List<RowValidationEventArgs>();
            // The ".CSV" extension selects commas despite its upper case.
            using (var reader = Read("Sample Filename,gender\nS01,female\nS02.CEL,male\n", errors, "list.CSV"))
            {
                Assert.Empty(errors);
                Assert.Equal(new[] { "gender" }, reader.Columns.Select(c => c.Name));
                var text = new StringWriter();
                TextTableWriter.Write(text, reader, reader.IDColumnName);
                // The writer uses tabs, replaces the alias with cel_files and ends every line, the
                // last included, with Environment.NewLine.
                Assert.Equal(string.Join(Environment.NewLine, "cel_files\tgender", "S01\tfemale", "S02.CEL\tmale", ""), text.ToString());
            }
        }

        [Fact]
        public void TableWithoutIdColumnThrowsNamingIt()
        {
            var ex = Assert.Throws<Exception>(() => Read("name\tgender\nS01.CEL\tmale\n"));
            Assert.Contains("Sample Filename", ex.Message);
        }

        [Fact]
        public void RowsCreatedAndDeletedAreWrittenAndReadBack()
        {
            string written;
            using (var reader = Read(SampleList))
            {
                // CreateRow takes one value per column, and DeleteRow finds "S01.CEL" despite the
                // lower-case ID.
                reader.CreateRow("/cel/S05.CEL", new object[reader.Columns.Length]);
                reader.DeleteRow("s01.cel");
                var text = new StringWriter();
                TextTableWriter.Write(text, reader, reader.IDColumnName);
                written = text.ToString();
            }
            Assert.StartsWith("#%resultFilePath=/out/B1" + Environment.NewLine + "cel_files\tgender\tage" + Environment.NewLine, written);

            var errors = new List<RowValidationEventArgs>();
            using (var reader = Read(written, errors))
            {
                Assert.Empty(errors);
                // S01 is gone and the new row follows the remaining one; the invalid rows were not
                // written, so this read reports nothing and a second write matches the first
                // exactly.
                Assert.Equal(new[] { "S04.CEL", "/cel/S05.CEL" }, Ids(reader));
                var again = new StringWriter();
                TextTableWriter.Write(again, reader, reader.IDColumnName);
                Assert.Equal(written, again.ToString());
            }
        }
    }
}
