/*
 * Checks the Android services the app gets through DependencyService: image resizing, the soft
 * keyboard, opening the store, reflection and licence checks. Each service is fetched after the
 * shared activity exists. Its effect is observed through the test app's recorded state, such as
 * started intents, or through encoded images, files and a local HTTP listener. LicenseTests points
 * the licence manager at a fresh temporary file for each test and deletes that file afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using BatAudit.Droid;
using BatAudit.SDK.Licenses;
using BatAudit.SDK.Utils;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Tests.Droid.DroidApp;

namespace Tests.Droid
{
    [Collection("Droid")]
    public class ServiceTests
    {
        public ServiceTests()
        {
            // Activity is read only for its side effect; the value is discarded.
            _ = Activity;
        }

        /// <summary>
        /// Builds a solid orange PNG of the given size as input for the resizer.
        /// </summary>
        private static byte[] Picture(int width, int height)
        {
            using (var bitmap = new SKBitmap(width, height))
            {
                bitmap.Erase(SKColors.Orange);
                return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
            }
        }

        [Fact]
        public async Task ImageResizerKeepsTheRatioWithinThePixelBudget()
        {
            var resizer = DependencyService.Get<IImageResizer>();
            // 2000 by 1000 is 2,000,000 pixels against a budget of 500,000. Each side is scaled by
            // the square root of one quarter, which is one half, giving 1000 by 500 with the ratio
            // kept, encoded as JPEG.
            byte[] resized = await resizer.ResizeImageAsync(Picture(2000, 1000), 500000);
            using (var codec = SKCodec.Create(new MemoryStream(resized)))
            {
                Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
                Assert.Equal((1000, 500), (codec.Info.Width, codec.Info.Height));
            }

            byte[] small = Picture(400, 300);
            // 400 by 300 is 120,000 pixels, which is under budget, so the very same array comes
            // back.
            Assert.Same(small, await resizer.ResizeImageAsync(small, 500000));
        }

        [Fact]
        public void KeyboardServiceReportsTheKeyboardAndHidesIt()
        {
            var keyboard = DependencyService.Get<IKeyboardService>();
            var entry = MainPage.Descendants().OfType<Entry>().First();
            entry.Focus();
            var input = (Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Android.Content.Context.InputMethodService);
            input.ShowSoftInput(Platform.GetRenderer(entry).View, Android.Views.InputMethods.ShowFlags.None);
            Assert.True(keyboard.IsKeyboardCurrentlyShown());

            keyboard.HideKeyboard();
            Assert.False(keyboard.IsKeyboardCurrentlyShown());
            Assert.False(entry.IsFocused);
        }

        [Fact]
        public void MarketOpensTheStoreOrFallsBackToTheWeb()
        {
            var opener = DependencyService.Get<UriOpenerBase>();
            // Without the market scheme installed, the first call must fall back to the store's
            // web address. With the scheme added, the second call uses the market scheme.
            opener.OpenMarket();
            AndroidApplication.InstalledSchemes.Add("market");
            opener.OpenMarket();
            AndroidApplication.InstalledSchemes.Remove("market");

            Assert.Equal(
                new[] { "http://play.google.com/store/apps/details?id=bataudit.droid", "market://details?id=bataudit.droid" },
                AndroidApplication.StartedIntents.TakeLast(2).Select(i => i.Data.ToString()));
            // Every intent started so far must carry exactly NewTask.
            Assert.All(AndroidApplication.StartedIntents, i => Assert.Equal(Android.Content.ActivityFlags.NewTask, i.Flags));
        }

        [Fact]
        public void ReflectionHelperGivesThePlatformAssembly()
        {
            Assert.Same(typeof(MainActivity).Assembly, DependencyService.Get<IReflectionHelper>().GetEntryAssembly());
        }
    }

    [Collection("Droid")]
    public class LicenseTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own file, because xUnit creates a new instance of the class for every
        /// test.
        /// </summary>
        private readonly string _licenseFile = Path.Combine(Path.GetTempPath(), $"license-{Guid.NewGuid()}.json");

        public LicenseTests()
        {
            _ = Activity;
            LicensesManagerBase.LicenseFilePath = _licenseFile;
        }

        /// <summary>
        /// File.Delete does not throw when the file was never written.
        /// </summary>
        public void Dispose() => File.Delete(_licenseFile);

        [Fact]
        public async Task CheckIsRefusedAndSavesNothingWhenTheServiceAnswers()
        {
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://localhost:8731/");
                listener.Start();
                // The listener answers the first request with an empty response and closes it.
                Task probe = listener.GetContextAsync().ContinueWith(t => t.Result.Response.Close());

                bool allowed = await DependencyService.Get<LicensesManagerBase>().CheckLicenseAsync("SN-2026-0042");

                // The probe has finished, so the manager reached the service, yet the check is
                // refused and no licence file is written.
                Assert.True(probe.IsCompletedSuccessfully);
                Assert.False(allowed);
                Assert.False(File.Exists(_licenseFile));
            }
        }

        [Fact]
        public async Task CheckIsRefusedWithoutServiceEvenForASavedUnexpiredLicence()
        {
            var manager = DependencyService.Get<LicensesManagerBase>();
            // With nothing listening, the check fails and writes no file.
            Assert.False(await manager.CheckLicenseAsync("SN-2026-0042"));
            Assert.False(File.Exists(_licenseFile));

            // A saved licence for the same serial with a far-off expiry does not change the answer
            // while the service is unreachable.
            File.WriteAllText(_licenseFile, "{\"SerialNumber\":\"SN-2026-0042\",\"ProductKey\":\"BatAudit\",\"Version\":3,\"LimitationDuree\":true,\"ExpirationDate\":\"2099-01-01T00:00:00Z\"}");
            Assert.False(await manager.CheckLicenseAsync("SN-2026-0042"));
        }
    }
}
