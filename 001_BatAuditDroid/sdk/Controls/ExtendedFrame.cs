/*
 * Hides Frame's single corner radius behind a new bindable CornerRadius, so each corner can
 * differ. Code that reads the property through a Frame reference still gets the base value.
 */
using Xamarin.Forms;

namespace BatAudit.SDK.Controls
{
    /// <summary>
    /// A frame with a radius per corner.
    /// </summary>
    public class ExtendedFrame : Frame
    {
        public static new readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(ExtendedFrame), default(CornerRadius));

        public new CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
