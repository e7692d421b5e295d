/*
 * Tests how the reference tables of airports, airlines and aircraft types are downloaded into the
 * app's SQLite file and kept current. They are loaded on first start with progress on screen,
 * again when the device language changes, and on a refresh once the stored check times have aged.
 * Failing servers must still end the update. Each full load is three update requests, one per
 * table, and Updates counts them by filtering the server's request log. Database opens the app's
 * file under a given home, so row counts can be checked after a host ends. The last test covers
 * the airline logo cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SharedCode.Model.Mfapi;
using SharedCode.Model.SQLite;
using SQLite;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace FlightStatusApp.Tests
{
    [Collection("app")]
    public class ReferenceDataTests
    {
        static SQLiteConnection Database(string home)
        {
            // The app's database file sits under the home's Documents folder; each caller disposes
            // the connection it gets.
            return new SQLiteConnection(Path.Combine(home, "Documents", "MFFlights.db3"));
        }

        static string[] Updates(LocalServers servers)
        {
            // Keeps only reference-data update calls, so other traffic in the shared log does not
            // change the counts.
            return servers.Requests.Where(r => r.Contains("/mfapi/resources/v2/")).ToArray();
        }

        [Fact]
        public void TheFirstStartFillsTheDatabaseBehindItsProgressAndTheNextStartAsksNothing()
        {
            string home = TheApp.NewHome();
            using (var servers = new LocalServers(pace: 150))
            {
                using (var host = new Host(home, servers: servers.BaseUrl))
                {
                    host.WaitFor("Updating database!");
                    // Requires a percentage line other than 0% and 100%, so a progress that jumps
                    // straight to done would fail.
                    host.WaitUntil(() => host.Lines.Any(l => l != null && l.EndsWith("%") && l != "0%" && l != "100%"), "progress");
                    host.WaitUntil(() => host.Screen.Contains("Track new flight") && !host.Screen.Contains("Updating database!"), "the start page alone");
                }
                // Three tables, one request each; every request is an update/0 with English as its
                // last parameter.
                Assert.Equal(3, Updates(servers).Length);
                Assert.All(Updates(servers), r => Assert.Matches("/update/0\\?.*language=en$", r));
                using (var db = Database(home))
                {
                    Assert.Equal(12, db.Table<Airport>().Count());
                    Assert.Equal(10, db.Table<Airline>().Count());
                    Assert.Equal(8, db.Table<Equipment>().Count());
                }

                using (var host = new Host(home, servers: servers.BaseUrl))
                {
                    host.WaitFor("Track new flight");
                    // Gives the second start time to begin an update, if it were going to, before
                    // the output is checked.
                    Thread.Sleep(2000);
                    Assert.DoesNotContain("Updating database!", host.Output);
                }
                // Still three, so the second start asked for nothing.
                Assert.Equal(3, Updates(servers).Length);
            }
        }

        [Fact]
        public void ANewDeviceLanguageBringsTheTablesAgainInThatLanguage()
        {
            string home = TheApp.NewHome();
            using (var host = new Host(home))
            {
                host.WaitFor("Track new flight");
            }
            // Counted after the first host has closed, so only the German start's requests are
            // looked at.
            int before = Updates(TheApp.Servers).Length;
            using (var host = new Host(home, "de_DE.UTF-8"))
            {
                // A changed locale alone brings all three tables again, now ending in language=de.
                host.WaitUntil(() => Updates(TheApp.Servers).Skip(before).Count(r => r.EndsWith("language=de")) == 3, "three updates in German");
                host.WaitUntil(() => host.Screen.Contains("Verfolgen einen Flug") && !host.Screen.Contains("Datenbank"), "the start page alone");
            }
            using (var db = Database(home))
            {
                // Heathrow's name is now the German one, so the rows were replaced rather than
                // kept.
                Assert.Equal("Flughafen London-Heathrow", db.Table<Airport>().Single(a => a.Iata == "LHR").Name);
            }
        }

        [Fact]
        public void ARefreshOfChangedTablesKeepsEveryRowBehindAProgressFromZeroToOne()
        {
            // Works on the running app's shared database, so the handlers registered below are
            // removed in finally; otherwise later tests would still call them.
            var db = FlightResourcesDbMan.SharedInstance;
            TheApp.WaitUntil(() => db.Airports.GetAirportWithIATA("LHR") != null);
            var owner = new object();
            var progress = new List<double>();
            bool done = false;
            Phone.Loop.Invoke(() =>
            {
                db.AddDataBaseUpdateProgressHandler(owner, p => progress.Add(p));
                db.AddDataBaseUpdateCompleteHandler(owner, _ => done = true);
                // The last check was 29 days ago, and the data set has changed since.
                foreach (string table in new[] { "AirportsDataAccess", "AirlinesDataAccess", "EquipmentsDataAccess" })
                {
                    // A LastUpdated of 1 makes the next requests update/1, which the assertion
                    // after the refresh counts.
                    Application.Current.Properties[table + ".LastUpdated"] = 1L;
                    Application.Current.Properties[table + ".LastChecked"] = DateTimeOffset.UtcNow.AddDays(-29).ToUnixTimeSeconds();
                }
            });
            // Snapshot of the log, so only requests made by this refresh are counted.
            int asked = Updates(TheApp.Servers).Length;
            // Sending the app to the background and back is what starts the check of the aged
            // tables.
            Phone.Leave();
            Phone.Return();
            try
            {
                TheApp.WaitUntil(() => done, 30, "the refresh");
            }
            finally
            {
                Phone.Loop.Invoke(() =>
                {
                    db.RemoveDataBaseUpdateProgressHandler(owner);
                    db.RemoveDataBaseUpdateCompleteHandler(owner);
                });
            }
            // One update/1 request per table.
            Assert.Equal(3, Updates(TheApp.Servers).Skip(asked).Count(r => r.Contains("/update/1?")));
            // Progress must pass halfway and never leave the range 0 to 1.
            Assert.Contains(progress, p => p > 0.5);
            Assert.All(progress, p => Assert.InRange(p, 0.0, 1.0));
            // Reads the running app's own file through HOME, so the unchanged counts show that no
            // row was lost in the refresh.
            using (var database = Database(Environment.GetEnvironmentVariable("HOME")))
            {
                Assert.Equal(12, database.Table<Airport>().Count());
                Assert.Equal(10, database.Table<Airline>().Count());
                Assert.Equal(8, database.Table<Equipment>().Count());
            }
        }

        [Fact]
        public void AFailedDownloadEndsTheUpdateWithoutLeavingTheOverlayUp()
        {
            // A free port with nothing listening, so every download fails at connection, yet the
            // overlay must still go.
            using (var host = new Host(TheApp.NewHome(), servers: "http://127.0.0.1:" + LocalServers.FreePort()))
            {
                host.WaitFor("Updating database!");
                host.WaitUntil(() => host.Screen.Contains("Track new flight") && !host.Screen.Contains("Updating database!"), "the start page alone");
            }

            // So do three tries of each table that each get an answer that is not JSON.
            using (var servers = new NotJsonServer())
            using (var host = new Host(TheApp.NewHome(), servers: servers.BaseUrl))
            {
                // Nine requests: three tables times three tries.
                host.WaitUntil(() => servers.Requests.Count(r => r.Contains("/update/0?")) == 9, "three tries of each table");
                host.WaitUntil(() => host.Screen.Contains("Track new flight") && !host.Screen.Contains("Updating database!"), "the start page alone");
            }
        }

        [Fact]
        public void AnAirlineLogoIsFetchedOnceThenServedFromItsCache()
        {
            TheApp.WaitUntil(() => FlightResourcesDbMan.SharedInstance.Airlines.GetAirlineWithCode("BAW") != null);
            Airline airline = FlightResourcesDbMan.SharedInstance.Airlines.GetAirlineWithCode("BAW");
            // .Result blocks on the async call, and both answers are cast to file image sources.
            var first = (FileImageSource)MFapiAirlineLogoMan.SharedInstance.GetImageSourceForAirlineAsync(airline, null).Result;
            var second = (FileImageSource)MFapiAirlineLogoMan.SharedInstance.GetImageSourceForAirlineAsync(airline, null).Result;

            Assert.True(File.Exists(first.File));
            Assert.Equal(first.File, second.File);
            // A single GET for the logo shows that the second call was served from the cached
            // file.
            Assert.Single(TheApp.Servers.Requests, r => r == "GET /airlines/png/BAW.png");

            // A logo that can't be fetched is reported as none.
            Airline notFetched = new[] { "JAL", "DAL", "IBE", "EIN", "AFR" }.Select(code => FlightResourcesDbMan.SharedInstance.Airlines.GetAirlineWithCode(code))
                .First(a => !TheApp.Servers.Requests.Contains("GET /airlines/png/" + a.LogoPng));
            bool reported = false;
            TheApp.WithoutServers(() =>
            {
                // With the servers off, the callback receives null, which sets reported.
                MFapiAirlineLogoMan.SharedInstance.GetImageSourceForAirline(notFetched, source => reported = source == null);
                TheApp.WaitUntil(() => reported, 30, "the logo's answer");
            });
        }
    }
}
