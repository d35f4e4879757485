using System;
using SkiaSharp;
using SolbeRia.Annotations.Helpers;

namespace AnnotationsExample
{
    /// <summary>
    /// A canvas view drawn on an offscreen surface: its size in view units is its pixel size
    /// divided by the density, and an invalidated canvas is painted at the next Render.
    /// </summary>
    public class OffscreenCanvas : AnnotationsSkiaCanvasHelper
    {
        private readonly float _density;

        public SKImageInfo Info { get; }

        public SKSurface Surface { get; }

        public Action<SKSurface, SKImageInfo> Paint { get; set; }

        public bool IsInvalid { get; private set; } = true;

        public OffscreenCanvas(int width, int height, float density)
        {
            _density = density;
            Info = new SKImageInfo(width, height);
            Surface = SKSurface.Create(Info);
        }

        public override void InvalidateCanvas() => IsInvalid = true;

        public override SKSize GetCanvasSize() => new SKSize(Info.Width, Info.Height);

        public override SKSize GetSize() => new SKSize(Info.Width / _density, Info.Height / _density);

        public void Render()
        {
            if (IsInvalid)
            {
                IsInvalid = false;
                Paint?.Invoke(Surface, Info);
            }
        }
    }
}
