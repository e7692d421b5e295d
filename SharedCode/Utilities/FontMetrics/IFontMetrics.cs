/*
 * Contract for the system default font's ascender and descender, as read-only doubles.
 */
using Xamarin.Forms;

namespace SharedCode.Utilities.FontMetrics
{
    public interface IFontMetrics
    {
        double SystemDefaultAscender { get; }
        double SystemDefaultDescender { get; }
    }
}
