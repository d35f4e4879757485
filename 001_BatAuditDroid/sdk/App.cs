/*
 * Builds the app's single screen at startup. A navigation page holds one content page whose
 * InteractiveStackLayout stacks one instance of each control in the order listed. The Border gets
 * a one-unit line on every side around a label, and the RectangularEntry is created with
 * IsEditable off.
 */
using System;
using BatAudit.SDK.Controls;
using BatAudit.SDK.Controls.Buttons;
using Xamarin.Forms;

namespace BatAudit
{
    /// <summary>
    /// The app: a navigation page over one page holding one of each control that the platform
    /// renders its own way.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            // MainPage is assigned once, in the constructor, so every control is created before
            // the first page appears.
            MainPage = new NavigationPage(new ContentPage
            {
                Content = new InteractiveStackLayout
                {
                    Children =
                    {
                        new Border { Content = new Label { Text = "Border" }, BorderWidth = new Thickness(1) },
                        new Entry(),
                        new ExtendedEntry(),
                        new RectangularEntry { IsEditable = false },
                        new ExtendedEditor(),
                        new ExtendedFrame(),
                        new ExtendedButton { Text = "Button" },
                        new CustomRadioButton { Text = "Radio" },
                        new DatePicker(),
                        new Picker { ItemsSource = new[] { "A", "B", "C" } },
                        new ListView(),
                        new InteractiveBoxView(),
                        new PositionTappedBox(),
                        new InteractiveScrollView(),
                    }
                }
            });
        }
    }
}
