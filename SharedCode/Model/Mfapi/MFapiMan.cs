/*
 * Wraps a flight-status web service. It builds request URLs from the app type given to the
 * constructor, fetches JSON, and deserializes it into the model classes. Each status lookup comes
 * in two forms: an async method that uses HttpClient and returns flights directly, and a callback
 * method that uses WebClient and hands the whole response root to an Action<bool, T>. Each
 * callback method stores its handler in _eventActions under a fresh key from AddEventHandler and
 * passes that key as the download's user state. The matching completion handler then looks the
 * handler up, removes it and invokes it. When required input is blank, the methods return or
 * report failure before any request is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using SharedCode.Utilities.Notifications;

namespace SharedCode.Model.Mfapi {
	/// <summary>
	/// Handler state is kept per instance, so a callback is found only by the completion handler of
	/// the same instance that registered it.
	/// </summary>
	public class MFapiMan {

        /// <summary>
        /// Read once when the class is first used. If MFAPI_BASE_URL is unset, the fallback host is
        /// used, and every URL builder starts with this value.
        /// </summary>
        private static readonly string BASE_URL = System.Environment.GetEnvironmentVariable("MFAPI_BASE_URL") ?? "https://statusservice.example";

        /// <summary>
        /// Last key handed out by AddEventHandler; it starts at 0, so the first registered handler
        /// gets the key "1".
        /// </summary>
        private int _key;
        /// <summary>
        /// Inserted as a path segment in every URL. When it is null or whitespace, each status
        /// method gives up before building a URL.
        /// </summary>
        private string _appType;
        /// <summary>
        /// Pending callbacks, keyed by the string from AddEventHandler. Values are stored as object
        /// so that both status and notification handlers fit, and each completion handler casts
        /// back to the delegate type it expects.
        /// </summary>
        private Dictionary<string, object> _eventActions = new Dictionary<string, object>();

		/// <summary>
		/// Sent as the mfapiPasscode query parameter on every request.
		/// </summary>
		private string _mfapiPasscode = "YOUR_MFAPI_PASSCODE";

        public MFapiMan(string appType) {
            _appType = appType;
        }

        // Async

        public async System.Threading.Tasks.Task<MFFlight> GetFlightStatusByFlightIdAsync(string flightID, string language = null) {
            // Returns null here, before any request, when the app type or flight ID is blank.
            if (String.IsNullOrWhiteSpace(_appType) || String.IsNullOrWhiteSpace(flightID)) {
                return null;
            }
            string url = UrlForFlightStatusByFlightId(flightID, language);

            HttpClient client = new HttpClient();
            MFStatusResponseRoot response = null;
            // A failure in the request or in JSON parsing is caught and leaves response null, so
            // the caller gets null instead of an exception.
            try {
                string result = await client.GetStringAsync(url);
                response = !string.IsNullOrEmpty(result) ? JsonConvert.DeserializeObject<MFStatusResponseRoot>(result) : null;
            } catch (Exception ex) {
            }
            if ((response != null) && (response.flightStatuses != null)) {
                // Only the first flight is returned; an empty or missing flightStatuses list
                // yields null.
                return response.flightStatuses.FirstOrDefault();
            }
            return null;
        }

        // Block

        public void GetFlightStatusByFlightId(Action<bool, MFStatusResponseRoot> eventHandler, string flightID, string language = null) {
            // On bad input the handler is called with (false, null) synchronously on the caller's
            // thread; if the handler itself is null, nothing happens at all.
            if (String.IsNullOrWhiteSpace(_appType) || String.IsNullOrWhiteSpace(flightID) || eventHandler == null) {
                if (eventHandler != null) {
                    eventHandler(false, null);
                }
                return;
            }
            string url = UrlForFlightStatusByFlightId(flightID, language);

            // The handler is registered before the download starts, so the completion handler can
            // find it by key.
            string eventHandlerKey = AddEventHandler(eventHandler);
            using (var client = new WebClient()) {
                client.Encoding = Encoding.UTF8;
                // The completion handler is chosen by response type: every status lookup shares
                // MFStatus_DownloadStringCompleted.
                client.DownloadStringCompleted += MFStatus_DownloadStringCompleted;
                client.DownloadStringAsync(new Uri(url), eventHandlerKey); // The string that is passed as the second argument will be available in the download completed event handler as e.UserState.
            }
        }

        /// <summary>
        /// Example: flight ID "X1" with no language gives
        /// BASE_URL/mfapi/MFTracker/v1/{appType}/flight/status/X1?mfapiPasscode=...&amp;language=en.
        /// </summary>
        private String UrlForFlightStatusByFlightId(string flightID, string language = null) {
            language = language ?? "en";
            return $"{BASE_URL}/mfapi/MFTracker/v1/{_appType}/flight/status/{flightID}?mfapiPasscode={_mfapiPasscode}&language={language}";
        }

        // Async

        public async System.Threading.Tasks.Task<List<MFFlight>> GetFlightStatusesByFlightNumberAsync(string airlineICAO, string flightNumber, bool isDep, int year, int month, int day, string language = null) {
            // Blank input returns null, but a failed or empty request returns an empty list, so
            // callers can tell the two cases apart.
            if (String.IsNullOrWhiteSpace(_appType) || String.IsNullOrWhiteSpace(airlineICAO) || String.IsNullOrWhiteSpace(flightNumber)) {
                return null;
            }
            string url = UrlForFlightStatusesByFlightNumber(airlineICAO, flightNumber, isDep, year, month, day, language);

            HttpClient client = new HttpClient();
            MFStatusResponseRoot response = null;
            try {
                string result = await client.GetStringAsync(url);
                response = !string.IsNullOrEmpty(result) ? JsonConvert.DeserializeObject<MFStatusResponseRoot>(result) : null;
            } catch (Exception ex) {
            }
            // Every flight in the response is copied into a new list that the caller owns.
            List<MFFlight> flights = new List<MFFlight>();
            if ((response != null) && (response.flightStatuses != null)) {
                flights.AddRange(response.flightStatuses);
            }
            return flights;
        }

        // Block

        public void GetFlightStatusesByFlightNumber(Action<bool, MFStatusResponseRoot> eventHandler, string airlineICAO, string flightNumber, bool isDep, int year, int month, int day, string language = null) {
            // Same input rule as GetFlightStatusByFlightId: any blank required value, or a null
            // handler, stops here without a request.
            if (String.IsNullOrWhiteSpace(_appType) || String.IsNullOrWhiteSpace(airlineICAO) || String.IsNullOrWhiteSpace(flightNumber) || eventHandler == null) {
                if (eventHandler != null) {
                    eventHandler(false, null);
                }
                return;
            }
            string url = UrlForFlightStatusesByFlightNumber(airlineICAO, flightNumber, isDep, year, month, day, language);

            string eventHandlerKey = AddEventHandler(eventHandler);
            using (var client = new WebClient()) {
                client.Encoding = Encoding.UTF8;
                client.DownloadStringCompleted += MFStatus_DownloadStringCompleted;
                client.DownloadStringAsync(new Uri(url), eventHandlerKey); // The string that is passed as the second argument will be available in the download completed event handler as e.UserState.
            }
        }

        private String UrlForFlightStatusesByFlightNumber(string airlineICAO, string flightNumber, bool isDep, int year, int month, int day, string language = null) {
            // isDep picks the "dep" or "arr" path segment.
            string depOrArr = isDep ? "dep" : "arr";
            language = language ?? "en";
            // Year, month and day use plain int formatting, so month 3 appears as "/3/", not
            // "/03/".
            return $"{BASE_URL}/mfapi/MFTracker/v1/{_appType}/flight/status/{airlineICAO}/{flightNumber}/{depOrArr}/{year}/{month}/{day}?mfapiPasscode={_mfapiPasscode}&language={language}";
        }

        /// <summary>
        /// Same contract as GetFlightStatusesByFlightNumberAsync: null for blank input, an empty
        /// list for a failed request.
        /// </summary>
        public async System.Threading.Tasks.Task<List<MFFlight>> GetFlightStatusesByRouteAsync(string originCode, string destinationCode, bool isDep, int year, int month, int day, string filterAirlineICAO = null, string language = null) {
            if (String.IsNullOrWhiteSpace(_appType) || String.IsNullOrWhiteSpace(originCode) || String.IsNullOrWhiteSpace(destinationCode)) {
                return null;
            }
            string url = UrlForFlightStatusByRoute(originCode, destinationCode, isDep, year, month, day, filterAirlineICAO, language);

            HttpClient client = new HttpClient();
            MFStatusResponseRoot response = null;
            try {
                string result = await client.GetStringAsync(url);
                response = !string.IsNullOrEmpty(result) ? JsonConvert.DeserializeObject<MFStatusResponseRoot>(result) : null;
            } catch (Exception ex) {
            }
            List<MFFlight> flights = new List<MFFlight>();
            if ((response != null) && (response.flightStatuses != null)) {
                flights.AddRange(response.flightStatuses);
            }
            return flights;
        }

        // Block

        public void GetFlightStatusesByRoute(Action<bool, MFStatusResponseRoot> eventHandler, string originCode, string destinationCode, bool isDep, int year, int month, int day, string filterAirlineICAO = null, string language = null) {
            if (String.IsNullOrWhiteSpace(_appType) || String.IsNullOrWhiteSpace(originCode) || String.IsNullOrWhiteSpace(destinationCode) || eventHandler == null) {
                if (eventHandler != null) {
                    eventHandler(false, null);
                }
                return;
            }
            string url = UrlForFlightStatusByRoute(originCode, destinationCode, isDep, year, month, day, filterAirlineICAO, language);

            string eventHandlerKey = AddEventHandler(eventHandler);
            using (var client = new WebClient()) {
                client.Encoding = Encoding.UTF8;
                client.DownloadStringCompleted += MFStatus_DownloadStringCompleted;
                client.DownloadStringAsync(new Uri(url), eventHandlerKey); // The string that is passed as the second argument will be available in the download completed event handler as e.UserState.
            }
        }

        private String UrlForFlightStatusByRoute(string originCode, string destinationCode, bool isDep, int year, int month, int day, string filterAirlineICAO = null, string language = null) {
            string depOrArr = isDep ? "dep" : "arr";
            language = language ?? "en";
            // A null or whitespace airline filter drops the filterAirlineICAO parameter entirely
            // instead of sending it empty.
            if (String.IsNullOrWhiteSpace(filterAirlineICAO)) {
                return $"{BASE_URL}/mfapi/MFTracker/v1/{_appType}/route/status/{originCode}/{destinationCode}/{depOrArr}/{year}/{month}/{day}?mfapiPasscode={_mfapiPasscode}&language={language}";
            } else {
                return $"{BASE_URL}/mfapi/MFTracker/v1/{_appType}/route/status/{originCode}/{destinationCode}/{depOrArr}/{year}/{month}/{day}?mfapiPasscode={_mfapiPasscode}&language={language}&filterAirlineICAO={filterAirlineICAO}";
            }
        }

        // Block

        public void SetPushNotification(NotificationSettings notification, Action<bool, MFNotificationsResponseRoot> eventHandler) {
            // FlightID, DeviceToken, OperatingSystem and DeploymentID are all required. A null
            // handler does not stop the request here, so its result is simply not delivered.
            if (notification == null ||
                String.IsNullOrWhiteSpace(notification.FlightID) || String.IsNullOrWhiteSpace(notification.DeviceToken) || String.IsNullOrWhiteSpace(notification.OperatingSystem) ||
                String.IsNullOrWhiteSpace(notification.DeploymentID)) {
                if (eventHandler != null) {
                    eventHandler(false, null);
                }
                return;
            }
            string url = UrlForFlightNotification(notification);

            string eventHandlerKey = AddEventHandler(eventHandler);
            using (var client = new WebClient()) {
                client.Encoding = Encoding.UTF8;
                // Notification responses have their own completion handler, which deserializes
                // MFNotificationsResponseRoot.
                client.DownloadStringCompleted += MFNotifications_DownloadStringCompleted;
                client.DownloadStringAsync(new Uri(url), eventHandlerKey); // The object that is passed as the second argument will be available in the download completed event handler as e.UserState.
            }
        }

        private String UrlForFlightNotification(NotificationSettings notification) {
            // The caller's identifiers and token are escaped, so none of them can change the path
            // or add to the query.
            string url = $"{BASE_URL}/mfapi/MFTracker/v1/{_appType}/notifications/set/{Uri.EscapeDataString(notification.FlightID)}" +
                $"?mfapiPasscode={_mfapiPasscode}" +
                $"&deviceNotificationsID={Uri.EscapeDataString(notification.DeviceToken)}" +
                $"&operatingSystem={Uri.EscapeDataString(notification.OperatingSystem)}" +
                $"&deploymentID={Uri.EscapeDataString(notification.DeploymentID)}";
            // Optional fields are appended only when they are non-blank.
            if (!String.IsNullOrWhiteSpace(notification.AirlineICAO)) {
                url = $"{url}&airlineICAO={Uri.EscapeDataString(notification.AirlineICAO)}";
            }
            if (!String.IsNullOrWhiteSpace(notification.FlightNumber)) {
                url = $"{url}&flightNumber={Uri.EscapeDataString(notification.FlightNumber)}";
            }
            if (!String.IsNullOrWhiteSpace(notification.UserID)) {
                url = $"{url}&userID={Uri.EscapeDataString(notification.UserID)}";
            }
            // The default is written back onto the caller's NotificationSettings, so after this
            // call notification.Language reads "en" instead of blank.
            if (String.IsNullOrWhiteSpace(notification.Language)) {
                notification.Language = "en";
            }
            url = $"{url}&language={Uri.EscapeDataString(notification.Language)}";
            // Booleans are formatted by bool.ToString and appear as True or False; the numeric
            // settings that follow use plain formatting.
            url = $"{url}&notifyOnDeparted={notification.NotifyOnDeparted}";
            url = $"{url}&notifyOnLanded={notification.NotifyOnLanded}";
            url = $"{url}&notifyGateChange={notification.NotifyGateChange}";
            url = $"{url}&notifyBaggageChange={notification.NotifyBaggageChange}";
            url = $"{url}&notifyPointsOfInterest={notification.NotifyPointsOfInterest}";
            url = $"{url}&delayIncrement={notification.DelayIncrement}";
            url = $"{url}&preDepartureStartTime={notification.PreDepartureStartTime}";
            url = $"{url}&expirationEpoch={notification.ExpirationEpoch}";

            return url;
        }

        /// <summary>
        /// Each call increments _key, so successive registrations get keys such as "1", "2", "3".
        /// An entry already under the new key is overwritten, so Add is never reached with a
        /// duplicate key.
        /// </summary>
        private string AddEventHandler(object eventHandler) {
            _key++;
            String eventHandlerKey = _key.ToString();
            if (_eventActions.ContainsKey(eventHandlerKey)) {
                _eventActions[eventHandlerKey] = eventHandler;
            } else {
                _eventActions.Add(eventHandlerKey, eventHandler);
            }
            return eventHandlerKey;
        }
    
        private void MFStatus_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs args) {
            // Reads the key that the starting method passed as user state, then takes the handler
            // out of _eventActions so that each registration is used at most once.
            string key = (string)args.UserState;
            object temp;
            _eventActions.TryGetValue(key, out temp);
            Action<bool, MFStatusResponseRoot> eventHandler = null;
            if (temp != null) {
                // The cast holds because only status requests subscribe this completion handler.
                eventHandler = (Action<bool, MFStatusResponseRoot>)temp;
                _eventActions.Remove(key);
            }

            // A transport error or an empty body reports (false, null). Error is tested before
            // Result because reading Result throws when the download failed.
            if ((args == null) || (args.Error != null) || (string.IsNullOrEmpty(args.Result))) {
                if (eventHandler != null) {
                    eventHandler(false, null);
                }
                return;
            }

            string result = args.Result;
            // A malformed body counts as a failure, as in the async calls.
            MFStatusResponseRoot response = null;
            try {
                response = !string.IsNullOrEmpty(result) ? JsonConvert.DeserializeObject<MFStatusResponseRoot>(result) : null;
            } catch (Exception ex) {
            }

            // Success needs only a parsed root. A root whose flightStatuses is null or empty still
            // reports true, so handlers must check the list themselves.
            if (response != null) {
                if (eventHandler != null) {
                    eventHandler(true, response);
                }
            } else {
                if (eventHandler != null) {
                    eventHandler(false, null);
                }
            }
        }

        private void MFNotifications_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs args) {
            // Mirrors MFStatus_DownloadStringCompleted for notification requests.
            string key = (string)args.UserState;
            object temp;
            _eventActions.TryGetValue(key, out temp);
            Action<bool, MFNotificationsResponseRoot> eventHandler = null;
            if (temp != null) {
                eventHandler = (Action<bool, MFNotificationsResponseRoot>)temp;
                _eventActions.Remove(key);
            }

            if ((args == null) || (args.Error != null) || (string.IsNullOrEmpty(args.Result))) {
                if (eventHandler != null) {
                    eventHandler(false, null);
                }
                return;
            }

            string result = args.Result;
            MFNotificationsResponseRoot response = null;
            try {
                response = !string.IsNullOrEmpty(result) ? JsonConvert.DeserializeObject<MFNotificationsResponseRoot>(result) : null;
            } catch (Exception ex) {
            }

            // The success flag in the body is not consulted: any parsed root is reported as true,
            // and the handler must read response.success itself.
            if (response != null) {
                if (eventHandler != null) {
                    eventHandler(true, response);
                }
            } else {
                if (eventHandler != null) {
                    eventHandler(false, null);
                }
            }
        }
    }
}
