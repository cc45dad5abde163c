using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AGATHA_Library
{
    /// <summary>
    /// The array library in the folder that the profile setting <c>folders.library</c> names, read
    /// at each call: every sub-folder with an array descriptor is an array package.
    /// </summary>
    public class LibraryService : ILibraryService
    {
        #region Private

        private static readonly EnumerationOptions _anyCase = new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive };
        private readonly IConfigurationService _configurationService;

        /// <summary>
        /// Reads the package's files that match the patterns (ignoring case) as analysis XMLs; a
        /// file that is no analysis XML is left out. An analysis XML names its step with the
        /// StepType attribute of its root element: the name of the configuration step (Step.Name)
        /// whose arg files it serves.
        /// </summary>
        private static IEnumerable<APTAnalysisXML> ReadAnalysisXMLs(IArrayType arrayType, IEnumerable<string> patterns)
        {
            var files = patterns.SelectMany(p => Directory.GetFiles(arrayType.Path, p, _anyCase))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
            var xmls = new List<APTAnalysisXML>();
            foreach (var file in files)
            {
                if (APTAnalysisXML.TryRead(file, out APTAnalysisXML xml))
                    xmls.Add(xml);
            }

            return xmls;
        }

        #endregion

        /// <summary>
        /// Creates the library service of the profile.
        /// </summary>
        public LibraryService(IConfigurationService configurationService)
        {
            _configurationService = configurationService;
        }

        /// <summary>
        /// Gets every array package of the library, by package name; none when the library folder
        /// is not set or missing.
        /// </summary>
        public IEnumerable<IArrayType> GetArrayTypes()
        {
            var library = _configurationService.GetCurrentProfileSetting("folders.library");
            if (string.IsNullOrEmpty(library) || !Directory.Exists(library))
                return new List<IArrayType>();

            var arrayTypes = new List<IArrayType>();
            foreach (var folder in Directory.GetDirectories(library).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                if (ArrayType.TryRead(folder, out ArrayType arrayType))
                    arrayTypes.Add(arrayType);
            }

            return arrayTypes;
        }

        /// <summary>
        /// Gets the array package of that name (ignoring case); null when there is none.
        /// </summary>
        public IArrayType GetArrayByPackage(string packageName)
        {
            return GetArrayTypes().FirstOrDefault(a => string.Equals(a.PackageName, packageName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the array package of that array type name (ignoring case); of several, the last by
        /// package name, so a sub-type package listed after its base is chosen. Null when there is
        /// none.
        /// </summary>
        public IArrayType GetArrayByArrayName(string arrayTypeName)
        {
            return GetArrayTypes().LastOrDefault(a => string.Equals(a.ArrayTypeName, arrayTypeName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the folder of the array package of that array type name; null when there is none.
        /// </summary>
        public string GetPathByName(string arrayTypeName)
        {
            return GetArrayByArrayName(arrayTypeName)?.Path;
        }

        /// <summary>
        /// Gets the folder of the array package of that name; null when there is none.
        /// </summary>
        public string GetPathByPackage(string packageName)
        {
            return GetArrayByPackage(packageName)?.Path;
        }

        /// <summary>
        /// Gets the array package's own analysis configurations (its <c>.analysis_settings</c>
        /// files, which read as defaults).
        /// </summary>
        public IEnumerable<IAnalysisConfiguration> GetDefaultAnalysisConfigs(IArrayType arrayType)
        {
            return AnalysisConfiguration.ReadAll(arrayType.Path);
        }

        /// <summary>
        /// Gets the array package's analysis XMLs whose file names match the extensions, of the
        /// given step when one is given. The extensions are a dialog filter
        /// ("Analysis XML (*.xml)|*.xml;*.XML", whose patterns are the parts after each '|') or a
        /// comma-separated pattern list ("*.xml,*.XML"); none match nothing.
        /// </summary>
        public IEnumerable<APTAnalysisXML> GetAnalysisXMLs(IArrayType arrayType, string extensions, string stepType = null)
        {
            var parts = (extensions ?? string.Empty).Split('|');
            var patterns = (parts.Length > 1 ? parts.Where((p, i) => i % 2 == 1) : parts)
                .SelectMany(p => p.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            return ReadAnalysisXMLs(arrayType, patterns)
                .Where(x => stepType == null || string.Equals(x.StepType, stepType, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        /// <summary>
        /// Gets the array package's analysis XMLs (<c>*.xml</c>) of the copy-number steps, whose
        /// arg-file lists read them: StepType copy_number_discovery or copynumber_ref_file.
        /// </summary>
        public IEnumerable<APTAnalysisXML> GetCnAnalysisXMLs(IArrayType arrayType)
        {
            return ReadAnalysisXMLs(arrayType, new[] { "*.xml" })
                .Where(x => string.Equals(x.StepType, "copy_number_discovery", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(x.StepType, "copynumber_ref_file", StringComparison.OrdinalIgnoreCase))
                .ToList();
        }
    }
}
