using Android.Graphics;
using Android.Views;

namespace BatAudit.Droid.SDK
{
    /// <summary>
    /// Tells KeyboardService whether the keyboard shows, from how much of the window the visible
    /// frame leaves uncovered at each layout.
    /// </summary>
    public class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private readonly Android.App.Activity _activity;

        public GlobalLayoutListener(Android.App.Activity activity)
        {
            _activity = activity;
        }

        public void OnGlobalLayout()
        {
            View decorView = _activity.Window.DecorView;
            var visibleFrame = new Rect();
            decorView.GetWindowVisibleDisplayFrame(visibleFrame);
            int screenHeight = decorView.RootView.Height;
            // More than 15 % of the screen hidden below the visible frame is more than the
            // system bars: the keyboard covers it.
            KeyboardService.IsKeyboardShown = screenHeight - visibleFrame.Bottom > screenHeight * 0.15;
        }
    }
}
