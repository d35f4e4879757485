using System;
using Android.Views;

namespace BatAudit.Droid.SDK
{
    /// <summary>
    /// Stops parent containers stealing a touch gesture until the finger lifts.
    /// </summary>
    public class DroidTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        public bool OnTouch(View v, MotionEvent e)
        {
            v.Parent?.RequestDisallowInterceptTouchEvent(true);
            if ((e.Action & MotionEventActions.Up) != 0 && (e.ActionMasked & MotionEventActions.Up) != 0)
            {
                v.Parent?.RequestDisallowInterceptTouchEvent(false);
            }
            // Returns false so the view still handles the touch itself.
            return false;
        }
    }
}
