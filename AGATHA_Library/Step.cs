using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AGATHA_Library
{
    /// <summary>
    /// A step of an analysis configuration (element <c>Step</c> under <c>Steps</c>, see
    /// <see cref="AnalysisConfiguration"/>).
    /// </summary>
    public class Step
    {
        /// <summary>
        /// Gets or sets the step name.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name shown to the user.
        /// </summary>
        [XmlAttribute]
        public string Display { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the step may be shown.
        /// </summary>
        [XmlAttribute]
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets the names of the workflows that show the step; null when the file gives none
        /// (a legacy step, shown by its name).
        /// </summary>
        [XmlArrayItem("Key")]
        public List<string> WorkflowKeys { get; set; }

        /// <summary>
        /// Gets the file parameters of the step.
        /// </summary>
        [XmlArrayItem("File")]
        public List<AnalysisFile> AnalysisFiles { get; private set; } = new List<AnalysisFile>();

        /// <summary>
        /// Gets the legacy step whose name is <paramref name="stepName"/> (ignoring case), or
        /// <see cref="StepEnum.None"/> when it is no legacy step.
        /// </summary>
        public static StepEnum GetLegacyName(string stepName)
        {
            foreach (StepEnum step in Enum.GetValues(typeof(StepEnum)))
            {
                if (string.Equals(step.GetAttribute<StepTypeAttribute>()?.Name, stepName, StringComparison.OrdinalIgnoreCase))
                    return step;
            }

            return StepEnum.None;
        }
    }
}
