/*
 * Builds SkiaSharp paints for annotation strokes, cropping overlays and text. Most paints start
 * from the BasePaint template through ClonedSKPaint, which copies its caps, joins, text settings,
 * blend mode, antialiasing and typeface. Each property then sets its own style, color and stroke
 * width. Most sizes are multiplied by StyleParameters.Density. Each getter builds a new paint on
 * every access, so changing a returned paint does not affect the ones returned later.
 */
using SkiaSharp;

namespace SolbeRia.Annotations.Style
{
    public static class SkiaPaintFactory
    {
        /// <summary>
        /// Runs once as a static initializer, so its TextSize keeps the Density in effect when the
        /// class is first used; later Density changes do not reach it or its clones.
        /// </summary>
        private static readonly SKPaint BasePaint = new SKPaint
        {
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            TextAlign = SKTextAlign.Left,
            TextSize = DefaultFontSize,
            BlendMode = SKBlendMode.SrcOver,
            IsAntialias = true,
            Typeface = GetDefaultTypeface(),
        };

        private static float DefaultFontSize => 27 * StyleParameters.Density;

        public static float DotSize => 10 * StyleParameters.Density;

        public static SKPaint CropClippingPaint
        {
            get
            {
                // Not cloned from BasePaint; alpha 127 of 255 dims the covered area to about half.
                return new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = new SKColor(0, 0, 0, 127),
                };
            }
        }

        public static SKPaint CroppingCornersStroke
        {
            // The three cropping paints differ only in width: 6, 3 and 2 times Density, so 12, 6
            // and 4 at Density 2.
            get { return GetCroppingPaint(strokeWidth: 6); }
        }

        public static SKPaint CroppingEdgesPaint
        {
            get { return GetCroppingPaint(strokeWidth: 3); }
        }

        public static SKPaint CroppingGridPaint
        {
            get { return GetCroppingPaint(strokeWidth: 2); }
        }

        public static SKPaint DrawPaint
        {
            get
            {
                // StrokeWidth 10 is not scaled by Density, and the ExtraBold Arial typeface
                // replaces the copied one.
                return new ClonedSKPaint(BasePaint)
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.Black,
                    StrokeWidth = 10,
                    Typeface = SKTypeface.FromFamilyName("Arial",
                        SKFontStyleWeight.ExtraBold, SKFontStyleWidth.Normal,
                        SKFontStyleSlant.Upright)
                };
            }
        }

        public static SKPaint TextPaint
        {
            get
            {
                return new ClonedSKPaint(BasePaint)
                {
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.Red,
                    TextAlign = SKTextAlign.Left,
                };
            }
        }

        public static SKPaint HorodatagePaint
        {
            get
            {
                // Built directly rather than cloned, so TextSize reads the current Density on each
                // access. Right alignment makes the x passed to text drawing the right edge of the
                // text.
                return new SKPaint
                {
                    StrokeCap = SKStrokeCap.Round,
                    StrokeJoin = SKStrokeJoin.Round,
                    TextAlign = SKTextAlign.Right,
                    TextSize = DefaultFontSize,
                    BlendMode = SKBlendMode.SrcOver,
                    IsAntialias = true,
                    Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold)
                };
            }
        }

        public static SKPaint TextProgressPaint
        {
            get
            {
                return new ClonedSKPaint(BasePaint)
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.Black,
                    StrokeWidth = 3 * StyleParameters.Density
                };
            }
        }

        public static SKPaint PathContourPaint
        {
            get
            {
                return new ClonedSKPaint(BasePaint)
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.LightGray,
                    StrokeWidth = 3f * StyleParameters.Density
                };
            }
        }

        public static SKPaint PathContourCornersPaint
        {
            get
            {
                // Not cloned, so it does not get the round caps, joins and antialiasing that
                // BasePaint sets.
                return new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.LightGray,
                    StrokeWidth = 6f * StyleParameters.Density
                };
            }
        }

        private static SKPaint GetCroppingPaint(float strokeWidth)
        {
            return new ClonedSKPaint(BasePaint)
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.LightGray,
                StrokeWidth = strokeWidth * StyleParameters.Density
            };
        }

        public static SKTypeface GetDefaultTypeface(bool bold = false, bool italic = false)
        {
            // Both flags give BoldItalic, bold alone gives Bold, italic alone gives Italic, and
            // neither gives Normal.
            var fontStyles = SKFontStyle.Normal;

            if (bold)
            {
                fontStyles = italic ?
                    SKFontStyle.BoldItalic : SKFontStyle.Bold;
            }
            else if (italic)
            {
                fontStyles = SKFontStyle.Italic;
            }

            return SKTypeface.FromFamilyName("Arial", fontStyles);
        }
    }

    public class ClonedSKPaint : SKPaint
    {
        /// <summary>
        /// Copies seven settings; Style, Color and StrokeWidth stay at their defaults, so callers
        /// set them in an object initializer.
        /// </summary>
        public ClonedSKPaint(SKPaint paint)
        {
            this.StrokeCap = paint.StrokeCap;
            this.StrokeJoin = paint.StrokeJoin;
            this.TextAlign = paint.TextAlign;
            this.TextSize = paint.TextSize;
            this.BlendMode = paint.BlendMode;
            this.IsAntialias = paint.IsAntialias;
            this.Typeface = paint.Typeface;
        }
    }
}
