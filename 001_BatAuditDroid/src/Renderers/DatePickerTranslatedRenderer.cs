/*
 * Localises the Android date picker to the language in Translator.Language. OnElementChanged sets
 * the control's text locale and the resources' configuration locale. CreateDatePickerDialog keeps
 * the dialog in a field and hooks its show event to relabel the Cancel and OK buttons from the
 * wording resources. It also rewrites the header date using a weekday-month-day pattern for that
 * locale, and the header's TextChanged handler re-applies that text whenever the picker changes
 * it. Each step logs failures instead of throwing.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Icu.Text;
using Android.Widget;
using BatAudit.Droid.Renderers;
using BatAudit.SDK.Loc;
using BatAudit.Utils;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.DatePicker>;

[assembly: ExportRendererAttribute(typeof(Xamarin.Forms.DatePicker), typeof(DatePickerTranslatedRenderer))]

namespace BatAudit.Droid.Renderers
{
    public class DatePickerTranslatedRenderer : DatePickerRenderer
    {
        TextView _headerTextView;
        DatePickerDialog _dialog;
        /// <summary>
        /// Starts true. The text set by SetHeaderMonthDay raises a change that flips it to false,
        /// and that change is ignored. The next change made by the picker flips it back to true and
        /// triggers a rewrite, so the handler does not loop on its own output.
        /// </summary>
        bool _headerChangeFlag = true;

        public DatePickerTranslatedRenderer(Android.Content.Context context) : base(context)
        {

        }

        private void SetHeaderMonthDay(Java.Util.Locale locale)
        {
            try
            {
                if (_headerTextView != null)
                {
                    // Detaches from the previously found header view before looking it up again,
                    // so repeated calls do not stack handlers on it.
                    _headerTextView.TextChanged -= _headerTextView_TextChanged;
                }
                // Looks up the platform's own header text view by resource name. If the lookup
                // finds nothing, using the null view below throws, and the catch logs the error.
                var id = Resources.GetIdentifier("date_picker_header_date", "id", "android");
                _headerTextView = _dialog.DatePicker.FindViewById<TextView>(id);
                // Gets the best pattern in this locale for weekday, abbreviated month and day, so
                // word order and names follow the language.
                var formatter = new SimpleDateFormat(Android.Text.Format.DateFormat.GetBestDateTimePattern(locale, "EMMMd"), locale);
                _headerTextView.SetTextColor(Android.Graphics.Color.White);
                _headerTextView.TextChanged += _headerTextView_TextChanged;
                // Java dates hold milliseconds since the Unix epoch in UTC, so the picker's date
                // is converted to UTC before the epoch is subtracted.
                string date = formatter.Format(new Java.Util.Date((long)_dialog.DatePicker.DateTime.ToUniversalTime().Subtract(DateTime.UnixEpoch).TotalMilliseconds));
                _headerTextView.Text = date;
            }
            catch (Exception ex)
            {
                DebugHelper.ConsoleTrace("DatePicker TRANSLATION : " + ex.Message, DebugHelper.TraceType.ERROR);
            }
        }

        private void _headerTextView_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            _headerChangeFlag = !_headerChangeFlag;

            if (!_headerChangeFlag)
            {
                return;
            }

            // Only the two-letter language code is used, so the header locale carries no region.
            var locale = new Java.Util.Locale(new CultureInfo(Translator.Language).TwoLetterISOLanguageName);


            SetHeaderMonthDay(locale);

        }
        private void Dialog_ShowEvent(object sender, EventArgs e)
        {
            try
            {
                DatePickerDialog dialog = sender as DatePickerDialog;
                if (dialog != null)
                {
                    dialog.GetButton((int)DialogButtonType.Negative).Text = BatAudit.Wording.Skeleton.cancel;
                    dialog.GetButton((int)DialogButtonType.Positive).Text = BatAudit.Wording.Skeleton.ok;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.ConsoleTrace("DatePicker TRANSLATION : " + ex.Message, DebugHelper.TraceType.ERROR);
            }

            // Unsubscribes from the dialog held in the field, so the button relabelling runs on
            // the first show only.
            _dialog.ShowEvent -= Dialog_ShowEvent;

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            try
            {
                // On versions below Jelly Bean MR1, this override does nothing, including the base
                // call.
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.JellyBeanMr1)
                {
                    base.OnElementChanged(e);

                    var locale = new Java.Util.Locale(new CultureInfo(Translator.Language).TwoLetterISOLanguageName);
                    Control.TextLocale = locale;
                    Resources.Configuration.SetLocale(locale);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.ConsoleTrace("DatePicker TRANSLATION : " + ex.Message, DebugHelper.TraceType.ERROR);
            }

        }


        protected override DatePickerDialog CreateDatePickerDialog(int year, int month, int day)
        {
            // Kept in _dialog because the show handler and the header code both read it.
            _dialog = base.CreateDatePickerDialog(year, month, day);

            var locale = new Java.Util.Locale(new CultureInfo(Translator.Language).TwoLetterISOLanguageName);

            _dialog.ShowEvent += Dialog_ShowEvent;

            // The header text is written right after creation, before the dialog is shown.
            SetHeaderMonthDay(locale);

            return _dialog;

        }

    }


}
