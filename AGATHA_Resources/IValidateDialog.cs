namespace AGATHA_Resources
{
    /// <summary>
    /// Dialog content that checks its input before the dialog closes with OK.
    /// </summary>
    public interface IValidateDialog
    {
        /// <summary>
        /// Gets whether the input is valid, and the error to show when it is not.
        /// </summary>
        bool Validate(out string error);
    }
}
