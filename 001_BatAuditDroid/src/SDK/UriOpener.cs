/*
 * Opens the store page for the app's own package. It tries the market scheme first and falls back
 * to the Play Store web address when nothing handles that scheme. OpenUris returns a completed
 * task without opening anything.
 */
using Android.Content;
using Android.Net;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AApp = Android.App;
using Uri = Android.Net.Uri;

[assembly: Xamarin.Forms.Dependency(typeof(BatAudit.Droid.SDK.UriOpener))]

namespace BatAudit.Droid.SDK
{
    public class UriOpener : BatAudit.SDK.Utils.UriOpenerBase
    {
        public override void OpenMarket()
        {
            string package = AApp.Application.Context.PackageName;

            try
            {
                var intent = new Intent(Intent.ActionView, Uri.Parse("market://details?id=" + package));
                // Starting an activity from the application context, outside any activity,
                // requires the NewTask flag.
                intent.AddFlags(ActivityFlags.NewTask);
                AApp.Application.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                // Reached only when no activity can handle the market scheme; other exceptions are
                // rethrown unchanged.
                var intent = new Intent(Intent.ActionView, Uri.Parse("http://play.google.com/store/apps/details?id=" + package));
                intent.AddFlags(ActivityFlags.NewTask);
                AApp.Application.Context.StartActivity(intent);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override Task OpenUris(IEnumerable<string> paths, int index = 0)
        {
            return Task.FromResult(true);
        }
    }
}
