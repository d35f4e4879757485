using System;

namespace BatAudit.SDK.Licenses
{
    /// <summary>
    /// A licence as the licence server granted it.
    /// </summary>
    public class SGLicense
    {
        public string SerialNumber { get; set; }

        public string ProductKey { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// True when the licence ends at ExpirationDate.
        /// </summary>
        public bool LimitationDuree { get; set; }

        public DateTime ExpirationDate { get; set; }
    }
}
