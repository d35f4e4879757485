using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace BatAudit.SDK.Licenses
{
    /// <summary>
    /// Checks the app's licence: only the licence server's answer grants it; without the server
    /// the check is refused.
    /// </summary>
    public abstract class LicensesManagerBase
    {
        public const string PRODUCTKEY = "BatAudit";

        /// <summary>
        /// Timeout of the licence service during a check, in milliseconds.
        /// </summary>
        public const int TIMEOUT = 10000;

        protected int _timeoutTemp;

        /// <summary>
        /// Where the granted licence is kept, in the app's data folder.
        /// </summary>
        public static string LicenseFilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "license.json");

        protected abstract Task<SGLicense> GetLicenseServerFileAsync(string serialNumber);

        protected abstract Task<bool> CheckWebServicesAsync();

        protected abstract void ResetServiceTimeout();

        protected abstract void SaveAndSetServiceTimeout();

        /// <summary>
        /// True when the serial number holds a licence that has not expired.
        /// </summary>
        public async Task<bool> CheckLicenseAsync(string serialNumber)
        {
            SaveAndSetServiceTimeout();
            try
            {
                if (!await CheckWebServicesAsync())
                {
                    return false;
                }

                SGLicense license = await GetLicenseServerFileAsync(serialNumber);
                return license != null
                    && license.SerialNumber == serialNumber
                    && (!license.LimitationDuree || license.ExpirationDate > DateTime.UtcNow);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                ResetServiceTimeout();
            }
        }

        protected async Task SaveLicenseInfosAsync(SGLicense license)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LicenseFilePath));
            await File.WriteAllTextAsync(LicenseFilePath, JsonSerializer.Serialize(license));
        }
    }
}
