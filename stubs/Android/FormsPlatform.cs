// Stand-in for Xamarin.Forms.Platform.Android (with its AppCompat renderers): the host's part of
// Forms.Init and LoadApplication, and renderer bases that keep their element and native control.
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Android.Widget;
using Stubs.FormsPlatform;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Installs the platform services and registers the renderers that the loaded
        /// assemblies export.
        /// </summary>
        public static void Init(Context activity, Android.OS.Bundle bundle)
        {
            Context = activity;
            if (!IsInitialized)
            {
                StubPlatformServices.Init();
                // Only ExportRenderer attributes are registered here; Forms.Init on Android also
                // registers cell and image source handlers.
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
                IsInitialized = true;
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public TElement OldElement { get; }

        public TElement NewElement { get; }

        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public static class ContextExtensions
    {
        public static float ToPixels(this Context context, double dp) => (float)(dp * context.Resources.DisplayMetrics.Density);

        public static double FromPixels(this Context context, double pixels) => pixels / context.Resources.DisplayMetrics.Density;
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
            => color.IsDefault ? global::Android.Graphics.Color.Transparent : new global::Android.Graphics.Color((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }

    public static class Platform
    {
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement element) => Renderers.TryGetValue(element, out var renderer) ? renderer : null;

        internal static void SetRenderer(VisualElement element, IVisualElementRenderer renderer) => Renderers.AddOrUpdate(element, renderer);

        /// <summary>
        /// The renderer that an ExportRenderer line registered for the element's type, given the
        /// element; null when none serves it.
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            // When no renderer is registered this returns null and the element gets none; Forms
            // falls back to a default renderer instead.
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
            renderer?.SetElement(element);
            return renderer;
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>
        /// Renders the app's main page: every element that a renderer serves gets one, made
        /// with this activity as context and placed in the window.
        /// </summary>
        public void LoadApplication(Application application)
        {
            Page page = application.MainPage;
            StubPlatformServices.EnablePlatform(page);
            // Each renderer is added straight to the window's decor view, side by side, while
            // Forms nests a renderer inside its parent's. Elements without a registered renderer
            // get no view here.
            foreach (VisualElement element in new Element[] { page }.Concat(page.Descendants()).OfType<VisualElement>())
            {
                IVisualElementRenderer renderer = Platform.CreateRendererWithContext(element, this);
                if (renderer != null)
                {
                    ((global::Android.Views.ViewGroup)Window.DecorView).AddView(renderer.View);
                }
            }
        }
    }

    public class VisualElementRenderer<TElement> : FrameLayout, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        /// <summary>
        /// The native view that takes the focus for the element.
        /// </summary>
        protected virtual AView FocusView => this;

        public void SetElement(VisualElement element)
        {
            TElement oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
                oldElement.FocusChangeRequested -= OnFocusChangeRequested;
            }
            Element = (TElement)element;
            if (Element != null)
            {
                Element.IsPlatformEnabled = true;
                Element.PropertyChanged += OnElementPropertyChanged;
                Element.FocusChangeRequested += OnFocusChangeRequested;
                Platform.SetRenderer(Element, this);
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (e.Focus)
            {
                FocusView.RequestFocus();
            }
            else
            {
                FocusView.ClearFocus();
            }
            e.Result = true;
        }

        protected void OnNativeFocusChanged(object sender, FocusChangeEventArgs e)
        {
            Element?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.HasFocus);
        }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        public ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected override AView FocusView => (AView)Control ?? this;

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            control.FocusChange += OnNativeFocusChanged;
            AddView(control);
        }
    }

    public class ViewRenderer : ViewRenderer<View, AView>
    {
        public ViewRenderer(Context context) : base(context)
        {
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context)
        {
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// A text control that shows the element's text and sends typed text back.
    /// </summary>
    public abstract class TextControlRenderer<TElement> : ViewRenderer<TElement, FormsEditText> where TElement : InputView
    {
        protected TextControlRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new FormsEditText(Context));
                Control.TextChanged += (s, a) =>
                {
                    if (Element != null && Element.Text != a.Text)
                    {
                        Element.SetValueFromRenderer(InputView.TextProperty, a.Text);
                    }
                };
            }
            if (e.NewElement != null)
            {
                Control.Text = e.NewElement.Text;
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == InputView.TextProperty.PropertyName && Control.Text != Element.Text)
            {
                Control.Text = Element.Text;
            }
            base.OnElementPropertyChanged(sender, e);
        }
    }

    public class EntryRenderer : TextControlRenderer<Entry>, TextView.IOnEditorActionListener
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// The keyboard's action key completes the entry.
        /// </summary>
        public bool OnEditorAction(TextView v, global::Android.Views.InputMethods.ImeAction actionId, global::Android.Views.KeyEvent e)
        {
            ((IEntryController)Element).SendCompleted();
            // Every action id completes the entry and is reported as handled. Forms completes only
            // on Done or an enter key release, and first clears focus and hides the keyboard.
            return true;
        }
    }

    public class EditorRenderer : TextControlRenderer<Editor>
    {
        public EditorRenderer(Context context) : base(context)
        {
        }
    }

    public class BoxRenderer : VisualElementRenderer<BoxView>
    {
        public BoxRenderer(Context context) : base(context)
        {
        }
    }

    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        public FrameRenderer(Context context) : base(context)
        {
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new global::Android.Widget.Button(Context));
                Control.Click += (s, a) => ((IButtonController)Element)?.SendClicked();
            }
            if (e.NewElement != null)
            {
                Control.Text = e.NewElement.Text;
            }
            base.OnElementChanged(e);
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            if (e.NewElement != null && Control == null)
            {
                // No adapter is set, so the native list holds none of the element's items, unlike
                // the Forms renderer.
                SetNativeControl(new global::Android.Widget.ListView(Context));
            }
            base.OnElementChanged(e);
        }
    }

    /// <summary>
    /// A text field that opens its choices when clicked; the derived renderer decides how.
    /// </summary>
    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            if (e.NewElement != null && Control == null)
            {
                // No click handler is attached here; the Forms renderer opens a dialog of the
                // items when the field is clicked.
                SetNativeControl(new EditText(Context));
            }
            if (e.NewElement != null)
            {
                Control.Text = e.NewElement.SelectedItem?.ToString();
            }
            base.OnElementChanged(e);
        }
    }

    /// <summary>
    /// A text field showing the date; a click opens the date dialog, whose OK sets the date.
    /// </summary>
    public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
    {
        public DatePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new EditText(Context));
                Control.Click += (s, a) =>
                {
                    global::Android.App.DatePickerDialog dialog = CreateDatePickerDialog(Element.Date.Year, Element.Date.Month - 1, Element.Date.Day);
                    dialog.Show();
                };
            }
            if (e.NewElement != null)
            {
                Control.Text = e.NewElement.Date.ToString(e.NewElement.Format);
            }
            base.OnElementChanged(e);
        }

        protected virtual global::Android.App.DatePickerDialog CreateDatePickerDialog(int year, int month, int day)
            => new global::Android.App.DatePickerDialog(Context, (s, e) => Element.Date = e.Date, year, month, day);
    }

    /// <summary>
    /// Hands on its element changes in the non-generic form that scroll view renderers take.
    /// </summary>
    public class ScrollViewRenderer : VisualElementRenderer<ScrollView>
    {
        public ScrollViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ScrollView> e)
            => OnElementChanged(new VisualElementChangedEventArgs(e.OldElement, e.NewElement));

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// Carries out the navigation page's pushes and pops, and records each with its animated flag.
    /// </summary>
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationPageRenderer(Context context) : base(context)
        {
        }

        public System.Collections.Generic.List<(string Kind, Page Page, bool Animated)> Transitions { get; } = new System.Collections.Generic.List<(string, Page, bool)>();

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement is INavigationPageController controller)
            {
                // Each request is recorded and completes at once with true; the AppCompat renderer
                // swaps fragments and animates the change.
                controller.PushRequested += (s, a) => a.Task = OnPushAsync(a.Page, a.Animated);
                controller.PopRequested += (s, a) => a.Task = OnPopViewAsync(a.Page, a.Animated);
                controller.PopToRootRequested += (s, a) => a.Task = OnPopToRootAsync(a.Page, a.Animated);
            }
        }

        protected virtual Task<bool> OnPushAsync(Page view, bool animated) => Record("push", view, animated);

        protected virtual Task<bool> OnPopViewAsync(Page page, bool animated) => Record("pop", page, animated);

        protected virtual Task<bool> OnPopToRootAsync(Page page, bool animated) => Record("popToRoot", page, animated);

        private Task<bool> Record(string kind, Page page, bool animated)
        {
            Transitions.Add((kind, page, animated));
            return Task.FromResult(true);
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    using Xamarin.Forms;

    /// <summary>
    /// Stand-in for the popup library's page: the renderer gives it the system bars' padding and
    /// the keyboard's offset.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty SystemPaddingProperty = BindableProperty.Create(nameof(SystemPadding), typeof(Thickness), typeof(PopupPage), default(Thickness));

        public static readonly BindableProperty KeyboardOffsetProperty = BindableProperty.Create(nameof(KeyboardOffset), typeof(double), typeof(PopupPage), 0d);

        public Thickness SystemPadding => (Thickness)GetValue(SystemPaddingProperty);

        public double KeyboardOffset => (double)GetValue(KeyboardOffsetProperty);
    }
}

namespace Rg.Plugins.Popup.Droid.Renderers
{
    /// <summary>
    /// Stand-in for the popup library's Android page renderer.
    /// </summary>
    public class PopupPageRenderer : PageRenderer
    {
        /// <summary>
        /// Sets neither SystemPadding nor KeyboardOffset, so both keep their defaults; the
        /// library's renderer updates them from the window insets and the keyboard.
        /// </summary>
        public PopupPageRenderer(Context context) : base(context)
        {
        }
    }
}
