// Stand-in for Android.App of Mono.Android: the application holds the device (screen, keyboard,
// installed apps); an activity has a window whose visible frame shrinks while the keyboard shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.App
{
    public class Application : Context
    {
        private readonly Resources _resources = new Resources();
        private readonly InputMethodManager _inputMethodManager;
        private readonly string _packageName;

        /// <summary>
        /// The running app's context.
        /// </summary>
        public static Context Context { get; set; }

        public Application(string packageName)
        {
            _packageName = packageName;
            _inputMethodManager = new InputMethodManager();
        }

        public override Resources Resources => _resources;

        public override string PackageName => _packageName;

        public override Context ApplicationContext => this;

        /// <summary>
        /// URI schemes that an installed app opens; a phone has a browser, a store only when
        /// installed.
        /// </summary>
        public HashSet<string> InstalledSchemes { get; } = new HashSet<string> { "http", "https" };

        public List<Intent> StartedIntents { get; } = new List<Intent>();

        /// <summary>
        /// Only the input method service exists here, and any other name gives null, where Android
        /// returns services such as the clipboard.
        /// </summary>
        public override Java.Lang.Object GetSystemService(string name) => name == InputMethodService ? _inputMethodManager : null;

        /// <summary>
        /// Only the URI scheme decides here, and the action and flags are ignored; Android matches
        /// the whole intent against the installed activities.
        /// </summary>
        public override void StartActivity(Intent intent)
        {
            if (!InstalledSchemes.Contains(intent.Data?.Scheme))
            {
                throw new ActivityNotFoundException($"No activity found to handle {intent.Data}");
            }
            StartedIntents.Add(intent);
        }

        /// <summary>
        /// Starts the launcher activity that the manifest names, as Android does: the package
        /// becomes the application and the activity is created.
        /// </summary>
        public static Activity Launch(string manifestPath, System.Reflection.Assembly assembly)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            XElement manifest = XDocument.Load(manifestPath).Root;
            XElement launcher = manifest.Descendants("activity").First(a => a.Descendants("category").Any(c => (string)c.Attribute(android + "name") == "android.intent.category.LAUNCHER"));
            Context = new Application((string)manifest.Attribute("package"));
            // The android:name value is taken as a full type name. A name starting with a dot,
            // which Android resolves against the package, is therefore not found, and GetType
            // throws.
            var activity = (Activity)Activator.CreateInstance(assembly.GetType((string)launcher.Attribute(android + "name"), true));
            activity.Create(null);
            return activity;
        }
    }

    public class Activity : Context
    {
        public Window Window { get; }

        public IWindowManager WindowManager { get; }

        public Activity()
        {
            WindowManager = new WindowManagerImpl();
            Window = new Window(this);
        }

        public override Context ApplicationContext => Application.Context;

        public View CurrentFocus => Window.DecorView.FindFocus();

        internal void Create(Android.OS.Bundle bundle) => OnCreate(bundle);

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }

        private class WindowManagerImpl : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    public class Dialog : Java.Lang.Object
    {
        public event EventHandler ShowEvent;

        public event EventHandler DismissEvent;

        public bool IsShowing { get; private set; }

        /// <summary>
        /// The dialog on screen last, as the window manager shows it.
        /// </summary>
        public static Dialog LastShown { get; private set; }

        public void Show()
        {
            IsShowing = true;
            LastShown = this;
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Dismiss()
        {
            IsShowing = false;
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public class AlertDialog : Dialog
    {
        public const int ThemeHoloLight = 3;

        private readonly Dictionary<int, Button> _buttons = new Dictionary<int, Button>();

        public Context Context { get; }

        public string Title { get; internal set; }

        public View View { get; internal set; }

        public AlertDialog(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// Any id gives a button here, made on first request; Android returns null for a button the
        /// dialog does not have.
        /// </summary>
        public Button GetButton(int whichButton)
        {
            if (!_buttons.TryGetValue(whichButton, out Button button))
            {
                button = new Button(Context);
                _buttons[whichButton] = button;
            }
            return button;
        }

        /// <summary>
        /// The button runs its handler and closes the dialog.
        /// </summary>
        internal void SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            Button button = GetButton((int)which);
            button.Text = text;
            button.Click += (s, e) =>
            {
                handler?.Invoke(this, new DialogClickEventArgs(which));
                Dismiss();
            };
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog;

            public Builder(Context context, int theme)
            {
                _dialog = new AlertDialog(context);
            }

            public Builder SetView(View view)
            {
                _dialog.View = view;
                return this;
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SetButton(DialogButtonType.Negative, _dialog.Context.Resources.GetString(textId), handler);
                return this;
            }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SetButton(DialogButtonType.Positive, _dialog.Context.Resources.GetString(textId), handler);
                return this;
            }

            /// <summary>
            /// Every call returns the same dialog, while Android's Create builds a new one each
            /// time.
            /// </summary>
            public AlertDialog Create() => _dialog;
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        public class DateSetEventArgs : EventArgs
        {
            public DateTime Date { get; }

            public DateSetEventArgs(DateTime date)
            {
                Date = date;
            }
        }

        public DatePicker DatePicker { get; }

        /// <summary>
        /// Month counts from 0, as in Java.
        /// </summary>
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetButton(DialogButtonType.Negative, context.Resources.GetString(Android.Resource.String.Cancel), null);
            SetButton(DialogButtonType.Positive, context.Resources.GetString(Android.Resource.String.Ok), (s, e) => callBack?.Invoke(this, new DateSetEventArgs(DatePicker.DateTime)));
        }
    }
}
