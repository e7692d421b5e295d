using Xamarin.Forms;
using Xamarin.Forms.Internals;

using Android.Graphics;
using Android.Content;
using Android.Util;

[assembly: Xamarin.Forms.Dependency(typeof(SharedCode.Utilities.FontMetrics.Droid.FontMetrics_Android))]
namespace SharedCode.Utilities.FontMetrics.Droid
{
    // http://stackoverflow.com/questions/33008129/absolute-value-of-descender-ascender-d-of-system-font

    public class FontMetrics_Android : IFontMetrics
    {
        /// <summary>
        /// Both getters reset typeface and size on this shared Paint before measuring, so neither
        /// depends on the other.
        /// </summary>
        Paint mPaint = new Paint();

        public double SystemDefaultAscender
        {
            get
            {
                mPaint.SetTypeface(Android.Graphics.Typeface.Default);  // = for system font typeface
                mPaint.TextSize = 12;
                Paint.FontMetrics f = mPaint.GetFontMetrics();
                // Top is negative above the baseline. A Top of -12.6 at size 12 gives 1.05.
                return -1 * f.Top / 12d;     // scaled to 1 (per 1 point font (ascender to descender))
            }
        }

        public double SystemDefaultDescender
        {
            get
            {
                mPaint.SetTypeface(Android.Graphics.Typeface.Default);  // = for system font typeface
                mPaint.TextSize = 12;
                Paint.FontMetrics f = mPaint.GetFontMetrics();
                // Bottom is positive below the baseline, so the descender comes back negative.
                return -1 * f.Bottom / 12d;     // scaled to 1 (per 1 point font (ascender to descender))
            }
        }
    }
}
