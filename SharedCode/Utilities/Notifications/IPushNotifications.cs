
/*
 * Contract that reports, as a plain bool, whether notifications are available.
 */
namespace SharedCode.Utilities.Notifications
{
    public interface IPushNotifications
    {
        bool IsNotificationsAvailable();
    }
}
