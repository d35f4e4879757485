/*
 * Tracks one touch from press to release: where it started, its last two positions, and whether it
 * still counts as a tap.
 */
using SkiaSharp;
using System.Diagnostics;

namespace SolbeRia.Annotations.Tools
{
    public class TouchManipulationInfo
    {
        public SKPoint PreviousPoint { get; set; }
        public SKPoint NewPoint { get; set; }
        public SKPoint StartingPoint { get; private set; }
        public bool IsSelectionTouch { get; set; }
        public SKPoint PtPressedInit { get; private set; }

        public bool IsTap { get; private set; } = true;

        private readonly Stopwatch _watch = new Stopwatch();

        public TouchManipulationInfo()
        {
            StartingPoint = new SKPoint();
        }

        public TouchManipulationInfo(SKPoint start)
            : this()
        {
            this.StartingPoint = start;
        }

        public void InitPtPressed(SKPoint point)
        {
            PtPressedInit = point;
        }

        public void StartWatch()
        {
            _watch?.Start();
        }

        public bool CheckIsTap(SKPoint pt)
        {
            // Sticky: once a point lands 20 units or more from StartingPoint, for example (12,16)
            // from (0,0), IsTap stays false for this touch. The timing check only works after
            // StartWatch; before that, elapsed time stays 0.
            IsTap = IsTap && SKPoint.Distance(pt, StartingPoint) < 20;

            return IsTap && _watch.ElapsedMilliseconds < 300;
        }

        public void UpdatePosition(SKPoint point)
        {
            PreviousPoint = NewPoint;
            NewPoint = point;
        }
    }
}
