namespace cyrovo.Services
{
    /// <summary>
    /// The outcome of checking a workbook's signature.
    /// </summary>
    public enum SignatureStatus
    {
        None,
        Valid,
        Invalid,
        Error
    }
}
