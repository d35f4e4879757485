using System;
using SolbeRia.XForms.PdfViewer;
using Xamarin.Forms;

namespace BatAudit.SDK.Controls
{
    /// <summary>
    /// Directions of a swipe; a diagonal swipe combines two.
    /// </summary>
    [Flags]
    public enum SwipeDirection
    {
        None = 0,
        Left = 1,
        Right = 2,
        Up = 4,
        Down = 8
    }

    public class SwipeEventArgs : EventArgs
    {
        /// <summary>
        /// Where the swipe started.
        /// </summary>
        public Point Point { get; }

        public SwipeDirection Direction { get; }

        public SwipeEventArgs(Point point, SwipeDirection direction)
        {
            Point = point;
            Direction = direction;
        }
    }

    /// <summary>
    /// An element that takes the swipes its renderer detects.
    /// </summary>
    public interface ISwipable
    {
        void OnSwipeChanged(SwipeEventArgs e);
    }

    /// <summary>
    /// An element that takes the taps its renderer detects.
    /// </summary>
    public interface ITappable
    {
        void OnTapped(PointEventArgs e);
    }

    /// <summary>
    /// A scroll view that reports the swipes made on it.
    /// </summary>
    public class InteractiveScrollView : ScrollView, ISwipable
    {
        public event EventHandler<SwipeEventArgs> Swiped;

        public void OnSwipeChanged(SwipeEventArgs e) => Swiped?.Invoke(this, e);
    }
}

namespace BatAudit.SDK.Controls
{
    /// <summary>
    /// A box that reports the swipes and taps made on it.
    /// </summary>
    public class InteractiveBoxView : BoxView, ISwipable, ITappable
    {
        public event EventHandler<SwipeEventArgs> Swiped;

        public event EventHandler<PointEventArgs> Tapped;

        public void OnSwipeChanged(SwipeEventArgs e) => Swiped?.Invoke(this, e);

        public void OnTapped(PointEventArgs e) => Tapped?.Invoke(this, e);
    }

    /// <summary>
    /// A box that reports where it was tapped, in its own units.
    /// </summary>
    public class PositionTappedBox : BoxView, ITappable
    {
        public event EventHandler<PointEventArgs> Tapped;

        public void OnTapped(PointEventArgs e) => Tapped?.Invoke(this, e);
    }

    /// <summary>
    /// A stack layout that reports the swipes made on it.
    /// </summary>
    public class InteractiveStackLayout : StackLayout, ISwipable
    {
        public event EventHandler<SwipeEventArgs> Swiped;

        public void OnSwipeChanged(SwipeEventArgs e) => Swiped?.Invoke(this, e);
    }
}
