using System;
using System.Globalization;
using System.Threading;

namespace FlightStatusApp.Droid.Model.Localise
{
    /// <summary>
    /// A platform language tag such as "zh-Hans-CN", split into its language part and the rest.
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            if (string.IsNullOrEmpty(platformCultureString))
            {
                throw new ArgumentException("Expected culture identifier", nameof(platformCultureString));
            }
            string tag = platformCultureString.Replace("_", "-");
            int dashIndex = tag.IndexOf("-", StringComparison.Ordinal);
            LanguageCode = dashIndex > 0 ? tag.Substring(0, dashIndex) : tag;
        }

        /// <summary>
        /// The language part, e.g. "zh" of "zh-Hans-CN".
        /// </summary>
        public string LanguageCode { get; private set; }
    }

    public static class Culture
    {
        /// <summary>
        /// Makes ci the UI culture of the calling thread and of the threads started after it.
        /// </summary>
        public static void SetUICulture(CultureInfo ci)
        {
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
