/*
 * Renders CustomRadioButton with the standard button renderer, only turning off the native view's
 * vertical scroll bar when the renderer is constructed.
 */
using BatAudit.Droid.Renderers;
using BatAudit.SDK.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using D = System.Diagnostics;

[assembly: ExportRenderer(typeof(CustomRadioButton), typeof(CustomRadioButtonRenderer))]

namespace BatAudit.Droid.Renderers
{
    public class CustomRadioButtonRenderer : ButtonRenderer
    {
        public CustomRadioButtonRenderer(Android.Content.Context ctx) : base(ctx)
        {
            this.VerticalScrollBarEnabled = false;
        }
    }
}
