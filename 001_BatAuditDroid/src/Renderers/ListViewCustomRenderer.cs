/*
 * Turns on nested scrolling for every ListView's native control on Android 5.0 and later, so the
 * list can take part in scrolling with a scrolling parent.
 */
using Android.Content;
using BatAudit.Utils;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using System;
using Android.OS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ListView), typeof(BatAudit.Droid.Renderers.ListViewCustomRenderer))]

namespace BatAudit.Droid.Renderers
{
    public class ListViewCustomRenderer : ListViewRenderer
    {
        public ListViewCustomRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            try
            {
                // NestedScrollingEnabled exists only from API 21, which is why the version check
                // is needed.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    Control.NestedScrollingEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged through DebugHelper and swallowed, leaving the list with
                // default scrolling.
                DebugHelper.ConsoleTrace(ex.Message);
            }
        }
    }
}
