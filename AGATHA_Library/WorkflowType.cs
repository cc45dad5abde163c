using System;

namespace AGATHA_Library
{
    /// <summary>
    /// The legacy workflows, offered when an analysis configuration lists no workflows of its own.
    /// </summary>
    public enum WorkflowType
    {
        [Workflow("None", false)]
        none,
        [Workflow("Genotyping and Copy Number", true)]
        SNP_CN,
        [Workflow("Copy Number Only", true)]
        CN_ONLY,
        [Workflow("Expression", true)]
        EXPRESSION,
        [Workflow("Genotyping", true)]
        GENOTYPING,
        [Workflow("Copy Number Reference Creation", false)]
        copynumber_ref_creation,
        [Workflow("Genomic Copy Number (V1)", true)]
        V1GenomicCNWorkflow,
        [Workflow("Cytogenomic Copy Number (V1)", true)]
        V1CytogenomicCNWorkflow,
        [Workflow("Cytogenomic Copy Number (V2)", true)]
        V2CytogenomicCNWorkflow,
        [Workflow("Cytogenomic PT (V2)", true)]
        V2CytogenomicPTWorkflow,
        [Workflow("Genomic PT (V3)", true)]
        V3GenomicPTWorkflow,
        [Workflow("Methylation (V3)", true)]
        V3MethylationWorkflow,
        [Workflow("Cytogenomic CNV (V3)", true)]
        V3CytoCNVWorkflow
    }

    /// <summary>
    /// Describes a <see cref="WorkflowType"/> member: its display name and whether the user may pick it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class WorkflowAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowAttribute"/> class.
        /// </summary>
        public WorkflowAttribute(string description, bool uiShow)
        {
            Description = description;
            UIShow = uiShow;
        }

        /// <summary>
        /// Gets the display name of the workflow.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets a value indicating whether the workflow is offered to the user.
        /// </summary>
        public bool UIShow { get; }
    }
}
