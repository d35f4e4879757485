// Stand-in for the Java and Android runtime base types of Mono.Android: plain .NET objects.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Android.Runtime
{
    /// <summary>
    /// Java and Android runtime types as plain .NET objects that hold the values they are given,
    /// with dates formatted through .NET cultures.
    /// </summary>
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }
}

namespace Java.Lang
{
    /// <summary>
    /// A live object has a non-zero handle until it is disposed.
    /// </summary>
    public class Object : Android.Runtime.IJavaObject
    {
        public IntPtr Handle { get; private set; } = new IntPtr(1);

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            Handle = IntPtr.Zero;
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public string Language { get; }

        public Locale(string language)
        {
            Language = language;
        }
    }

    public class Date : Java.Lang.Object
    {
        /// <summary>
        /// Milliseconds since 1 January 1970 UTC.
        /// </summary>
        public long Time { get; }

        public Date(long time)
        {
            Time = time;
        }
    }
}

namespace Android.Icu.Text
{
    /// <summary>
    /// Formats with the pattern letters E (day name), M (month) and d (day), in the locale's
    /// language and the device's time zone.
    /// </summary>
    public class SimpleDateFormat : Java.Lang.Object
    {
        private readonly string _pattern;
        private readonly Java.Util.Locale _locale;

        public SimpleDateFormat(string pattern, Java.Util.Locale locale)
        {
            _pattern = pattern;
            _locale = locale;
        }

        public string Format(Java.Util.Date date)
        {
            DateTime time = DateTimeOffset.FromUnixTimeMilliseconds(date.Time).LocalDateTime;
            // Keeps only runs of E, M and d, joined by single spaces, so literals and punctuation
            // in the pattern are dropped; any run of E gives the short day name, unlike Android,
            // where EEEE gives the full one.
            string format = string.Join(" ", Regex.Matches(_pattern, "E+|M+|d+").Select(m => m.Value[0] == 'E' ? "ddd" : m.Value[0] == 'M' ? new string('M', Math.Min(m.Length, 4)) : "%d"));
            return time.ToString(format, new CultureInfo(_locale.Language));
        }
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public string Text { get; }

        public TextChangedEventArgs(string text)
        {
            Text = text;
        }
    }
}

namespace Android.Text.Format
{
    public static class DateFormat
    {
        /// <summary>
        /// The skeleton serves as the pattern.
        /// </summary>
        public static string GetBestDateTimePattern(Java.Util.Locale locale, string skeleton) => skeleton;
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        JellyBeanMr1 = 17,
        Lollipop = 21,
        M = 23,
        N = 24,
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Q;
        }
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 3;

        public int WidthPixels { get; set; } = 1080;

        public int HeightPixels { get; set; } = 2160;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit == ComplexUnitType.Px ? value : value * metrics.Density;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _value;

        private Uri(string value)
        {
            _value = value;
        }

        public string Scheme => _value.Contains(':') ? _value.Substring(0, _value.IndexOf(':')) : null;

        public static Uri Parse(string value) => new Uri(value);

        public override string ToString() => _value;
    }
}
