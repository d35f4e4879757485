// The host's part of the start: launches the manifest's launcher activity as Android would,
// prints the renderer made for each control, then sends a fling and a tap through the
// interactive box's renderer, and checks a licence of its own serial number.
using System;
using System.IO;
using System.Linq;
using Android.Views;
using BatAudit.Droid;
using BatAudit.SDK.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AApp = Android.App;

var activity = AApp.Application.Launch(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"), typeof(MainActivity).Assembly);
Console.WriteLine($"started {activity.GetType().Name} of {activity.PackageName}");

Page page = Xamarin.Forms.Application.Current.MainPage;
foreach (VisualElement element in new Element[] { page }.Concat(page.Descendants()).OfType<VisualElement>())
{
    IVisualElementRenderer renderer = Platform.GetRenderer(element);
    Console.WriteLine($"{element.GetType().Name,-22} {renderer?.GetType().Name ?? "-"}");
}

var box = page.Descendants().OfType<InteractiveBoxView>().Single();
box.Swiped += (s, e) => Console.WriteLine($"swipe {e.Direction} from {e.Point}");
box.Tapped += (s, e) => Console.WriteLine($"tap at {e.Point}");
Android.Views.View boxView = Platform.GetRenderer(box).View;
boxView.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 500, 400, 0));
boxView.DispatchTouchEvent(MotionEvent.Obtain(0, 50, MotionEventActions.Move, 400, 300, 0));
boxView.DispatchTouchEvent(MotionEvent.Obtain(0, 100, MotionEventActions.Up, 300, 200, 0));
boxView.DispatchTouchEvent(MotionEvent.Obtain(200, 200, MotionEventActions.Down, 120, 80, 0));
boxView.DispatchTouchEvent(MotionEvent.Obtain(200, 260, MotionEventActions.Up, 122, 81, 0));

bool licensed = await DependencyService.Get<BatAudit.SDK.Licenses.LicensesManagerBase>().CheckLicenseAsync("SN-HOST-0001");
Console.WriteLine($"licence SN-HOST-0001: {(licensed ? "granted" : "refused")}, saved: {File.Exists(BatAudit.SDK.Licenses.LicensesManagerBase.LicenseFilePath)}");
