// Stand-in for the Xamarin.Forms platform services (Device.PlatformServices) that a real
// platform's Forms.Init installs: the main thread is the caller, and the ticker is stepped by hand.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs.FormsPlatform
{
    public class StubTicker : Ticker
    {
        protected override void EnableTimer() { }

        protected override void DisableTimer() { }

        /// <summary>
        /// Advances every running animation by the given milliseconds.
        /// </summary>
        public void Step(int milliseconds) => SendSignals(milliseconds);
    }

    public class StubPlatformServices : IPlatformServices
    {
        public static StubTicker Ticker { get; } = new StubTicker();

        private static bool _initialized;

        /// <summary>
        /// Installs the services once, as Forms.Init does on a device.
        /// </summary>
        public static void Init()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            Device.PlatformServices = new StubPlatformServices();
            Device.Info = new StubDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, StubSystemResources>();
        }

        /// <summary>
        /// Marks the element and all it holds as having a native view, as renderers do on a
        /// device, so that layouts lay out their children.
        /// </summary>
        public static void EnablePlatform(Element root)
        {
            foreach (VisualElement visual in new[] { root }.Concat(root.Descendants()).OfType<VisualElement>())
            {
                visual.IsPlatformEnabled = true;
            }
        }

        public bool IsInvokeRequired => false;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Runs the action at once on the caller's thread, before returning, where Android posts it
        /// to the main looper to run later.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => Ticker;

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Opens a local file at the URI's path instead of fetching the URI over the network.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(File.OpenRead(uri.LocalPath));

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) { }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // The callback fires on thread-pool threads, not on the main thread as on Android.
            timer = new Timer(_ =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }, null, interval, interval);
        }

        public void QuitApplication() { }

        /// <summary>
        /// The size comes only from WidthRequest and HeightRequest, 0 where unset, instead of from
        /// measuring a native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(view.WidthRequest > 0 ? view.WidthRequest : 0, view.HeightRequest > 0 ? view.HeightRequest : 0));
    }

    public class StubDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    public class StubSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
