/*
 * Callback that takes the NodaTime DateTimeZone the app's time zone changed to.
 */
using NodaTime;
using SharedCode.Model;

namespace SharedCode.Utilities
{
    public interface IAppTimeZoneManager
    {
        void AppTimeZoneDidChange(DateTimeZone timeZone);
    }
}
