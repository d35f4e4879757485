/*
 * Reports where a PositionTappedBox was tapped, in device-independent units. When a finger lifts
 * off the native view, the renderer converts the touch's pixel coordinates by the screen density
 * and calls the element's ITappable.OnTapped with that point.
 */
using Android.Content;
using Android.Views;
using BatAudit.SDK.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BatAudit.SDK.Controls.PositionTappedBox), typeof(BatAudit.Droid.Renderers.PositionTappedBoxRenderer))]

namespace BatAudit.Droid.Renderers
{
    public class PositionTappedBoxRenderer : BoxRenderer
    {
        public PositionTappedBoxRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Only the Up action counts as a tap. Down and Move events are ignored.
        /// </summary>
        void PositionTappedBoxRenderer_Touch(object? sender, TouchEventArgs e)
        {
            if (e.Event!.Action == MotionEventActions.Up)
            {
                var x = e.Event.GetX();
                var y = e.Event.GetY();
                // Dividing by the density turns pixels into Forms units, so x = 300 px at density
                // 3 gives 100.
                var density = Context!.Resources!.DisplayMetrics!.Density;
                (Element as ITappable)!.OnTapped(new PointEventArgs(new Xamarin.Forms.Point(x / density, y / density)));
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
        {
            base.OnElementChanged(e);

            // On detach the touch handler is removed and nothing else runs.
            if (e.NewElement == null)
            {
                Touch -= PositionTappedBoxRenderer_Touch;
                return;
            }

            // The handler is subscribed only on the first attach, so replacing the element does
            // not add it twice.
            if (e.OldElement == null)
            {
                Touch += PositionTappedBoxRenderer_Touch;
            }
        }
    }
}
