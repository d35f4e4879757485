/*
 * Declares two bindable values for a content view: a line colour, and a line width given
 * separately for each side. The class draws nothing itself, so anything that renders the line has
 * to read these two properties.
 */
using Xamarin.Forms;

namespace BatAudit.SDK.Controls
{
    /// <summary>
    /// A content view with a line of its own width on each side.
    /// </summary>
    public class Border : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Border), Color.Default);

        /// <summary>
        /// default(Thickness) is zero on all four sides, so the width stays zero until it is set.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(Thickness), typeof(Border), default(Thickness));

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Thickness BorderWidth
        {
            get => (Thickness)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }
    }
}
