/*
 * Plain data classes that Newtonsoft.Json fills from the service's JSON. MFapiMan deserializes
 * MFStatusResponseRoot for status lookups and MFNotificationsResponseRoot for notification
 * requests, and the other classes nest inside MFFlight or those roots. Property names follow the
 * JSON keys with no attributes, so renaming a property changes which key it binds to. Nullable
 * members stay null when a key is absent or null, while non-nullable value members default to zero
 * or false when the key is absent.
 */
using System;
using System.Collections.Generic;

namespace SharedCode.Model.Mfapi {
    public class MFAirline {
        public string iata { get; set; }
        public string icao { get; set; }
        public string fsCode { get; set; }
        public bool active { get; set; }
        public long lastUpdated { get; set; }
        public string defaultName { get; set; }
        public string logoPng { get; set; }
        public string logoSvg { get; set; }
    }

    public class MFAirportResources {
        public string departureTerminal { get; set; }
        public string departureGate { get; set; }
        public string arrivalTerminal { get; set; }
        public string arrivalGate { get; set; }
        public string baggage { get; set; }
    }

    public class MFCodeShare {
        public string airlineICAO { get; set; }
        public string flightNumber { get; set; }
        public string relationship { get; set; }
        public MFAirline airline { get; set; }
    }

    /// <summary>
    /// One flight as it appears in flightStatuses. Times are held as long numbers, and nested
    /// objects are null when the JSON omits them.
    /// </summary>
    public class MFFlight {
        public string flightID { get; set; }
        public long lastStatusUpdate { get; set; }
        /// <summary>
        /// Nullable, unlike lastStatusUpdate, so a flight without track data keeps null here
        /// instead of 0.
        /// </summary>
        public long? lastTrackUpdate { get; set; }
        public string fsFlightID { get; set; }
        public string airlineICAO { get; set; }
        public string flightNumber { get; set; }
        public string originICAO { get; set; }
        public string destinationICAO { get; set; }
        public string divertedICAO { get; set; }
        public long departureDateUTC { get; set; }
        public long departureDateLocal { get; set; }
        public long arrivalDateUTC { get; set; }
        public long arrivalDateLocal { get; set; }
        public string status { get; set; }
        public string aircraftRegNumber { get; set; }
        public string uplineID { get; set; }
        public string downlineID { get; set; }

        public string scheduledEquipmentIATA { get; set; }
        public string actualEquipmentIATA { get; set; }
        public string originIATA { get; set; }
        public string destinationIATA { get; set; }
        public string divertedIATA { get; set; }

        public MFAirportResources airportResources { get; set; }
        /// <summary>
        /// These lists are null, not empty, when their key is missing.
        /// </summary>
        public List<MFCodeShare> codeShares { get; set; }
        public MFFlightDurations flightDurations { get; set; }
        public MFOperationalTimes operationalTimes { get; set; }
        public MFServices services { get; set; }
        public List<MFTrackPoint> trackPoints { get; set; }
        public List<MFWayPoint> wayPoints { get; set; }
    }

    /// <summary>
    /// Minute counts are held as short?, so each must fit in -32768..32767; a larger number fails
    /// deserialization, and a missing value stays null.
    /// </summary>
    public class MFFlightDurations {
        public short? scheduledBlockMinutes { get; set; }
        public short? blockMinutes { get; set; }
        public short? scheduledAirMinutes { get; set; }
        public short? airMinutes { get; set; }
        public short? scheduledTaxiOutMinutes { get; set; }
        public short? taxiOutMinutes { get; set; }
        public short? scheduledTaxiInMinutes { get; set; }
        public short? taxiInMinutes { get; set; }
    }

    /// <summary>
    /// One registered notification as listed in MFNotificationsResponseRoot.flightNotifications;
    /// its fields mirror the query parameters that UrlForFlightNotification builds.
    /// </summary>
    public class MFFlightNotification {
        public string flightID { get; set; }
        public long notificationID { get; set; }
        public string deviceNotificationsID { get; set; }
        public string deploymentID { get; set; }
        public string operatingSystem { get; set; }
        public string userID { get; set; }
        public bool notifyOnLanded { get; set; }

        public bool notifyOnDeparted { get; set; }
        public bool notifyGateChange { get; set; }
        public bool notifyBaggageChange { get; set; }
        public bool notifyPointsOfInterest { get; set; }
        public int preDepartureStartTime { get; set; }
        public short delayIncrement { get; set; }
        /// <summary>
        /// createdOn is the only DateTime member; every other time-like field is a number.
        /// </summary>
        public DateTime? createdOn { get; set; }
        public long expirationEpoch { get; set; }
        public string airlineICAO { get; set; }
        public string flightNumber { get; set; }
        public string language { get; set; }
    }

    /// <summary>
    /// Root of every status response. An empty or missing flightStatuses makes the single-flight
    /// async lookup return null and the list lookups return an empty list.
    /// </summary>
    public class MFStatusResponseRoot {
        public List<MFFlight> flightStatuses { get; set; }
    }

    public class MFTrackResponseRoot {
        public List<MFFlight> flightTracks { get; set; }
    }

    /// <summary>
    /// success comes from the body and is passed through untouched; MFapiMan decides success from
    /// parsing alone.
    /// </summary>
    public class MFNotificationsResponseRoot {
        public List<MFFlightNotification> flightNotifications { get; set; }
        public bool success { get; set; }
    }

    public class MFOperationalTimes {
        public long? publishedDeparture { get; set; }
        public long? publishedArrival { get; set; }

        /// <summary>
        /// scheduledGateDeparture and scheduledGateArrival are the only non-nullable times here. A
        /// missing key gives 0, while a JSON null makes deserialization throw, which MFapiMan
        /// treats as a failed request.
        /// </summary>
        public long scheduledGateDeparture { get; set; }
        public long? estimatedGateDeparture { get; set; }
        public long? actualGateDeparture { get; set; }
        public long? flightPlanPlannedDeparture { get; set; }
        public long? estimatedRunwayDeparture { get; set; }
        public long? actualRunwayDeparture { get; set; }

        public long scheduledGateArrival { get; set; }
        public long? estimatedGateArrival { get; set; }
        public long? actualGateArrival { get; set; }
        public long? flightPlanPlannedArrival { get; set; }
        public long? estimatedRunwayArrival { get; set; }
        public long? actualRunwayArrival { get; set; }
    }

    public class MFServices {
        public string flightType { get; set; }
        public string serviceClasses { get; set; }
        public string restrictions { get; set; }
        public short? seats_cabin_business { get; set; }
        public short? seats_cabin_coach { get; set; }
        public short? seats_cabin_first { get; set; }
    }

    /// <summary>
    /// One position sample on a flight's track. Latitude and longitude are float, so only about
    /// seven significant digits are kept.
    /// </summary>
    public class MFTrackPoint {
        public long timestamp { get; set; }
        public string updateType { get; set; }
        public int altitude_ft { get; set; }
        public string altitudeChange { get; set; }
        public string altitudeStatus { get; set; }
        public short groundSpeed_kts { get; set; }
        public float latitudeNonNullable { get; set; }
        public float longitudeNonNullable { get; set; }
    }

    /// <summary>
    /// A route point with the same float coordinate members as MFTrackPoint, plus a short index.
    /// </summary>
    public class MFWayPoint {
        public short index { get; set; }
        public float latitudeNonNullable { get; set; }
        public float longitudeNonNullable { get; set; }
    }
}
