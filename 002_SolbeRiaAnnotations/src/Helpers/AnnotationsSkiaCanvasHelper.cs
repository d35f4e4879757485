/*
 * Maps view-space points to canvas pixels; subclasses supply both sizes and the redraw.
 */
using SkiaSharp;

namespace SolbeRia.Annotations.Helpers
{
    public abstract class AnnotationsSkiaCanvasHelper
    {
        public abstract void InvalidateCanvas();

        public abstract SKSize GetCanvasSize();

        public abstract SKSize GetSize();

        /// <summary>
        /// Scales each axis by canvas over view size: canvas width 2000 and view width 1000 turn X
        /// 50 into 100.
        /// </summary>
        public virtual SKPoint ConvertToPixel(SKPoint point)
        {
            var canvasSize = GetCanvasSize();
            var viewSize = GetSize();
            return new SKPoint(
                canvasSize.Width * point.X / viewSize.Width,
                canvasSize.Height * point.Y / viewSize.Height);
        }
    }
}
