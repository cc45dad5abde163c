using System;

namespace AGATHA_Library
{
    /// <summary>
    /// The legacy analysis and threshold steps; each member but None names its step with
    /// <see cref="StepTypeAttribute"/>.
    /// </summary>
    public enum StepEnum
    {
        /// <summary>A step name that is no legacy step.</summary>
        None = 0,
        [StepType(Name = "affy_summarisation")]
        AffySummarisation,
        [StepType(Name = "snp_summarisation")]
        SnpSummarisation,
        [StepType(Name = "snp_posteriors")]
        SnpPosteriors,
        [StepType(Name = "snp_filter")]
        SnpFilter,
        [StepType(Name = "cn_processing")]
        CnProcessing,
        [StepType(Name = "id_cn")]
        IdCn,
        [StepType(Name = "id_pt")]
        IdPt,
        [StepType(Name = "id_cn_cn")]
        IdCnCn,
        [StepType(Name = "id_cn_pt")]
        IdCnPt
    }

    /// <summary>
    /// Gives the step name (as configuration files write it) of a <see cref="StepEnum"/> member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StepTypeAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the step name.
        /// </summary>
        public string Name { get; set; }
    }
}
