using Xamarin.Forms;

namespace BatAudit.SDK.Controls
{
    /// <summary>
    /// An entry that shows as plain text when it is not editable.
    /// </summary>
    public class RectangularEntry : Entry
    {
        public static readonly BindableProperty IsEditableProperty = BindableProperty.Create(nameof(IsEditable), typeof(bool), typeof(RectangularEntry), true);

        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }
    }
}
