/*
 * Gets license data from a web service that reports results through completion events. Each
 * service call is wrapped in a TaskCompletionSource so GetLicenseServerFileAsync can await three
 * results in order: whether the serial is allowed, the days remaining, and the version. It then
 * builds and saves an SGLicense. CheckWebServicesAsync probes the service by requesting its WSDL
 * with a short timeout. The timeout overrides swap the service timeout in and out.
 */
using BatAudit.Droid.com.solberia.licenses;
using BatAudit.SDK.Licenses;
using BatAudit.Utils;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using AApp = Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(BatAudit.Droid.SDK.LicensesManager))]

namespace BatAudit.Droid.SDK
{
    public class LicensesManager : LicensesManagerBase
    {
        LicensesService _service;
        /// <summary>
        /// Each field holds the pending task for one kind of call and is replaced on every new
        /// call, so its completed handler resolves whichever call of that kind started last.
        /// </summary>
        TaskCompletionSource<bool> tcsALLOW;
        TaskCompletionSource<int> tcsGETDURATION;
        TaskCompletionSource<int> tcsGETVERSION;

        public LicensesManager()
        {
            _service = new LicensesService();
        }

        Task<bool> IsUserAllowedAsync(string serialNumber)
        {
            tcsALLOW = new TaskCompletionSource<bool>();
            // The handler is attached just before the call and detaches itself on completion, so
            // each call gets one callback.
            _service.allowedToUseCompleted += ServiceAllowedToUseCompleted;
            _service.allowedToUseAsync(PRODUCTKEY, serialNumber);

            return tcsALLOW.Task;
        }

        void ServiceAllowedToUseCompleted(object sender, allowedToUseCompletedEventArgs e)
        {
            _service.allowedToUseCompleted -= ServiceAllowedToUseCompleted;
            // An error faults the task, a cancelled call cancels it, and otherwise the service
            // result becomes the task's value; the other two handlers follow the same pattern.
            if (e.Error != null)
            {
                tcsALLOW.TrySetException(e.Error);
            }
            else if (e.Cancelled)
            {
                tcsALLOW.SetCanceled();
            }
            else
            {
                tcsALLOW.SetResult(e.Result);
            }
        }

        Task<int> GetDaysRemainingAsync(string productKey, string serialNumber)
        {
            tcsGETDURATION = new TaskCompletionSource<int>();
            _service.getDurationCompleted += ServiceGetDurationCompleted;
            _service.getDurationAsync(productKey, serialNumber);
            return tcsGETDURATION.Task;
        }

        void ServiceGetDurationCompleted(object sender, getDurationCompletedEventArgs e)
        {
            _service.getDurationCompleted -= ServiceGetDurationCompleted;
            if (e.Error != null)
            {
                tcsGETDURATION.TrySetException(e.Error);
            }
            else if (e.Cancelled)
            {
                tcsGETDURATION.SetCanceled();
            }
            else
            {
                tcsGETDURATION.SetResult(e.Result);
            }
        }

        Task<int> GetVersionAsync(string productKey, string serialNumber)
        {
            tcsGETVERSION = new TaskCompletionSource<int>();
            _service.getVersionCompleted += ServiceGetVersionCompleted;
            _service.getVersionAsync(productKey, serialNumber);
            return tcsGETVERSION.Task;
        }

        void ServiceGetVersionCompleted(object sender, getVersionCompletedEventArgs e)
        {
            _service.getVersionCompleted -= ServiceGetVersionCompleted;
            if (e.Error != null)
            {
                tcsGETVERSION.TrySetException(e.Error);
            }
            else if (e.Cancelled)
            {
                tcsGETVERSION.SetCanceled();
            }
            else
            {
                tcsGETVERSION.SetResult(e.Result);
            }
        }

        protected override async Task<SGLicense> GetLicenseServerFileAsync(string serialNumber)
        {
            SGLicense license = null;

            // If the serial is not allowed, no further calls are made and null is returned.
            var userAllowed = await IsUserAllowedAsync(serialNumber);

            if (userAllowed)
            {
                license = new SGLicense
                {
                    SerialNumber = serialNumber,
                    ProductKey = LicensesManagerBase.PRODUCTKEY
                };

                int daysRemaining = await GetDaysRemainingAsync(license.ProductKey, license.SerialNumber);

                license.Version = await GetVersionAsync(license.ProductKey, license.SerialNumber);
                // A value of -1 from the service sets LimitationDuree to false; any other value
                // sets it to true.
                license.LimitationDuree = daysRemaining == -1 ? false : true;

                // The expiry is the local day's midnight in UTC plus days remaining plus one. With
                // 10 days left it is 11 days after today's midnight; with -1 it is today's
                // midnight.
                license.ExpirationDate = DateTools.LocalTodayAtMidnightUtc().AddDays(daysRemaining + 1);
                await SaveLicenseInfosAsync(license);
            }
            return license;
        }

        protected async override Task<bool> CheckWebServicesAsync()
        {
            // Requesting the WSDL only checks that the endpoint answers. Any successful response
            // returns true, and any exception, including a timeout, returns false.
            var checkURL = _service.Url + "?wsdl";
            var req = (HttpWebRequest)WebRequest.Create(checkURL);
            req.Timeout = 1500;
            req.Credentials = CredentialCache.DefaultNetworkCredentials;

            try
            {
                using (var resp = await req.GetResponseAsync())
                {
                    resp.Close();
                    return true;
                }
            }
            // Either Timeout or WebException
            catch (System.Exception)
            {
                return false;
            }
        }

        protected override void ResetServiceTimeout()
        {
            // Restores the value saved by SaveAndSetServiceTimeout, so the two are called as a
            // pair, saving first.
            _service.Timeout = _timeoutTemp;
        }

        protected override void SaveAndSetServiceTimeout()
        {
            _timeoutTemp = _service.Timeout;
            _service.Timeout = TIMEOUT;
        }
    }
}
