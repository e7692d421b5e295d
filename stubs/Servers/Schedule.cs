// Stand-in for the flight-status API's data: the statuses of the scheduled flights, computed from
// the schedule, the date asked for and the current time.
using System.Text.Json.Nodes;

namespace Servers
{
    public class Schedule
    {
        readonly JsonArray _flights;
        readonly Dictionary<string, JsonObject> _airports = new Dictionary<string, JsonObject>();

        public Schedule(JsonArray flights, JsonArray airports)
        {
            _flights = flights;
            foreach (JsonObject airport in airports)
            {
                _airports[(string)airport["ia"]] = airport;
                _airports[(string)airport["ic"]] = airport;
            }
        }

        IEnumerable<JsonObject> Flights
        {
            get { return _flights.Select(f => f.AsObject()); }
        }

        static IEnumerable<(string Airline, string Number)> Codes(JsonObject flight)
        {
            yield return ((string)flight["airline"], (string)flight["number"]);
            foreach (var share in flight["codeShares"].AsArray())
            {
                yield return ((string)share[0], (string)share[1]);
            }
        }

        /// <summary>
        /// The status of one flight, from its ID: the operating code and the departure date.
        /// </summary>
        public IEnumerable<JsonObject> ById(string flightId, DateTimeOffset now)
        {
            int dash = flightId.LastIndexOf('-');
            if (dash < 0)
            {
                yield break;
            }
            var date = DateOnly.ParseExact(flightId.Substring(dash + 1), "yyyyMMdd");
            foreach (var flight in Flights.Where(f => (string)f["airline"] + (string)f["number"] == flightId.Substring(0, dash)))
            {
                yield return Status(flight, date, now);
            }
        }

        public IEnumerable<JsonObject> ByFlightNumber(string airline, string number, bool departing, DateOnly date, DateTimeOffset now)
        {
            var flights = Flights.Where(f => Codes(f).Contains((airline.ToUpperInvariant(), number.ToUpperInvariant())));
            return OnDate(flights, departing, date, now);
        }

        public IEnumerable<JsonObject> ByRoute(string origin, string destination, string airline, bool departing, DateOnly date, DateTimeOffset now)
        {
            JsonObject from, to;
            if (!_airports.TryGetValue(origin.ToUpperInvariant(), out from) || !_airports.TryGetValue(destination.ToUpperInvariant(), out to))
            {
                return Enumerable.Empty<JsonObject>();
            }
            var flights = Flights.Where(f => (string)f["from"] == (string)from["ia"] && (string)f["to"] == (string)to["ia"]
                && (string.IsNullOrEmpty(airline) || Codes(f).Any(c => c.Airline == airline.ToUpperInvariant())));
            return OnDate(flights, departing, date, now);
        }

        /// <summary>
        /// The flights that depart (or arrive) on date, in the local time of that airport.
        /// </summary>
        IEnumerable<JsonObject> OnDate(IEnumerable<JsonObject> flights, bool departing, DateOnly date, DateTimeOffset now)
        {
            foreach (var flight in flights)
            {
                for (int daysBefore = departing ? 0 : 2; daysBefore >= 0; daysBefore--)
                {
                    var departureDate = date.AddDays(-daysBefore);
                    var times = new Times(flight, departureDate, Zone(flight, "from"));
                    var arrivalDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(times.ScheduledArrival, Zone(flight, "to")).DateTime);
                    if (departing || arrivalDate == date)
                    {
                        yield return Status(flight, departureDate, now);
                    }
                }
            }
        }

        TimeZoneInfo Zone(JsonObject flight, string end)
        {
            return TimeZoneInfo.FindSystemTimeZoneById((string)_airports[(string)flight[end]]["tz"]);
        }

        /// <summary>
        /// A flight's scheduled times on a departure date, and the delay it runs with that day.
        /// </summary>
        class Times
        {
            public Times(JsonObject flight, DateOnly departureDate, TimeZoneInfo origin)
            {
                var local = departureDate.ToDateTime(TimeOnly.ParseExact((string)flight["departs"], "HH:mm"));
                ScheduledDeparture = new DateTimeOffset(local, origin.GetUtcOffset(local)).ToUniversalTime();
                ScheduledArrival = ScheduledDeparture.AddMinutes((int)flight["minutes"]);
                Id = (string)flight["airline"] + (string)flight["number"] + "-" + departureDate.ToString("yyyyMMdd");
                Delay = TimeSpan.FromMinutes(Id.Sum(c => c) % 4 * 5);
            }

            public string Id { get; }
            public DateTimeOffset ScheduledDeparture { get; }
            public DateTimeOffset ScheduledArrival { get; }
            public TimeSpan Delay { get; }
        }

        /// <summary>
        /// Where the flight stands at now: scheduled (S), in the air (A) or landed (L), with the
        /// estimated times until they pass and the actual ones after.
        /// </summary>
        JsonObject Status(JsonObject flight, DateOnly departureDate, DateTimeOffset now)
        {
            var from = _airports[(string)flight["from"]];
            var to = _airports[(string)flight["to"]];
            var times = new Times(flight, departureDate, Zone(flight, "from"));
            var gateDeparture = times.ScheduledDeparture + times.Delay;
            var runwayDeparture = gateDeparture.AddMinutes(15);
            var gateArrival = times.ScheduledArrival + times.Delay;
            var runwayArrival = gateArrival.AddMinutes(-8);
            var gateOpens = times.ScheduledDeparture.AddHours(-3);
            var baggageKnown = gateArrival.AddMinutes(-30);

            var operational = new JsonObject
            {
                ["scheduledGateDeparture"] = Epoch(times.ScheduledDeparture),
                ["scheduledGateArrival"] = Epoch(times.ScheduledArrival)
            };
            void Time(string name, DateTimeOffset time)
            {
                operational[(now >= time ? "actual" : "estimated") + name] = Epoch(time);
            }
            Time("GateDeparture", gateDeparture);
            Time("RunwayDeparture", runwayDeparture);
            Time("RunwayArrival", runwayArrival);
            Time("GateArrival", gateArrival);

            var resources = flight["resources"].AsArray();
            var events = new[] { times.ScheduledDeparture.AddDays(-7), gateOpens, gateDeparture, runwayDeparture, baggageKnown, runwayArrival, gateArrival };
            var passed = events.Where(e => e <= now).ToList();
            return new JsonObject
            {
                ["flightID"] = times.Id,
                ["lastStatusUpdate"] = Epoch(passed.Count > 0 ? passed.Max() : now),
                ["airlineICAO"] = (string)flight["airline"],
                ["flightNumber"] = (string)flight["number"],
                ["originICAO"] = (string)from["ic"],
                ["originIATA"] = (string)from["ia"],
                ["destinationICAO"] = (string)to["ic"],
                ["destinationIATA"] = (string)to["ia"],
                ["departureDateUTC"] = Epoch(times.ScheduledDeparture),
                ["arrivalDateUTC"] = Epoch(times.ScheduledArrival),
                ["departureDateLocal"] = LocalEpoch(times.ScheduledDeparture, Zone(flight, "from")),
                ["arrivalDateLocal"] = LocalEpoch(times.ScheduledArrival, Zone(flight, "to")),
                ["status"] = now >= runwayArrival ? "L" : now >= gateDeparture ? "A" : "S",
                ["scheduledEquipmentIATA"] = (string)flight["aircraft"],
                ["airportResources"] = new JsonObject
                {
                    ["departureTerminal"] = (string)resources[0],
                    ["departureGate"] = now >= gateOpens ? (string)resources[1] : null,
                    ["arrivalTerminal"] = (string)resources[2],
                    ["arrivalGate"] = (string)resources[3],
                    ["baggage"] = now >= baggageKnown ? (string)resources[4] : null
                },
                ["codeShares"] = new JsonArray(flight["codeShares"].AsArray().Select(s => (JsonNode)new JsonObject
                {
                    ["airlineICAO"] = (string)s[0],
                    ["flightNumber"] = (string)s[1],
                    ["relationship"] = "Codeshare"
                }).ToArray()),
                ["operationalTimes"] = operational
            };
        }

        static long Epoch(DateTimeOffset time)
        {
            return time.ToUnixTimeSeconds();
        }

        static long LocalEpoch(DateTimeOffset time, TimeZoneInfo zone)
        {
            return new DateTimeOffset(TimeZoneInfo.ConvertTime(time, zone).DateTime, TimeSpan.Zero).ToUnixTimeSeconds();
        }
    }
}
