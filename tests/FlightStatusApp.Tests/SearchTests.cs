/*
 * Drives the flight search view as a user would, by flight number, by route and airline, and by
 * date. It also drives the database search page for airports, airlines and aircraft types.
 * SavedFlightsTests also uses OpenSearch, SearchFlightNumber, PickDate and Search, which are
 * called in that order. Search waits for a new server request, so results read after it belong to
 * that search. A closed search view reopens where it was left, so OpenSearch walks it back to its
 * first step. Tests that leave it open close it at the end. The last test checks ranking directly
 * on the shared database.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SharedCode.FlightContentViews;
using SharedCode.Model.SQLite;
using SharedCode.Pages.DbSearch;
using SharedCode.Views;
using SharedCode.Views.FlightSearch;
using StandIn;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xunit;

namespace FlightStatusApp.Tests
{
    [Collection("app")]
    public class SearchTests
    {
        /// <summary>
        /// Placeholder texts by which User.Type finds the entry boxes.
        /// </summary>
        const string FlightNumberPlaceholder = "e.g. AA100, or 100 and select airline";
        const string AirportPlaceholder = "Airport, city, country or code";

        /// <summary>
        /// Opens the search view and goes back to its first step: a closed search view comes
        /// back where it was left.
        /// </summary>
        internal static void OpenSearch()
        {
            User.Tap("Track new flight");
            User.WaitToSee("Search for Flight");
            // At most six rounds, each of which finds the first step, reopens a closed view or
            // taps Back once; WaitForSlides lets a slide finish before the screen is read.
            for (int taps = 0; taps < 6; taps++)
            {
                User.WaitForSlides();
                if (User.Sees("1.   Please select search method:"))
                {
                    break;
                }
                if (!User.Sees("Search for Flight"))
                {
                    User.Tap("Track new flight");
                    User.WaitToSee("Search for Flight");
                }
                else if (User.Sees("Back"))
                {
                    User.Tap("Back");
                }
            }
        }

        internal static void SearchFlightNumber(string flightNumber)
        {
            OpenSearch();
            User.Tap("Flight Number");
            User.Type(FlightNumberPlaceholder, flightNumber, pressReturn: false);
            // Waits for the first two characters in parentheses, such as (BA) for BA117; Substring
            // throws on a number shorter than two characters.
            User.WaitToSee("(" + flightNumber.Substring(0, 2) + ")");
            User.Tap("Next");
        }

        /// <summary>
        /// Starts the search and waits until it is asked of the server: from then on, the results
        /// on screen are this search's.
        /// </summary>
        internal static void Search()
        {
            // Request count before the tap; any request after it counts as this search.
            int asked = TheApp.Servers.Requests.Length;
            User.Tap("Flight search");
            TheApp.WaitUntil(() => TheApp.Servers.Requests.Length > asked, 30, "the search");
        }

        /// <summary>
        /// Picks date on the date step's calendar.
        /// </summary>
        internal static void PickDate(DateTime date)
        {
            User.Tap("Departure date");
            var calendar = Phone.Loop.Invoke(() => Phone.ShownElements().OfType<SfCalendar>().Single());
            // Sets the calendar's date directly on the loop instead of tapping its cells.
            Phone.Loop.Invoke(() => calendar.SelectedDate = date);
            User.Tap("OK");
        }

        /// <summary>
        /// Picks an airport on the search page that the route's airport box opens.
        /// </summary>
        static void PickAirport(string box, string search, string row)
        {
            User.Tap(User.Named<RouteSelectView>(box));
            // Waiting for the DbSearchPage keeps the typing from going to the search view.
            TheApp.WaitUntil(() => Phone.CurrentPage is DbSearchPage);
            DismissFavouritesHint();
            User.Type(AirportPlaceholder, search);
            User.Tap(row);
        }

        /// <summary>
        /// The search page's hint about favourites shows until it is acknowledged once.
        /// </summary>
        static void DismissFavouritesHint()
        {
            // Polls up to 20 times 100 ms, two seconds in all, for the hint, and dismisses it only
            // if it showed.
            for (int wait = 0; wait < 20 && !User.SeesDialog("Favourites"); wait++)
            {
                Thread.Sleep(100);
            }
            if (User.SeesDialog("Favourites"))
            {
                User.Press("Ok, got it");
            }
        }

        [Fact]
        public void AFlightFoundByNumberIsSavedUnderTheChosenCodeShare()
        {
            SearchFlightNumber("BA117");
            Search();
            // Expanding the result lists its code shares; picking American Airlines shows the
            // number 6135.
            User.Tap(User.Named<FlightSelectView>("ShowHideDetails"));
            User.Tap("American Airlines");
            User.WaitToSee("6135)");
            User.Tap("JFK");
            User.Tap("Track flights");

            TheApp.WaitUntil(() => !User.Sees("Search for Flight") && User.Sees("6135)"), 30, "the saved code share");
            // The saved code share still asks the status of the operating flight, BAW 117.
            Assert.Contains(TheApp.Servers.Requests, r => r.Contains("/flight/status/BAW/117/dep/"));
        }

        [Fact]
        public void ARouteSearchRefusesTheSameAirportTwiceAndFindsTheRoutesFlights()
        {
            OpenSearch();
            User.Tap("Route");
            PickAirport("departureAirport", "London", "LHR - London Heathrow Airport");
            // Heathrow as destination as well, which the view refuses with this message.
            PickAirport("destinationAirport", "Heathrow", "LHR - London Heathrow Airport");
            User.WaitToSee("Departure and arrival airport can not be the same");

            PickAirport("destinationAirport", "JFK", "JFK - John F. Kennedy International Airport");
            var airlineView = (AirlineView)User.Named<RouteSelectView>("airlineView");
            User.Tap(airlineView);
            TheApp.WaitUntil(() => Phone.CurrentPage is DbSearchPage);
            DismissFavouritesHint();
            User.Type("Airline name or code", "British");
            User.Tap("BA - British Airways");
            // Waits on the view's Airline property until its ICAO code is BAW.
            TheApp.WaitUntil(() => airlineView.Airline?.Icao == "BAW", 30, "the picked airline");
            // The refused pick did not stick: the destination is JFK.
            Assert.Equal("JFK", Phone.Loop.Invoke(() => ((AirportView)User.Named<RouteSelectView>("destinationAirport")).Airport.Iata));
            User.Tap("Next");
            Search();
            User.WaitToSee("Track flights");
            User.WaitToSee("117)");
            // The route search uses ICAO airport codes and ends with the airline filter.
            Assert.Contains(TheApp.Servers.Requests, r => r.Contains("/route/status/EGLL/KJFK/dep/") && r.EndsWith("&filterAirlineICAO=BAW"));
            User.Tap("Close");
        }

        [Fact]
        public void TheDatePickedOnTheCalendarIsTheSearchDate()
        {
            SearchFlightNumber("BA117");
            DateTime picked = DateTime.UtcNow.Date.AddDays(3);
            PickDate(picked);
            Search();
            // Month and day are unpadded in the request path.
            TheApp.WaitUntil(() => TheApp.Servers.Requests.Any(r => r.Contains($"/flight/status/BAW/117/dep/{picked.Year}/{picked.Month}/{picked.Day}?")), 30, "the search for the picked date");
            User.WaitToSee("Track flights");
            User.Tap("Close");
        }

        [Fact]
        public void ABadFlightNumberShowsTheFormatErrorUntilItIsMended()
        {
            const string error = "Incorrect flight number format! Please re-enter using the format AA100 or just the number and select the airline below.";
            OpenSearch();
            User.Tap("Flight Number");
            // "BA1#" holds a character outside the format, so the error shows while it is typed.
            User.Type(FlightNumberPlaceholder, "BA1#", pressReturn: false);
            User.WaitToSee(error);
            User.WaitForSlides();
            var view = Phone.Loop.Invoke(() => Phone.ShownElements().OfType<FlightNumberSelectView>().Single());
            var entry = (Entry)User.Named<FlightNumberSelectView>("flightNumber");
            // Sets the entry's text directly on the loop rather than typing it.
            Phone.Loop.Invoke(() => entry.Text = "BA117");
            TheApp.WaitUntil(() => !User.Sees(error));
            TheApp.WaitUntil(() => view.IsValid);

            // A code of no airline, or an emptied entry, leaves no valid flight number.
            Phone.Loop.Invoke(() => entry.Text = "ZZ117");
            // ZZ matches no airline, so the view reports it and is not valid.
            User.WaitToSee("Error - airline code not recognised");
            TheApp.WaitUntil(() => !view.IsValid, 30, "the unknown airline code");
            Phone.Loop.Invoke(() => entry.Text = "BA117");
            TheApp.WaitUntil(() => view.IsValid);
            // An empty entry is not valid either.
            Phone.Loop.Invoke(() => entry.Text = "");
            TheApp.WaitUntil(() => !view.IsValid, 30, "the emptied entry");
            User.Tap("Close");
        }

        [Fact]
        public void NoMatchShowsTheAlertAndOkReturnsToTheFlightNumber()
        {
            // BA999 is a number for which no flight is found.
            SearchFlightNumber("BA999");
            Search();
            User.WaitToSee("No flights found");
            User.Press("OK");
            User.WaitToSee("2.   Please enter the flight number.");
            // OK closes the alert and returns to the number step.
            Assert.False(User.SeesDialog("No flights found"));
            User.Tap("Close");
        }

        [Fact]
        public void ASearchThatFailsShowsTheAlertAndReturnsToItsStep()
        {
            SearchFlightNumber("BA117");
            // With the servers unreachable, both kinds of search end in the same alert and return
            // to their own second step.
            TheApp.WithoutServers(() =>
            {
                User.Tap("Flight search");
                User.WaitToSee("No flights found");
                User.Press("OK");
                User.WaitToSee("2.   Please enter the flight number.");

                OpenSearch();
                User.Tap("Route");
                PickAirport("departureAirport", "London", "LHR - London Heathrow Airport");
                PickAirport("destinationAirport", "JFK", "JFK - John F. Kennedy International Airport");
                User.Tap("Next");
                User.Tap("Flight search");
                User.WaitToSee("No flights found");
                User.Press("OK");
                User.WaitToSee("2.   Please select the departure and arrival airports.");
            });
            User.Tap("Close");
        }

        [Fact]
        public void ACancelledSearchStillShowsTheResultsThatComeLater()
        {
            SearchFlightNumber("BA117");
            // Loop errors counted before the test; the cancelled search's late answer must add
            // none.
            int errors = Phone.Loop.Errors.Count;
            // Slowed answers leave time to cancel before the results arrive.
            TheApp.WithSlowServers(500, () =>
            {
                User.Tap("Flight search");
                // The activity's overlay is laid out only the first time it shows here, so its
                // Cancel is tapped through its frame.
                var overlay = (ContentView)User.Named<FlightSeachView>("contentOverlay");
                Frame cancel = null;
                // Finds the overlay's single button and its frame; SingleOrDefault throws if the
                // overlay ever holds two.
                TheApp.WaitUntil(() => (cancel = (overlay.Content as StackLayout)?.Children.OfType<FramedLabelButton>().SingleOrDefault()?.FindByName<Frame>("frame")) != null, 30, "the activity");
                // Fires the frame's tap recognizer directly, without a screen tap.
                Phone.Loop.Invoke(() => cancel.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(cancel));
                TheApp.WaitUntil(() => !overlay.IsVisible, 30, "the activity to go");
                var results = (StackLayout)User.Named<ResultsSelectView>("ResultsStack");
                // Results still fill in after the cancel.
                TheApp.WaitUntil(() => results.Children.Count > 0, 30, "the results");
                // Gives late work time to raise any error before the count is compared.
                Thread.Sleep(500);
            });
            Assert.Equal(errors, Phone.Loop.Errors.Count);
            User.Tap("Close");
        }

        [Fact]
        public void FavouritesAreAddedListedFirstKeptAndRemoved()
        {
            OpenSearch();
            User.Tap("Route");
            User.Tap(User.Named<RouteSelectView>("departureAirport"));
            TheApp.WaitUntil(() => Phone.CurrentPage is DbSearchPage);
            DismissFavouritesHint();
            User.Type(AirportPlaceholder, "Gatwick");
            // Adds Gatwick to the favourites through the row's context action.
            User.ChooseContextAction("LGW - London Gatwick Airport", "Add");
            // An emptied search lists Gatwick but not Heathrow.
            User.Type(AirportPlaceholder, "");
            User.WaitToSee("LGW - London Gatwick Airport");
            Assert.False(User.Sees("LHR - London Heathrow Airport"));

            // After the app leaves and returns, PropertyStore.forms holds the favourites key and
            // the text "[2]".
            Phone.Leave();
            Phone.Return();
            Assert.Contains("DbSearchPageFavouriteAirports", File.ReadAllText(PropertiesFile()));
            Assert.Contains("[2]", File.ReadAllText(PropertiesFile()));

            User.ChooseContextAction("LGW - London Gatwick Airport", "Remove");
            User.Type(AirportPlaceholder, "");
            TheApp.WaitUntil(() => !User.Sees("LGW - London Gatwick Airport"));
            // The back button is the first child of the nav bar's grid.
            User.Tap(BackButton());
        }

        static View BackButton()
        {
            return Phone.Loop.Invoke(() => ((Grid)((ContentView)Phone.CurrentPage.FindByName<View>("navBar")).Content).Children[0]);
        }

        internal static string PropertiesFile()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PropertyStore.forms");
        }

        [Fact]
        public void AnAircraftTypeIsFoundOnTheSearchPageWhenACallerOpensIt()
        {
            object picked = null;
            // Pushes the page the way a caller would, with a callback that receives the chosen row
            // as an object.
            Phone.Loop.Invoke(() => Phone.CurrentPage.Navigation.PushAsync(new DbSearchPage(DbSearchType.EquipmentSearch, o => picked = o)));
            DismissFavouritesHint();
            User.Type("Name, manufacturer or code", "A380");
            // Taps the row by the text of its first label that contains A380.
            User.Tap(FirstAircraftRow());
            TheApp.WaitUntil(() => picked != null);
            // The chosen row is Equipment with ICAO code A388.
            Assert.Equal("A388", ((Equipment)picked).Icao);
        }

        static string FirstAircraftRow()
        {
            TheApp.WaitUntil(() => Phone.ShownElements().OfType<Label>().Any(l => l.Text != null && l.Text.Contains("A380")));
            return Phone.Loop.Invoke(() => Phone.ShownElements().OfType<Label>().First(l => l.Text != null && l.Text.Contains("A380")).Text);
        }

        [Fact]
        public void SearchesRankTheDatabasesRows()
        {
            TheApp.WaitUntil(() => FlightResourcesDbMan.SharedInstance.Airports.GetAirportWithIATA("LHR") != null);
            var db = FlightResourcesDbMan.SharedInstance;
            // Both words are matched, and Gatwick ranks first; the ICAO code KJFK finds only JFK,
            // and "xy" finds nothing.
            Assert.Equal("LGW", db.Airports.GetAirportsMatchingSearchField("Gatwick London").First().Iata);
            Assert.Equal("JFK", db.Airports.GetAirportsMatchingSearchField("KJFK").Single().Iata);
            Assert.Empty(db.Airports.GetAirportsMatchingSearchField("xy"));
            Assert.Equal("BAW", db.Airlines.GetAirlinesMatchingSearchField("British").First().Icao);
            // "747" finds B744 first among the aircraft types.
            Assert.Equal("B744", db.Equipment.GetEquipmentsMatchingSearchField("747").First().Icao);
        }
    }
}
