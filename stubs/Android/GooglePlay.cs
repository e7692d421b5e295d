// Stand-in for the parts of Google Play services (Mobile Ads, availability check) that the Android
// head calls. Ads are not rebuilt: a load reports a blank ad, or a failure while
// StandIn.Phone.AdsAvailable is false, a second later on the main loop, never from inside LoadAd.
using System;
using StandIn;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Google Play services are there.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Android.Content.Context context)
        {
            return ConnectionResult.Success;
        }
    }
}

namespace Android.Gms.Ads
{
    public class AdSize
    {
        AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        public static AdSize Banner { get; } = new AdSize(320, 50);
        public static AdSize LargeBanner { get; } = new AdSize(320, 100);
        public static AdSize MediumRectangle { get; } = new AdSize(300, 250);
        public static AdSize FullBanner { get; } = new AdSize(468, 60);
        public static AdSize Leaderboard { get; } = new AdSize(728, 90);
        public static AdSize SmartBanner { get; } = new AdSize(-1, -2);
        public static AdSize Fluid { get; } = new AdSize(-3, -4);
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public abstract class AdListener
    {
        public virtual void OnAdClosed() { }
        public virtual void OnAdFailedToLoad(int errorCode) { }
        public virtual void OnAdLeftApplication() { }
        public virtual void OnAdLoaded() { }
        public virtual void OnAdOpened() { }
    }

    static class AdService
    {
        public const int ErrorCodeNoFill = 3;

        /// <summary>
        /// Reports the load's outcome to whichever listener is set, on the main loop, after the
        /// second a request to the ad service takes.
        /// </summary>
        public static void Load(Func<AdListener> listener, Action loaded)
        {
            Phone.Loop.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (Phone.AdsAvailable)
                {
                    loaded();
                    listener()?.OnAdLoaded();
                }
                else
                {
                    listener()?.OnAdFailedToLoad(ErrorCodeNoFill);
                }
                return false;
            });
        }
    }

    public class AdView : Android.Views.View
    {
        public AdView(Android.Content.Context context) : base(context)
        {
        }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public int LoadCount { get; private set; }

        public void LoadAd(AdRequest request)
        {
            LoadCount++;
            AdService.Load(() => AdListener, () => { });
        }
    }

    public class InterstitialAd
    {
        public InterstitialAd(Android.Content.Context context)
        {
        }

        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request)
        {
            IsLoaded = false;
            Phone.InterstitialLoads++;
            AdService.Load(() => AdListener, () => IsLoaded = true);
        }

        /// <summary>
        /// Shows the loaded ad full screen; the user closes it straight away.
        /// </summary>
        public void Show()
        {
            if (!IsLoaded)
            {
                return;
            }
            IsLoaded = false;
            Phone.InterstitialsShown++;
            AdListener?.OnAdOpened();
            Phone.Loop.Post(() => AdListener?.OnAdClosed());
        }
    }
}
