/*
 * Contract for reading the current culture and setting locale and UI culture separately.
 */
using System.Globalization;

namespace SharedCode.UsingResxLocalization
{
    public interface ILocalise
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);

        void SetUICulture(CultureInfo ci);
    }
}
