// Stand-in for Android.Content of Mono.Android: contexts keep the device's state, and starting
// an activity records the intent or refuses it when nothing installed takes its scheme.
using System;
using System.Collections.Generic;
using Android.Content.Res;

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; private set; }

        public void SetLocale(Java.Util.Locale locale) => Locale = locale;
    }

    public class Resources : Java.Lang.Object
    {
        private static readonly Dictionary<string, int> Identifiers = new Dictionary<string, int>
        {
            ["android:id/date_picker_header_date"] = 0x01020400,
        };

        private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
        {
            [Android.Resource.String.Cancel] = "Cancel",
            [Android.Resource.String.Ok] = "OK",
        };

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public Configuration Configuration { get; } = new Configuration();

        /// <summary>
        /// Only the date picker header name resolves here; any other name gives 0, which Android
        /// gives only for names it does not define.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => Identifiers.TryGetValue($"{defPackage}:{defType}/{name}", out int id) ? id : 0;

        /// <summary>
        /// An unknown id throws KeyNotFoundException here, where Android throws
        /// Resources.NotFoundException.
        /// </summary>
        public string GetString(int id) => Strings[id];
    }
}

namespace Android.Resource
{
    public static class String
    {
        public const int Cancel = 0x01040000;
        public const int Ok = 0x0104000a;
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public string Action { get; }

        public Android.Net.Uri Data { get; }

        public ActivityFlags Flags { get; private set; }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    public class ClipData : Java.Lang.Object
    {
        public string Label { get; private set; }

        public string Text { get; private set; }

        public static ClipData NewPlainText(string label, string text) => new ClipData { Label = label, Text = text };
    }

    public interface IDialogInterface
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogButtonType Which { get; }

        public DialogClickEventArgs(DialogButtonType which)
        {
            Which = which;
        }
    }

    /// <summary>
    /// A context of the app. Activities hand their device services to the application context.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        public virtual Resources Resources => ApplicationContext.Resources;

        public virtual string PackageName => ApplicationContext.PackageName;

        public abstract Context ApplicationContext { get; }

        public virtual Java.Lang.Object GetSystemService(string name) => ApplicationContext.GetSystemService(name);

        public virtual void StartActivity(Intent intent) => ApplicationContext.StartActivity(intent);
    }
}
