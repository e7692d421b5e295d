// Stand-in for the shared part of the Plugin.PushNotification package, which no registry
// serves: the members the app calls. Registering gives the device a new token, reported
// through OnTokenRefresh as the push service would.
using System;
using System.Collections.Generic;
using Plugin.PushNotification.Abstractions;

namespace Plugin.PushNotification.Abstractions
{
    public enum PushNotificationErrorType
    {
        Unknown,
        PermissionDenied,
        RegistrationFailed,
        UnregistrationFailed
    }

    public class PushNotificationTokenEventArgs : EventArgs
    {
        public PushNotificationTokenEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    public class PushNotificationDataEventArgs : EventArgs
    {
        public PushNotificationDataEventArgs(IDictionary<string, object> data) { Data = data; }
        public IDictionary<string, object> Data { get; }
    }

    public class PushNotificationResponseEventArgs : EventArgs
    {
        public PushNotificationResponseEventArgs(IDictionary<string, object> data, string identifier) { Data = data; Identifier = identifier; }
        public string Identifier { get; }
        public IDictionary<string, object> Data { get; }
    }

    public class PushNotificationErrorEventArgs : EventArgs
    {
        public PushNotificationErrorEventArgs(PushNotificationErrorType type, string message) { Type = type; Message = message; }
        public PushNotificationErrorType Type { get; }
        public string Message { get; }
    }

    public interface IPushNotification
    {
        string Token { get; }
        event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;
        event EventHandler<PushNotificationDataEventArgs> OnNotificationDeleted;
        event EventHandler<PushNotificationErrorEventArgs> OnNotificationError;
        void RegisterForPushNotifications();
        void UnregisterForPushNotifications();
    }
}

namespace Plugin.PushNotification
{
    public class PushNotificationImplementation : IPushNotification
    {
        public string Token { get; private set; }
        public event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;
        public event EventHandler<PushNotificationDataEventArgs> OnNotificationDeleted;
        public event EventHandler<PushNotificationErrorEventArgs> OnNotificationError;

        public void RegisterForPushNotifications()
        {
            // Unlike the package, which gets its token from the platform's push service, this stub
            // makes a new random 32-hex-digit token on the spot and raises OnTokenRefresh at once,
            // on the caller's thread.
            Token = Guid.NewGuid().ToString("N");
            OnTokenRefresh?.Invoke(this, new PushNotificationTokenEventArgs(Token));
        }

        public void UnregisterForPushNotifications()
        {
            Token = null;
        }

        /// <summary>
        /// Hands an opened notification to the app, as the platform side does.
        /// </summary>
        public void NotificationOpened(string identifier, IDictionary<string, object> data)
        {
            OnNotificationOpened?.Invoke(this, new PushNotificationResponseEventArgs(data, identifier));
        }
    }

    public static class CrossPushNotification
    {
        static readonly PushNotificationImplementation _current = new PushNotificationImplementation();

        public static IPushNotification Current => _current;

        /// <summary>
        /// The implementation, for the platform side.
        /// </summary>
        public static PushNotificationImplementation Implementation => _current;
    }
}
