/*
 * Replaces the standard Picker pop-up on Android with an AlertDialog holding a NumberPicker wheel.
 * Tapping the native control builds a new wheel and dialog from the element's items and current
 * selection. OK writes the wheel position back to SelectedIndex and the displayed text, and either
 * button clears focus and drops the dialog reference.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Orientation = Android.Widget.Orientation;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Picker), typeof(BatAudit.Droid.Renderers.PickerCustomRenderer))]

namespace BatAudit.Droid.Renderers
{
    public class PickerCustomRenderer : PickerRenderer
    {
        /// <summary>
        /// Both fields hold only the dialog being shown and are rebuilt on every click.
        /// </summary>
        private AlertDialog? _dialog;
        private NumberPicker? _picker;

        public PickerCustomRenderer(Context context) : base(context)
        {
        }

        private void Control_Click(object sender, EventArgs e)
        {
            var model = Element;
            _picker = new NumberPicker(Context);
            // With no items the wheel keeps its defaults, so OK then sets SelectedIndex to 0 and
            // leaves the text unchanged.
            if (model.Items != null && model.Items.Any())
            {
                // The wheel range is 0 to Count-1, so 3 items give values 0 to 2, matching the
                // item indexes.
                _picker.MaxValue = model.Items.Count - 1;
                _picker.MinValue = 0;
                _picker.SetDisplayedValues(model.Items.ToArray());
                // Turning off wrapping stops the wheel from looping from the last item back to the
                // first.
                _picker.WrapSelectorWheel = false;
                // Blocking descendant focus keeps the wheel's inner text field from opening the
                // keyboard.
                _picker.DescendantFocusability = DescendantFocusability.Blocked;
                _picker.Value = model.SelectedIndex;
            }

            var layout = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            layout.AddView(_picker);

            var builder = new AlertDialog.Builder(Context, AlertDialog.ThemeHoloLight);
            builder.SetView(layout);
            // A null title is shown as an empty title.
            builder.SetTitle(model.Title ?? "");
            builder.SetNegativeButton(Android.Resource.String.Cancel, (s, a) =>
            {
                Control?.ClearFocus();
                _dialog = null;
            });
            builder.SetPositiveButton(Android.Resource.String.Ok, (s, a) =>
            {
                // The index is written to the element first. The native text is then set from the
                // item at that index, but only when items exist and the index is not negative.
                Element.SelectedIndex = _picker!.Value;
                if (Element is not null)
                {
                    if (model.Items!.Count > 0 && Element.SelectedIndex >= 0)
                    {
                        Control!.Text = model.Items[Element.SelectedIndex];
                    }
                    Control?.ClearFocus();
                }
                _dialog = null;
            });
            _dialog = builder.Create();

            _dialog!.DismissEvent += (s, a) =>
            {
            };
            _dialog.Show();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            // The native control stays across element changes, so its click is hooked once.
            if (e.OldElement == null)
            {
                Control!.Click += Control_Click;
            }
        }
    }
}
