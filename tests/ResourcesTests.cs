/*
 * Tests the string extensions and helpers of the resources library: illegal-character detection,
 * the English-only check, folder write-access probing and the background runner's error hand-off.
 * Each test uses only in-memory strings or the system temp folder.
 */
using System;
using System.IO;
using System.Threading;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using Xunit;

namespace AGATHA_Tests
{
    public class ResourcesTests
    {
        /// <summary>
        /// A valid name is expected to give '\0' as the out character; an invalid one gives the
        /// offending character, e.g. ':' for "Batch:1".
        /// </summary>
        [Theory]
        [InlineData("Batch 1", true, '\0')]
        [InlineData("Batch:1", false, ':')]
        [InlineData("a/b", false, '/')]
        public void CheckForIllegalCharacter_RefusesAndReportsTheCharacter(string name, bool valid, char expected)
        {
            Assert.Equal(valid, name.CheckForIllegalCharacter(out char illegal));
            Assert.Equal(expected, illegal);
        }

        [Theory]
        [InlineData("Batch_01", true)]
        [InlineData("Bätch", false)]
        public void IsEnglish_RefusesNonEnglishCharacters(string name, bool expected)
        {
            Assert.Equal(expected, name.IsEnglish());
        }

        [Fact]
        public void CheckWriteAccess_ReportsAFolderThatCannotBeWritten()
        {
            // A new GUID name under temp does not exist, so the write check must fail with that
            // path in its message, while temp itself must pass with a null error.
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.False(ResourcesUtils.CheckWriteAccess(missing, out string error));
            Assert.Contains(missing, error);
            Assert.True(ResourcesUtils.CheckWriteAccess(Path.GetTempPath(), out error));
            Assert.Null(error);
        }

        [Fact]
        public void RunAsync_HandsTheWorkExceptionToCompleted()
        {
            Exception received = null;
            // The callback runs on another thread, so the event lets the test wait for it; the
            // 10-second limit stops a missing callback from hanging the run.
            var done = new ManualResetEventSlim();
            TaskHelper.RunAsync(() => throw new InvalidOperationException("boom"), ex => { received = ex; done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            Assert.IsType<InvalidOperationException>(received);
        }
    }
}
