using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content;
using Plugin.CurrentActivity;

namespace FlightStatusApp.Droid
{
    /// <summary>
    /// Rotation and screen-size changes do not recreate the activity, so OnCreate does not run
    /// again for them.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// The static field keeps the base context of the most recently created MainActivity. It
        /// stays null until OnCreate runs.
        /// </summary>
        static Context _baseContext = null; // we need this to get localized strings for languages

        protected override void OnCreate(Bundle bundle)
        {
            // These layout resources are set before base.OnCreate, which reads them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            _baseContext = this.BaseContext; // we need this to get localized strings for languages
            base.OnCreate(bundle);
            CrossCurrentActivity.Current.Init(this, bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
            // This handles a push notification that launched the activity. OnNewIntent handles
            // intents delivered to the running activity.
            Plugin.PushNotification.PushNotificationManager.ProcessIntent(this, Intent, true);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            Plugin.PushNotification.PushNotificationManager.ProcessIntent(this, intent, true);
        }

        /// <summary>
        /// Gets the context. We need this to get localized strings for the App name for other languages.
        /// </summary>
        /// <value>The context.</value>
        public static Context Context
        {
            get { return _baseContext; }
        }
    }
}
