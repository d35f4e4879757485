// Stand-in for the licence server's SOAP client (web reference). It always refuses: no serial
// number is allowed, no duration nor version is granted. Its Url is the setting
// LICENSES_SERVICE_URL, on this machine by default.
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace BatAudit.Droid.com.solberia.licenses
{
    public class allowedToUseCompletedEventArgs : AsyncCompletedEventArgs
    {
        public allowedToUseCompletedEventArgs(bool result, Exception error, bool cancelled) : base(error, cancelled, null)
        {
            Result = result;
        }

        public bool Result { get; }
    }

    public class getDurationCompletedEventArgs : AsyncCompletedEventArgs
    {
        public getDurationCompletedEventArgs(int result, Exception error, bool cancelled) : base(error, cancelled, null)
        {
            Result = result;
        }

        public int Result { get; }
    }

    public class getVersionCompletedEventArgs : AsyncCompletedEventArgs
    {
        public getVersionCompletedEventArgs(int result, Exception error, bool cancelled) : base(error, cancelled, null)
        {
            Result = result;
        }

        public int Result { get; }
    }

    public class LicensesService
    {
        public string Url { get; set; } = Environment.GetEnvironmentVariable("LICENSES_SERVICE_URL") ?? "http://localhost:8731/LicensesService.asmx";

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int Timeout { get; set; } = 100000;

        public event EventHandler<allowedToUseCompletedEventArgs> allowedToUseCompleted;

        public event EventHandler<getDurationCompletedEventArgs> getDurationCompleted;

        public event EventHandler<getVersionCompletedEventArgs> getVersionCompleted;

        /// <summary>
        /// Sends nothing to Url and answers on a thread-pool thread; a generated SOAP client posts
        /// the request to Url and raises its Completed event through the caller's synchronization
        /// context.
        /// </summary>
        public void allowedToUseAsync(string productKey, string serialNumber)
            => Task.Run(() => allowedToUseCompleted?.Invoke(this, new allowedToUseCompletedEventArgs(false, null, false)));

        public void getDurationAsync(string productKey, string serialNumber)
            => Task.Run(() => getDurationCompleted?.Invoke(this, new getDurationCompletedEventArgs(0, null, false)));

        public void getVersionAsync(string productKey, string serialNumber)
            => Task.Run(() => getVersionCompleted?.Invoke(this, new getVersionCompletedEventArgs(0, null, false)));
    }
}
