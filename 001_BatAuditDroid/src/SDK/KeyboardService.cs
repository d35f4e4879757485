/*
 * Keeps the main activity for keyboard work. Init stores the activity and, on the first call only,
 * registers a global layout listener on its decor view. IsKeyboardCurrentlyShown reports the
 * static IsKeyboardShown flag. HideKeyboard hides the soft input for the focused window and clears
 * focus. Init must run before HideKeyboard, which dereferences the stored activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views.InputMethods;
using BatAudit.SDK.Utils;
using Xamarin.Forms;
using AApp = Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(BatAudit.Droid.SDK.KeyboardService))]

namespace BatAudit.Droid.SDK
{
    public class KeyboardService : IKeyboardService
    {
        public static bool IsKeyboardShown { get; set; }

        static Android.App.Activity _mainActivity;
        static GlobalLayoutListener _globalLayoutListener;

        public static void Init(Android.App.Activity activity)
        {
            _mainActivity = activity;

            // Later Init calls replace the stored activity but keep the first listener, which
            // stays attached to the first activity's view tree.
            if (_globalLayoutListener == null)
            {
                _globalLayoutListener = new GlobalLayoutListener(activity);
                activity.Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(_globalLayoutListener);
            }
        }

        public static Android.App.Activity GetActivity()
        {
            return _mainActivity;
        }

        static InputMethodManager inputMethodManager;
        public static InputMethodManager GetInputMethodManager()
        {
            // A cached manager whose Java handle is gone is fetched again; if no activity has been
            // stored yet, the result is null.
            if (inputMethodManager == null || inputMethodManager.Handle == IntPtr.Zero)
                inputMethodManager = (InputMethodManager)_mainActivity?.GetSystemService(Context.InputMethodService);

            return inputMethodManager;
        }

        public bool IsKeyboardCurrentlyShown()
        {
            return IsKeyboardShown;
        }

        public void HideKeyboard()
        {
            var inputMethodManager = _mainActivity.ApplicationContext.GetSystemService(Context.InputMethodService) as InputMethodManager;
            if (inputMethodManager != null)
            {
                inputMethodManager.HideSoftInputFromWindow(_mainActivity.CurrentFocus?.WindowToken, HideSoftInputFlags.None);
                _mainActivity.Window.DecorView.ClearFocus();
            }
        }
    }
}
