/*
 * Detects swipes on an InteractiveScrollView by passing every touch event that reaches the scroll
 * view through a GestureDetector. The events are intercepted in DispatchTouchEvent, before
 * children or scrolling handle them, and the normal dispatch then still runs. Swipes from the
 * shared listener are forwarded to the element, and the subscription follows the element's attach
 * and detach.
 */
using Android.Content;
using Android.Views;
using BatAudit.SDK.Controls;
using Xamarin.Forms.Platform.Android;
using BatAudit.Droid.SDK;
using Xamarin.Forms;
using System;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BatAudit.SDK.Controls.InteractiveScrollView), typeof(BatAudit.Droid.Renderers.InteractiveScrollViewRenderer))]

namespace BatAudit.Droid.Renderers
{
    public class InteractiveScrollViewRenderer : ScrollViewRenderer
    {
        private readonly GestureListener _listener;
        private readonly GestureDetector _detector;

        public InteractiveScrollViewRenderer(Context context) : base(context)
        {
            _listener = new GestureListener();
            _detector = new GestureDetector(context, _listener);
        }

        /// <summary>
        /// The cast requires the element to be an InteractiveScrollView. Any other element makes it
        /// throw.
        /// </summary>
        private void HandleOnSwipe(object sender, SwipeEventArgs e)
        {
            ((InteractiveScrollView)Element).OnSwipeChanged(e);
        }

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            // Detaching the element unsubscribes the swipe forwarder.
            if (e.NewElement == null)
            {
                _listener.OnSwipe -= HandleOnSwipe;
            }

            // The first attach subscribes the forwarder once.
            if (e.OldElement == null)
            {
                _listener.OnSwipe += HandleOnSwipe;
            }
        }

        /// <summary>
        /// The detector sees each event before normal dispatch. While a detector exists, the event
        /// is always reported as handled, whatever the base returns.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            try
            {
                if (_detector != null)
                {
                    _ = _detector.OnTouchEvent(e);
                    _ = base.DispatchTouchEvent(e);
                    return true;
                }
                return base.DispatchTouchEvent(e);
            }
            catch (System.ObjectDisposedException)
            {
                // A disposed native view during dispatch is treated as a consumed event, not an
                // error.
                return true;
            }
        }
        public override bool OnTouchEvent(MotionEvent? ev)
        {
            try
            {
                _ = base.OnTouchEvent(ev);
                // The base scroll handling runs first. The detector's answer then decides the
                // return value, and false is returned when no detector exists.
                return _detector == null ? false : _detector.OnTouchEvent(ev);
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }
    }
}
