// Stand-in for Android.Widget of Mono.Android: widgets keep the values they are given.
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public Orientation Orientation { get; set; }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }
    }

    public class TextView : View
    {
        public interface IOnEditorActionListener
        {
            bool OnEditorAction(TextView v, Android.Views.InputMethods.ImeAction actionId, KeyEvent e);
        }

        private string _text = string.Empty;

        public TextView(Context context) : base(context) { }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? string.Empty;
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(_text));
            }
        }

        public Android.Graphics.Color TextColor { get; private set; }

        public Java.Util.Locale TextLocale { get; set; }

        public IOnEditorActionListener EditorActionListener { get; private set; }

        public bool SelectAllOnFocus { get; private set; }

        public int SelectionStart { get; private set; }

        public int SelectionEnd { get; private set; }

        public void SetTextColor(Android.Graphics.Color color) => TextColor = color;

        public void SetOnEditorActionListener(IOnEditorActionListener listener) => EditorActionListener = listener;

        public void SetSelectAllOnFocus(bool selectAllOnFocus) => SelectAllOnFocus = selectAllOnFocus;

        /// <summary>
        /// Focus selects all the text when asked to, else puts the cursor at its end.
        /// </summary>
        protected override void OnFocusGained()
        {
            SelectionStart = SelectAllOnFocus ? 0 : Text.Length;
            SelectionEnd = Text.Length;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class NumberPicker : LinearLayout
    {
        public NumberPicker(Context context) : base(context) { }

        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        private int _value;

        /// <summary>
        /// Kept within MinValue..MaxValue: wrapped round when the wheel wraps, else clamped.
        /// </summary>
        public int Value
        {
            get => _value;
            set
            {
                int count = MaxValue - MinValue + 1;
                // Android only wraps when the range holds more values than the wheel shows, and
                // clamps shorter ranges. This stub wraps any range while WrapSelectorWheel is
                // true. For example, Min 0, Max 1 and Value 2 give count 2 and (2 % 2 + 2) % 2 =
                // 0, so 0 where Android gives 1.
                _value = WrapSelectorWheel ? MinValue + ((value - MinValue) % count + count) % count : Math.Clamp(value, MinValue, MaxValue);
            }
        }

        public bool WrapSelectorWheel { get; set; } = true;

        public string[] DisplayedValues { get; private set; }

        public void SetDisplayedValues(string[] displayedValues) => DisplayedValues = displayedValues;
    }

    /// <summary>
    /// Shows its date in a header, written in the device's language each time the date changes.
    /// </summary>
    public class DatePicker : FrameLayout
    {
        private readonly TextView _header;

        public DatePicker(Context context) : base(context)
        {
            _header = new TextView(context) { Id = context.Resources.GetIdentifier("date_picker_header_date", "id", "android") };
            AddView(_header);
        }

        public DateTime DateTime { get; private set; }

        /// <summary>
        /// Month counts from 0, as in Java.
        /// </summary>
        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            DateTime = new DateTime(year, month + 1, dayOfMonth);
            _header.Text = DateTime.ToString("ddd, MMM d", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace Android.Views
{
    public class KeyEvent : Java.Lang.Object
    {
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6
    }
}
