/*
 * Drives the shared PushNotificationMan through the app's loop and checks both directions of push
 * handling. One direction registers a flight with the server, with the user's settings encoded in
 * the request. The other hands a notification delivered to the activity to the app's callback.
 * Registration answers through a callback, so Register turns that into a return value by waiting
 * for it. The first test depends on the order opt in, change settings, register, opt out, because
 * registration succeeds only while a token is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedCode.Utilities.Notifications;
using StandIn;
using Xunit;

namespace FlightStatusApp.Tests
{
    [Collection("app")]
    public class PushNotificationTests
    {
        /// <summary>
        /// Calls SetPushNotificationForFlight on the loop with a fixed expiry epoch and waits up to
        /// 30 seconds for its callback; the nullable tuple tells "no answer yet" apart from a
        /// failed answer.
        /// </summary>
        static (bool Success, long? Id) Register(PushNotificationMan man, SharedCode.Model.FlightClasses.Flight flight)
        {
            (bool, long?)? result = null;
            Phone.Loop.Invoke(() => man.SetPushNotificationForFlight(flight, "FlightStatusDroid", 1900000000, (success, id) => result = (success, id)));
            TheApp.WaitUntil(() => result != null, 30, "the registration's answer");
            return result.Value;
        }

        [Fact]
        public void AFlightIsRegisteredWithTheUsersSettingsOnlyWhileTheUserWantsNotifications()
        {
            var man = Phone.Loop.Invoke(() => PushNotificationMan.SharedInstance);
            var flight = SavedFlightsTests.FlightFromServer("BAW", "117", DateTime.UtcNow.Date);
            // Defaults before any change: these four flags on, points of interest off, a
            // pre-departure window of 86400 seconds (one day) and a delay step of 600 seconds.
            Assert.True(man.NotifyOnLanded && man.NotifyOnDeparted && man.NotifyGateChange && man.NotifyBaggageChange);
            Assert.False(man.NotifyPointsOfInterest);
            Assert.Equal(86400, man.PreDepartureStartTime);
            Assert.Equal(600, man.DelayIncrement);
            // Without a token from opting in, registration reports failure.
            Assert.False(Register(man, flight).Success);

            Phone.Loop.Invoke(() => man.UserRequestedNotifications());
            Assert.False(string.IsNullOrEmpty(man.Token));
            Phone.Loop.Invoke(() =>
            {
                man.NotifyGateChange = false;
                man.DelayIncrement = 900;
            });
            var registered = Register(man, flight);
            Assert.True(registered.Success);
            Assert.NotNull(registered.Id);
            // The last request to this flight's set URL is the one just made; Last throws if none
            // was sent.
            string request = TheApp.Servers.Requests.Last(r => r.Contains("/notifications/set/" + flight.MfapiFlightID + "?"));
            Assert.Contains("&deviceNotificationsID=" + man.Token + "&operatingSystem=droid&deploymentID=com.example.flightstatus&airlineICAO=BAW&flightNumber=117&", request);
            // Flags are sent as .NET bool text, so the changed gate flag shows as False.
            Assert.Contains("&notifyOnLanded=True&notifyGateChange=False&", request);
            // 900 is the changed delay step, 86400 the unchanged default, and the expiry is the
            // value Register passed.
            Assert.Contains("&delayIncrement=900&preDepartureStartTime=86400&expirationEpoch=1900000000", request);

            Phone.Loop.Invoke(() => man.UserRequestedToDeregisterNotifications());
            Assert.Null(man.Token);
            Assert.False(Register(man, flight).Success);
        }

        [Fact]
        public void ANotificationThatReachesTheActivityIsHandedToTheApp()
        {
            var man = Phone.Loop.Invoke(() => PushNotificationMan.SharedInstance);
            string opened = null;
            IDictionary<string, object> data = null;
            // Set before the intent is delivered, so the handler is in place when the notification
            // arrives.
            man.OnNotificationOpened = (identifier, payload) => { opened = identifier; data = payload; };

            var intent = new Android.Content.Intent(Android.Content.Intent.ActionMain);
            // The identifier extra becomes the callback's first argument, and flightID is read
            // back from the payload by its key.
            intent.Extras["identifier"] = "flight-departed";
            intent.Extras["flightID"] = "BAW117-20261213";
            Phone.DeliverIntent(intent);

            TheApp.WaitUntil(() => opened != null);
            Assert.Equal("flight-departed", opened);
            Assert.Equal("BAW117-20261213", data["flightID"]);
        }
    }
}
