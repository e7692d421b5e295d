/*
 * Checks the start page of the shared app once the "Updating database!" notice is gone: the title,
 * the no-flights message and the button show, and the main loop reported no errors. A separate
 * Host process with a German LANG prints the German message and button, while the "Flight Status"
 * label stays in English.
 */
using StandIn;
using Xunit;

namespace FlightStatusApp.Tests
{
    [Collection("app")]
    public class StartTests
    {
        [Fact]
        public void TheStartPageShowsTheAppsLabelTheNoFlightsMessageAndTheActionButton()
        {
            TheApp.WaitUntil(() => !Phone.VisibleText().Contains("Updating database!"));
            string screen = Phone.VisibleText();
            Assert.Contains("Flight Status", screen);
            Assert.Contains("Please tap the button below to search for a new flight.", screen);
            Assert.Contains("Track new flight", screen);
            Assert.Empty(Phone.Loop.Errors);
        }

        [Fact]
        public void OnAGermanDeviceTheStartPageSpeaksGerman()
        {
            using (var host = new Host(TheApp.NewHome(), "de_DE.UTF-8"))
            {
                host.WaitFor("Bitte tippen Sie auf die Schaltfläche unten, um für einen neuen Flug zu suchen.");
                host.WaitFor("Verfolgen einen Flug");
                Assert.Contains("Flight Status", host.Output);
            }
        }
    }
}
