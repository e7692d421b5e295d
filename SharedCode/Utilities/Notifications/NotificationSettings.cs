/*
 * Carries one device's alert choices for one flight as plain settable properties, with no logic or
 * checks of its own.
 */
namespace SharedCode.Utilities.Notifications {
    public class NotificationSettings {
        public string AppType { get; set; }
        public string DeviceToken { get; set; }
        public string FlightID { get; set; }
        public string OperatingSystem { get; set; }
        public string DeploymentID { get; set; }
        public long ExpirationEpoch { get; set; }
        public string Language { get; set; }
        public string AirlineICAO { get; set; }
        public string FlightNumber { get; set; }
        /// <summary>
        /// Nullable, so an absent id stays null, while the other numbers default to 0.
        /// </summary>
        public long? NotificationID { get; set; }
        public string UserID { get; set; }

        /// <summary>
        /// Each flag defaults to false, so an alert type stays off unless it is set.
        /// </summary>
        public bool NotifyOnLanded { get; set; }
        public bool NotifyOnDeparted { get; set; }
        public bool NotifyGateChange { get; set; }
        public bool NotifyBaggageChange { get; set; }
        public bool NotifyPointsOfInterest { get; set; }

        public int PreDepartureStartTime { get; set; }
        public int DelayIncrement { get; set; }
    }
}
