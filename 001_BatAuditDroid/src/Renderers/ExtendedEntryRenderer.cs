/*
 * Gives an ExtendedEntry on Android the same rounded, bordered background as the editor renderer,
 * rebuilt from the element's colours, border and radius whenever they or the focus state change.
 * It also copies the element's SelectAllOnFocus flag to the native text field, both when the
 * native control first appears and on each later change of that property. On the first attach it
 * registers the renderer as the field's editor-action listener. Any Forms BackgroundColor is
 * forced to transparent so only the drawn shape paints the fill.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.InputMethods;
using Android.Widget;
using BatAudit.SDK.Controls;
using BatAudit.Utils;
using System;
using System.ComponentModel;
using Extended = BatAudit.SDK.Controls;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BatAudit.SDK.Controls.ExtendedEntry), typeof(BatAudit.Droid.Renderers.ExtendedEntryRenderer))]

namespace BatAudit.Droid.Renderers
{
    public class ExtendedEntryRenderer : CustomEntryRenderer
    {
        public ExtendedEntryRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Builds a fresh rounded GradientDrawable each time and installs it as the native
        /// background. The cast assumes Element is an ExtendedEntry.
        /// </summary>
        void SetBackgroundStyle()
        {
            var element = (ExtendedEntry)Element;
            var backgroundColor = element.BackColor;
            Control.SetBackgroundColor(Color.Transparent.ToAndroid());
            var drawable = new GradientDrawable();
            drawable.SetShape(ShapeType.Rectangle);
            drawable.SetColor((int)backgroundColor.ToAndroid());
            // The stroke colour is FocusedColor while focused and BorderColor otherwise. The width
            // is converted to physical pixels.
            drawable.SetStroke((int)element.BorderWidth.ToPhysicalPixel(), element.IsFocused ? element.FocusedColor.ToAndroid() : element.BorderColor.ToAndroid());
            drawable.SetCornerRadius(DpToPixels(Context, Convert.ToSingle(element.BorderRadius)));
            Control.SetBackground(drawable);
            Control.ClipToOutline = true;
            // The left and right padding are each twice the radius in pixels, so a radius of 4 dp
            // at density 3 gives 24 px on each side. The vertical padding is unchanged.
            Control.SetPadding((int)DpToPixels(Context, Convert.ToSingle(element.BorderRadius * 2)), Control.PaddingTop, (int)DpToPixels(Context, Convert.ToSingle(element.BorderRadius * 2)), Control.PaddingBottom);
        }
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // An OldElement of null means this is the first attach. The native listener and the
            // select-all flag are therefore set only once, on the native control that then
            // persists.
            if (e.OldElement == null)
            {
                var nativeTextField = Control;
                if (nativeTextField != null)
                {
                    nativeTextField.SetOnEditorActionListener(this);
                    if (Element is ExtendedEntry entry)
                    {
                        // The native field selects all of its text when it gains focus only if the
                        // element asks for it.
                        nativeTextField.SetSelectAllOnFocus(entry.SelectAllOnFocus);
                    }
                }
            }
            // Styling runs for every new element, including replacements, unlike the one-time
            // wiring above.
            if (e.NewElement != null)
            {
                SetBackgroundStyle();
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Keeps the native select-all behaviour in step when the Forms property changes after
            // the first attach.
            if (e.PropertyName == ExtendedEntry.SelectAllOnFocusProperty.PropertyName)
            {
                var nativeTextField = Control;
                if (nativeTextField != null)
                {
                    if (Element is ExtendedEntry entry)
                    {
                        nativeTextField.SetSelectAllOnFocus(entry.SelectAllOnFocus);
                    }
                }
            }

            // Any of these six properties, focus included, triggers a full rebuild of the
            // background.
            if (e.PropertyName == Extended.ExtendedEntry.BorderColorProperty.PropertyName || e.PropertyName == Extended.ExtendedEntry.FocusedColorProperty.PropertyName || e.PropertyName == Extended.ExtendedEntry.BorderRadiusProperty.PropertyName || e.PropertyName == Extended.ExtendedEntry.BorderWidthProperty.PropertyName || e.PropertyName == Extended.ExtendedEntry.BackColorProperty.PropertyName || e.PropertyName == VisualElement.IsFocusedProperty.PropertyName)
            {
                if (Element is ExtendedEntry)
                {
                    SetBackgroundStyle();
                }
            }
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                // Resets a Forms background colour to transparent. Writing an equal value raises
                // no new change, so the handler does not recurse.
                Element.BackgroundColor = Color.Transparent;
            }
        }

        /// <summary>
        /// Converts dp to pixels with the display metrics, so 10 dp at density 2 gives 20 px.
        /// </summary>
        public static float DpToPixels(Context context, float valueInDp)
        {
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }
    }
}
