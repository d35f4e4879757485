/*
 * Drives the app's Android renderers inside the shared Droid test app. Each test either finds a
 * control on the running main page or builds one with the activity as context. It then fetches the
 * control's renderer and feeds it synthetic touches, a layout, a draw call or dialog clicks, and
 * checks what the Forms element or native view reports back. A gesture is a sequence of Down,
 * Move, Up or Cancel sent to one native view. Tests that change process-wide state, such as the
 * app language, the time zone or the soft keyboard, put it back before they end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using BatAudit.Droid.Renderers;
using BatAudit.SDK.Controls;
using BatAudit.SDK.Controls.Buttons;
using BatAudit.SDK.DragAndDrop;
using BatAudit.SDK.Loc;
using BatAudit.Skeleton;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Tests.Droid.DroidApp;
using AApp = Android.App;
using AView = Android.Views.View;
using SwipeDirection = BatAudit.SDK.Controls.SwipeDirection;

namespace Tests.Droid
{
    /// <summary>
    /// Tests in the Droid collection share one app and activity, and xUnit runs the tests of one
    /// collection one after another, so the static MainPage and Activity are never used by two
    /// tests at once.
    /// </summary>
    [Collection("Droid")]
    public class RendererTests
    {
        [Fact]
        public void StartRendersEachControlWithTheActivityAsContext()
        {
            Assert.IsType<NavigationPage>(MainPage);
            // Maps each Forms control type to the renderer type it must get. Entries are removed
            // as they are found, so each type is checked on its first instance, and the map must
            // end empty to prove every listed control appears on the page.
            var expected = new Dictionary<Type, Type>
            {
                [typeof(NavigationPage)] = typeof(AnimationlessNavigationRenderer),
                [typeof(InteractiveStackLayout)] = typeof(InteractiveStackLayoutRenderer),
                [typeof(Border)] = typeof(BorderRenderer),
                [typeof(Entry)] = typeof(CustomEntryRenderer),
                [typeof(ExtendedEntry)] = typeof(ExtendedEntryRenderer),
                [typeof(RectangularEntry)] = typeof(RectangularEntryRenderer),
                [typeof(ExtendedEditor)] = typeof(ExtendedEditorRenderer),
                [typeof(ExtendedFrame)] = typeof(ExtendedFrameRenderer),
                [typeof(ExtendedButton)] = typeof(ExtendedButtonRenderer),
                [typeof(CustomRadioButton)] = typeof(CustomRadioButtonRenderer),
                [typeof(Xamarin.Forms.DatePicker)] = typeof(DatePickerTranslatedRenderer),
                [typeof(Picker)] = typeof(PickerCustomRenderer),
                [typeof(Xamarin.Forms.ListView)] = typeof(ListViewCustomRenderer),
                [typeof(InteractiveBoxView)] = typeof(InteractiveBoxViewRenderer),
                [typeof(PositionTappedBox)] = typeof(PositionTappedBoxRenderer),
                [typeof(InteractiveScrollView)] = typeof(InteractiveScrollViewRenderer),
            };
            // Walks the page itself and all its descendants. Matching uses the exact runtime type,
            // so an ExtendedEntry is checked against its own renderer and never against the Entry
            // one.
            foreach (VisualElement element in new Element[] { MainPage }.Concat(MainPage.Descendants()).OfType<VisualElement>().Where(e => expected.ContainsKey(e.GetType())))
            {
                IVisualElementRenderer renderer = Platform.GetRenderer(element);
                // renderer?.GetType() turns a missing renderer into a failed comparison with null
                // rather than an exception.
                Assert.Equal(expected[element.GetType()], renderer?.GetType());
                // Native views created by a renderer must use the test activity as their context.
                Assert.Same(Activity, renderer.View.Context);
                expected.Remove(element.GetType());
            }
            Assert.Empty(expected);
        }

        [Fact]
        public void FlingsGiveTheirDirectionAtTheStartAndTapsTheirPoint()
        {
            var box = Control<InteractiveBoxView>();
            var swipes = new List<SwipeEventArgs>();
            var taps = new List<Xamarin.Forms.Point>();
            box.Swiped += (s, e) => swipes.Add(e);
            box.Tapped += (s, e) => taps.Add(e.Point);
            AView view = RendererOf<InteractiveBoxViewRenderer>(box);

            // Down at the start, one Move halfway and Up at the end make up one gesture.
            void Fling(float x1, float y1, float x2, float y2)
            {
                Send(view, MotionEventActions.Down, x1, y1, 0);
                Send(view, MotionEventActions.Move, (x1 + x2) / 2, (y1 + y2) / 2, 50);
                Send(view, MotionEventActions.Up, x2, y2, 100);
            }
            // From (500,400) to (300,200) is 200 left and 200 up, so both direction flags are set.
            Fling(500, 400, 300, 200);
            // This gesture moves 20 right and 150 up. Only Up is reported, because the small
            // sideways part adds no Right flag.
            Fling(500, 400, 520, 250);
            // This gesture moves 40 left and 40 down, and the expected list shows that such a
            // short gesture raises no swipe.
            Fling(500, 400, 460, 440);
            // A Down and an Up two pixels and one pixel apart count as a tap. The tap is reported
            // at the Up point, in the raw coordinates that were sent.
            Send(view, MotionEventActions.Down, 120, 80);
            Send(view, MotionEventActions.Up, 122, 81, 60);

            Assert.Equal(new[] { SwipeDirection.Left | SwipeDirection.Up, SwipeDirection.Up }, swipes.Select(s => s.Direction));
            // Every swipe carries the gesture's start point, not its end point.
            Assert.All(swipes, s => Assert.Equal(new Xamarin.Forms.Point(500, 400), s.Point));
            Assert.Equal(new[] { new Xamarin.Forms.Point(122, 81) }, taps);

            // While InputTransparent is set the renderer raises nothing, so the count stays at
            // two. The flag is cleared so later tests see the control accepting input.
            box.InputTransparent = true;
            Fling(500, 400, 300, 200);
            box.InputTransparent = false;
            Assert.Equal(2, swipes.Count);

            // A renderer given another element follows that element, then lets it go.
            var renderer = (InteractiveBoxViewRenderer)Platform.CreateRendererWithContext(new InteractiveBoxView(), Activity);
            // next feeds the same swipes list, so any swipe it raised would show up in the count.
            var next = new InteractiveBoxView();
            next.Swiped += (s, e) => swipes.Add(e);
            renderer.SetElement(next);
            // The flag is changed after SetElement, so the fling is ignored only if the renderer
            // listens to the new element's properties.
            next.InputTransparent = true;
            view = renderer;
            Fling(500, 400, 300, 200);
            Assert.Equal(2, swipes.Count);
            // Releasing the element with null must not throw.
            renderer.SetElement(null);
        }

        [Fact]
        public void StackLayoutAndScrollViewTakeTheirSwipes()
        {
            // The navigation page's root page holds the InteractiveStackLayout as its content.
            var stack = (InteractiveStackLayout)((ContentPage)((NavigationPage)MainPage).RootPage).Content;
            var scroll = Control<InteractiveScrollView>();
            var swipes = new List<SwipeDirection>();
            stack.Swiped += (s, e) => swipes.Add(e.Direction);
            scroll.Swiped += (s, e) => swipes.Add(e.Direction);

            AView stackView = RendererOf<AView>(stack);
            // Down at (100,500) and Up at (100,800) is 300 downward with no sideways part, which
            // gives Down.
            Send(stackView, MotionEventActions.Down, 100, 500, 0);
            Send(stackView, MotionEventActions.Up, 100, 800, 100);
            AView scrollView = RendererOf<AView>(scroll);
            // Both events must report true from Send. The 500-pixel leftward move gives Left.
            Assert.True(Send(scrollView, MotionEventActions.Down, 600, 500, 0));
            Assert.True(Send(scrollView, MotionEventActions.Up, 100, 500, 100));

            Assert.Equal(new[] { SwipeDirection.Down, SwipeDirection.Left }, swipes);

            // The renderer lets the layout go first. Changing InputTransparent afterwards must not
            // throw, and the test fails only if it does.
            var layout = new InteractiveStackLayout();
            ((IVisualElementRenderer)Platform.CreateRendererWithContext(layout, Activity)).SetElement(null);
            layout.InputTransparent = true;
        }

        [Fact]
        public void PositionTappedBoxGetsItsTapInFormsUnits()
        {
            var box = Control<PositionTappedBox>();
            var taps = new List<Xamarin.Forms.Point>();
            box.Tapped += (s, e) => taps.Add(e.Point);
            AView view = RendererOf<AView>(box);
            // The tap arrives divided by the display density, three here: 300 and 600 pixels
            // become 100 and 200 Forms units.
            Send(view, MotionEventActions.Down, 300, 600);
            Send(view, MotionEventActions.Up, 300, 600);
            Assert.Equal(new[] { new Xamarin.Forms.Point(100, 200) }, taps);
        }

        [Fact]
        public void TouchHoldKeepsTheParentFromInterceptingUntilTheFingerLifts()
        {
            var renderer = RendererOf<ExtendedEditorRenderer>(Control<ExtendedEditor>());
            // DisallowInterceptTouchEvent must stay set from Down through Move, so a scrolling
            // parent cannot take the gesture, and must clear on Up.
            Send(renderer.Control, MotionEventActions.Down, 10, 10);
            Assert.True(renderer.DisallowInterceptTouchEvent);
            Send(renderer.Control, MotionEventActions.Move, 10, 40);
            Assert.True(renderer.DisallowInterceptTouchEvent);
            Send(renderer.Control, MotionEventActions.Up, 10, 40);
            Assert.False(renderer.DisallowInterceptTouchEvent);
        }

        [Fact]
        public void BorderDrawsOneLinePerSideWithWidthTimesDensity()
        {
            var border = Control<Border>();
            border.BorderColor = Xamarin.Forms.Color.Red;
            // Left 1, top 2, right 0, bottom 4. At density three these give stroke widths 3, 6 and
            // 12, and the zero right side draws no line.
            border.BorderWidth = new Thickness(1, 2, 0, 4);
            // A 100 by 50 layout becomes 300 by 150 pixels.
            border.Layout(new Rectangle(0, 0, 100, 50));
            var canvas = new Canvas();
            RendererOf<BorderRenderer>(border).Draw(canvas);

            var lines = canvas.Lines.Select(l => (l.X1, l.Y1, l.X2, l.Y2, l.Paint.StrokeWidth)).ToList();
            // Each line sits half its stroke inside the edge. The left line is at x 1.5 for a
            // 3-pixel stroke, the top at y 3 for 6 pixels, and the bottom at y 150 - 6 = 144 for
            // 12 pixels.
            Assert.Equal(new[] { (1.5f, 0f, 1.5f, 150f, 3f), (0f, 3f, 300f, 3f, 6f), (0f, 144f, 300f, 144f, 12f) }, lines);
            // Red becomes opaque red as an ARGB int. unchecked lets the value with its high bit
            // set be cast to int.
            Assert.Equal(unchecked((int)0xFFFF0000), (int)canvas.Lines[0].Paint.Color);
        }

        [Fact]
        public void EntryEditorAndFrameAreRoundedAndTakeTheFocusColour()
        {
            var entry = Control<ExtendedEntry>();
            // The text is six characters long, so the select-all check below expects 0 to 6.
            entry.Text = "Facade";
            entry.BorderRadius = 6;
            entry.BorderColor = Xamarin.Forms.Color.Gray;
            entry.FocusedColor = Xamarin.Forms.Color.Blue;
            entry.SelectAllOnFocus = true;
            var entryControl = RendererOf<ExtendedEntryRenderer>(entry).Control;
            var drawable = Assert.IsType<GradientDrawable>(entryControl.Background);
            // BorderRadius 6 becomes a corner radius of 18 pixels at density three, and the left
            // padding is expected to be 36 pixels.
            Assert.Equal((18f, 36), (drawable.CornerRadius, entryControl.PaddingLeft));
            Assert.Equal(Xamarin.Forms.Color.Gray.ToAndroid(), drawable.StrokeColor);

            // Focus swaps the stroke to the focused colour and, with SelectAllOnFocus, selects the
            // whole text.
            entry.Focus();
            Assert.True(entry.IsFocused);
            Assert.Equal(Xamarin.Forms.Color.Blue.ToAndroid(), ((GradientDrawable)entryControl.Background).StrokeColor);
            Assert.Equal((0, 6), (entryControl.SelectionStart, entryControl.SelectionEnd));
            // Unfocus brings the plain border colour back.
            entry.Unfocus();
            Assert.Equal(Xamarin.Forms.Color.Gray.ToAndroid(), ((GradientDrawable)entryControl.Background).StrokeColor);

            var editor = Control<ExtendedEditor>();
            editor.BorderRadius = 4;
            editor.FocusedColor = Xamarin.Forms.Color.Green;
            editor.Focus();
            // The background is read after Focus, so it must already carry the focused green. A
            // radius of 4 gives 12 pixels.
            var editorDrawable = (GradientDrawable)RendererOf<ExtendedEditorRenderer>(editor).Control.Background;
            Assert.Equal((12f, Xamarin.Forms.Color.Green.ToAndroid()), (editorDrawable.CornerRadius, editorDrawable.StrokeColor));
            editor.Unfocus();

            var frame = Control<ExtendedFrame>();
            // Forms orders corners top-left, top-right, bottom-left, bottom-right, while
            // GradientDrawable takes x,y pairs top-left, top-right, bottom-right, bottom-left. The
            // last two therefore swap places, and each value is tripled: 1 to 3, 2 to 6, 4 to 12,
            // 3 to 9.
            frame.CornerRadius = new CornerRadius(1, 2, 3, 4);
            var frameDrawable = (GradientDrawable)RendererOf<ExtendedFrameRenderer>(frame).Background;
            Assert.Equal(new float[] { 3, 3, 6, 6, 12, 12, 9, 9 }, frameDrawable.CornerRadii);
        }

        [Fact]
        public void ReadOnlyRectangularEntryLosesItsBackground()
        {
            // The main page's RectangularEntry gets a transparent background, while a new one with
            // default properties has no background colour set.
            var control = RendererOf<RectangularEntryRenderer>(Control<RectangularEntry>()).Control;
            Assert.Equal(Android.Graphics.Color.Transparent, control.BackgroundColor);

            var editable = (RectangularEntryRenderer)Platform.CreateRendererWithContext(new RectangularEntry(), Activity);
            Assert.Null(editable.Control.BackgroundColor);
        }

        [Fact]
        public void EntryIsScrollingWhileScrolledByTouchOnly()
        {
            var renderer = RendererOf<CustomEntryRenderer>(Control<Entry>());
            // A scroll with no finger down never marks the app as scrolling.
            renderer.Control.ScrollTo(30, 0);
            Assert.False(ApplicationServices.IsScrolling);

            Send(renderer, MotionEventActions.Down, 10, 10);
            // With the finger down, a scroll that keeps X at 30 does not count, but moving X from
            // 30 to 60 does.
            renderer.Control.ScrollTo(30, 20);
            Assert.False(ApplicationServices.IsScrolling);
            renderer.Control.ScrollTo(60, 20);
            Assert.True(ApplicationServices.IsScrolling);
            // Up clears the flag.
            Send(renderer, MotionEventActions.Up, 10, 10);
            Assert.False(ApplicationServices.IsScrolling);

            // A parent taking the gesture cancels the touch: the finger is gone all the same.
            Send(renderer, MotionEventActions.Down, 10, 10);
            renderer.Control.ScrollTo(90, 20);
            // Cancel clears the flag, and a later scroll with no finger down does not set it
            // again.
            Send(renderer, MotionEventActions.Cancel, 10, 10);
            Assert.False(ApplicationServices.IsScrolling);
            renderer.Control.ScrollTo(120, 20);
            Assert.False(ApplicationServices.IsScrolling);
        }

        [Fact]
        public async Task ExtendedButtonClicksLongPressesAndStartsADrag()
        {
            var button = Control<ExtendedButton>();
            var runs = new List<string>();
            button.Command = new Command(p => runs.Add($"tap {p}"));
            button.CommandParameter = 1;
            button.LongPressCommand = new Command(p => runs.Add($"long {p}"));
            button.LongPressCommandParameter = 2;
            button.LongPressConfirmedCommand = new Command(p => runs.Add($"confirmed {p}"));
            button.LongPressConfirmedCommandParameter = 3;
            var renderer = RendererOf<ExtendedButtonRenderer>(button);

            // A plain tap runs Command with CommandParameter 1.
            Send(renderer, MotionEventActions.Down, 100, 100);
            Send(renderer, MotionEventActions.Up, 100, 100);
            button.IsDraggable = true;
            Send(renderer, MotionEventActions.Down, 100, 100);
            // With IsDraggable set, the long press runs LongPressCommand with 2 at once and raises
            // LongPressed.
            renderer.PerformLongClick();
            Assert.True(button.LongPressed);
            Send(renderer, MotionEventActions.Up, 100, 100);
            // The confirmed command and the reset of LongPressed are expected only after this
            // wait.
            await Task.Delay(1300);
            Assert.Equal(new[] { "tap 1", "long 2", "confirmed 3" }, runs);
            Assert.False(button.LongPressed);

            // In Direct mode, a move of 12 pixels starts no drag but 16 does, and the drag
            // publishes DragContext as the current context.
            button.DragMode = DragMode.Direct;
            button.DragContext = "photo 12";
            Send(renderer, MotionEventActions.Down, 100, 100);
            Send(renderer, MotionEventActions.Move, 112, 100);
            Assert.Null(renderer.DragData);
            Send(renderer, MotionEventActions.Move, 116, 100);
            Assert.Equal("photo 12", DragAndDrop.CurrentDragContext);
            Assert.NotNull(renderer.DragData);
            // The started drag takes the touch, which ends in a cancel; the next long press is confirmed.
            Send(renderer, MotionEventActions.Cancel, 116, 100);
            Send(renderer, MotionEventActions.Down, 100, 100);
            renderer.PerformLongClick();
            Send(renderer, MotionEventActions.Up, 100, 100);
            // The second long press adds only a confirmed entry, with no long entry, and it is
            // checked without the wait used above.
            Assert.Equal(new[] { "tap 1", "long 2", "confirmed 3", "confirmed 3" }, runs);
        }

        [Fact]
        public async Task NavigationPushesAndPopsWithoutAnimation()
        {
            var navigation = (NavigationPage)MainPage;
            var renderer = RendererOf<AnimationlessNavigationRenderer>(navigation);
            var page = new ContentPage();
            // Both calls ask for animation, yet the renderer must record false for each.
            // TakeLast(2) skips transitions left by earlier tests.
            await navigation.PushAsync(page, true);
            await navigation.PopAsync(true);
            Assert.Equal(new[] { ("push", (Page)page, false), ("pop", page, false) }, renderer.Transitions.TakeLast(2));
        }

        [Fact]
        public void DatePickerDialogSpeaksTheAppsLanguage()
        {
            // A device east of UTC, where its midnight is still the day before in UTC.
            string zone = Environment.GetEnvironmentVariable("TZ");
            // ClearCachedData makes TimeZoneInfo.Local pick up the changed TZ variable.
            Environment.SetEnvironmentVariable("TZ", "Europe/Paris");
            TimeZoneInfo.ClearCachedData();
            // With the app language set to French, the dialog's buttons and header are expected in
            // French.
            Translator.Language = "fr";
            try
            {
                var picker = Control<Xamarin.Forms.DatePicker>();
                picker.Date = new DateTime(2026, 3, 5);
                var renderer = RendererOf<DatePickerTranslatedRenderer>(picker);
                // Clicking the native control opens the dialog, which is then taken as the last
                // dialog shown.
                renderer.Control.PerformClick();

                var dialog = Assert.IsType<AApp.DatePickerDialog>(AApp.Dialog.LastShown);
                Assert.Equal(("Annuler", "OK"), (dialog.GetButton((int)Android.Content.DialogButtonType.Negative).Text, dialog.GetButton((int)Android.Content.DialogButtonType.Positive).Text));
                var header = dialog.DatePicker.FindViewById<TextView>(Activity.Resources.GetIdentifier("date_picker_header_date", "id", "android"));
                // The header must show the chosen day itself, not the day before, despite the zone
                // offset.
                Assert.Equal("jeu. mars 5", header.Text);

                // Android months count from zero, so 11 is the twelfth month. The positive button
                // writes that day back to the Forms date as month 12.
                dialog.DatePicker.UpdateDate(2026, 11, 24);
                Assert.Equal("jeu. déc. 24", header.Text);
                dialog.GetButton((int)Android.Content.DialogButtonType.Positive).PerformClick();
                Assert.Equal(new DateTime(2026, 12, 24), picker.Date);
            }
            finally
            {
                // Language and zone are restored even on failure, so later tests run in English
                // and in the original zone.
                Translator.Language = "en";
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void PickerWheelWritesTheChosenIndexBack()
        {
            var picker = Control<Picker>();
            // The picker has no selection, yet the wheel still opens on index 0.
            picker.SelectedIndex = -1;
            var renderer = RendererOf<PickerCustomRenderer>(picker);
            // Each call clicks the control and takes the single NumberPicker inside the newly
            // shown alert dialog.
            NumberPicker Open()
            {
                renderer.Control.PerformClick();
                return (NumberPicker)((LinearLayout)((AApp.AlertDialog)AApp.Dialog.LastShown).View).Children.Single();
            }
            void Press(Android.Content.DialogButtonType button) => ((AApp.AlertDialog)AApp.Dialog.LastShown).GetButton((int)button).PerformClick();

            NumberPicker wheel = Open();
            // Three items give the range 0 to 2, and the wheel does not wrap from the last item to
            // the first.
            Assert.Equal((0, 2, 0, false), (wheel.MinValue, wheel.MaxValue, wheel.Value, wheel.WrapSelectorWheel));
            Assert.Equal(new[] { "A", "B", "C" }, wheel.DisplayedValues);
            // Confirming without turning the wheel writes index 0, so an unset picker gains a
            // selection.
            Press(Android.Content.DialogButtonType.Positive);
            Assert.Equal(0, picker.SelectedIndex);

            Open().Value = 2;
            Press(Android.Content.DialogButtonType.Positive);
            // The control's text follows the chosen item.
            Assert.Equal((2, "C"), (picker.SelectedIndex, renderer.Control.Text));

            Open().Value = 0;
            // The negative button discards the wheel value and leaves index 2.
            Press(Android.Content.DialogButtonType.Negative);
            Assert.Equal(2, picker.SelectedIndex);
        }

        [Fact]
        public void PopupGetsSystemPaddingAndKeyboardOffset()
        {
            var popup = new PopupPage();
            var renderer = (PopupPageBaseRenderer)Platform.CreateRendererWithContext(popup, Activity);
            var input = (Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Android.Content.Context.InputMethodService);
            // The keyboard is hidden first, so the first layout sees none.
            input.HideSoftInputFromWindow(null, Android.Views.InputMethods.HideSoftInputFlags.None);
            renderer.Layout(0, 0, 1080, 2160);
            // The layout gives 24 pixels of top and 48 of bottom system padding, with no keyboard
            // offset.
            Assert.Equal((new Thickness(0, 24, 0, 48), 0d), (popup.SystemPadding, popup.KeyboardOffset));

            // The offset is taken during layout while the keyboard is up, so it stays at 288 after
            // the keyboard is hidden again.
            input.ShowSoftInput(renderer, Android.Views.InputMethods.ShowFlags.None);
            renderer.Layout(0, 0, 1080, 2160);
            input.HideSoftInputFromWindow(null, Android.Views.InputMethods.HideSoftInputFlags.None);
            Assert.Equal((new Thickness(0, 24, 0, 48), 288d), (popup.SystemPadding, popup.KeyboardOffset));
        }

        [Fact]
        public void ListScrollsNestedAndRadioButtonHasNoScrollBar()
        {
            Assert.True(RendererOf<ListViewCustomRenderer>(Control<Xamarin.Forms.ListView>()).Control.NestedScrollingEnabled);
            Assert.False(RendererOf<CustomRadioButtonRenderer>(Control<CustomRadioButton>()).VerticalScrollBarEnabled);
        }
    }
}
