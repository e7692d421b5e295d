/*
 * Tests the app's settings: which language it picks from the device's LANG, how a locale maps to a
 * .NET culture, how a new skin reaches views, and how the chosen time zone and 24-hour clock
 * appear in flight views and are kept. Some tests start a separate Host process with a fresh home
 * and read what it prints. Others change shared singletons on the main loop through
 * Phone.Loop.Invoke and put them back in finally blocks, because every test in the "app"
 * collection shares one running app.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NodaTime;
using SharedCode.FlightContentViews;
using SharedCode.Utilities;
using SharedCode.ViewModels.IValueConverters;
using SharedCode.Views.AppSkin;
using SharedCode.Views.FlightSearch;
using StandIn;
using UsingResxLocalization.Android;
using Xamarin.Forms;
using Xunit;

namespace FlightStatusApp.Tests
{
    [Collection("app")]
    public class SettingsTests
    {
        [Theory]
        [InlineData("fr_FR.UTF-8", "Veuillez appuyer sur le bouton ci-dessous pour rechercher un nouveau vol.", "Suivre un vol", "fr")]
        [InlineData("ja_JP.UTF-8", "新しいフライトを検索するには、下のボタンをタップしてください。", "飛行を追跡", "ja")]
        [InlineData("sv_SE.UTF-8", "Please tap the button below to search for a new flight.", "Track new flight", "en")]
        public void TheAppSpeaksTheDevicesLanguageOrEnglish(string lang, string message, string button, string databaseLanguage)
        {
            // The servers' request log grows across the whole collection, so this offset lets the
            // checks below look only at this host's requests.
            int asked = TheApp.Servers.Requests.Length;
            using (var host = new Host(TheApp.NewHome(), lang))
            {
                host.WaitFor(message);
                host.WaitFor(button);
                // The test waits for three update requests before disposing the host, so the check
                // after the using block sees all of them.
                host.WaitUntil(() => TheApp.Servers.Requests.Skip(asked).Count(r => r.Contains("/update/0?")) == 3, "the tables' updates");
            }
            // The database language can differ from the screen language. With sv_SE the app falls
            // back to English and asks for "en", so each update must end with "&language=en".
            Assert.All(TheApp.Servers.Requests.Skip(asked).Where(r => r.Contains("/update/0?")), r => Assert.EndsWith("&language=" + databaseLanguage, r));
        }

        [Theory]
        [InlineData("de_DE.UTF-8", "de-DE")]
        [InlineData("in_ID.UTF-8", "id-ID")]
        [InlineData("ms_MY.UTF-8", "ms")]
        [InlineData("gsw_CH.UTF-8", "de-CH")]
        public void TheDevicesLocaleBecomesADotnetCulture(string lang, string culture)
        {
            // LANG belongs to the whole process and the other tests read it, so its earlier value
            // is restored even when the assertion fails.
            string before = Environment.GetEnvironmentVariable("LANG");
            try
            {
                Environment.SetEnvironmentVariable("LANG", lang);
                // The mapping is more than a swap of separators: gsw_CH must give de-CH, in_ID
                // must give id-ID, and ms_MY gives the neutral "ms".
                Assert.Equal(culture, new Localise().GetCurrentCultureInfo().Name);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LANG", before);
            }
        }

        [Fact]
        public void ANewSkinReachesEveryRegisteredViewButNotOneThatLeft()
        {
            var original = AppSkinMan.SharedInstance.CurrentSkin;
            var leaver = Phone.Loop.Invoke(() => new ModeSelectView());
            // The leaver's span colour is read before the skin changes, so the last assertion can
            // show that the colour stayed the same.
            Color leaverColour = Phone.Loop.Invoke(() => ((Span)leaver.FindByName("numberBulletSpan")).ForegroundColor);
            try
            {
                Phone.Loop.Invoke(() =>
                {
                    // The view is unregistered before the new skin is set, so it must not get the
                    // change, while views still registered on the current page should.
                    AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(leaver);
                    AppSkinMan.SharedInstance.CurrentSkin = new DefaultAppSkin { BackGroundColour = Color.Black, NavBarBackground = Color.DarkRed, PrimaryForegroundColour = Color.Orange };
                });
                Phone.Loop.Invoke(() =>
                {
                    Assert.Equal(Color.Black, Phone.CurrentPage.FindByName<View>("mainAbsLayout").BackgroundColor);
                    Assert.Equal(Color.DarkRed, Phone.CurrentPage.FindByName<View>("navBar").BackgroundColor);
                    Assert.Equal(leaverColour, ((Span)leaver.FindByName("numberBulletSpan")).ForegroundColor);
                });
            }
            finally
            {
                // The original skin is put back so later tests see the colours they expect.
                Phone.Loop.Invoke(() => AppSkinMan.SharedInstance.CurrentSkin = original);
            }
        }

        [Fact]
        public void TheFlightViewsShowTimesInTheChosenZoneAndClockWhichAreKept()
        {
            // Four days ahead of today in UTC. The flight ID used below is built from this same
            // date.
            DateTime date = DateTime.UtcNow.Date.AddDays(4);
            SavedFlightsTests.SaveFlight("BA117", date);
            try
            {
                Phone.Loop.Invoke(() =>
                {
                    AppTimeZoneManager.SharedInstance.CurrentTimeZone = DateTimeZoneProviders.Tzdb["Asia/Tokyo"];
                    AppDateTimeFormatManager.SharedInstance.Is24HourClock = true;
                });
                // Setting the zone and clock is enough for the saved flight's row to redraw, with
                // no reload needed.
                TheApp.WaitUntil(() => Phone.VisibleText().Contains("20:40"), 30, "the departure in Tokyo's time");

                // The details opened now show the gate times and the airport's clock on the
                // 24-hour clock too.
                SavedFlightsTests.OpenDetails("BAW117-" + date.ToString("yyyyMMdd"));
                User.WaitToSee("20:40, " + date.ToString("dd-MM-yy"));
                // The airport clock is the only line on screen that shows seconds, so it is
                // matched as hh:mm:ss.
                TheApp.WaitUntil(() => Phone.VisibleText().Split('\n').Any(line => Regex.IsMatch(line.Trim(), @"^\d\d:\d\d:\d\d$")), 30, "the airport's clock");
                User.Tap("Close");

                // Clearing the zone shows each airport's own time again: JFK's arrival.
                Phone.Loop.Invoke(() => AppTimeZoneManager.SharedInstance.CurrentTimeZone = null);
                var row = SavedFlightsTests.Row("BAW117-" + date.ToString("yyyyMMdd"));
                // With no zone chosen, the arrival shows in New York's own time again.
                TheApp.WaitUntil(() => row.FindByName<Label>("arrTimeLabel").Text.StartsWith("14:35, "), 30, "the arrival in New York's time");
                var arrival = (AirportStatusView)User.Named<FlightStatusView>("Destination");
                TheApp.WaitUntil(() => arrival.FindByName<Label>("TimeLabel").Text.StartsWith("14:"), 30, "the card's arrival in New York's time");
                Phone.Loop.Invoke(() => AppTimeZoneManager.SharedInstance.CurrentTimeZone = DateTimeZoneProviders.Tzdb["Asia/Tokyo"]);

                // Leaving and coming back, then reading the properties file, checks that the
                // chosen zone was saved and not just kept in memory.
                Phone.Leave();
                Phone.Return();
                Assert.Contains("Asia/Tokyo", File.ReadAllText(SearchTests.PropertiesFile()));
            }
            finally
            {
                // The defaults are restored: no zone and the 12-hour clock.
                Phone.Loop.Invoke(() =>
                {
                    AppTimeZoneManager.SharedInstance.CurrentTimeZone = null;
                    AppDateTimeFormatManager.SharedInstance.Is24HourClock = false;
                });
            }
        }

        [Fact]
        public void TheConverterUsesTheChosenZoneOrLeavesUtc()
        {
            var utc = new DateTime(2026, 12, 13, 11, 40, 0, DateTimeKind.Utc);
            var converter = new UtcToZonedDateTimeConverter();
            // With no ConversionTimeZone, the UTC value comes back unchanged.
            Assert.Equal(utc, converter.Convert(utc, typeof(string), null, null));
            converter.ConversionTimeZone = DateTimeZoneProviders.Tzdb["Asia/Tokyo"];
            // Tokyo is UTC+9, so 11:40 UTC becomes 20:40.
            Assert.Equal(new DateTime(2026, 12, 13, 20, 40, 0), converter.Convert(utc, typeof(string), null, null));
            // Input that is not a DateTime gives DateTime.MinValue instead of an exception.
            Assert.Equal(DateTime.MinValue, converter.Convert("11:40", typeof(string), null, null));
            // ConvertBack takes a local-kind time and must return the same instant with UTC kind.
            var back = (DateTime)converter.ConvertBack(utc.ToLocalTime(), typeof(DateTime), null, null);
            Assert.Equal(DateTimeKind.Utc, back.Kind);
            Assert.Equal(utc, back);
            // DateTime.MinValue converts to null.
            Assert.Null(converter.Convert(DateTime.MinValue, typeof(string), null, null));
        }

        [Fact]
        public void IanaZonesMapToWindowsZones()
        {
            Assert.Equal("GMT Standard Time", TimeZoneMapper.IanaToWindows("Europe/London").Id);
            Assert.Equal("Tokyo Standard Time", TimeZoneMapper.IanaToWindows("Asia/Tokyo").Id);
            // For these zones the test checks the base offsets (Saratov +4, Nome −9, Atyrau +5)
            // instead of Windows IDs.
            Assert.Equal(TimeSpan.FromHours(4), TimeZoneMapper.IanaToWindows("Europe/Saratov").BaseUtcOffset);
            Assert.Equal(TimeSpan.FromHours(-9), TimeZoneMapper.IanaToWindows("America/Nome").BaseUtcOffset);
            Assert.Equal(TimeSpan.FromHours(5), TimeZoneMapper.IanaToWindows("Asia/Atyrau").BaseUtcOffset);
            // An IANA name that is not known gives null.
            Assert.Null(TimeZoneMapper.IanaToWindows("Mars/Olympus_Mons"));
        }
    }
}
