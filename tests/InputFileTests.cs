/*
 * Writes small binary CEL files by hand and checks the array type InputFile reads from them. The
 * type can come from the file's own header or from a nested parent header, and a text file or a
 * truncated one gives an empty string. Every integer is written as four big-endian bytes. Every
 * string is written as a big-endian length followed by either raw bytes or big-endian UTF-16 text.
 * Header calls itself to build the parent headers.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using AGATHA_Resources;
using Xunit;

namespace AGATHA_Tests
{
    public class InputFileTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public InputFileTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(2)]
        public void ReadsTheArrayTypeFromTheHeaderOrAParentHeader(int depth)
        {
            var path = Path.Combine(_folder, "a.CEL");
            // The using block closes the file before InputFile opens it.
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // Every file this test writes starts with these same two bytes and two integers
                // before the header.
                w.Write((byte)59);
                w.Write((byte)1);
                Int(w, 1);
                Int(w, 0);
                // With depth 2 the type sits two parent levels down, so the reader has to search
                // nested parents, not only the top header.
                Header(w, "ExampleArray", depth);
            }
            Assert.Equal("ExampleArray", new InputFile(path).ArrayType);
        }

        [Fact]
        public void AFileInAnotherFormatOrCutShortGivesAnEmptyArrayType()
        {
            var text = Path.Combine(_folder, "b.CEL");
            File.WriteAllText(text, "[CEL]\nVersion=3\n");
            Assert.Equal(string.Empty, new InputFile(text).ArrayType);

            var cut = Path.Combine(_folder, "c.CEL");
            // These are the two leading bytes and the first integer of a good file, followed by
            // only two bytes of the next integer, so the file ends before any header.
            File.WriteAllBytes(cut, new byte[] { 59, 1, 0, 0, 0, 1, 0, 0 });
            Assert.Equal(string.Empty, new InputFile(cut).ArrayType);
        }

        /// <summary>
        /// Writes a file header; the array type sits in it when depth is 0, else in the second of
        /// two parent headers, depth levels down.
        /// </summary>
        private static void Header(BinaryWriter w, string arrayType, int depth)
        {
            Bytes(w, Encoding.ASCII.GetBytes("example-data-type"));
            Bytes(w, Encoding.ASCII.GetBytes("0001"));
            Text(w, "2024-05-01T10:00:00Z");
            Text(w, "en-US");
            // A null array type, used for the first parent at each level, writes a header without
            // the type parameter.
            var withType = depth == 0 && arrayType != null;
            // Parameter count: 2 when the array type is included, otherwise 1 for scan-date alone.
            Int(w, withType ? 2 : 1);
            Parameter(w, "scan-date", "today");
            if (withType)
                Parameter(w, "affymetrix-array-type", arrayType + "\0\0");
            Int(w, depth == 0 ? 0 : 2);
            if (depth > 0)
            {
                // Each level writes a parent without the type first, so the reader must look past
                // the first parent; at depth 2 this pattern repeats for two levels.
                Header(w, null, 0);
                Header(w, arrayType, depth - 1);
            }
        }

        private static void Parameter(BinaryWriter w, string name, string value)
        {
            Text(w, name);
            Bytes(w, Encoding.BigEndianUnicode.GetBytes(value));
            Text(w, "text/plain");
        }

        private static void Int(BinaryWriter w, int value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(bytes, value);
            w.Write(bytes);
        }

        private static void Bytes(BinaryWriter w, byte[] bytes)
        {
            Int(w, bytes.Length);
            w.Write(bytes);
        }

        private static void Text(BinaryWriter w, string value)
        {
            // The length counts UTF-16 characters, not bytes, unlike Bytes, which writes a byte
            // count; for "en-US" that is 5, followed by 10 bytes of text.
            Int(w, value.Length);
            w.Write(Encoding.BigEndianUnicode.GetBytes(value));
        }
    }
}
