/*
 * Contract with a single method that shows a rate-the-app prompt.
 */
namespace SharedCode.Utilities.RateApp
{
    public interface IRateApp
    {
        void ShowRateAppNotification();
    }
}
