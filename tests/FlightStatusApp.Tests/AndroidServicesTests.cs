using System;
using System.Linq;
using System.Threading;
using StatusBarVisibility = Android.Views.StatusBarVisibility;
using WindowManagerFlags = Android.Views.WindowManagerFlags;
using SharedCode.Model.SQLite;
using SharedCode.Model.StatusBar.Droid;
using SharedCode.Utilities.DeploymentInfo;
using SharedCode.Utilities.RateApp;
using SharedCode.Views;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace FlightStatusApp.Tests
{
    /// <summary>
    /// Xunit runs the tests of one collection one at a time, so these tests never race each other
    /// over the single phone and app.
    /// </summary>
    [Collection("app")]
    public class AndroidServicesTests
    {
        /// <summary>
        /// WaitUntil predicates call this again and again, so each read of the banner's position
        /// goes through the phone's loop.
        /// </summary>
        static double BannerY()
        {
            return Phone.Loop.Invoke(() => Phone.CurrentPage.FindByName<AdBanner>("adBanner").Y);
        }

        [Fact]
        public void TheBannerSlidesInWithAnAdAndOutWhenNoneComes()
        {
            // FindByName gives null until the page holds the nav bar, so the height is read only
            // after this wait.
            TheApp.WaitUntil(() => Phone.CurrentPage.FindByName<View>("navBar") != null);
            double underNavBar = Phone.Loop.Invoke(() => Phone.CurrentPage.FindByName<View>("navBar").Height);
            // A banner that is fully in has its top at the nav bar's bottom, so its Y equals the
            // nav bar's height.
            TheApp.WaitUntil(() => BannerY() == underNavBar, 30, "the banner");
            // The main stack must start at least 50 below the nav bar, which leaves room for the
            // banner between them.
            Assert.True(Phone.Loop.Invoke(() => Phone.CurrentPage.FindByName<View>("mainStack").Y) >= underNavBar + 50);
            try
            {
                Phone.AdsAvailable = false;
                // Each change of AdsAvailable is followed by ResetDatabase, and the next wait
                // expects the banner to move in response.
                FlightResourcesDbMan.SharedInstance.ResetDatabase();
                TheApp.WaitUntil(() => BannerY() < underNavBar, 30, "the banner to leave");

                Phone.AdsAvailable = true;
                FlightResourcesDbMan.SharedInstance.ResetDatabase();
                TheApp.WaitUntil(() => BannerY() == underNavBar, 30, "the banner to return");
            }
            finally
            {
                Phone.AdsAvailable = true;
            }
        }

        [Fact]
        public void InterstitialsArePacedStoppedBySleepAndRetriedAfterFailedLoads()
        {
            const string adUnit = "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";
            InterstitialAdMan.SharedInstance.StartInterstitialAds(adUnit, false);
            TheApp.WaitUntil(() => Phone.InterstitialLoads > 0);
            int shown = Phone.InterstitialsShown;
            // Each IncrementAdCounter(2.5) call is expected to be enough on its own to bring up an
            // interstitial.
            InterstitialAdMan.SharedInstance.IncrementAdCounter(2.5);
            TheApp.WaitUntil(() => Phone.InterstitialsShown > shown, 30, "an interstitial");
            shown = Phone.InterstitialsShown;

            InterstitialAdMan.SharedInstance.IncrementAdCounter(2.5);
            Phone.Leave();
            // The app sleeps for 21 seconds here, and no interstitial may be shown while it is
            // away, even though the counter was raised just before it left.
            Thread.Sleep(21000);
            Phone.Return();
            Assert.Equal(shown, Phone.InterstitialsShown);

            var resumed = DateTime.UtcNow;
            InterstitialAdMan.SharedInstance.StartInterstitialAds(adUnit, false);
            InterstitialAdMan.SharedInstance.IncrementAdCounter(2.5);
            TheApp.WaitUntil(() => Phone.InterstitialsShown > shown, 30, "the next interstitial");
            // After the restart, the next interstitial must come no sooner than 19 seconds, which
            // is the ad-free period.
            Assert.True((DateTime.UtcNow - resumed).TotalSeconds >= 19, "an interstitial within the ad-free period");

            try
            {
                Phone.AdsAvailable = false;
                int loads = Phone.InterstitialLoads;
                Phone.Leave();
                Phone.Return();
                InterstitialAdMan.SharedInstance.StartInterstitialAds(adUnit, false);
                // With ads unavailable, the load after the restart fails, so two more loads mean
                // the app tried again on its own.
                TheApp.WaitUntil(() => Phone.InterstitialLoads >= loads + 2, 30, "a reload after the failed load");
            }
            finally
            {
                Phone.AdsAvailable = true;
            }
        }

        [Fact]
        public void TheRatePromptComesOnceEnoughUseAddsUpAndRateOpensTheStorePage()
        {
            RateApp.SharedInstance.IncrementRating(10);
            TheApp.WaitUntil(() => User.SeesDialog("Rate Flight Status"), 20, "the rate prompt");
            Assert.Contains("If you enjoy using Flight Status please take a moment to rate it.", Phone.VisibleText());
            User.Press("Rate Flight Status");

            Assert.False(User.SeesDialog("Rate Flight Status"));
            Assert.Contains(Phone.StartedIntents, i => i.Action == Android.Content.Intent.ActionView && i.Data.ToString() == "market://details?id=com.example.flightstatus");

            // After Rate is pressed, even a larger increment followed by 11 seconds of waiting
            // must not bring the prompt back.
            RateApp.SharedInstance.IncrementRating(20);
            Thread.Sleep(11000);
            Assert.False(User.SeesDialog("Rate Flight Status"));
        }

        [Fact]
        public void EachAlertButtonClosesTheDialogAndRunsOnlyItsHandlerOnTheMainThread()
        {
            string ran = null;
            // Each handler records its button and whether it ran on the main thread, so "noTrue"
            // means that only No's handler ran, and on that thread.
            Phone.Loop.Invoke(() => SharedCode.Views.Alert.Alert.DisplayYesNo("Question", "Go on?", "Yes", () => ran = "yes" + Phone.Loop.IsMainThread, "No", () => ran = "no" + Phone.Loop.IsMainThread));
            Assert.True(User.SeesDialog("Question"));
            User.Press("No");
            TheApp.WaitUntil(() => ran != null);
            Assert.Equal("noTrue", ran);
            Assert.False(User.SeesDialog("Question"));

            ran = null;
            // An empty button text is expected to show as an "Ok" button.
            Phone.Loop.Invoke(() => SharedCode.Views.Alert.Alert.DisplayAlert("Notice", "Done.", "", () => ran = "ok"));
            User.Press("Ok");
            TheApp.WaitUntil(() => ran != null);
            Assert.Equal("ok", ran);
        }

        [Fact]
        public void TheStatusBarTakesItsColourAndIconsForTheColoursBrightness()
        {
            var window = Phone.Activity.Window;
            var statusBar = new StatusBar_Android();
            statusBar.SetBackgroundColour(Color.White);
            Assert.Equal(WindowManagerFlags.DrawsSystemBarBackgrounds, window.Flags & (WindowManagerFlags.DrawsSystemBarBackgrounds | WindowManagerFlags.TranslucentStatus));
            Assert.Equal(new Android.Graphics.Color(255, 255, 255, 255), window.StatusBarColor);
            // White is light, so the flag value 8192 is set to get dark icons; the navy below
            // clears it, and MakeIconsDark sets it again.
            Assert.Equal((StatusBarVisibility)8192, window.DecorView.SystemUiVisibility);

            statusBar.SetBackgroundColour(Color.FromRgb(0, 0, 128));
            Assert.Equal((StatusBarVisibility)0, window.DecorView.SystemUiVisibility);
            statusBar.MakeIconsDark();
            Assert.Equal((StatusBarVisibility)8192, window.DecorView.SystemUiVisibility);
        }

        [Fact]
        public void ALineSpacingLabelGetsItsLineSpacing()
        {
            var label = new LineSpacingLabel { Text = "Two\nlines", LineHeight = 1.5 };
            Phone.Loop.Invoke(() => Phone.CurrentPage.Navigation.PushAsync(new ContentPage { Content = label }));
            try
            {
                TheApp.WaitUntil(() => Xamarin.Forms.Platform.Android.HeadlessPlatform.GetRenderer(label) != null);
                var textView = (Android.Widget.TextView)Xamarin.Forms.Platform.Android.HeadlessPlatform.GetRenderer(label).NativeView;
                // The native TextView's multiplier must equal the label's LineHeight of 1.5.
                Assert.Equal(1.5f, textView.LineSpacingMultiplier);
            }
            finally
            {
                // Popping the page in finally puts the navigation stack back as it was for the
                // next tests.
                Phone.Loop.Invoke(() => Phone.CurrentPage.Navigation.PopAsync());
            }
        }

        [Fact]
        public void TheDeploymentInfoComesFromTheManifestAndStrings()
        {
            // The service is fetched through the phone's loop, and its two names must match the
            // app's display name and package name.
            var info = Phone.Loop.Invoke(() => DependencyService.Get<IDeploymentInfo>());
            Assert.Equal("Flight Status", info.DisplayName);
            Assert.Equal("com.example.flightstatus", info.PackageName);
        }
    }
}
