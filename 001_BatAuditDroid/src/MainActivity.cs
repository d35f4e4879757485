using Android.OS;
using BatAudit.Droid.SDK;
using Xamarin.Forms.Platform.Android;

namespace BatAudit.Droid
{
    /// <summary>
    /// The launcher activity: starts Forms, the keyboard service and the app.
    /// </summary>
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            KeyboardService.Init(this);
            LoadApplication(new App());
        }
    }
}
