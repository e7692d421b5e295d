/*
 * Carries an ad banner's size and ad unit ID as a Xamarin.Forms view. Refresh requests go to
 * whatever object has been assigned to Renderer. Banner lifecycle notifications come back in
 * through the Fire methods and are re-raised as public events for page code to handle.
 */
using System;
using Xamarin.Forms;

namespace SharedCode.Views
{
   
    public class AdBanner : View
    {
        public enum Sizes
        {
            Standardbanner,
            LargeBanner,
            MediumRectangle,
            FullBanner,
            Leaderboard,
            SmartBannerPortrait
        };

        /// <summary>
        /// Standardbanner is used when no size is assigned.
        /// </summary>
        public Sizes Size { get; set; } = Sizes.Standardbanner;

        public string AdUnitId { get; set; }

        public IAdBanner Renderer { get; set; }


        public event EventHandler AdBannerDidReceivedAd;
        public event EventHandler AdBannerDidFailToReceiveAd;
        public event EventHandler AdBannerWillPresentScreen;
        public event EventHandler AdBannerWillChangeAdSizeTo;
        public event EventHandler AdBannerWillDismissScreen;
        public event EventHandler AdBannerDidDismissScreen;
        public event EventHandler AdBannerWillLeaveApplication;

        /// <summary>
        /// Does nothing while Renderer is null, so a refresh requested before a renderer is
        /// assigned is dropped rather than queued.
        /// </summary>
        public void RefreshAd()
        {
            if (Renderer != null)
            {
                Renderer.RefreshAd();
            }
        }

        /// <summary>
        /// Each Fire method passes on the sender and args it was given, not this view, and does
        /// nothing when no handler is subscribed. The ?. reads the delegate once, so a handler
        /// removed meanwhile cannot cause a null call.
        /// </summary>
        public void FireAdBannerDidReceivedAd(object sender, EventArgs e)
        {
            AdBannerDidReceivedAd?.Invoke(sender, e);
        }

        public  void FireAdBannerDidFailToReceiveAd(object sender, EventArgs e)
        {
            AdBannerDidFailToReceiveAd?.Invoke(sender, e);
        }

        public void FireAdBannerWillPresentScreen(object sender, EventArgs e)
        {
            AdBannerWillPresentScreen?.Invoke(sender, e);
        }

        public void FireAdBannerWillChangeAdSizeTo(object sender, EventArgs e)
        {
            AdBannerWillChangeAdSizeTo?.Invoke(sender, e);
        }

        public void FireAdBannerWillDismissScreen(object sender, EventArgs e)
        {
            AdBannerWillDismissScreen?.Invoke(sender, e);
        }

        public void FireAdBannerDidDismissScreen(object sender, EventArgs e)
        {
            AdBannerDidDismissScreen?.Invoke(sender, e);
        }

        public void FireAdBannerWillLeaveApplication(object sender, EventArgs e)
        {
            AdBannerWillLeaveApplication?.Invoke(sender, e);
        }
    }
}
