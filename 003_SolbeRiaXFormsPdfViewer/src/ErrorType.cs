namespace SolbeRia.XForms.PdfViewer
{
    /// <summary>
    /// Result of a document load. OK means success.
    /// </summary>
    public enum ErrorType
    {
        OK,
        UNKNOWN,  /* Unknown error */
        PASSWORD_NEEDED,  /* Password needed */
        INVALID_FORMAT,  /* Invalid format */
        ACCES_DENIED,
        UNKNOWN_ENCRYPTION,  /* Unknown encryption method */
        CANCELLED // Cancelled
    }
}
