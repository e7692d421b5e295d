using Android.Gms.Common;
using Android.Content;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(SharedCode.Utilities.Notifications.Droid.PushNotifications_Android))]
namespace SharedCode.Utilities.Notifications.Droid
{
    public class PushNotifications_Android : IPushNotifications
    {
        /// <summary>
        /// Any result other than Success reports false, including installs that are only out of
        /// date or disabled. No prompt is shown.
        /// </summary>
        public bool IsNotificationsAvailable()
        {
            var context = CrossCurrentActivity.Current.Activity;

            int return_code = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
            if (return_code != ConnectionResult.Success)
            {
                // This application needs Google Play Services.  Please visit the 
                // Play Store and follow the prompts to install Google Play Services.
                return false;
            }

            return true;
        }
    }
}
