/*
 * Contract for a banner ad view that can refresh its ad.
 */
using Xamarin.Forms;

namespace SharedCode.Views
{
    public interface IAdBanner
    {
        void RefreshAd();
    }
}
