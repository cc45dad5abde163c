/*
 * Builds an isolated profile over a copy of the example library. It climbs from the test binaries'
 * folder to the folder holding the solution file, then copies every file under stubs/library into
 * a fresh temporary folder, keeping relative paths. Finally it writes the profile's library
 * setting to point at that copy, and creates the library service only after the setting is in
 * place.
 */
using System;
using System.IO;
using AGATHA_Library;

namespace AGATHA_Tests
{
    /// <summary>
    /// A temporary folder holding a copy of the example library of stubs/ and a profile whose
    /// setting folders.library points at it, with the services built on them.
    /// </summary>
    internal sealed class ExampleProfile : IDisposable
    {
        /// <summary>
        /// The package folder name inside the copied library, which tests pass wherever a package
        /// name is asked for.
        /// </summary>
        public const string Package = "ExampleArray_r1";

        public ExampleProfile()
        {
            Repo = AppContext.BaseDirectory;
            // Walks up one folder at a time; if no solution file is found, GetDirectoryName
            // eventually gives null and Path.Combine throws.
            while (!File.Exists(Path.Combine(Repo, "AGATHA.slnx")))
                Repo = Path.GetDirectoryName(Repo);
            Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "agatha_tests_" + Guid.NewGuid().ToString("N"))).FullName;
            LibraryFolder = Path.Combine(Folder, "library");
            var stubs = Path.Combine(Repo, "stubs", "library");
            foreach (var file in Directory.GetFiles(stubs, "*", SearchOption.AllDirectories))
            {
                // GetRelativePath keeps each file's place under the stubs library, so its
                // subfolders, such as package folders, are recreated in the copy.
                var copy = Path.Combine(LibraryFolder, Path.GetRelativePath(stubs, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            ProfileFolder = Path.Combine(Folder, "profile");
            Config = new ConfigurationService(ProfileFolder);
            Config.SetCurrentProfileSetting("folders.library", LibraryFolder);
            Library = new LibraryService(Config);
        }

        public string Repo { get; }
        public string Folder { get; }
        public string LibraryFolder { get; }
        public string ProfileFolder { get; }
        public ConfigurationService Config { get; }
        public LibraryService Library { get; }

        public void Dispose() => Directory.Delete(Folder, true);
    }
}
