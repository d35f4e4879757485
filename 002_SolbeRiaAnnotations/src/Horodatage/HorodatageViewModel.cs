using System;
using System.Linq;
using SolbeRia.Annotations.Tools;
using SolbeRia.Annotations.Style;
using SolbeRia.Annotations.Utils;
using SolbeRia.Annotations.Helpers;
using SkiaSharp;

namespace SolbeRia.Annotations.Horodatage
{
    /// <summary>
    /// Stamps the capture date and time in the bottom-right corner of the drawing area, with a font
    /// sized from the picture's dimensions.
    /// </summary>
    public class HorodatageViewModel : AnnotationsHelperViewModelBase
    {
        public bool IsHorodatageActivated { get; private set; }

        public MutexCommand ActivateHorodatageCommand { get; set; }

        /// <summary>
        /// Captured once when the view model is built, so toggling the stamp off and on shows the
        /// same time.
        /// </summary>
        private readonly DateTime _horodatageDateTime = DateTime.Now;

        private static readonly float MarginRatio = 0.02f;

        private static readonly float FontSizeRatioH = 0.025f;

        /// <summary>
        /// Fallback ratio applied to the picture width when the height-based size would make the
        /// text wider than the picture.
        /// </summary>
        private static readonly float FontSizeRatioW = 0.1f;

        /// <summary>
        /// Lower bound on the font size, so the stamp stays readable on very small pictures.
        /// </summary>
        private static readonly float MinFontSize = 15;

        private string _text = string.Empty;

        private SKRect _rect = SKRect.Empty;

        private float _textSizeScale = 1.0f;

        public HorodatageViewModel(AnnotationsViewModelBase annotVM) : base(annotVM)
        {
            ActivateHorodatageCommand = new MutexCommand(ActivateHorodatage, () => { return _annotationsVM.CanHorodatage; });
        }

        private void ActivateHorodatage()
        {
            // Toggles the stamp: activating clears the board before the stamp is built, and
            // deactivating clears the text and the drawing area.
            IsHorodatageActivated = !IsHorodatageActivated;

            if (IsHorodatageActivated)
            {
                _annotationsVM.ResetToCleanBoard();
                InitHorodatagePath();
            }
            else
            {
                ResetHorodatagePath();
            }

            // First throws if no global action has the Horodatage value, so that action must
            // always be registered.
            _annotationsVM.GlobalActions.First(a => a.Value == AnnotationToolType.Horodatage).IsSelected = IsHorodatageActivated;
            _annotationsVM.CompletedCanvasHelper.InvalidateCanvas();
            _annotationsVM.ValidateCommand?.ChangeCanExecute();
        }

        private void InitHorodatagePath()
        {
            // InitHorodatagePath runs only after the flag is set, because UpdateHorodatage ignores
            // the drawing area while the stamp is inactive.
            if (IsHorodatageActivated)
            {
                _text = _horodatageDateTime.ToString(_annotationsVM.HorodatageFormat);
                UpdateHorodatage(_annotationsVM.GetDrawingRect());
            }
        }

        private void ResetHorodatagePath()
        {
            _rect = SKRect.Empty;
            _text = string.Empty;
        }

        private SKPaint GetPaint()
        {
            var paint = SkiaPaintFactory.HorodatagePaint;
            // The scale multiplies the text size taken from the factory paint, so SetTextSizeScale
            // affects every paint returned here.
            paint.TextSize = paint.TextSize * _textSizeScale;
            return paint;
        }

        private float GetMarginFromRect(SKRect rect)
        {
            // The margin is 2% of the smaller side: a 1000 x 600 area gives a 12-unit margin.
            return MarginRatio * Math.Min(rect.Height, rect.Width);
        }

        /// <summary>
        /// Get the path to use to fit the picture size
        /// </summary>
        /// <param name="imageWidth">Width of the picture</param>
        /// <param name="imageHeight">Height of the picture</param>
        /// <returns>The new path</returns>
        public TextSKPathContainer GetFinalPath(float imageWidth, float imageHeight)
        {
            // The size comes from the longer side of the picture: a 4000 x 3000 image gives 0.025
            // * 4000 = 100.
            var maxCoord = Math.Max(imageWidth, imageHeight);
            
            // Font size based on height
            var fontResizeH = FontSizeRatioH * maxCoord;

            var paint = GetPaint();

            paint.TextSize = Math.Max(fontResizeH, MinFontSize) * _textSizeScale;

            using (var pathH = GetTextPath(paint.TextSize))
            {
                pathH.GetBounds(out var boundsH);
                // If the text plus margin is wider than the picture, the size becomes 10% of the
                // width instead, still no lower than MinFontSize.
                if (boundsH.Width + GetMarginFromRect(_rect) > imageWidth)
                {
                    var fontResizeW = FontSizeRatioW * imageWidth;
                    paint.TextSize = Math.Max(fontResizeW, MinFontSize) * _textSizeScale;
                }
            }

            // The returned path is not disposed here, so the container owns it.
            return new TextSKPathContainer(-1, GetTextPath(paint.TextSize), paint)
            {
                Text = _text,
                Tool = AnnotationToolType.Horodatage,
                InternalColor = SKColors.Black,
                ExternalColor = SKColors.White,
                Alpha = 255
            };
        }

        /// <summary>
        /// Set the scale for text size
        /// </summary>
        /// <param name="scale">The new scale</param>
        public void SetTextSizeScale(float scale)
        {
            // The scale accumulates: calling with 2 and then 0.5 brings it back to 1.
            _textSizeScale *= scale;
        }

        /// <summary>
        /// Get the path used for horodatage
        /// Take care to dispose the path
        /// </summary>
        /// <param name="textSize">Font size of the text</param>
        /// <returns>Path of the horodatage</returns>
        public SKPath GetTextPath(float textSize, bool withDensity = false)
        {
            using (var paint = GetPaint())
            {
                paint.TextSize = textSize;

                var margin = GetMarginFromRect(_rect);
                // The text ends at (right - margin) on the baseline (bottom - margin) of the
                // current drawing area; the path is laid out from its start, so its width is
                // taken off.
                return paint.GetTextPath(_text, _rect.Right - margin - paint.MeasureText(_text), _rect.Bottom - margin);
            }
        }

        /// <summary>
        /// Update the dimensions of the canvas for the horodatage
        /// </summary>
        /// <param name="rect">rect dimensions</param>
        public void UpdateHorodatage(SKRect rect)
        {
            // The drawing area is kept only while the stamp is active and has text, so a resize
            // while inactive does not store a rectangle.
            if (IsHorodatageActivated && !string.IsNullOrEmpty(_text))
            {
                _rect = rect;
            }
        }

        /// <summary>
        /// Draw the horodatage on the canvas
        /// </summary>
        /// <param name="canvas">Canvas to use</param>
        public void DrawHorodatagePathOnCanvas(SKCanvas canvas)
        {
            if (IsHorodatageActivated && !_rect.IsEmpty && !string.IsNullOrEmpty(_text))
            {
                using (var paint = GetPaint())
                {
                    var image = _annotationsVM.ImageContainer.Image;

                    var maxCoord = Math.Max(image.Height, image.Width);

                    // Converts picture units to display units using the longer side: a 4000-wide
                    // image shown 800 wide gives 0.2, so a 100-unit font is drawn at 20.
                    var horodatageDisplaySize = (image.Height == maxCoord ? _rect.Height : _rect.Width) / maxCoord;

                    // Font size based on height
                    var fontResizeH = Math.Max(FontSizeRatioH * maxCoord, MinFontSize);

                    paint.TextSize = fontResizeH * horodatageDisplaySize * _textSizeScale;

                    using (var path = GetTextPath(paint.TextSize, true))
                    {
                        path.GetBounds(out var bounds);
                        // (_rect.Right - bounds.Right) is the gap on the right side. The
                        // width-based size is used when the text plus that gap is wider than the
                        // drawing area.
                        if (bounds.Width + (_rect.Right - bounds.Right) > _rect.Width)
                        {
                            var fontResizeW = Math.Max(FontSizeRatioW * image.Width, MinFontSize);
                            // Scales the width-based size from picture units to display units by
                            // the ratio of the display width to the image width.
                            var horodatageWidthSize = _rect.Width / image.Width;
                            paint.TextSize = fontResizeW * horodatageWidthSize * _textSizeScale;

                            using (var widthPath = GetTextPath(paint.TextSize, true))
                            {
                                widthPath.GetBounds(out var widthBounds);
                                TextPathContainerHelper.DrawText(canvas, _text, widthBounds, paint, 0, SKColors.Black, SKColors.White, null, false, false);
                            }
                        }
                        else
                        {
                            TextPathContainerHelper.DrawText(canvas, _text, bounds, paint, 0, SKColors.Black, SKColors.White, null, false, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update the dimensions of the canvas and draw horodatage
        /// </summary>
        /// <param name="rect">rect dimensions</param>
        /// <param name="canvas">Canvas to use</param>
        public void UpdateHorodatage(SKRect rect, SKCanvas canvas)
        {
            // Stores the drawing area first so that drawing uses the new size.
            UpdateHorodatage(rect);
            DrawHorodatagePathOnCanvas(canvas);
        }
    }
}
