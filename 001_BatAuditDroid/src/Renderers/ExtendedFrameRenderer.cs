/*
 * Paints an ExtendedFrame's background on Android as a GradientDrawable filled with the frame's
 * colour, with each corner rounded by its own radius. The drawable is set when an element is
 * attached and rebuilt when a property named "CornerRadius", "BackgroundColor" or "ExtendedFrame"
 * changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using BatAudit.SDK.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BatAudit.SDK.Controls.ExtendedFrame), typeof(BatAudit.Droid.Renderers.ExtendedFrameRenderer))]

namespace BatAudit.Droid.Renderers
{
    public class ExtendedFrameRenderer : FrameRenderer
    {
        public ExtendedFrameRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                UpdateCornerRadius();
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Matches on the literal names given here. nameof(ExtendedFrame) gives the string
            // "ExtendedFrame".
            if (e.PropertyName == "CornerRadius" || e.PropertyName == "BackgroundColor" || e.PropertyName == nameof(ExtendedFrame))
            {
                UpdateCornerRadius();
            }
        }
        /// <summary>
        /// Does nothing unless the element is an ExtendedFrame.
        /// </summary>
        private void UpdateCornerRadius()
        {
            if (Element is ExtendedFrame element)
            {
                var backgroundColor = element.BackgroundColor;
                var cornerRadius = element.CornerRadius;

                // Each corner radius is converted from dp to pixels, so 10 at density 3 gives 30.
                float topLeftCornerRadius = Context.ToPixels(cornerRadius.TopLeft);
                float topRightCornerRadius = Context.ToPixels(cornerRadius.TopRight);
                float bottomLeftCornerRadius = Context.ToPixels(cornerRadius.BottomLeft);
                float bottomRightCornerRadius = Context.ToPixels(cornerRadius.BottomRight);

                // Android reads eight values as x/y pairs, clockwise from top-left: top-left,
                // top-right, bottom-right, bottom-left. Each corner gets the same value for x and
                // y, which makes circular arcs.
                float[] radii = { topLeftCornerRadius, topLeftCornerRadius, topRightCornerRadius, topRightCornerRadius, bottomRightCornerRadius, bottomRightCornerRadius, bottomLeftCornerRadius, bottomLeftCornerRadius };

                var shape = new GradientDrawable();
                shape.SetCornerRadii(radii);
                shape.SetColor((int)backgroundColor.ToAndroid());

                // Assigns the renderer's own Background, replacing whatever the base frame
                // renderer drew.
                Background = shape;
            }
        }
    }
}
