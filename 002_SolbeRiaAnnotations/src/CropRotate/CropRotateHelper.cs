/*
 * Geometry and bitmap helpers for the crop-and-rotate mode: a thirds grid drawn over the crop
 * frame, a crop that maps an on-screen rectangle onto image pixels, and a rotation that renders a
 * bitmap into a new bitmap sized to hold it. The crop takes both rectangles in the same screen
 * space and measures the crop rectangle against the rectangle where the image was drawn. Each
 * bitmap method draws into a newly allocated SKBitmap and returns it.
 */
using SkiaSharp;
using System;

namespace SolbeRia.Annotations.CropRotate
{
    public static class CropRotateHelper
    {
        /// <summary>
        /// Each MoveTo starts a new contour, so the four lines stay separate. For rect
        /// (0,0,300,150), the verticals sit at x=100 and 200 and the horizontals at y=50 and 100.
        /// </summary>
        public static SKPath GetGridFromSKRect(SKRect rect)
        {
			SKPoint leftColumnTop = new SKPoint((rect.Left + rect.Width / 3), rect.Top);
			SKPoint rightColumnTop = new SKPoint((rect.Right - rect.Width / 3), rect.Top);
			SKPoint leftColumnBottom = new SKPoint((rect.Left + rect.Width / 3), rect.Bottom);
			SKPoint rightColumnBottom = new SKPoint((rect.Right - rect.Width / 3), rect.Bottom);

			SKPoint topLineLeft = new SKPoint(rect.Left, rect.Top + rect.Height / 3);
			SKPoint bottomLineLeft = new SKPoint(rect.Left, rect.Bottom - rect.Height / 3);
			SKPoint topLineRight = new SKPoint(rect.Right, rect.Top + rect.Height / 3);
			SKPoint bottomLineRight = new SKPoint(rect.Right, rect.Bottom - rect.Height / 3);

			SKPath path = new SKPath();
			path.MoveTo(leftColumnTop);
			path.LineTo(leftColumnBottom);
			path.MoveTo(rightColumnTop);
			path.LineTo(rightColumnBottom);
			path.MoveTo(topLineLeft);
			path.LineTo(topLineRight);
			path.MoveTo(bottomLineLeft);
			path.LineTo(bottomLineRight);

			return path;
		}

		public static SKBitmap CropBitmapWithRect(SKBitmap image, SKRect srcRect, SKRect destRect)
		{
			// destRect is a struct copy, so this offset does not reach the caller. Example:
			// srcRect (100,50,500,350) and destRect (200,100,400,250) become (100,50,300,200)
			// relative to srcRect. That gives ratios 0.25, 0.167, 0.75 and 0.667, which on an
			// 800x600 image is crop (200,100,600,400) and a 400x300 bitmap.
			destRect.Offset(-srcRect.Left, -srcRect.Top);
			var leftRatio = destRect.Left / srcRect.Width;
			var topRatio = destRect.Top / srcRect.Height;
			var rightRatio = destRect.Right / srcRect.Width;
			var bottomRatio = destRect.Bottom / srcRect.Height;

			SKRect imageCropRect = new SKRect(image.Width * leftRatio, image.Height * topRatio, image.Width * rightRatio, image.Height * bottomRatio);

			// The int cast truncates fractional sizes.
			SKBitmap newbitmap = new SKBitmap((int)imageCropRect.Width, (int)imageCropRect.Height);

			SKRect croppedImageRect = new SKRect(
				0,
				0,
				imageCropRect.Width,
				imageCropRect.Height);

			using (SKCanvas croppingCanvas = new SKCanvas(newbitmap))
			{
				croppingCanvas.DrawBitmap(image, imageCropRect, croppedImageRect);
			}

			return newbitmap;
		}

		public static SKBitmap RotateBitmap(SKBitmap originalImage, Rotation rotation)
		{
			int angle = rotation.GetAngleFromRotation();
			var angleRadians = Math.PI * angle / 180.0;
			var sin = (float)Math.Abs(Math.Sin(angleRadians));
			var cos = (float)Math.Abs(Math.Cos(angleRadians));
			int originalWidth = originalImage.Width;
			int originalHeight = originalImage.Height;
			// Bounding box of the rotated image: at 90° an 800x600 image needs 600x800, and at
			// 180° it stays 800x600.
			var rotatedBitmapWidth = (int)(cos * originalWidth + sin * originalHeight);
			var rotatedBitmapHeight = (int)(cos * originalHeight + sin * originalWidth);
			SKBitmap rotatedBitmap = new SKBitmap(rotatedBitmapWidth, rotatedBitmapHeight);

			using (var canvas = new SKCanvas(rotatedBitmap))
			{
				// Moves the origin to the new bitmap's centre, rotates about it, then shifts back
				// by half the source size so the source is drawn centred. Clear ignores the
				// transform and fills the whole bitmap white before drawing.
				canvas.Translate(rotatedBitmapWidth / 2, rotatedBitmapHeight / 2);
				canvas.RotateDegrees(angle);
				canvas.Translate(-originalWidth / 2, -originalHeight / 2);
				canvas.Clear(SKColors.White);
				canvas.DrawBitmap(originalImage, new SKPoint());
			}

			return rotatedBitmap;
		}
	}
}
