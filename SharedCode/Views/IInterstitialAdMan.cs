/*
 * Contract that answers whether an interstitial ad may be shown.
 */
namespace SharedCode.Views
{
    public interface IInterstitialAdMan
    {
        bool CanShowInterstitialAd();
    }   
}
