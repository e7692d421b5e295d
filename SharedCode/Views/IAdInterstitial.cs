/*
 * Contract for an interstitial ad with separate load, readiness check and show steps.
 */
using Xamarin.Forms;

namespace SharedCode.Views
{
    public interface IAdInterstitial
    {
        void LoadAd();
        bool IsReady();
        void ShowAd();
    }
}
