// Stand-in for the Android parts of two plug-ins: Plugin.CurrentActivity (the activity on screen)
// and Plugin.PushNotification's PushNotificationManager (a notification's intent reaching the
// app).
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public class CurrentActivityImplementation
    {
        public Activity Activity { get; set; }

        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
        }
    }

    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }
}

namespace Plugin.PushNotification
{
    public static class PushNotificationManager
    {
        /// <summary>
        /// The extra that carries a tapped notification's identifier.
        /// </summary>
        public const string IdentifierKey = "identifier";

        /// <summary>
        /// Hands a notification that the user opened, carried by intent's extras, to the app.
        /// An intent with no extras carries none.
        /// </summary>
        public static void ProcessIntent(Activity activity, Intent intent, bool enableDelayedResponse = true)
        {
            if (intent == null || intent.Extras.Count == 0)
            {
                return;
            }
            var data = new System.Collections.Generic.Dictionary<string, object>();
            foreach (var extra in intent.Extras)
            {
                data[extra.Key] = extra.Value;
            }
            string identifier;
            intent.Extras.TryGetValue(IdentifierKey, out identifier);
            CrossPushNotification.Implementation.NotificationOpened(identifier ?? "", data);
        }
    }
}
