/*
 * Makes the native background of a RectangularEntry transparent when the entry is not editable,
 * and otherwise leaves the look from the shared entry renderer as it is.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Graphics;
using BatAudit.SDK.Controls;
using BatAudit.Utils;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BatAudit.SDK.Controls.RectangularEntry), typeof(BatAudit.Droid.Renderers.RectangularEntryRenderer))]

namespace BatAudit.Droid.Renderers
{
    public class RectangularEntryRenderer : CustomEntryRenderer
    {
        public RectangularEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            try
            {
                // IsEditable is read only when the element is attached. Later changes to it are
                // not acted on by this renderer.
                if (Element is RectangularEntry rentry && !rentry.IsEditable)
                {
                    Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                }
            }
            catch (System.Exception ex)
            {
                // Any failure is logged through DebugHelper and swallowed, leaving the background
                // unchanged.
                DebugHelper.ConsoleTrace(ex.Message);
            }
        }
    }
}
