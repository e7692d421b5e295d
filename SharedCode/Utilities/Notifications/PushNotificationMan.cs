/*
 * Registers the device for push notifications through Plugin.PushNotification, keeps the device
 * token, platform string, opt-in flag and per-category preferences in
 * Application.Current.Properties, and subscribes individual flights through MFapiMan. The private
 * constructor attaches the plugin event handlers once, and these handlers forward events to the
 * settable callbacks. A token refresh stores the token and the platform string.
 * UserRequestedNotifications sets the opt-in flag. SetPushNotificationForFlight builds a
 * NotificationSettings from the flight and the stored preferences, then reports the server's
 * notification ID back to the caller. A flight request succeeds only after a token refresh has
 * stored the platform string, because that handler is the only place it is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.PushNotification;
using Plugin.PushNotification.Abstractions;
using Xamarin.Forms;

using SharedCode.Model.FlightClasses;
using SharedCode.Utilities.DeploymentInfo;
using SharedCode.Model.Mfapi;
using SharedCode.Model.SQLite;
using SharedCode.UsingResxLocalization;

namespace SharedCode.Utilities.Notifications
{
    // Global push notification manager that implements Plugin.PushNotification library.
    public sealed class PushNotificationMan
    {
        #region singleton

        // Singleton Pattern - Nested Class.
        private PushNotificationMan() {
            // Runs once per process because the class is a singleton, so each plugin event gets
            // exactly one handler from this class.
            SetCallBacks();
        }
        private class Nested
        {
            /// <summary>
            /// The empty static constructor keeps the nested type from being marked
            /// beforefieldinit. The instance is therefore created on the first read of
            /// SharedInstance, and the runtime's type initializer makes that creation happen once,
            /// even across threads.
            /// </summary>
            static Nested() { }
            internal static readonly PushNotificationMan SharedInstance = new PushNotificationMan();
        }
        public static PushNotificationMan SharedInstance
        {
            get { return Nested.SharedInstance; }
        }

        #endregion


        #region callbacks

        /// <summary>
        /// Callbacks are write-only to callers and hold one delegate each, so assigning replaces
        /// any earlier handler. While a callback is null, the matching plugin event is dropped
        /// silently.
        /// </summary>
        public Action<IDictionary<string, object>> OnNotificationReceived { private get; set; }
        public Action<string, IDictionary<string, object>> OnNotificationOpened { private get; set; }
        public Action<IDictionary<string, object>> OnNotificationDeleted { private get; set; }
        public Action<PushNotificationErrorType, string> OnNotificationError { private get; set; }

        private void SetCallBacks() {
            // An empty or blank token reaching the Token setter removes the stored key.
            // SetPlatformType writes only when no platform string is stored yet.
            CrossPushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                Token = p.Token;
                SetPlatformType();
            };
            CrossPushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                // Notifications with null Data are not forwarded, so receivers can assume a
                // non-null dictionary.
                if (p.Data != null)
                {
                    OnNotificationReceived?.Invoke(p.Data);
                }
            };
            CrossPushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                // An opened notification is forwarded only when it has both a non-blank identifier
                // and data, and is otherwise ignored.
                if (!String.IsNullOrWhiteSpace(p.Identifier) && p.Data != null)
                {
                    OnNotificationOpened?.Invoke(p.Identifier, p.Data);
                }
            };
            CrossPushNotification.Current.OnNotificationDeleted += (s, p) =>
            {
                if (p.Data != null)
                {
                    OnNotificationDeleted?.Invoke(p.Data);
                }
            };
            CrossPushNotification.Current.OnNotificationError += (s, p) =>
            {
                // Errors with a blank message are dropped, even though they carry a type.
                if (!String.IsNullOrWhiteSpace(p.Message))
                {
                    OnNotificationError?.Invoke(p.Type, p.Message);
                }
            };
        }

        #endregion


        #region public methods

        public bool IsPushNotificationsAvailable
        {
            // Resolves the platform implementation through DependencyService on every read, so
            // nothing is cached here.
            get { return DependencyService.Get<IPushNotifications>().IsNotificationsAvailable(); }
        }

        // User grants manager permission to launch all notification actions.
        public void UserRequestedNotifications()
        {
            if (!DependencyService.Get<IPushNotifications>().IsNotificationsAvailable())
            {
                // This device does not support push notifications.
                return;
            }
            // With no plugin token yet, registration is started and the token arrives later
            // through OnTokenRefresh, so Token can still be null when this method returns. With a
            // token present, it is copied into storage without triggering a refresh, so
            // PlatformType is not set on this path.
            if (String.IsNullOrWhiteSpace(CrossPushNotification.Current.Token))
            {
                CrossPushNotification.Current.RegisterForPushNotifications();
            }
            else
            {
                Token = CrossPushNotification.Current.Token;
            }
            // The opt-in flag is set even while the token is still pending, so a flight request
            // made before the refresh fails only on the token or platform check.
            HasUserRequestedNotifications = true;
        }

        // User requests that manager stop launching any notification actions.
        public void UserRequestedToDeregisterNotifications()
        {
            // Clearing Token removes its stored key, and setting the flag false removes that key
            // as well. The per-category preferences below are kept, so they survive a later
            // re-registration.
            CrossPushNotification.Current.UnregisterForPushNotifications();
            Token = null;
            HasUserRequestedNotifications = false;
        }

        // User grants permission for flight specific notifications.
        public void SetPushNotificationForFlight(Flight flight, string appType, long expirationEpoch, Action<bool, long?> eventHandler) {
            // Nil out flight if it is nonsensical.
            if (flight == null || String.IsNullOrWhiteSpace(flight.MfapiFlightID) || !HasUserRequestedNotifications || Token == null || PlatformType == null || String.IsNullOrWhiteSpace(DeploymentID))
            {
                // Any missing precondition answers synchronously with (false, null) and the server
                // is never contacted. Examples are a null flight, a blank MFapi flight ID, no
                // opt-in, no token, no platform string or no deployment ID.
                eventHandler?.Invoke(false, null);
                return;
            }

            // Extract desired language.
            var language = AppResources.Culture.TwoLetterISOLanguageName;

            // Extract airline data from flight in SQLite Airline model.
            var airline = flight.Airline;

            // Create settings for notifications.
            var settings = new NotificationSettings();

            // Values from app.
            settings.AppType = appType;
            // Token, PlatformType and DeploymentID have already been checked as non-null above, so
            // these fields are always filled here.
            settings.DeviceToken = Token;
            settings.FlightID = flight.MfapiFlightID;
            settings.OperatingSystem = PlatformType;
            settings.AirlineICAO = airline?.Icao;
            // The flight number is sent only when an airline is attached, so it is always paired
            // with that airline's ICAO code. Without an airline, both fields are null.
            settings.FlightNumber = airline != null ? flight.FlightNumber : null;
            settings.DeploymentID = DeploymentID;
            settings.ExpirationEpoch = expirationEpoch;
            settings.Language = language;
            settings.NotificationID = flight.NotificationID == null ? null : flight.NotificationID;
            // A blank user ID is normalized to null so the request never carries an empty or
            // whitespace value.
            settings.UserID = !String.IsNullOrWhiteSpace(flight.UserID) ? flight.UserID : null;

            // Settings the user set in app.
            settings.NotifyOnLanded = NotifyOnLanded;
            // Reading these preference getters for the first time writes their defaults into
            // Properties and triggers a save, so building the settings can change storage.
            settings.NotifyOnDeparted = NotifyOnDeparted;
            settings.NotifyGateChange = NotifyGateChange;
            settings.NotifyBaggageChange = NotifyBaggageChange;
            settings.NotifyPointsOfInterest = NotifyPointsOfInterest;
            settings.PreDepartureStartTime = PreDepartureStartTime;
            settings.DelayIncrement = DelayIncrement;

            // Create internal mfapi man if it does not exist.
            if (_mfapiMan == null) {
                // The MFapiMan is created once with the appType of the first call. Later calls
                // reuse it even if they pass a different appType, although settings.AppType still
                // carries the current value.
                _mfapiMan = new MFapiMan(appType);
            }

            // Handle outgoing message.
            var mfEventHandler = new Action<bool, MFNotificationsResponseRoot>(
                (success, rootResponse) =>
                {
                    MFFlightNotification notification = null;
                    // Success needs the server flag, a non-null root and a non-null list. Only the
                    // first entry is used, so an empty list also ends in failure.
                    if (success && rootResponse != null && rootResponse.flightNotifications != null) {
                        notification = rootResponse.flightNotifications.FirstOrDefault();
                    }
                    if (notification != null)
                    {
                        // The caller is told about the new notification ID before
                        // NotificationSetByMfapi runs.
                        eventHandler?.Invoke(true, notification.notificationID);
                        NotificationSetByMfapi(notification);
                    }
                    else
                    {
                        eventHandler?.Invoke(false, null);
                    }
                }
            );

            // Fire away.
            _mfapiMan.SetPushNotification(settings, mfEventHandler);
        }

        // Respond to successful notification setting to the server.
        private void NotificationSetByMfapi(MFFlightNotification notification) {
        }

        #endregion


        #region exposed global stored settings

        // DevicePushNotificationToken is the unique address of our app.
        // The persistant NoticationID is stored on the Flight, so we don't store it here.
        // This is because it is possibly multiple NoticationIDs (one per user flight).
        private string _tokenKey = "PushNotificationManTokenKey";
        /// <summary>
        /// Returns null when no token has been stored. The value is read from Properties on every
        /// access rather than cached in a field.
        /// </summary>
        public string Token
        {
            get
            {
                if (Application.Current.Properties.ContainsKey(_tokenKey))
                {
                    return (string)Application.Current.Properties[_tokenKey];
                }
                return null;
            }
            private set {
                // A null, empty or whitespace value is stored as the absence of the key, so the
                // getter yields null rather than a blank string.
                if (!String.IsNullOrWhiteSpace(value))
                {
                    if (Application.Current.Properties.ContainsKey(_tokenKey))
                    {
                        Application.Current.Properties[_tokenKey] = value;
                    }
                    else
                    {
                        Application.Current.Properties.Add(_tokenKey, value);
                    }
                }
                else
                {
                    if (Application.Current.Properties.ContainsKey(_tokenKey))
                    {
                        Application.Current.Properties.Remove(_tokenKey);
                    }
                }
                // The save is started but not awaited. The in-memory dictionary is already
                // updated, but it may not be on disk yet if the app is killed right away.
                Application.Current.SavePropertiesAsync();
            }
        }
        private string _platformTypeKey = "PushNotificationManPlatformTypeKey";
        /// <summary>
        /// Read-only to callers. SetPlatformType is the only writer, and it runs only from the
        /// token-refresh handler.
        /// </summary>
        public string PlatformType
        {
            get
            {
                if (Application.Current.Properties.ContainsKey(_platformTypeKey))
                {
                    return (string)Application.Current.Properties[_platformTypeKey];
                }
                return null;
            }
        }
        private void SetPlatformType()
        {
            // Once a non-blank platform string is stored it is never rewritten, even by later
            // token refreshes.
            if (String.IsNullOrWhiteSpace(PlatformType))
            {
                string platform = null;

                // Save the platform string as needed by MFapi.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        platform = "ios";
                        break;
                    case Device.Android:
                        platform = "droid";
                        break;
                }

                // The key can already exist here only when it holds a null or blank value, as in
                // the non-iOS, non-Android case.
                if (Application.Current.Properties.ContainsKey(_platformTypeKey))
                {
                    Application.Current.Properties[_platformTypeKey] = platform;
                }
                else
                {
                    Application.Current.Properties.Add(_platformTypeKey, platform);
                }
                Application.Current.SavePropertiesAsync();
            }
        }

        #endregion


        #region internal - user settings for push notifications

        // We store if the user has requested notifications in either ON or OFF state.
        // If this is OFF, we won't send in push notification requests to the backend, regardless of the rest of the settings.
        private string _userRequestedNotificationsKey = "PushNotificationManUserRequestedNotificationsKey";
        /// <summary>
        /// False is stored as the absence of the key, so a fresh install and a deregistered user
        /// both read false.
        /// </summary>
        private bool HasUserRequestedNotifications
        {
            get
            {
                if (Application.Current.Properties.ContainsKey(_userRequestedNotificationsKey))
                {
                    // The stored value must be a boxed bool, because the cast unboxes it directly.
                    return (bool)Application.Current.Properties[_userRequestedNotificationsKey];
                }
                return false;
            }
            set
            {
                if (value)
                {
                    if (Application.Current.Properties.ContainsKey(_userRequestedNotificationsKey))
                    {
                        Application.Current.Properties[_userRequestedNotificationsKey] = true;
                    }
                    else {
                        Application.Current.Properties.Add(_userRequestedNotificationsKey, true);
                    }
                }
                else
                {
                    if (Application.Current.Properties.ContainsKey(_userRequestedNotificationsKey))
                    {
                        Application.Current.Properties.Remove(_userRequestedNotificationsKey);
                    }
                }
                Application.Current.SavePropertiesAsync();
            }
        }

        private string _notifyOnLandedKey = "PushNotificationManNotifyOnLandedKey";
        /// <summary>
        /// The getter has a side effect: on first read it adds the default true and saves, so later
        /// reads come from storage.
        /// </summary>
        public bool NotifyOnLanded
        {
            get
            {
                if (Application.Current.Properties.ContainsKey(_notifyOnLandedKey))
                {
                    return (bool)Application.Current.Properties[_notifyOnLandedKey];
                }
                Application.Current.Properties.Add(_notifyOnLandedKey, true);
                Application.Current.SavePropertiesAsync();
                return true;
            }
            set {
                if (Application.Current.Properties.ContainsKey(_notifyOnLandedKey))
                {
                    Application.Current.Properties[_notifyOnLandedKey] = value;
                }
                else {
                    Application.Current.Properties.Add(_notifyOnLandedKey, value);
                }
                Application.Current.SavePropertiesAsync();
            }
        }

        private string _notifyOnDepartedKey = "PushNotificationManNotifyOnDepartedKey";
        /// <summary>
        /// This follows the same pattern as NotifyOnLanded, defaulting to true and persisting that
        /// default on first read.
        /// </summary>
        public bool NotifyOnDeparted
        {
            get
            {
                if (Application.Current.Properties.ContainsKey(_notifyOnDepartedKey))
                {
                    return (bool)Application.Current.Properties[_notifyOnDepartedKey];
                }
                Application.Current.Properties.Add(_notifyOnDepartedKey, true);
                Application.Current.SavePropertiesAsync();
                return true;
            }
            set {
                if (Application.Current.Properties.ContainsKey(_notifyOnDepartedKey))
                {
                    Application.Current.Properties[_notifyOnDepartedKey] = value;
                }
                else {
                    Application.Current.Properties.Add(_notifyOnDepartedKey, value);
                }
                Application.Current.SavePropertiesAsync();
            }
        }

        private string _notifyOnGateChangeKey = "PushNotificationManNotifyOnGateChangeKey";
        /// <summary>
        /// This defaults to true, and that default is written to storage the first time the
        /// property is read.
        /// </summary>
        public bool NotifyGateChange
        {
            get
            {
                if (Application.Current.Properties.ContainsKey(_notifyOnGateChangeKey))
                {
                    return (bool)Application.Current.Properties[_notifyOnGateChangeKey];
                }
                Application.Current.Properties.Add(_notifyOnGateChangeKey, true);
                Application.Current.SavePropertiesAsync();
                return true;
            }
            set {
                if (Application.Current.Properties.ContainsKey(_notifyOnGateChangeKey))
                {
                    Application.Current.Properties[_notifyOnGateChangeKey] = value;
                }
                else {
                    Application.Current.Properties.Add(_notifyOnGateChangeKey, value);
                }
                Application.Current.SavePropertiesAsync();
            }
        }

        private string _notifyOnBaggageChangeKey = "PushNotificationManNotifyOnBaggageChangeKey";
        /// <summary>
        /// This defaults to true, and that default is written to storage the first time the
        /// property is read.
        /// </summary>
        public bool NotifyBaggageChange
        {
            get
            {
                if (Application.Current.Properties.ContainsKey(_notifyOnBaggageChangeKey))
                {
                    return (bool)Application.Current.Properties[_notifyOnBaggageChangeKey];
                }
                Application.Current.Properties.Add(_notifyOnBaggageChangeKey, true);
                Application.Current.SavePropertiesAsync();
                return true;
            }
            set {
                if (Application.Current.Properties.ContainsKey(_notifyOnBaggageChangeKey))
                {
                    Application.Current.Properties[_notifyOnBaggageChangeKey] = value;
                }
                else {
                    Application.Current.Properties.Add(_notifyOnBaggageChangeKey, value);
                }
                Application.Current.SavePropertiesAsync();
            }
        }

        private string _notifyOnPointsOfInterestKey = "PushNotificationManNotifyOnPointsOfInterestKey";
        /// <summary>
        /// This is the only boolean preference whose persisted first-read default is false.
        /// </summary>
        public bool NotifyPointsOfInterest
        {
            get
            {
                if (Application.Current.Properties.ContainsKey(_notifyOnPointsOfInterestKey))
                {
                    return (bool)Application.Current.Properties[_notifyOnPointsOfInterestKey];
                }
                // This defaults to OFF.
                Application.Current.Properties.Add(_notifyOnPointsOfInterestKey, false);
                Application.Current.SavePropertiesAsync();
                return false;
            }
            set {
                if (Application.Current.Properties.ContainsKey(_notifyOnPointsOfInterestKey))
                {
                    Application.Current.Properties[_notifyOnPointsOfInterestKey] = value;
                }
                else {
                    Application.Current.Properties.Add(_notifyOnPointsOfInterestKey, value);
                }
                Application.Current.SavePropertiesAsync();
            }
        }

        private string _preDepartureStartTimeKey = "PushNotificationManPreDepartureStartTimeKey";
        /// <summary>
        /// The first read stores and returns 86400. The value is passed unchanged to
        /// NotificationSettings.PreDepartureStartTime.
        /// </summary>
        public int PreDepartureStartTime
        {
            get
            {
                if (Application.Current.Properties.ContainsKey(_preDepartureStartTimeKey))
                {
                    // The stored value must be a boxed int, because a value stored as another
                    // numeric type would fail this unboxing cast.
                    return (int)Application.Current.Properties[_preDepartureStartTimeKey];
                }
                Application.Current.Properties.Add(_preDepartureStartTimeKey, 86400);
                Application.Current.SavePropertiesAsync();
                return 86400;
            }
            set
            {
                if (Application.Current.Properties.ContainsKey(_preDepartureStartTimeKey))
                {
                    Application.Current.Properties[_preDepartureStartTimeKey] = value;
                }
                else
                {
                    Application.Current.Properties.Add(_preDepartureStartTimeKey, value);
                }
                Application.Current.SavePropertiesAsync();
            }
        }

        private string _delayIncrementKey = "PushNotificationManDelayIncrementKey";
        /// <summary>
        /// The first read stores and returns 600, which is copied unchanged into
        /// NotificationSettings.DelayIncrement for each flight request.
        /// </summary>
        public int DelayIncrement
        {
            get
            {
                if (Application.Current.Properties.ContainsKey(_delayIncrementKey))
                {
                    return (int)Application.Current.Properties[_delayIncrementKey];
                }
                Application.Current.Properties.Add(_delayIncrementKey, 600);
                Application.Current.SavePropertiesAsync();
                return 600;
            }
            set
            {
                if (Application.Current.Properties.ContainsKey(_delayIncrementKey))
                {
                    Application.Current.Properties[_delayIncrementKey] = value;
                }
                else {
                    Application.Current.Properties.Add(_delayIncrementKey, value);
                }
                Application.Current.SavePropertiesAsync();
            }
        }

        #endregion


        #region utilities

        private string _deploymentID;
        private string DeploymentID {
            get {
                // A non-blank package name is cached for the life of the singleton. A blank result
                // is not cached, so the lookup is retried on the next read.
                if (String.IsNullOrWhiteSpace(_deploymentID)) {
                    _deploymentID = DependencyService.Get<IDeploymentInfo>().PackageName;
                }
                return _deploymentID;
            }
        }

        /// <summary>
        /// This is created lazily by SetPushNotificationForFlight and then reused for every later
        /// flight request.
        /// </summary>
        private MFapiMan _mfapiMan;

        #endregion
    }
}
