using System;
using SkiaSharp;

namespace SolbeRia.Annotations.Tools
{
    /// <summary>
    /// Object containing drawable data.
    /// </summary>
    public class SKPictureData
    {
        /// <summary>
        /// Drawable data
        /// </summary>
        public SKData Data { get; set; }
        /// <summary>
        /// Changes made in the picture.
        /// </summary>
        public PictureChanges Changes { get; set; }
        /// <summary>
        /// In case of error with the picture, the exception will be set to this property.
        /// </summary>
        public Exception ErrorException { get; set; }
    }
}
