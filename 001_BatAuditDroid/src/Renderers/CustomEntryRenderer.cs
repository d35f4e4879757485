/*
 * Extends the Entry renderer so that horizontal scrolling of the native text field while a finger
 * is down sets the shared ApplicationServices.IsScrolling flag. Lifting or cancelling the touch
 * clears the flag. DispatchTouchEvent tracks whether a touch is in progress. The scroll-change
 * handler, attached only on Android M and later, reports a scroll only inside that window.
 */
using Xamarin.Forms;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using BatAudit.SDK.Controls;
using BatAudit.Droid.Renderers;
using BatAudit.SDK;
using BatAudit.Skeleton;

[assembly: ExportRenderer(typeof(Entry), typeof(CustomEntryRenderer))]
namespace BatAudit.Droid.Renderers
{
    public class CustomEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Kept in a field so the same handler instance can be added in OnElementChanged and
        /// removed in Dispose.
        /// </summary>
        private WeakEventHandler<Android.Views.View.ScrollChangeEventArgs> _controlScrolledHandler;
        /// <summary>
        /// True from a Down until the next Up or Cancel seen by DispatchTouchEvent.
        /// </summary>
        private bool _isScrollingWithTouch;

        public CustomEntryRenderer(Android.Content.Context context) : base(context)
        {
            _controlScrolledHandler = new WeakEventHandler<Android.Views.View.ScrollChangeEventArgs>(Control_ScrollChange);
        }

        private void Control_ScrollChange(object sender, Android.Views.View.ScrollChangeEventArgs e)
        {
            if (_isScrollingWithTouch)
            {
                // Only horizontal movement counts; a change in vertical scroll alone leaves the
                // flag unchanged.
                if (e.ScrollX != e.OldScrollX)
                {
                    ApplicationServices.IsScrolling = true;
                }
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement == null && Control != null)
            {
                // ScrollChange is subscribed only on Android M or later, and Dispose uses the same
                // version check to unsubscribe.
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M)
                {
                    Control.ScrollChange += _controlScrolledHandler.Handler;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (Control != null)
            {
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M)
                {
                    Control.ScrollChange -= _controlScrolledHandler.Handler;
                }
            }
            base.Dispose(disposing);
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            if (ev.Action.Equals(MotionEventActions.Down))
            {
                _isScrollingWithTouch = true;
            }
            else if (ev.Action.Equals(MotionEventActions.Up) || ev.Action.Equals(MotionEventActions.Cancel))
            {
                _isScrollingWithTouch = false;
                // Lifting the finger, or a cancelled touch, ends the scroll state.
                ApplicationServices.IsScrolling = false;
            }
            return base.DispatchTouchEvent(ev);
        }
    }
}
