/*
 * Turns raw touch and generic motion events on an InteractiveBoxView into swipe and tap
 * notifications. Events go through an Android GestureDetector whose GestureListener raises OnSwipe
 * and OnTapped. The renderer passes these to the element when it implements ISwipable or
 * ITappable. The touch handlers are attached only while the element is not input-transparent, and
 * they follow later changes to that property.
 */
using Android.Content;
using Android.Views;
using BatAudit.SDK.Controls;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BatAudit.Droid.SDK;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BatAudit.SDK.Controls.InteractiveBoxView), typeof(BatAudit.Droid.Renderers.InteractiveBoxViewRenderer))]

namespace BatAudit.Droid.Renderers
{
    public class InteractiveBoxViewRenderer : BoxRenderer
    {
        /// <summary>
        /// The detector and listener are created once in the constructor and shared by every
        /// element this renderer serves.
        /// </summary>
        private readonly GestureDetector? _detector;
        private readonly GestureListener? _listener;

        public InteractiveBoxViewRenderer(Context context) : base(context)
        {
            _listener = new GestureListener();
            _detector = new GestureDetector(context, _listener);
            _listener.OnSwipe += OnSwipe;
            _listener.OnTapped += OnTapped;
        }
        private void HandleGenericMotion(object sender, GenericMotionEventArgs e)
        {
            // The detector's return value is discarded, so this handler does not decide whether
            // the event counts as consumed.
            _ = _detector!.OnTouchEvent(e.Event);
        }

        private void HandleTouch(object sender, TouchEventArgs e)
        {
            _ = _detector!.OnTouchEvent(e.Event);
        }

        /// <summary>
        /// Handlers are removed when the element becomes input-transparent and added when it stops
        /// being so, which keeps gesture detection in step with that flag.
        /// </summary>
        private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "InputTransparent" && Element != null)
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
        /// Forwards the swipe only if the element implements ISwipable. Otherwise it is dropped.
        /// </summary>
        private void OnSwipe(object? sender, SwipeEventArgs e)
        {
            (Element as ISwipable)?.OnSwipeChanged(e);
        }

        /// <summary>
        /// Forwards the tap only if the element implements ITappable.
        /// </summary>
        private void OnTapped(object? sender, PointEventArgs e)
        {
            (Element as ITappable)?.OnTapped(e);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
        {
            base.OnElementChanged(e);

            // On detach or replacement, property and touch subscriptions are dropped so the old
            // element no longer drives this renderer.
            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= OnPropertyChanged;
                GenericMotion -= HandleGenericMotion;
                Touch -= HandleTouch;
            }

            if (e.NewElement != null)
            {
                // Input handlers are attached only if the new element currently accepts input.
                // OnPropertyChanged handles later toggles.
                Element.PropertyChanged += OnPropertyChanged;
                if (!Element.InputTransparent)
                {
                    GenericMotion += HandleGenericMotion;
                    Touch += HandleTouch;
                }
            }
        }
    }
}
