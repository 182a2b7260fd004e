/*
 * Launcher activity that only opens FormMain. NoHistory keeps it off the back stack, so pressing
 * back never returns here.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace View
{
    [Activity(MainLauncher = true, NoHistory = true, Theme = "@style/MyTheme.Splash", Immersive = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            StartActivity(typeof(FormMain));
        }
    }
}
