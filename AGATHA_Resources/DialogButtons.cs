namespace AGATHA_Resources
{
    /// <summary>
    /// The buttons a message or dialog offers. OK and OKCancel are other spellings of Ok and
    /// OkCancel.
    /// </summary>
    public enum DialogButtons
    {
        Ok,
        OkCancel,
        YesNo,
        OK = Ok,
        OKCancel = OkCancel
    }
}
