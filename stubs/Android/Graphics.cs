// Stand-in for Android.Graphics of Mono.Android: a canvas records what is drawn on it; bitmaps
// decode, scale and encode for real through SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Colours, geometry, paints and drawables only keep the values they are given. A canvas keeps
    /// a list of the lines drawn on it instead of pixels. Bitmaps hold an SkiaSharp pixel buffer:
    /// BitmapFactory decodes it from bytes, CreateScaledBitmap resizes it and CompressAsync encodes
    /// it into a stream.
    /// </summary>
    public struct Color
    {
        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public static Color Transparent => new Color(0, 0, 0, 0);

        public static Color White => new Color(255, 255, 255, 255);

        /// <summary>
        /// The ARGB value, as Android packs colours.
        /// </summary>
        public static explicit operator int(Color color) => (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;

        public override string ToString() => $"#{(int)this:X8}";
    }

    public class Point : Java.Lang.Object
    {
        public int X { get; set; }

        public int Y { get; set; }

        public Point() { }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    public class RectF : Java.Lang.Object
    {
        public float Left { get; }

        public float Top { get; }

        public float Right { get; }

        public float Bottom { get; }

        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    public class Paint : Java.Lang.Object
    {
        public sealed class Style
        {
            public static readonly Style Fill = new Style();
            public static readonly Style Stroke = new Style();
            public static readonly Style FillAndStroke = new Style();
        }

        public bool AntiAlias { get; set; }

        public float StrokeWidth { get; set; }

        public Color Color { get; set; }

        public Style PaintStyle { get; private set; } = Style.Fill;

        public void SetStyle(Style style) => PaintStyle = style;
    }

    public class Canvas : Java.Lang.Object
    {
        public class Line
        {
            public float X1, Y1, X2, Y2;
            public Paint Paint;
        }

        /// <summary>
        /// The lines drawn, in order.
        /// </summary>
        public List<Line> Lines { get; } = new List<Line>();

        /// <summary>
        /// Only appends to Lines and never draws pixels, unlike Android, whose canvas draws into
        /// its bitmap; the paint is kept by reference, so later changes to it show in lines already
        /// recorded.
        /// </summary>
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            Lines.Add(new Line { X1 = startX, Y1 = startY, X2 = stopX, Y2 = stopY, Paint = paint });
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);

            internal SKEncodedImageFormat Format { get; }

            private CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }
        }

        internal SKBitmap Pixels { get; }

        internal Bitmap(SKBitmap pixels)
        {
            Pixels = pixels;
        }

        public int Width => Pixels.Width;

        public int Height => Pixels.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
            => new Bitmap(src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKFilterQuality.High : SKFilterQuality.None));

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream)
        {
            using (SKData data = Pixels.Encode(format.Format, quality))
            {
                data.SaveTo(stream);
            }
            return Task.FromResult(true);
        }

        protected override void Dispose(bool disposing)
        {
            Pixels.Dispose();
            base.Dispose(disposing);
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; } = 1;

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }

        /// <summary>
        /// With InJustDecodeBounds only the size is read and no bitmap returned; InSampleSize
        /// divides both sides.
        /// </summary>
        public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length, Options options)
        {
            using (var codec = SKCodec.Create(new MemoryStream(data, offset, length)))
            {
                int sample = Math.Max(1, options.InSampleSize);
                options.OutWidth = codec.Info.Width / (options.InJustDecodeBounds ? 1 : sample);
                options.OutHeight = codec.Info.Height / (options.InJustDecodeBounds ? 1 : sample);
                if (options.InJustDecodeBounds)
                {
                    return Task.FromResult<Bitmap>(null);
                }

                using (SKBitmap full = SKBitmap.Decode(codec))
                {
                    return Task.FromResult(new Bitmap(full.Resize(new SKImageInfo(options.OutWidth, options.OutHeight), SKFilterQuality.Medium)));
                }
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public enum ShapeType
    {
        Rectangle,
        Oval,
        Line,
        Ring
    }

    public class Drawable : Java.Lang.Object
    {
    }

    /// <summary>
    /// Keeps the shape, fill, stroke and corners that it is given.
    /// </summary>
    public class GradientDrawable : Drawable
    {
        public ShapeType Shape { get; private set; }

        public int Color { get; private set; }

        public int StrokeWidth { get; private set; }

        public Android.Graphics.Color StrokeColor { get; private set; }

        public float CornerRadius { get; private set; }

        public float[] CornerRadii { get; private set; }

        public void SetShape(ShapeType shape) => Shape = shape;

        public void SetColor(int argb) => Color = argb;

        public void SetStroke(int width, Android.Graphics.Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }

        public void SetCornerRadius(float radius) => CornerRadius = radius;

        public void SetCornerRadii(float[] radii) => CornerRadii = radii;
    }
}
