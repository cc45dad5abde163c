using System.Xml.Serialization;

namespace AGATHA_Library
{
    /// <summary>
    /// A file parameter of an analysis step.
    /// </summary>
    public interface IAnalysisFile
    {
        /// <summary>
        /// Gets or sets the parameter name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the single-parameter name.
        /// </summary>
        string SingleName { get; set; }

        /// <summary>
        /// Gets the description shown to the user.
        /// </summary>
        string Display { get; }

        /// <summary>
        /// Gets or sets the file value: a full path, or a bare file name relative to the array folder.
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// Gets or sets the file types: a dialog filter ("All (*.txt)|*.txt") or a comma-separated glob list ("*.xml,*.XML").
        /// </summary>
        string Extensions { get; set; }

        /// <summary>
        /// Gets a value indicating whether a value is required.
        /// </summary>
        bool Required { get; }

        /// <summary>
        /// Gets a value indicating whether the parameter is shown.
        /// </summary>
        bool Visible { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the file input is enabled.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the genotypes file is read as hints.
        /// </summary>
        bool IsHint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the genotypes file is read as inbred.
        /// </summary>
        bool IsInbred { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the parameter toggles between hints and inbred.
        /// </summary>
        bool IsHintOrInbred { get; set; }

        /// <summary>
        /// Gets a value indicating whether a check box is shown beside the input.
        /// </summary>
        bool ShowCheckbox { get; }

        /// <summary>
        /// Gets the text of the check box.
        /// </summary>
        string CheckboxText { get; }

        /// <summary>
        /// Gets the default state of the check box.
        /// </summary>
        bool DefaultChecked { get; }

        /// <summary>
        /// Gets or sets the state of the check box.
        /// </summary>
        bool IsChecked { get; set; }

        /// <summary>
        /// Gets the type of the numeric value, if the parameter has one.
        /// </summary>
        string ValueType { get; }

        /// <summary>
        /// Gets or sets the numeric value.
        /// </summary>
        double ParameterValue { get; set; }

        /// <summary>
        /// Gets the default numeric value.
        /// </summary>
        double DefaultValue { get; }

        /// <summary>
        /// Gets the lowest numeric value allowed.
        /// </summary>
        double MinValue { get; }

        /// <summary>
        /// Gets the highest numeric value allowed.
        /// </summary>
        double MaxValue { get; }

        /// <summary>
        /// Gets the input control ("list" offers the array folder's files that match Extensions).
        /// </summary>
        string ControlType { get; }
    }

    /// <summary>
    /// A file parameter of an analysis step, stored as element <c>File</c> under
    /// <c>AnalysisFiles</c> of a step (see <see cref="AnalysisConfiguration"/>); every member is an
    /// attribute of it.
    /// </summary>
    public class AnalysisFile : IAnalysisFile
    {
        /// <summary>
        /// Gets or sets the parameter name.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the single-parameter name.
        /// </summary>
        [XmlAttribute]
        public string SingleName { get; set; }

        /// <summary>
        /// Gets or sets the description shown to the user.
        /// </summary>
        [XmlAttribute]
        public string Display { get; set; }

        /// <summary>
        /// Gets or sets the file value: a full path, or a bare file name relative to the array folder.
        /// </summary>
        [XmlAttribute]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the file types: a dialog filter ("All (*.txt)|*.txt") or a comma-separated glob list ("*.xml,*.XML").
        /// </summary>
        [XmlAttribute]
        public string Extensions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a value is required.
        /// </summary>
        [XmlAttribute]
        public bool Required { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the parameter is shown.
        /// </summary>
        [XmlAttribute]
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the file input is enabled.
        /// </summary>
        [XmlAttribute]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the genotypes file is read as hints.
        /// </summary>
        [XmlAttribute]
        public bool IsHint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the genotypes file is read as inbred.
        /// </summary>
        [XmlAttribute]
        public bool IsInbred { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the parameter toggles between hints and inbred.
        /// </summary>
        [XmlAttribute]
        public bool IsHintOrInbred { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a check box is shown beside the input.
        /// </summary>
        [XmlAttribute]
        public bool ShowCheckbox { get; set; }

        /// <summary>
        /// Gets or sets the text of the check box.
        /// </summary>
        [XmlAttribute]
        public string CheckboxText { get; set; }

        /// <summary>
        /// Gets or sets the default state of the check box.
        /// </summary>
        [XmlAttribute]
        public bool DefaultChecked { get; set; }

        /// <summary>
        /// Gets or sets the state of the check box.
        /// </summary>
        [XmlAttribute]
        public bool IsChecked { get; set; }

        /// <summary>
        /// Gets or sets the type of the numeric value, if the parameter has one.
        /// </summary>
        [XmlAttribute]
        public string ValueType { get; set; }

        /// <summary>
        /// Gets or sets the numeric value.
        /// </summary>
        [XmlAttribute]
        public double ParameterValue { get; set; }

        /// <summary>
        /// Gets or sets the default numeric value.
        /// </summary>
        [XmlAttribute]
        public double DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the lowest numeric value allowed.
        /// </summary>
        [XmlAttribute]
        public double MinValue { get; set; }

        /// <summary>
        /// Gets or sets the highest numeric value allowed.
        /// </summary>
        [XmlAttribute]
        public double MaxValue { get; set; }

        /// <summary>
        /// Gets or sets the input control ("list" offers the array folder's files that match Extensions).
        /// </summary>
        [XmlAttribute]
        public string ControlType { get; set; }
    }
}
