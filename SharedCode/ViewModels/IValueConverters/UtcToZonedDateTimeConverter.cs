using NodaTime;
using System;
using Xamarin.Forms;

namespace SharedCode.ViewModels.IValueConverters
{
    /// <summary>
    /// A converter to go between a utc date time, and a local date time in a specified time zone. 
    /// For example, you might accessa utc date time via a view model, create a text binding to  the UtcDateTime, and use this converter to convert the utc to time zone specific date time. 
    /// The date time outputted by convert is just a norfmal date time, so you can format for date, time, and so on. 
    /// </summary>
    public class UtcToZonedDateTimeConverter : IValueConverter
    {

        /// <summary>
        /// If true then the device time zone will be used. If false  ConversionTimeZone will be used. 
        /// </summary>
        public bool IsDeviceTimeZone { get; set; }

        /// <summary>
        /// The date time zone to use when IsDeviceTimeZone is false. 
        /// </summary>
        public DateTimeZone ConversionTimeZone { get; set; }

        /// <summary>
        /// Convert the specified value, the Utc date time, to DateTime in a specified time zone
        /// </summary>
        /// <returns>The converted value.</returns>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed DateTime is converted. Anything else, including a DateTime? holding a
            // value, has a different runtime type check result or is null, and yields MinValue.
            if (value == null || value.GetType() != typeof(DateTime))
            {
                return DateTime.MinValue;
            }

            DateTimeZone conversionTz = null;
            // The incoming value is treated as UTC whatever its Kind, because
            // Instant.FromDateTimeUtc rejects any Kind other than Utc.
            DateTime utcDateTime = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);

            //get the correct conversion time zone from whether device time zone or not
            if (IsDeviceTimeZone)
            {
                // The device zone is read on every call, so a change to the system zone is picked
                // up on the next binding update.
                conversionTz = DateTimeZoneProviders.Tzdb.GetSystemDefault();
            }
            else if (ConversionTimeZone != null)
            {
                conversionTz = ConversionTimeZone;
            }
            else
            {
                //no valid time zone so return the utc date time
                return utcDateTime;
            }

            //if utc is min date time then just return. Noda time just does not like this 
            if (utcDateTime == DateTime.MinValue)
            {
                // MinValue maps to null rather than a date, so bound text stays empty for an unset
                // time. Note that with no zone set, the earlier branch returns MinValue itself.
                return null;
            }

            //covert utc to time zone date time, Note that we return the converted date time as a DateTime is not a NodaTime ZonedDateTime
            return Instant.FromDateTimeUtc(utcDateTime).InZone(conversionTz).ToDateTimeUnspecified();
        }

        /// <summary>
        ///Convert back the time zone dater time to utc.
        /// </summary>
        /// <returns>The back.</returns>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //test if this is actually a date time
            if (value == null || value.GetType() != typeof(DateTime))
            {
                return DateTime.MinValue;
            }

            // Only Unspecified values are treated as zone local times. A Local kind is the device's
            // time, converted to utc; a Utc kind is passed back unchanged.
            if (((DateTime)value).Kind == DateTimeKind.Local)
            {
                return ((DateTime)value).ToUniversalTime();
            }
            if (((DateTime)value).Kind != DateTimeKind.Unspecified)
            {
                //it's already utc so return.
                return value;
            }

            DateTimeZone conversionTz = null;

            //get the correct conversion time zone from whether device time zone or not
            if (IsDeviceTimeZone)
            {
                conversionTz = DateTimeZoneProviders.Tzdb.GetSystemDefault();
            }
            else if (ConversionTimeZone != null)
            {
                conversionTz = ConversionTimeZone;
            }
            else
            {
                //no conversion time zone so just return the original date time
                return (DateTime)value;
            }

            //make a noda time local date time from the date time
            LocalDateTime ldt = LocalDateTime.FromDateTime((DateTime)value);

            //make a zoned date time using the local date time and the time zone
            ZonedDateTime zdt = conversionTz.AtLeniently(ldt);

            //convert the zone date time back to utc
            return zdt.ToDateTimeUtc();
        }
    }
}
