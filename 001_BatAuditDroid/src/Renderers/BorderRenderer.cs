/*
 * Draws separate borders on each side of the Border control. After normal drawing, Draw reads the
 * element's colour and four side widths and converts them from Xamarin.Forms units to pixels using
 * the display density. For each side with a positive width it builds a BorderLayer, which holds a
 * stroke Paint and a zero-thickness line segment. InsertBorderLayer then draws that segment on the
 * canvas. On devices older than Lollipop, the view switches to a software layer when it is first
 * attached.
 */
using Android.Content;
using Android.Graphics;
using BatAudit.Droid.Renderers;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using XColor = Xamarin.Forms.Color;
using BatAudit.SDK.Controls;

[assembly: ExportRenderer(typeof(Border), typeof(BorderRenderer))]

namespace BatAudit.Droid.Renderers
{
    public class BorderRenderer : VisualElementRenderer<ContentView>
    {
        public BorderRenderer(Android.Content.Context context) : base(context)
        {
        }

        /// <summary>
        /// Frame is treated as a line from its top-left to its bottom-right corner, not as a
        /// rectangle. Every layer built in Draw has equal x values or equal y values, so the result
        /// is a straight vertical or horizontal stroke.
        /// </summary>
        private void InsertBorderLayer(Canvas canvas, BorderLayer layer)
        {
            canvas.DrawLine(layer.Frame.Left, layer.Frame.Top, layer.Frame.Right, layer.Frame.Bottom, layer.Paint);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ContentView> e)
        {
            base.OnElementChanged(e);

            // When an element replaces an earlier one, this returns early, so only an attach with
            // no previous element reaches the layer-type check.
            if (e.OldElement != null)
            {
                return;
            }
            if (global::Android.OS.Build.VERSION.SdkInt < global::Android.OS.BuildVersionCodes.Lollipop)
            {
                SetLayerType(LayerType.Software, null);
            }
        }

        public override void Draw(Canvas canvas)
        {
            // Borders are drawn after the content so they appear on top of it.
            base.Draw(canvas);

            // Element is typed as ContentView, so any element that is not a Border gets no border
            // lines.
            var border = Element as Border;
            if (border != null)
            {
                var borderColor = border.BorderColor.ToAndroid();
                // Widths are in Xamarin.Forms units; multiplying by density gives pixels. For
                // example, a width of 2 at density 3 gives a 6-pixel stroke.
                var borderLeftWidth = (float)border.BorderWidth.Left * Context.Resources.DisplayMetrics.Density;
                var borderRightWidth = (float)border.BorderWidth.Right * Context.Resources.DisplayMetrics.Density;
                var borderTopWidth = (float)border.BorderWidth.Top * Context.Resources.DisplayMetrics.Density;
                var borderBottomWidth = (float)border.BorderWidth.Bottom * Context.Resources.DisplayMetrics.Density;

                if (borderLeftWidth > 0)
                {
                    // A stroke is centred on its line, so the line sits half the width in from the
                    // edge. With a 6-pixel left width, x is 3 and the stroke covers 0 to 6, inside
                    // the view.
                    var x1 = 0 + borderLeftWidth / 2;
                    var y1 = 0f;
                    var x2 = 0 + borderLeftWidth / 2;
                    var y2 = (float)border.Height * Context.Resources.DisplayMetrics.Density;
                    var borderLayer = new BorderLayer(borderColor, borderLeftWidth, new RectF(x1, y1, x2, y2));
                    InsertBorderLayer(canvas, borderLayer);
                }
                if (borderRightWidth > 0)
                {
                    // This mirrors the left case from the right edge. A width of 100 units at
                    // density 2 with a 6-pixel stroke gives x = 200 - 3 = 197.
                    var x1 = ((float)border.Width * Context.Resources.DisplayMetrics.Density) - borderRightWidth / 2;
                    var y1 = 0f;
                    var x2 = ((float)border.Width * Context.Resources.DisplayMetrics.Density) - borderRightWidth / 2;
                    var y2 = (float)border.Height * Context.Resources.DisplayMetrics.Density;
                    var borderLayer = new BorderLayer(borderColor, borderRightWidth, new RectF(x1, y1, x2, y2));
                    InsertBorderLayer(canvas, borderLayer);
                }
                if (borderTopWidth > 0)
                {
                    var x1 = 0f;
                    var y1 = 0 + borderTopWidth / 2;
                    var x2 = (float)border.Width * Context.Resources.DisplayMetrics.Density;
                    var y2 = 0 + borderTopWidth / 2;
                    var borderLayer = new BorderLayer(borderColor, borderTopWidth, new RectF(x1, y1, x2, y2));
                    InsertBorderLayer(canvas, borderLayer);
                }
                if (borderBottomWidth > 0)
                {
                    var x1 = 0f;
                    // The height is converted from units to pixels before the half stroke is
                    // subtracted, the same as for the other sides.
                    var y1 = (float)border.Height * Context.Resources.DisplayMetrics.Density - borderBottomWidth / 2;
                    var x2 = (float)border.Width * Context.Resources.DisplayMetrics.Density;
                    var y2 = (float)border.Height * Context.Resources.DisplayMetrics.Density - borderBottomWidth / 2;
                    var borderLayer = new BorderLayer(borderColor, borderBottomWidth, new RectF(x1, y1, x2, y2));
                    InsertBorderLayer(canvas, borderLayer);
                }
            }
        }
    }

    public class BorderLayer
    {
        public RectF Frame { get; set; }
        public Paint Paint { get; private set; }

        public BorderLayer(Android.Graphics.Color color, float strokeWidth, RectF frame)
        {
            Frame = frame;
            // The stroke width set here is the thickness DrawLine paints, in pixels, so callers
            // pass a width already scaled by density.
            Paint = new Paint
            {
                AntiAlias = true,
                StrokeWidth = strokeWidth,
                Color = color
            };
            Paint.SetStyle(Paint.Style.Stroke);
        }
    }

}
