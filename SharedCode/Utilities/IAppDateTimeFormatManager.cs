/*
 * Callback that takes whether the app's time format is now a 24-hour clock.
 */
using NodaTime;
using SharedCode.Model;

namespace SharedCode.Utilities
{
    public interface IAppDateTimeFormatManager
    {
        void AppTimeFormatDidChange(bool Is24HourClock);
    }
}
