namespace BatAudit.SDK.Loc
{
    public static class Translator
    {
        /// <summary>
        /// The app's language as a culture name, whatever the device's.
        /// </summary>
        public static string Language { get; set; } = "en";
    }
}
