using System.Collections.Generic;

namespace AGATHA_Library
{
    /// <summary>
    /// The array library: its array packages and their files.
    /// </summary>
    public interface ILibraryService
    {
        /// <summary>
        /// Gets every array package of the library.
        /// </summary>
        IEnumerable<IArrayType> GetArrayTypes();

        /// <summary>
        /// Gets the array package of that name; null when there is none.
        /// </summary>
        IArrayType GetArrayByPackage(string packageName);

        /// <summary>
        /// Gets the array package of that array type name; null when there is none.
        /// </summary>
        IArrayType GetArrayByArrayName(string arrayTypeName);

        /// <summary>
        /// Gets the folder of the array package of that array type name; null when there is none.
        /// </summary>
        string GetPathByName(string arrayTypeName);

        /// <summary>
        /// Gets the folder of the array package of that name; null when there is none.
        /// </summary>
        string GetPathByPackage(string packageName);

        /// <summary>
        /// Gets the array package's own analysis configurations (its defaults).
        /// </summary>
        IEnumerable<IAnalysisConfiguration> GetDefaultAnalysisConfigs(IArrayType arrayType);

        /// <summary>
        /// Gets the array package's analysis XMLs whose file names match the extensions (a dialog
        /// filter or a comma-separated pattern list), of the given step when one is given.
        /// </summary>
        IEnumerable<APTAnalysisXML> GetAnalysisXMLs(IArrayType arrayType, string extensions, string stepType = null);

        /// <summary>
        /// Gets the array package's analysis XMLs of the copy-number steps.
        /// </summary>
        IEnumerable<APTAnalysisXML> GetCnAnalysisXMLs(IArrayType arrayType);
    }
}
