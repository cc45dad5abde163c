using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AGATHA_Library.DataAccess.TextFile;

namespace AGATHA_Library
{
    /// <summary>
    /// Number parsing, file and mutex helpers, and the run's checks on CN input files.
    /// </summary>
    public static class Utils
    {
        #region Nested types

        /// <summary>
        /// The sample counts of a reference file and the minimums they were checked against.
        /// </summary>
        public class ReferenceModelGenderInfo
        {
            /// <summary>Minimum number of male samples.</summary>
            public int MinMales { get; set; }

            /// <summary>Minimum number of female samples.</summary>
            public int MinFemales { get; set; }

            /// <summary>Male samples listed.</summary>
            public int Males { get; set; }

            /// <summary>Female samples listed.</summary>
            public int Females { get; set; }

            /// <summary>Samples listed with any other gender value.</summary>
            public int Unknown { get; set; }
        }

        #endregion

        #region Numbers

        /// <summary>
        /// The culture numbers are stored in ('.' as decimal separator).
        /// </summary>
        public static CultureInfo EnglishCulture => CultureInfo.InvariantCulture;

        /// <summary>
        /// Parses a number written in EnglishCulture.
        /// </summary>
        public static bool TryParseFloat(string value, out float result)
        {
            return float.TryParse(value, NumberStyles.Float, EnglishCulture, out result);
        }

        #endregion

        #region Files

        /// <summary>
        /// True when the file cannot be opened for exclusive access (another writer holds it).
        /// </summary>
        public static bool IsFileLocked(string path)
        {
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// Deletes the file; false when it could not be deleted.
        /// </summary>
        public static bool TryDeleteFile(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs action while holding the named (system-wide) mutex. The mutex is waited for one
        /// second at a time, up to retries times; a TimeoutException is thrown when it is still
        /// held by another process after that.
        /// </summary>
        public static void MutexLock(Action action, string mutexName, int retries)
        {
            using (var mutex = new Mutex(false, mutexName))
            {
                var acquired = false;
                for (var i = 0; i < retries && !acquired; i++)
                {
                    try
                    {
                        acquired = mutex.WaitOne(TimeSpan.FromSeconds(1));
                    }
                    catch (AbandonedMutexException)
                    {
                        // The previous owner ended without releasing it; the mutex is now ours.
                        acquired = true;
                    }
                }
                if (!acquired)
                    throw new TimeoutException($"The mutex {mutexName} is held by another process.");
                try
                {
                    action();
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        #endregion

        #region CN input checks

        /// <summary>
        /// Returns the given CEL files that have no row in the CN region calls file, a text table
        /// whose ID column cel_files lists CEL file names or paths. Files are matched by file name,
        /// ignoring case.
        /// </summary>
        public static List<string> FixedCnRegionCallsFileCheck(string regionCallsFile, HashSet<string> celFiles)
        {
            using (var reader = new TextTableReader(File.OpenRead(regionCallsFile), "cel_files", null))
            {
                reader.Initialize();
                var listed = new HashSet<string>(reader.Rows.Select(r => Path.GetFileName(r.ID)), StringComparer.OrdinalIgnoreCase);
                return celFiles.Where(f => !listed.Contains(Path.GetFileName(f))).ToList();
            }
        }

        /// <summary>
        /// Counts the samples the CN reference file lists, a text table with ID column cel_files
        /// and a column named "gender": "male" and "female" (ignoring case) count as such, any
        /// other value, or no gender column, counts as unknown. False when fewer than minMales
        /// males or minFemales females are listed, or any sample is unknown.
        /// </summary>
        public static bool ReferenceModelGenderCheck(string referenceFile, out ReferenceModelGenderInfo info, int minMales, int minFemales)
        {
            info = new ReferenceModelGenderInfo { MinMales = minMales, MinFemales = minFemales };
            using (var reader = new TextTableReader(File.OpenRead(referenceFile), "cel_files", null))
            {
                reader.Initialize();
                var genderIndex = reader.ColumnIndex("gender");
                foreach (var row in reader.Rows)
                {
                    var gender = genderIndex < 0 ? null : row.Values[genderIndex];
                    if (string.Equals(gender, "male", StringComparison.OrdinalIgnoreCase))
                        info.Males++;
                    else if (string.Equals(gender, "female", StringComparison.OrdinalIgnoreCase))
                        info.Females++;
                    else
                        info.Unknown++;
                }
            }
            return info.Males >= minMales && info.Females >= minFemales && info.Unknown == 0;
        }

        #endregion
    }
}
