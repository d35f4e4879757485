/*
 * A text annotation whose Path is only a diagonal from the top-left to the bottom-right of its
 * box. Drawing rotates the canvas by the container angle and passes the text, box and colours to
 * TextPathContainerHelper.DrawText. The outline it returns is kept for erase tests. UpdateTextRect
 * refits the box to the text, and SetPathRect rewrites the diagonal in view coordinates, resetting
 * both matrices while the angle stays.
 */
using SkiaSharp;
using SolbeRia.Annotations.Helpers;

namespace SolbeRia.Annotations.Tools
{
    public class TextSKPathContainer : SKPathContainer
    {
        SKPath _drawnPath;

        public bool TextModificationEnabled { get; set; } = true;

        public string Text { get; set; }
        /// <summary>
        /// Counts as bold only when the typeface weight is exactly Bold, so other heavy weights
        /// read false.
        /// </summary>
        public bool IsBold { get { return Paint.Typeface.FontWeight == (int)SKFontStyleWeight.Bold; } }
        public bool IsItalic { get { return Paint.Typeface.FontSlant == SKFontStyleSlant.Italic; } }
        public bool IsUnderlined { get; set; }

        public TextSKPathContainer(int id, SKPath path, SKPaint paint) : base(id, path, paint)
        {
        }

        public override void DrawProgress(SKCanvas canvas, SKPaint paint)
        {
            // Draws the untransformed diagonal with the given paint, not the text.
            canvas.DrawPath(Path, paint);
        }

        public override void Draw(SKCanvas canvas, SKPaint paint = null, SKMatrix? matrix = null, int? angle = null)
        {
            using (SKPath path = new SKPath(Path))
            {
                path.Transform(matrix ?? Matrix);
                // The box is the bounds of the transformed diagonal.
                path.GetBounds(out SKRect pathRect);

                SKPaint paintToUse = paint ?? Paint;

                using (new SKAutoCanvasRestore(canvas))
                {
                    // The box angle plus the extra rotation given in degrees, none without an
                    // angle, applied around the box centre.
                    float angleToDraw = CurrentAngle + (float)ManipulationHelper.DegreeToRad(angle ?? 0);
                    canvas.RotateRadians(angleToDraw, pathRect.MidX, pathRect.MidY);

                    // The returned outline is kept for CanBeErased.
                    _drawnPath = Helpers.TextPathContainerHelper.DrawText(canvas, Text, pathRect, paintToUse, angleToDraw, AppliedInternalColor, AppliedExternalColor, AppliedBackgroundColor, IsUnderlined, false);
                }
            }
        }

        public void UpdateTextRect(bool conservative = false)
        {
            using (SKPath transformedPath = new SKPath(Path))
            {
                transformedPath.Transform(Matrix);
                SKRect transformedRect = transformedPath.Bounds;

                SKRect adjustedRect = TextPathContainerHelper.ComputeFitRect(Text, transformedRect, Paint, CurrentAngle);
                if (conservative)
                {
                    // Conservative mode keeps the fitted size but pins the top-left corner: a
                    // current box of (10,20,110,60) with a fitted size of 80 by 50 becomes
                    // (10,20,90,70).
                    float oldRectWidth = adjustedRect.Width, oldRectHeight = adjustedRect.Height;

                    adjustedRect.Left = transformedRect.Left;
                    adjustedRect.Right = adjustedRect.Left + oldRectWidth;

                    adjustedRect.Top = transformedRect.Top;
                    adjustedRect.Bottom = adjustedRect.Top + oldRectHeight;
                }

                SetPathRect(adjustedRect);
            }
        }

        public void SetPathRect(SKRect pathRect)
        {
            Path.Reset();
            // InitFirstPoint also sets _firstPoint, so SetOriginal starts the raw path at the new
            // top-left.
            InitFirstPoint(new SKPoint(pathRect.Left, pathRect.Top));
            Path.LineTo(new SKPoint(pathRect.Right, pathRect.Bottom));
            SetOriginal(new SKPath(Path));

            // Identity is used because the rectangle is already in view coordinates. The rotation
            // survives in CurrentAngle, which is applied when drawing.
            Matrix = SKMatrix.MakeIdentity();
            _currentMatrix = SKMatrix.MakeIdentity();
            UpdateManipulationContours();
        }

        public override bool CanBeErased(SKPoint point, SKPoint previousPoint)
        {
            // Erase tests the last drawn text outline, not the diagonal; before the first draw it
            // is null.
            return base.CanPathBeErased(_drawnPath, point, previousPoint);
        }
    }
}
