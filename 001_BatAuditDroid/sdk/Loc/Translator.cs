using System.Globalization;

namespace BatAudit.SDK.Loc
{
    public static class Translator
    {
        static Translator()
        {
            Language = "en";
        }

        /// <summary>
        /// The app's language as a culture name, whatever the device's; the wording follows it.
        /// </summary>
        public static string Language
        {
            get => BatAudit.Wording.Skeleton.Culture.Name;
            set => BatAudit.Wording.Skeleton.Culture = new CultureInfo(value);
        }
    }
}
