using System;
using System.IO;
using System.Linq;
using Android.Views;
using BatAudit.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using AApp = Android.App;

namespace Tests.Droid
{
    [CollectionDefinition("Droid", DisableParallelization = true)]
    public class DroidCollection
    {
    }

    /// <summary>
    /// The app started once, as Android starts it from the manifest.
    /// </summary>
    internal static class DroidApp
    {
        /// <summary>
        /// Loads the app's assembly before any test asks DependencyService, which reads the
        /// loaded assemblies once, as on a device the app is loaded before Forms starts.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void LoadApp() => _ = typeof(MainActivity).Assembly;

        private static readonly Lazy<AApp.Activity> LaunchedActivity = new Lazy<AApp.Activity>(
            () => AApp.Application.Launch(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"), typeof(MainActivity).Assembly));

        public static AApp.Activity Activity => LaunchedActivity.Value;

        public static AApp.Application AndroidApplication => (AApp.Application)Activity.ApplicationContext;

        public static Page MainPage
        {
            get
            {
                _ = Activity;
                return Xamarin.Forms.Application.Current.MainPage;
            }
        }

        /// <summary>
        /// The page's control of exactly that type.
        /// </summary>
        public static T Control<T>() where T : VisualElement => MainPage.Descendants().OfType<T>().First(e => e.GetType() == typeof(T));

        public static TRenderer RendererOf<TRenderer>(VisualElement element) => (TRenderer)Platform.GetRenderer(element);

        public static bool Send(Android.Views.View view, MotionEventActions action, float x, float y, long time = 0)
            => view.DispatchTouchEvent(MotionEvent.Obtain(0, time, action, x, y, 0));
    }
}
