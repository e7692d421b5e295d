/*
 * Supplies the Android side of the shared banner and interstitial ad views using Google Mobile
 * Ads. The banner renderer builds one AdView when it first gets an element, maps the element's
 * Size to an AdSize, and stores itself on the element so shared code can call RefreshAd. Two
 * listener classes turn AdListener callbacks into calls on the shared banner or the
 * InterstitialAdMan singleton. The interstitial class starts loading as soon as it is constructed
 * and keeps its own ready flag, which is set from its listener.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using SharedCode.Views;
using Android.Gms.Ads;
using SharedCode.ViewRenderers.Droid;

[assembly: ExportRenderer(typeof(AdBanner), typeof(AdBanner_Droid))]
[assembly: Xamarin.Forms.Dependency(typeof(AdInterstitial_Droid))]
namespace SharedCode.ViewRenderers.Droid
{
    /*
     * Banner Size

Standard Banner _ 320 x50	320x50	
Full Banner _	468x60
Large Banner _ 320x100
Medium Rectangle _	300x250
Leaderboard _	728x90
Smart Banner  _	Width: Screen width. Height: 32dp, 50dp, or 90dp depending on the screen height.
*/
    public class AdBanner_Droid : ViewRenderer, SharedCode.Views.IAdBanner
    {
        /// <summary>
        /// Loads only when a native AdView exists and carries a non-blank ad unit ID; otherwise the
        /// call does nothing.
        /// </summary>
        public void RefreshAd()
        {
            if (this.Control != null)
            {
                var adView = (Android.Gms.Ads.AdView)this.Control;

                if (!string.IsNullOrWhiteSpace(adView.AdUnitId))
                {
                    var adRequestBuilder = new AdRequest.Builder();

                    adView.LoadAd(adRequestBuilder.Build());
                }
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            // The AdView is built only on first attachment; if the element changes later, the
            // existing control keeps its original size and ad unit.
            if (e.OldElement == null)
            {
                var adView = new AdView(this.Context);
                switch ((this.Element as AdBanner).Size)
                {
                    // Standardbanner maps to the standard 320x50 banner. Unlisted sizes fall to Fluid.
                    case AdBanner.Sizes.Standardbanner:
                        adView.AdSize = AdSize.Banner;
                        break;
                    case AdBanner.Sizes.LargeBanner:
                        adView.AdSize = AdSize.LargeBanner;
                        break;
                    case AdBanner.Sizes.MediumRectangle:
                        adView.AdSize = AdSize.MediumRectangle;
                        break;
                    case AdBanner.Sizes.FullBanner:
                        adView.AdSize = AdSize.FullBanner;
                        break;
                    case AdBanner.Sizes.Leaderboard:
                        adView.AdSize = AdSize.Leaderboard;
                        break;
                    case AdBanner.Sizes.SmartBannerPortrait:
                        adView.AdSize = AdSize.SmartBanner;
                        break;
                    default:
                        adView.AdSize = AdSize.Fluid;
                        break;
                }
                (this.Element as AdBanner).Renderer = this;

                // With a blank ad unit ID no listener is attached and RefreshAd skips the load, so
                // the banner stays empty.
                if (!string.IsNullOrWhiteSpace((this.Element as AdBanner).AdUnitId))
                {
                    adView.AdUnitId = (this.Element as AdBanner).AdUnitId;
                    // The renderer is passed as the sender that every forwarded banner event will
                    // carry.
                    adView.AdListener = new BannerAdListener(this.Element as SharedCode.Views.AdBanner, this);
                }
                // This must come before RefreshAd, which reads the AdView back from Control.
                SetNativeControl(adView);

                this.RefreshAd();
            }
        }
    }

    public class AdInterstitial_Droid : SharedCode.Views.IAdInterstitial
    {
        /// <summary>
        /// Stays null until LoadAd finds a non-blank ad unit ID.
        /// </summary>
        InterstitialAd interstitialAd;
        /// <summary>
        /// Reset to false at the start of each load and set to true only through
        /// InterstitialDidLoad.
        /// </summary>
        bool isReady;  // bug with ad not receiving event

        /// <summary>
        /// Loading starts on construction, so InterstitialAdMan.SharedInstance must already hold
        /// the ad unit ID when this class is first created.
        /// </summary>
        public AdInterstitial_Droid()
        {
            this.LoadAd();
        }

        /// <summary>
        /// Each call with a valid unit builds a new InterstitialAd that replaces the previous one,
        /// along with its listener.
        /// </summary>
        public void LoadAd()
        {
            var adUnit = SharedCode.Views.InterstitialAdMan.SharedInstance.AdUnitID;

            if (!string.IsNullOrWhiteSpace(adUnit))
            {
                interstitialAd = new Android.Gms.Ads.InterstitialAd(Android.App.Application.Context);
                interstitialAd.AdUnitId = adUnit;

                var adRequestBuilder = new AdRequest.Builder();

                interstitialAd.LoadAd(adRequestBuilder.Build());
                isReady = false;

                interstitialAd.AdListener = new InterstitialAdListener(SharedCode.Views.InterstitialAdMan.SharedInstance, this);
            }
        }

        public void InterstitialDidLoad(object sender, EventArgs e)
        {
            isReady = true;
        }

        /// <summary>
        /// Does not check isReady itself; callers use IsReady to decide when to show the ad.
        /// </summary>
        public void ShowAd()
        {
            interstitialAd.Show();
        }

        public bool IsReady()
        {
            return isReady;
        }
    }

    /// <summary>
    /// Forwards banner callbacks to the shared AdBanner's Fire methods with the stored sender and
    /// null event args; with a null banner only the base callback runs.
    /// </summary>
    class BannerAdListener : AdListener
    {
        AdBanner banner;
        object sender;

        public BannerAdListener(AdBanner b, object s)
        {
            banner = b;
            sender = s;
        }

        public override void OnAdFailedToLoad(int errorCode)
        {
            if (banner != null)
            {
                banner.FireAdBannerDidFailToReceiveAd(sender, null);
            }
            base.OnAdFailedToLoad(errorCode);
        }

        public override void OnAdClosed()
        {
            if (banner != null)
            {
                banner.FireAdBannerDidDismissScreen(sender, null);
            }
            base.OnAdClosed();
        }

        public override void OnAdLeftApplication()
        {
            if (banner != null)
            {
                banner.FireAdBannerWillLeaveApplication(sender, null);
            }

            base.OnAdLeftApplication();
        }

        public override void OnAdLoaded()
        {
            if (banner != null)
            {
                banner.FireAdBannerDidReceivedAd(sender, null);
            }
            base.OnAdLoaded();
        }

        /// <summary>
        /// Opening an ad is not forwarded to the shared banner.
        /// </summary>
        public override void OnAdOpened()
        {
            base.OnAdOpened();
        }
    }

    /// <summary>
    /// Relays interstitial callbacks to the InterstitialAdMan singleton and to the
    /// AdInterstitial_Droid that owns the ad.
    /// </summary>
    class InterstitialAdListener : AdListener
    {
        SharedCode.Views.InterstitialAdMan _interstitialMan;
        AdInterstitial_Droid _interstitialAd;

        public InterstitialAdListener(SharedCode.Views.InterstitialAdMan interstitialMan, AdInterstitial_Droid interstitialAd)
        {
            _interstitialMan = interstitialMan;
            _interstitialAd = interstitialAd;
        }

        public override void OnAdClosed()
        {
            if (_interstitialMan != null)
            {
                _interstitialMan.InterstitialDidDismissScreen(_interstitialAd, null);
            }
            base.OnAdClosed();
        }

        /// <summary>
        /// After a failed load isReady stays false until a later LoadAd succeeds.
        /// </summary>
        public override void OnAdFailedToLoad(int errorCode)
        {
            base.OnAdFailedToLoad(errorCode);
            if (_interstitialMan != null)
            {
                _interstitialMan.InterstitialDidFailToLoad(_interstitialAd, null);
            }
        }

        /// <summary>
        /// The manager is notified first, so IsReady on this ad still returns false while the
        /// manager's handler runs.
        /// </summary>
        public override void OnAdLoaded()
        {
            base.OnAdLoaded();
            if (_interstitialMan != null)
            {
                _interstitialMan.InterstitialDidLoad(_interstitialAd, null);
            }
            if (_interstitialAd != null)
            {
                _interstitialAd.InterstitialDidLoad(null, null);
            }
        }
    }
}
