/*
 * Tests static helpers on Utils and the batch-lock methods of GlobalConfiguration, using files
 * written into a per-test temporary folder that Dispose deletes with its contents.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AGATHA_Library;
using Xunit;

namespace AGATHA_Tests
{
    public class UtilsTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix keeps repeated or parallel runs from sharing a folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "agatha_utils_" + Guid.NewGuid().ToString("N"));

        public UtilsTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string WriteFile(string name, params string[] lines)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void RegionCallsCheckReturnsCelFilesWithoutRowsMatchingByFileNameIgnoringCase()
        {
            // Rows match by file name alone, ignoring folder and case: A.cel matches /x/a.CEL,
            // B.CEL and b.cel both match /x/B.CEL, so only C.CEL is returned.
            var calls = WriteFile("calls.txt", "cel_files\tregion\tcall", "/data/A.cel\tr1\t2", "B.CEL\tr1\t1", "b.cel\tr2\t3");
            var missing = Utils.FixedCnRegionCallsFileCheck(calls, new[] { "/x/a.CEL", "/x/B.CEL", "/x/C.CEL" }.ToHashSet());
            Assert.Equal(new[] { "/x/C.CEL" }, missing);
        }

        [Theory]
        [InlineData("male,Female,female,MALE", true)]
        [InlineData("male,female,female,female", false)]
        [InlineData("male,female,female,male,", false)]
        public void GenderCheckNeedsMinimumsAndNoUnknown(string genders, bool expected)
        {
            var values = genders.Split(',');
            // With both minimums at 2, two of each passes, three females and one male fails, and a
            // trailing empty value counts as unknown and fails although both minimums are met.
            var reference = WriteFile("ref.txt", new[] { "cel_files\tgender" }.Concat(values.Select((g, i) => $"S{i}.CEL\t{g}")).ToArray());
            Assert.Equal(expected, Utils.ReferenceModelGenderCheck(reference, out var info, 2, 2));
            Assert.Equal(values.Length, info.Males + info.Females + info.Unknown);
            Assert.Equal(values.Count(v => v.Length == 0), info.Unknown);
        }

        [Fact]
        public void BatchLockIsSeenAsThisProcesssOrAsAnotherLiveProcesss()
        {
            GlobalConfiguration.Lock(_folder);
            Assert.True(GlobalConfiguration.IsMyLock(_folder));
            // The process's own lock is not reported as locked.
            Assert.False(GlobalConfiguration.IsFileLocked(_folder, out _));

            // A live sleep process gives a PID other than this one; writing it into batch.lock
            // makes the lock look held by another running process.
            using (var other = Process.Start("sleep", "30"))
            {
                try
                {
                    File.WriteAllText(Path.Combine(_folder, "batch.lock"), other.Id.ToString());
                    Assert.False(GlobalConfiguration.IsMyLock(_folder));
                    Assert.True(GlobalConfiguration.IsFileLocked(_folder, out IntPtr owner));
                    Assert.Equal(other.Id, owner.ToInt32());
                }
                finally
                {
                    // Killing and waiting in finally makes the PID dead before the last check,
                    // which must then see the folder as unlocked.
                    other.Kill();
                    other.WaitForExit();
                }
            }
            Assert.False(GlobalConfiguration.IsFileLocked(_folder, out _));
        }
    }
}
