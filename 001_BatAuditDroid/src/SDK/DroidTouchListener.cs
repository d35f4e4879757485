/*
 * Stops parent views from intercepting a touch on this view, allows interception again on Up or
 * Cancel, and returns false so the view still handles the event.
 */
using System;
using Android.Views;

namespace BatAudit.Droid.SDK
{
    public class DroidTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        public bool OnTouch(View v, MotionEvent e)
        {
            v.Parent?.RequestDisallowInterceptTouchEvent(true);
            if (e.ActionMasked == MotionEventActions.Up || e.ActionMasked == MotionEventActions.Cancel)
            {
                v.Parent?.RequestDisallowInterceptTouchEvent(false);
            }
            return false;
        }
    }
}
