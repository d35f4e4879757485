/*
 * Draws a bitmap, or a source region of it, into a destination rect under a stretch mode and an
 * alignment on each axis. Fill hands the rect straight to the canvas; the other modes pick one
 * scale factor, scale the bitmap or source size by it, and ask CalculateDisplayRect where that
 * scaled box sits inside the destination. The first DrawBitmap overload returns the rect actually
 * drawn, or an empty rect for a null bitmap.
 */
using System;
using SkiaSharp;

namespace SolbeRia.Annotations.Helpers
{
    /// <summary>
    /// Helper class for Bitmaps.
    /// </summary>
    public static class BitmapHelper
    {
        /// <summary>
        /// Get the display rect.
        /// </summary>
        public static SKRect CalculateDisplayRect(SKRect dest, float bmpWidth, float bmpHeight, BitmapAlignment horizontal, BitmapAlignment vertical)
        {
            // Offsets start at zero, so Start and any unknown alignment put the box at the rect's
            // left or top edge.
            float drawLeft = 0;
            float drawTop = 0;

            switch (horizontal)
            {
                // Offsets go negative when the box is larger than dest, so the box then sticks out
                // past both edges (Center) or past the start edge (End).
                case BitmapAlignment.Center: drawLeft = (dest.Width - bmpWidth) / 2; break;
                case BitmapAlignment.End: drawLeft = (dest.Width - bmpWidth); break;
                case BitmapAlignment.Start: break;
                default: break;
            }
            switch (vertical)
            {
                case BitmapAlignment.Center:
                    drawTop = (dest.Height - bmpHeight) / 2;
                    break;
                case BitmapAlignment.End:
                    drawTop = (dest.Height - bmpHeight);
                    break;
                case BitmapAlignment.Start:
                    break;
                default: break;
            }
            // Offsets so far are relative to dest; adding its origin gives canvas coordinates.
            drawLeft = drawLeft + dest.Left;
            drawTop = drawTop + dest.Top;

            return new SKRect(drawLeft, drawTop, drawLeft + bmpWidth, drawTop + bmpHeight);
        }

        /// <summary>
        /// Draw bitmap
        /// </summary>
        public static SKRect DrawBitmap(this SKCanvas canvas, SKBitmap bitmap, SKRect dest, BitmapStretch stretch, BitmapAlignment horizontal = BitmapAlignment.Center, BitmapAlignment vertical = BitmapAlignment.Center, SKPaint paint = default(SKPaint))
        {
            if (bitmap != null)
            {
                if (stretch == BitmapStretch.Fill)
                {
                    canvas.DrawBitmap(bitmap, dest, paint);
                    return dest;
                }

                float scale = 1.0f;
                switch (stretch)
                {
                    // Uniform fits inside dest: dest 200x100 and bitmap 400x100 give min(0.5, 1) =
                    // 0.5, a 200x50 box centered at top (100 - 50) / 2 = 25.
                    case BitmapStretch.Uniform: scale = Math.Min(dest.Width / bitmap.Width, dest.Height / bitmap.Height); break;
                    // UniformToFill covers dest: the same sizes give max(0.5, 1) = 1, a 400x100
                    // box whose centered left is (200 - 400) / 2 = -100.
                    case BitmapStretch.UniformToFill: scale = Math.Max(dest.Width / bitmap.Width, dest.Height / bitmap.Height); break;
                    case BitmapStretch.None: break;
                    case BitmapStretch.Fill: break;
                    default: break;
                }
                var displayRect = CalculateDisplayRect(dest, scale * bitmap.Width, scale * bitmap.Height, horizontal, vertical);
                canvas.DrawBitmap(bitmap, displayRect, paint);
                return displayRect;
            }
            return SKRect.Empty;
        }

        /// <summary>
        /// Draw bitmap
        /// </summary>
        public static void DrawBitmap(this SKCanvas canvas, SKBitmap bitmap, SKRect source, SKRect dest, BitmapStretch stretch, BitmapAlignment horizontal = BitmapAlignment.Center, BitmapAlignment vertical = BitmapAlignment.Center, SKPaint paint = default(SKPaint))
        {
            if (stretch == BitmapStretch.Fill)
            {
                canvas.DrawBitmap(bitmap, source, dest, paint);
                return;
            }

            float scale = 1.0f;
            switch (stretch)
            {
                case BitmapStretch.Uniform: scale = Math.Min(dest.Width / source.Width, dest.Height / source.Height); break;
                case BitmapStretch.UniformToFill: scale = Math.Max(dest.Width / source.Width, dest.Height / source.Height); break;
                case BitmapStretch.None: break;
                case BitmapStretch.Fill: break;
                default: break;
            }
            // Only the destination box is reshaped; the whole source region is drawn into it.
            var displayRect = CalculateDisplayRect(dest, scale * source.Width, scale * source.Height, horizontal, vertical);
            canvas.DrawBitmap(bitmap, source, displayRect, paint);
        }
    }
}
