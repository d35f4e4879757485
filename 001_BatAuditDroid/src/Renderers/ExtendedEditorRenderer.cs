/*
 * Draws an ExtendedEditor on Android with a rounded, bordered rectangle built from the element's
 * back colour, border width, border colour, focused colour and radius. The background is built
 * when an element is attached and rebuilt whenever one of those values or the focus state changes,
 * so the border colour follows focus. The Forms BackgroundColor is held at transparent, which
 * leaves the drawn shape as the only fill.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using System;
using System.ComponentModel;
using Extended = BatAudit.SDK.Controls;
using BatAudit.Droid.SDK;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using BatAudit.Utils;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BatAudit.SDK.Controls.ExtendedEditor), typeof(BatAudit.Droid.Renderers.ExtendedEditorRenderer))]

namespace BatAudit.Droid.Renderers
{
    public class ExtendedEditorRenderer : EditorRenderer
    {
        public ExtendedEditorRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Replaces the native background with a new GradientDrawable on every call rather than
        /// changing the old one. The direct cast means the element must be an ExtendedEditor.
        /// </summary>
        void SetBackgroundStyle()
        {
            var element = (Extended.ExtendedEditor)Element;
            var backgroundColor = element.BackColor;
            Control.SetBackgroundColor(Color.Transparent.ToAndroid());

            var drawable = new GradientDrawable();
            drawable.SetShape(ShapeType.Rectangle);
            drawable.SetColor((int)backgroundColor.ToAndroid());
            // The stroke width is converted to physical pixels. The stroke colour is FocusedColor
            // while the element has focus and BorderColor otherwise.
            drawable.SetStroke((int)element.BorderWidth.ToPhysicalPixel(), element.IsFocused ? element.FocusedColor.ToAndroid() : element.BorderColor.ToAndroid());
            drawable.SetCornerRadius(DpToPixels(Context, Convert.ToSingle(element.BorderRadius)));
            Control.SetBackground(drawable);
            Control.ClipToOutline = true;
            // The left and right padding are each twice the corner radius in pixels, so a radius
            // of 5 dp at density 2 gives 20 px on each side. The top and bottom padding keep their
            // current values.
            Control.SetPadding((int)DpToPixels(Context, Convert.ToSingle(element.BorderRadius * 2)), Control.PaddingTop, (int)DpToPixels(Context, Convert.ToSingle(element.BorderRadius * 2)), Control.PaddingBottom);
        }

        /// <summary>
        /// Styling waits for a non-null new element, because SetBackgroundStyle reads its
        /// properties.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                SetBackgroundStyle();
                Control?.SetOnTouchListener(new DroidTouchListener());
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // A change to any of these six properties rebuilds the whole drawable. IsFocused is
            // included so the border can switch between the two colours.
            if (e.PropertyName == Extended.ExtendedEditor.BorderColorProperty.PropertyName || e.PropertyName == Extended.ExtendedEditor.FocusedColorProperty.PropertyName || e.PropertyName == Extended.ExtendedEditor.BorderRadiusProperty.PropertyName || e.PropertyName == Extended.ExtendedEditor.BorderWidthProperty.PropertyName || e.PropertyName == Extended.ExtendedEditor.BackColorProperty.PropertyName || e.PropertyName == VisualElement.IsFocusedProperty.PropertyName)
            {
                if (Element is Extended.ExtendedEditor)
                {
                    SetBackgroundStyle();
                }
            }
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                // A background colour set from Forms is reset to transparent. Setting the same
                // value again raises no further change, so this does not loop.
                Element.BackgroundColor = Color.Transparent;
            }
        }

        /// <summary>
        /// Scales a dp value by the screen's display metrics, so 8 dp at density 2.75 gives 22 px.
        /// </summary>
        public static float DpToPixels(Context context, float valueInDp)
        {
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }
    }
}
