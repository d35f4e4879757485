/*
 * Declares the same bindable look as the editor: background, border, focus colour, corner radius
 * and border width. It adds a flag for selecting all text on focus. With the defaults, the
 * background is transparent, the border gray and one unit wide, and the corners square. The class
 * only stores these values, so a renderer must read them.
 */
using Xamarin.Forms;

namespace BatAudit.SDK.Controls
{
    /// <summary>
    /// An entry drawn as a rounded box whose border takes FocusedColor while focused; it can
    /// select all its text when focused.
    /// </summary>
    public class ExtendedEntry : Entry
    {
        public static readonly BindableProperty BackColorProperty = BindableProperty.Create(nameof(BackColor), typeof(Color), typeof(ExtendedEntry), Color.Transparent);

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ExtendedEntry), Color.Gray);

        public static readonly BindableProperty FocusedColorProperty = BindableProperty.Create(nameof(FocusedColor), typeof(Color), typeof(ExtendedEntry), Color.Accent);

        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create(nameof(BorderRadius), typeof(double), typeof(ExtendedEntry), 0d);

        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(ExtendedEntry), 1d);

        /// <summary>
        /// Off by default. Nothing in this class acts on it, so the behaviour depends on whatever
        /// reads the property.
        /// </summary>
        public static readonly BindableProperty SelectAllOnFocusProperty = BindableProperty.Create(nameof(SelectAllOnFocus), typeof(bool), typeof(ExtendedEntry), false);

        public Color BackColor { get => (Color)GetValue(BackColorProperty); set => SetValue(BackColorProperty, value); }

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }

        public Color FocusedColor { get => (Color)GetValue(FocusedColorProperty); set => SetValue(FocusedColorProperty, value); }

        public double BorderRadius { get => (double)GetValue(BorderRadiusProperty); set => SetValue(BorderRadiusProperty, value); }

        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }

        public bool SelectAllOnFocus { get => (bool)GetValue(SelectAllOnFocusProperty); set => SetValue(SelectAllOnFocusProperty, value); }
    }
}
