using System;
using Android.Graphics;
using System.Threading.Tasks;
using BatAudit.SDK.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(BatAudit.Droid.SDK.ImageResizer))]

namespace BatAudit.Droid.SDK
{
    /// <summary>
    /// Shrinks photos to a pixel budget while keeping their aspect ratio.
    /// </summary>
    public class ImageResizer : IImageResizer
    {
        /// <summary>
        /// Calculate the in sample size of the bitmap
        /// </summary>
        /// <returns>In sample size of the bitmap.</returns>
        /// <param name="options">The options of the bitmap.</param>
        /// <param name="reqWidth">The required width of the bitmap.</param>
        /// <param name="reqHeight">The required height of the bitmap.</param>
        private int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            // Stays 1 when the image already fits, so nothing is subsampled.
            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                // Largest power of 2 that keeps both dimensions larger than or equal to
                // the requested height and width.
                while (halfHeight / inSampleSize >= reqHeight && halfWidth / inSampleSize >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }

        /// <summary>
        /// Resize the image asynchronously based on a maximum pixel number.
        /// Preserve the image ratio during resizing.
        /// </summary>
        /// <param name="imageData">The input image byte array.</param>
        /// <param name="maxPixelNb">The maximum pixel number used for resizing.</param>
        /// <returns>Resized image asynchronously.</returns>
        public async Task<byte[]> ResizeImageAsync(byte[] imageData, float maxPixelNb)
        {
            var options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };
            // With InJustDecodeBounds only the size is read into options; the returned bitmap is
            // empty.
            using (var boundsOnlyBmp = await BitmapFactory.DecodeByteArrayAsync(imageData, 0, imageData.Length, options))
            {
                // Check if no resizing is needed
                if (options.OutHeight * options.OutWidth <= maxPixelNb)
                {
                    return imageData;
                }

                // Calculate inSampleSize
                var ratioSquareRoot = Math.Clamp(Math.Sqrt(maxPixelNb / (options.OutHeight * options.OutWidth)), 0.01, 1);
                var finalWidth = (int)(options.OutWidth * ratioSquareRoot);
                var finalHeight = (int)(options.OutHeight * ratioSquareRoot);
                options.InSampleSize = CalculateInSampleSize(options, finalWidth, finalHeight);

                // Decode bitmap with inSampleSize set
                options.InJustDecodeBounds = false;
                using (var sampledBmp = await BitmapFactory.DecodeByteArrayAsync(imageData, 0, imageData.Length, options))
                {
                    // Power-of-two subsampling rarely hits the exact size, so a final scale closes
                    // the gap.
                    if (finalWidth != sampledBmp.Width || finalHeight != sampledBmp.Height)
                    {
                        using (Bitmap scaledBmp = Bitmap.CreateScaledBitmap(sampledBmp, finalWidth, finalHeight, true))
                        {
                            using (var ms = new System.IO.MemoryStream())
                            {
                                // Output is always JPEG at quality 100, whatever the input format.
                                await scaledBmp.CompressAsync(Bitmap.CompressFormat.Jpeg, 100, ms);

                                return ms.ToArray();
                            }
                        }
                    }
                    using (var ms = new System.IO.MemoryStream())
                    {
                        await sampledBmp.CompressAsync(Bitmap.CompressFormat.Jpeg, 100, ms);

                        return ms.ToArray();
                    }
                }
            }
        }
    }
}
