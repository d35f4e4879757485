/*
 * Works out how much of the screen the system bars and the on-screen keyboard cover on each layout
 * pass of a PopupPage. It converts those amounts to dp and stores them in the page's SystemPadding
 * and KeyboardOffset properties before laying the page out. On Android 6.0 and later it uses the
 * root window insets and the real display size. Earlier versions fall back to comparing the
 * visible display frame with the display size. The base renderer's layout runs last.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Point = Android.Graphics.Point;
using Rect = Android.Graphics.Rect;
using WindowManagerFlags = Android.Views.WindowManagerFlags;


[assembly: Xamarin.Forms.ExportRenderer(typeof(Rg.Plugins.Popup.Pages.PopupPage), typeof(BatAudit.Droid.Renderers.PopupPageBaseRenderer))]

namespace BatAudit.Droid.Renderers
{
    public class PopupPageBaseRenderer : Rg.Plugins.Popup.Droid.Renderers.PopupPageRenderer
    {
        /// <summary>
        /// The cast assumes the attached element is a PopupPage.
        /// </summary>
        private PopupPage CurrentElement
        {
            get { return (PopupPage)Element; }
        }

        public PopupPageBaseRenderer(Context context) : base(context)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // The context must be an Activity, because the window and display metrics come from
            // it.
            var activity = (Android.App.Activity)Context;
            Thickness systemPadding;
            double keyboardOffset = 0;
            Android.Views.View decorView = activity.Window.DecorView;
            int fullScreenHeight = decorView.Height;
            int fullScreenWidth = decorView.Width;
            var visibleFrame = new Rect();
            decorView.GetWindowVisibleDisplayFrame(visibleFrame);

            // The inset-based branch needs API 23, where RootWindowInsets and the stable insets
            // are available.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                var realSize = new Point();
                activity.WindowManager.DefaultDisplay.GetRealSize(realSize);
                var insets = RootWindowInsets;

                // The system-window inset grows by the keyboard's height while the keyboard shows,
                // but the stable inset does not. Taking the smaller one keeps only the bar, so 126
                // and 900 give 126.
                int typedInsetBottom = Math.Min(insets.StableInsetBottom, insets.SystemWindowInsetBottom);

                // A gap below the visible frame that is larger than the stable bottom inset means
                // something besides the bar, usually the keyboard, covers the screen.
                if (realSize.Y - visibleFrame.Bottom > insets.StableInsetBottom)
                {
                    var usableSize = new Point();
                    activity.WindowManager.DefaultDisplay.GetSize(usableSize);

                    // The soft button bar height is the real height minus the usable height. For
                    // example, 2400 minus 2274 gives 126 px.
                    var softButtonBarHeight = realSize.Y - usableSize.Y;

                    // With the real height at 2400, the visible bottom at 1500 and the bar at 126,
                    // the offset is 900 minus 126, or 774 px, which is 258 dp at density 3.
                    keyboardOffset = Context.FromPixels((realSize.Y - visibleFrame.Bottom) - softButtonBarHeight);
                }

                systemPadding = new Thickness
                {
                    Left = Context.FromPixels(insets.SystemWindowInsetLeft),
                    Top = Context.FromPixels(insets.SystemWindowInsetTop),
                    Right = Context.FromPixels(insets.SystemWindowInsetRight),
                    Bottom = Context.FromPixels(typedInsetBottom)
                };
            }
            else
            {
                var actualSize = new Point();
                activity.WindowManager.DefaultDisplay.GetSize(actualSize);

                var softButtonBarHeight = 0;

                // A visible bottom above the display height is read as the keyboard being shown.
                if (visibleFrame.Bottom < actualSize.Y)
                {
                    softButtonBarHeight = actualSize.Y - visibleFrame.Bottom;

                    // On this path the offset is measured from the full decor height, without
                    // taking off the bar.
                    keyboardOffset =
                        Context.FromPixels(fullScreenHeight - visibleFrame.Bottom);
                }
                // The padding is the distance from each edge of the decor view to the visible
                // frame, converted to dp, with the bar taken off the bottom.
                systemPadding = new Thickness
                {
                    Left = Context.FromPixels(visibleFrame.Left),
                    Top = Context.FromPixels(visibleFrame.Top),
                    Right = Context.FromPixels(fullScreenWidth - visibleFrame.Right),
                    Bottom = Context.FromPixels(fullScreenHeight - visibleFrame.Bottom - softButtonBarHeight)
                };
            }

            // Both values are set before layout so the page's content can use them in the same
            // pass.
            CurrentElement.SetValue(PopupPage.SystemPaddingProperty, systemPadding);
            CurrentElement.SetValue(PopupPage.KeyboardOffsetProperty, keyboardOffset);

            // When the bounds changed, the pixel edges are converted to dp and passed to Layout.
            // Otherwise the page is only asked to re-lay itself out.
            if (changed)
            {
                CurrentElement.Layout(new Rectangle(Context.FromPixels(l),
                                             Context.FromPixels(t),
                                             Context.FromPixels(r),
                                             Context.FromPixels(b)));
            }
            else
            {
                CurrentElement.ForceLayout();
            }

            // The base layout always receives true for changed, so it lays out again on every
            // pass.
            base.OnLayout(true, l, t, r, b);
        }
    }
}
