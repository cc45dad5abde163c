using System.Collections.Generic;
using System.Xml.Serialization;

namespace AGATHA_Library
{
    /// <summary>
    /// The kinds of threshold editors.
    /// </summary>
    public enum ThresholdTypeEnum
    {
        Float,
        ListSingle,
        ListMultiple,
        ListAll,
        CheckList
    }

    /// <summary>
    /// A threshold of a threshold step (element <c>Threshold</c> under <c>Thresholds</c>, see
    /// <see cref="ThresholdConfiguration"/>). DataType is one of "float", "list-single",
    /// "list-multi", "list-all" and "check-list".
    /// </summary>
    public class Threshold
    {
        /// <summary>
        /// Gets or sets the threshold name.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name shown to the user.
        /// </summary>
        [XmlAttribute]
        public string Display { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the data type, which picks the editor.
        /// </summary>
        [XmlAttribute]
        public string DataType { get; set; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        [XmlAttribute]
        public string Default { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        [XmlAttribute]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the lowest value allowed; NaN for no bound.
        /// </summary>
        [XmlAttribute]
        public float Min { get; set; } = float.NaN;

        /// <summary>
        /// Gets or sets the highest value allowed; NaN for no bound.
        /// </summary>
        [XmlAttribute]
        public float Max { get; set; } = float.NaN;

        /// <summary>
        /// Gets or sets the comparison operand.
        /// </summary>
        [XmlAttribute]
        public string Operand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the threshold is shown.
        /// </summary>
        [XmlAttribute]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Gets the operands the user can pick.
        /// </summary>
        [XmlArrayItem("Operand")]
        public List<string> Operands { get; private set; } = new List<string>();

        /// <summary>
        /// Gets the options of a list or check-list threshold.
        /// </summary>
        [XmlArrayItem("Option")]
        public List<string> ListOptions { get; private set; } = new List<string>();

        /// <summary>
        /// Gets a copy of the threshold with its own lists.
        /// </summary>
        public Threshold Clone()
        {
            var clone = (Threshold)MemberwiseClone();
            clone.Operands = new List<string>(Operands);
            clone.ListOptions = new List<string>(ListOptions);
            return clone;
        }
    }
}
