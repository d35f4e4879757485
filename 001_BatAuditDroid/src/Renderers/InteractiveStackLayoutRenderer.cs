/*
 * Replaces the renderer for every StackLayout in the app and adds swipe detection to it. Touch and
 * generic motion events go through a GestureDetector, and the swipes its listener raises are
 * forwarded to elements that implement ISwipable. The input handlers are attached only while the
 * layout is not input-transparent, and they follow later changes to that flag.
 */
using Android.Content;
using Android.Views;
using BatAudit.SDK.Controls;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BatAudit.Droid.SDK;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.StackLayout), typeof(BatAudit.Droid.Renderers.InteractiveStackLayoutRenderer))]

namespace BatAudit.Droid.Renderers
{
    /// <summary>
    /// Because it is registered for the base StackLayout type, this renderer handles plain
    /// StackLayouts as well as subclasses without their own renderer.
    /// </summary>
    public class InteractiveStackLayoutRenderer : VisualElementRenderer<StackLayout>
    {
        /// <summary>
        /// Created once in the constructor and kept for the life of the renderer.
        /// </summary>
        private readonly GestureDetector? _detector;
        private readonly GestureListener? _listener;

        public InteractiveStackLayoutRenderer(Context context) : base(context)
        {
            _listener = new GestureListener();
            _detector = new GestureDetector(context, _listener);
            // Only swipes are wired. Taps from the listener are not forwarded by this renderer.
            _listener.OnSwipe += OnSwipe;
        }

        private void HandleGenericMotion(object sender, GenericMotionEventArgs e)
        {
            // The detector's result is ignored, so the event's handled state is left to the rest
            // of the pipeline.
            _ = _detector!.OnTouchEvent(e.Event);
        }

        private void HandleTouch(object sender, TouchEventArgs e)
        {
            _ = _detector!.OnTouchEvent(e.Event);
        }

        /// <summary>
        /// Toggles the input handlers as InputTransparent changes, so an input-transparent layout
        /// never feeds the detector.
        /// </summary>
        private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "InputTransparent")
            {
                if (Element.InputTransparent)
                {
                    GenericMotion -= HandleGenericMotion;
                    Touch -= HandleTouch;
                }
                else
                {
                    GenericMotion += HandleGenericMotion;
                    Touch += HandleTouch;
                }
            }
        }

        /// <summary>
        /// Layouts that don't implement ISwipable ignore the swipe.
        /// </summary>
        private void OnSwipe(object? sender, SwipeEventArgs e)
        {
            (Element as ISwipable)?.OnSwipeChanged(e);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<StackLayout> e)
        {
            base.OnElementChanged(e);

            // On detach or replacement, the old element's handlers are removed before any new
            // element is wired.
            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= OnPropertyChanged;
                GenericMotion -= HandleGenericMotion;
                Touch -= HandleTouch;
            }

            if (e.NewElement != null)
            {
                Element.PropertyChanged += OnPropertyChanged;
                // Touch input is wired only if the new layout accepts input at attach time.
                if (!Element.InputTransparent)
                {
                    GenericMotion += HandleGenericMotion;
                    Touch += HandleTouch;
                }
            }
        }
    }
}
