/*
 * Registers a renderer for every NavigationPage. It passes push, pop and pop-to-root to the stock
 * AppCompat renderer with the animated flag forced to false, so page transitions never animate,
 * whatever the caller requested.
 */
using BatAudit.Droid.Renderers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(NavigationPage), typeof(AnimationlessNavigationRenderer))]
namespace BatAudit.Droid.Renderers
{
    public class AnimationlessNavigationRenderer : NavigationPageRenderer
    {
        public AnimationlessNavigationRenderer(Android.Content.Context context) : base(context)
        {
        }

        /// <summary>
        /// The caller's animated argument is ignored here and in both overrides below.
        /// </summary>
        protected override Task<bool> OnPopToRootAsync(Page page, bool animated)
        {
            return base.OnPopToRootAsync(page, false);
        }

        protected override Task<bool> OnPopViewAsync(Page page, bool animated)
        {
            return base.OnPopViewAsync(page, false);
        }

        protected override Task<bool> OnPushAsync(Page view, bool animated)
        {
            return base.OnPushAsync(view, false);
        }
    }
}
