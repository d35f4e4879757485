/*
 * Turns single taps and flings into OnTapped and OnSwipe events; the other overrides only call the
 * base. OnFling measures how far the finger moved between the first and last events. It reports a
 * swipe when either axis moved at least 100 pixels, combining horizontal and vertical directions
 * as flags.
 */
using System;
using Android.Views;
using BatAudit.SDK.Controls;
using Xamarin.Forms;

using AAViews = Android.Views;
using SwipeDirection = BatAudit.SDK.Controls.SwipeDirection;

namespace BatAudit.Droid.SDK
{
    public class GestureListener : GestureDetector.SimpleOnGestureListener
    {
        public EventHandler<SwipeEventArgs> OnSwipe;
        public EventHandler<PointEventArgs> OnTapped;

        private SwipeDirection GetHorizontalDirection(float deltaX)
        {
            // deltaX is start minus end, so a positive value means the finger moved left.
            return deltaX > 0 ? SwipeDirection.Left : SwipeDirection.Right;
        }

        private SwipeDirection GetVerticalDirection(float deltaY)
        {
            return deltaY > 0 ? SwipeDirection.Up : SwipeDirection.Down;
        }

        public override void OnLongPress(MotionEvent e)
        {
            base.OnLongPress(e);
        }

        public override bool OnDoubleTap(MotionEvent e)
        {
            return base.OnDoubleTap(e);
        }

        public override bool OnDoubleTapEvent(MotionEvent e)
        {
            return base.OnDoubleTapEvent(e);
        }

        public override bool OnSingleTapUp(MotionEvent e)
        {
            // The point comes from GetX and GetY, so it is in the view's own coordinates.
            OnTapped?.Invoke(this, new PointEventArgs(new Point(e.GetX(), e.GetY())));
            return base.OnSingleTapUp(e);
        }

        public override bool OnDown(MotionEvent e)
        {
            return base.OnDown(e);
        }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            if (e1 != null && e2 != null)
            {
                float swipeBreak = 100;
                // Start minus end: a move from x 300 to x 150 gives 150, which passes the 100
                // threshold, so the direction is Left.
                float deltaX = e1.GetX() - e2.GetX();
                float deltaY = e1.GetY() - e2.GetY();
                var isHorizontalSwipe = Math.Abs(deltaX) >= swipeBreak;
                var isVerticalSwipe = Math.Abs(deltaY) >= swipeBreak;
                if (isHorizontalSwipe || isVerticalSwipe)
                {
                    var swipeDirection = isHorizontalSwipe ? GetHorizontalDirection(deltaX) : SwipeDirection.None;
                    // Both axes can qualify at once. A diagonal fling from (300, 300) to (150,
                    // 150) yields Left combined with Up by bitwise or.
                    swipeDirection = isVerticalSwipe ? swipeDirection | GetVerticalDirection(deltaY) : swipeDirection;
                    // The reported point is where the fling began.
                    OnSwipe?.Invoke(this, new SwipeEventArgs(new Point(e1.GetX(), e1.GetY()), swipeDirection));
                }
            }
            return base.OnFling(e1, e2, velocityX, velocityY);
        }

        public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return base.OnScroll(e1, e2, distanceX, distanceY);
        }

        public override void OnShowPress(MotionEvent e)
        {
            base.OnShowPress(e);
        }

        public override bool OnSingleTapConfirmed(MotionEvent e)
        {
            return base.OnSingleTapConfirmed(e);
        }
    }
}
