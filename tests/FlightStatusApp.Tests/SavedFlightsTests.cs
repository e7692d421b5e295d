/*
 * Covers the saved-flights side of the app: saving a searched flight and merging newer statuses
 * into it. It also keeps the flight's card and details in step with a server whose clock the tests
 * move, deletes it, and checks its storage across sleeps, restarts and damaged files. The static
 * helpers are shared with other test classes. SaveFlight runs a whole search through SearchTests,
 * and Row finds a card by flight ID and scrolls to it. FlightFromServer builds a Flight from the
 * server's own status answer through the app's processor. Tests that move the server clock reset
 * it in finally, because the server is shared by the whole collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using SharedCode.FlightContentViews;
using SharedCode.Model.FlightClasses;
using SharedCode.Model.Mfapi;
using SharedCode.Model.UserData;
using SharedCode.Views;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace FlightStatusApp.Tests
{
    [Collection("app")]
    public class SavedFlightsTests
    {
        /// <summary>
        /// One static client for every call to the test server's own endpoints.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();

        internal static void SaveFlight(string flightNumber, DateTime date)
        {
            SearchTests.SearchFlightNumber(flightNumber);
            SearchTests.PickDate(date);
            SearchTests.Search();
            FlightSelectView result = null;
            // Assigns inside the predicate, so the first shown result is captured as soon as it
            // appears.
            TheApp.WaitUntil(() => (result = Phone.ShownElements().OfType<FlightSelectView>().FirstOrDefault()) != null, 30, "the results");
            User.Tap(result);
            User.Tap("Track flights");
            // The search view closing is taken as the flight having been saved.
            TheApp.WaitUntil(() => !User.Sees("Search for Flight"));
        }

        /// <summary>
        /// The flight's row on the start page, scrolled into view.
        /// </summary>
        internal static FlightSummaryView Row(string flightId)
        {
            FlightSummaryView row = null;
            // Looks the card up by MfapiFlightID in the start page's flightList; a card's Flight
            // can be null, hence the ?.
            TheApp.WaitUntil(() => (row = Phone.CurrentPage.FindByName<StackLayout>("flightList").Children.OfType<FlightSummaryView>().FirstOrDefault(v => v.Flight?.MfapiFlightID == flightId)) != null, 30, flightId);
            // Scrolls without animation, so the visibility wait below is not held up by it.
            Phone.Loop.Invoke(() => Phone.CurrentPage.FindByName<ScrollView>("scrollView").ScrollToAsync(row, ScrollToPosition.Start, false));
            TheApp.WaitUntil(() => Phone.ShownElements().Contains(row), 30, flightId);
            return row;
        }

        /// <summary>
        /// Selects the flight's row and opens its details.
        /// </summary>
        internal static void OpenDetails(string flightId)
        {
            User.Tap(Row(flightId));
            User.Tap(User.Named<FlightStatusView>("ExpandsFrame"));
            TheApp.WaitUntil(() => Phone.ShownElements().OfType<SharedCode.FlightContentViews.DetailedFlightStatus.DetailedFlightStatusView>().Any());
        }

        static void SetServerClock(DateTimeOffset serverNow)
        {
            // Whole seconds between the wanted server time and now: a target an hour ahead gives
            // offset=3600, and any fraction is truncated.
            long offset = (long)(serverNow - DateTimeOffset.UtcNow).TotalSeconds;
            Http.GetStringAsync($"{TheApp.Servers.BaseUrl}/clock?offset={offset}").Wait();
        }

        static int StatusRequests(string flightId)
        {
            return TheApp.Servers.Requests.Count(r => r.Contains("/flight/status/" + flightId + "?"));
        }

        static MFFlight StatusFromServer(string airline, string number, DateTime date)
        {
            // Asks the status URL with the date's year, month and day unpadded, and expects
            // exactly one status in the answer.
            string json = Http.GetStringAsync($"{TheApp.Servers.BaseUrl}/mfapi/MFTracker/v1/FlightStatusDroid/flight/status/{airline}/{number}/dep/{date.Year}/{date.Month}/{date.Day}?language=en").Result;
            return JsonConvert.DeserializeObject<MFStatusResponseRoot>(json).flightStatuses.Single();
        }

        /// <summary>
        /// A flight as the status API gives it, through the app's own processing.
        /// </summary>
        internal static Flight FlightFromServer(string airline, string number, DateTime date)
        {
            return new MFapiResponseProcessor().CreateNewFlightWithStatus(StatusFromServer(airline, number, date));
        }

        static DateTimeOffset Departure(DateTime date)
        {
            // 11:40 on that date with London's offset for that day, so +01:00 in summer time and
            // +00:00 otherwise.
            return new DateTimeOffset(date.AddHours(11).AddMinutes(40), TimeZoneInfo.FindSystemTimeZoneById("Europe/London").GetUtcOffset(date));
        }

        [Fact]
        public void OnlyANewerStatusMergesIntoAFlight()
        {
            DateTime date = DateTime.UtcNow.Date.AddDays(-2);
            try
            {
                // An hour before departure the server's status is Scheduled; an hour after, it is
                // Active with gate B42, as asserted below.
                SetServerClock(Departure(date).AddHours(-1));
                var flight = FlightFromServer("BAW", "117", date);
                SetServerClock(Departure(date).AddHours(1));
                var newer = StatusFromServer("BAW", "117", date);
                // A copy of the newer status made through JSON, then given the flight's own update
                // time, so it differs only in not being newer.
                var asOld = JsonConvert.DeserializeObject<MFFlight>(JsonConvert.SerializeObject(newer));
                // Seconds since the Unix epoch of the flight's stored update time; Value throws if
                // the flight has none.
                asOld.lastStatusUpdate = (long)(flight.LastStatusUpdateUTC.Value - DateTime.UnixEpoch).TotalSeconds;

                var processor = new MFapiResponseProcessor();
                // An equal timestamp is not newer: nothing merges, false comes back and the status
                // stays Scheduled.
                Assert.False(processor.UpdateFlightWithNewStatus(flight, asOld));
                Assert.Equal(FlightStatus.Scheduled, flight.LatestStatus);
                // The newer status merges and returns true.
                Assert.True(processor.UpdateFlightWithNewStatus(flight, newer));
                Assert.Equal(FlightStatus.Active, flight.LatestStatus);
                Assert.Equal("B42", flight.DepartureGate);
            }
            finally
            {
                SetServerClock(DateTimeOffset.UtcNow);
            }
        }

        [Fact]
        public void TheSelectedFlightsCardAndDetailsFollowItsStatusWhileTheAppRuns()
        {
            DateTime date = DateTime.UtcNow.Date.AddDays(-2);
            var departure = Departure(date);
            // The saved ID is the ICAO airline code plus the number, a dash and the date as
            // yyyyMMdd, although the search was for BA117.
            string flightId = "BAW117-" + date.ToString("yyyyMMdd");
            try
            {
                SetServerClock(departure.AddHours(-1));
                SaveFlight("BA117", date);
                User.Tap(Row(flightId));
                User.WaitToSee("Scheduled");
                User.Tap(User.Named<FlightStatusView>("ExpandsFrame"));
                TheApp.WaitUntil(() => Phone.ShownElements().OfType<SharedCode.FlightContentViews.DetailedFlightStatus.DetailedFlightStatusView>().Any());
                User.WaitToSee("Gate departure");

                // While the app is in the background, no status request is made for 4 seconds,
                // though the server's status has changed.
                Phone.Leave();
                SetServerClock(departure.AddHours(1));
                int asked = StatusRequests(flightId);
                Thread.Sleep(4000);
                Assert.Equal(asked, StatusRequests(flightId));

                Phone.Return();
                // After returning, the open details show the new status within 15 seconds.
                User.WaitToSee("En route", 15);
                User.WaitToSee("Actual");
                User.Tap("Close");
                TheApp.WaitUntil(() => !Phone.ShownElements().OfType<SharedCode.FlightContentViews.DetailedFlightStatus.DetailedFlightStatusView>().Any());

                // Twelve hours after departure the server reports the flight arrived, and tapping
                // the card again shows it.
                SetServerClock(departure.AddHours(12));
                User.Tap(Row(flightId));
                User.WaitToSee("Arrived", 15);
            }
            finally
            {
                SetServerClock(DateTimeOffset.UtcNow);
            }
        }

        [Fact]
        public void AFlightIsDeletedOnTheSecondTapOfItsCallOutInDeletionMode()
        {
            DateTime date = DateTime.UtcNow.Date.AddDays(1);
            string flightId = "DLH400-" + date.ToString("yyyyMMdd");
            SaveFlight("LH400", date);
            var row = Row(flightId);

            // The third child of the nav bar's grid is tapped to enter deletion mode, and again at
            // the end to leave it.
            var bin = Phone.Loop.Invoke(() => ((Grid)((NavBar)Phone.CurrentPage.FindByName("navBar")).Content).Children[2]);
            User.Tap(bin);
            var callOut = Phone.Loop.Invoke(() => row.FindByName<View>("CallOutLayout"));
            User.Tap(callOut);
            // The first tap must not delete: after 600 ms the row is still shown.
            Thread.Sleep(600);
            Assert.Contains(row, Phone.Loop.Invoke(() => Phone.ShownElements().ToList()));
            User.Tap(callOut);

            TheApp.WaitUntil(() => !Phone.ShownElements().Contains(row));
            // Gone from storage as well as from the screen.
            Assert.DoesNotContain(LocalDataStorage.SharedInstance.AllFlightsAsync().Result, f => f.MfapiFlightID == flightId);
            User.Tap(bin);
        }

        [Fact]
        public void AfterSleepAndARestartTheFlightsAreBackButThoseOverTwoWeeksOldArePurged()
        {
            DateTime today = DateTime.UtcNow.Date;
            var old = FlightFromServer("DLH", "903", today.AddDays(-7));
            // The departure date is moved 15 days back, over two weeks, while the status itself
            // came from 7 days back.
            old.DepartureDateUTC = today.AddDays(-15);
            var recent = FlightFromServer("KLM", "1001", today);
            // Stored in the running app, which is then sent to the background before a second host
            // starts on the same home.
            LocalDataStorage.SharedInstance.AddFlights(new List<Flight> { old, recent });
            Phone.Leave();
            try
            {
                using (var host = new Host(Environment.GetEnvironmentVariable("HOME")))
                {
                    // Cards show the number before a closing parenthesis, so "1001)" matches the
                    // recent flight's card and "903)" the old one's.
                    host.WaitFor("1001)");
                    Assert.DoesNotContain("903)", host.Output);
                }
                // The purge also rewrites flights.json, not only the screen.
                string saved = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "localStorageData", "flights.json"));
                Assert.Contains(recent.MfapiFlightID, saved);
                Assert.DoesNotContain(old.MfapiFlightID, saved);
            }
            finally
            {
                // Brings the app back even when an assertion failed, so later tests find it in the
                // foreground.
                Phone.Return();
            }
        }

        [Fact]
        public void TheCardShowsTheFlightInProgressOrNextAfterAStart()
        {
            DateTime today = DateTime.UtcNow.Date;
            var flights = new List<Flight>
            {
                FlightFromServer("DLH", "400", today.AddDays(-3)),
                FlightFromServer("KLM", "1001", today.AddDays(1)),
                FlightFromServer("UAE", "1", today.AddDays(5))
            };
            // A flight whose arrival is not known yet, and a card whose status is an hour old.
            flights[0].ArrivalDateUTC = null;
            flights[1].LastStatusUpdateUTC = DateTime.UtcNow.AddHours(-1);
            string home = TheApp.NewHome();
            using (var host = new Host(home))
            {
                // A first start on the fresh home fills the database before the flights are
                // written, so the next start does not update it again.
                host.WaitUntil(() => host.Screen.Contains("Track new flight") && !host.Screen.Contains("Updating database!"), "the database");
            }
            // Written while no host runs, straight into the home's local share folder.
            File.WriteAllText(Path.Combine(home, ".local", "share", "localStorageData", "flights.json"), JsonConvert.SerializeObject(flights));
            // A trips file and a logo index cut short, as by a crash while they were written.
            File.WriteAllText(Path.Combine(home, ".local", "share", "localStorageData", "trips.json"), "[{\"UUID\":");
            Directory.CreateDirectory(Path.Combine(home, ".local", "share", "airlineLogosPNG"));
            File.WriteAllText(Path.Combine(home, ".local", "share", "airlineLogosPNG", "airlineLogos.json"), "{\"KLM.png\":");
            // The card's status is asked for at once, of a server whose answer is not JSON: a
            // failed answer, after which the app goes on.
            using (var statusServer = new NotJsonServer())
            using (var host = new Host(home, statusServer: statusServer.BaseUrl))
            {
                // The card shows KL 1001; the flight three days back with no arrival and the one
                // five days ahead are not shown.
                host.WaitFor("(KL 1001)");
                Assert.DoesNotContain("(LH 400)", host.Output);
                Assert.DoesNotContain("(EK 1)", host.Output);
                // The status an hour old is asked for, here of a server that answers with
                // something other than JSON.
                host.WaitUntil(() => statusServer.Requests.Any(r => r.Contains("/flight/status/" + flights[1].MfapiFlightID + "?")), "the card's status request");
                Thread.Sleep(1000);
                // After the failed answer and the damaged files, the host keeps running and writes
                // nothing to its error output.
                Assert.False(host.HasExited);
                Assert.Equal("", host.Errors);
            }
        }

        [Fact]
        public void TripsAreKeptForTheirCaller()
        {
            var trip = Trip.NewTrip();
            LocalDataStorage.SharedInstance.AddTrip(trip);
            // Adding is checked in trips.json by waiting for the trip's UUID to appear in the
            // file.
            TheApp.WaitUntil(() => File.ReadAllText(TripsFile()).Contains(trip.UUID));
            Assert.Contains(LocalDataStorage.SharedInstance.AllTripsAsync().Result, t => t.UUID == trip.UUID);

            // Deleting removes the trip from both the file and the list.
            LocalDataStorage.SharedInstance.DeleteTrip(trip);
            TheApp.WaitUntil(() => !File.ReadAllText(TripsFile()).Contains(trip.UUID));
            Assert.DoesNotContain(LocalDataStorage.SharedInstance.AllTripsAsync().Result, t => t.UUID == trip.UUID);
        }

        static string TripsFile()
        {
            // The same localStorageData folder that holds flights.json, under the running app's
            // local application data.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "localStorageData", "trips.json");
        }
    }
}
