// Stand-in for the app's three servers: the flight-status API, the image store and the resources
// API, answered by one local program bound to 127.0.0.1 on the port given as its argument, from
// the small data set in data/. Each request is printed as it comes in. A second argument paces
// the answers: that many milliseconds between chunks of 512 bytes, as a slow network would.
// GET /clock?offset=SECONDS moves the status API's clock that far from the real time, so a test
// can see flights depart and land.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

int port = int.Parse(args[0]);
var servers = new Servers.Answers(Path.Combine(AppContext.BaseDirectory, "data"), args.Length > 1 ? int.Parse(args[1]) : 0);
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"listening on http://127.0.0.1:{port}/");
while (true)
{
    var context = listener.GetContext();
    ThreadPool.QueueUserWorkItem(_ => servers.Answer(context));
}

namespace Servers
{
    public class Answers
    {
        /// <summary>
        /// When the data set last changed: the resources API's lastUpdated.
        /// </summary>
        const long DataSetVersion = 1764547200;

        readonly string _data;
        readonly int _pace;
        readonly JsonArray _airports;
        readonly JsonArray _airlines;
        readonly JsonArray _equipment;
        readonly Schedule _schedule;
        readonly List<JsonObject> _notifications = new List<JsonObject>();
        TimeSpan _clockOffset;

        public Answers(string data, int pace)
        {
            _data = data;
            _pace = pace;
            _airports = Load("airports.json");
            _airlines = Load("airlines.json");
            _equipment = Load("equipment.json");
            _schedule = new Schedule(Load("schedule.json"), _airports);
        }

        JsonArray Load(string file)
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(_data, file))).AsArray();
        }

        public void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            Console.WriteLine($"{request.HttpMethod} {request.RawUrl}");
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            try
            {
                if (path.Length == 3 && path[0] == "airlines" && path[1] == "png")
                {
                    Send(context, "image/png", File.ReadAllBytes(Path.Combine(_data, "blank.png")));
                }
                else if (path.Length == 4 && path[0] == "equipment" && path[1] == "image" && path[2] == "small")
                {
                    Send(context, "image/jpeg", File.ReadAllBytes(Path.Combine(_data, "blank.jpg")));
                }
                else if (path.Length == 6 && path[0] == "mfapi" && path[1] == "resources" && path[3] != "" && path[4] == "update")
                {
                    SendJson(context, Resources(path[3], long.Parse(path[5]), request.QueryString["language"] ?? "en"));
                }
                else if (path.Length == 1 && path[0] == "clock")
                {
                    _clockOffset = TimeSpan.FromSeconds(long.Parse(request.QueryString["offset"]));
                    SendJson(context, new JsonObject { ["now"] = (DateTimeOffset.UtcNow + _clockOffset).ToUnixTimeSeconds() });
                }
                else if (path.Length >= 7 && path[0] == "mfapi" && path[1] == "MFTracker" && path[3] != "")
                {
                    SendJson(context, Status(path.Skip(4).ToArray(), request.QueryString));
                }
                else
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is KeyNotFoundException)
            {
                Console.WriteLine(e.Message);
                context.Response.StatusCode = 400;
                context.Response.Close();
            }
        }

        void SendJson(HttpListenerContext context, JsonNode body)
        {
            if (body == null)
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            Send(context, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(body.ToJsonString()));
        }

        void Send(HttpListenerContext context, string contentType, byte[] body)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            for (int sent = 0; sent < body.Length; sent += 512)
            {
                context.Response.OutputStream.Write(body, sent, Math.Min(512, body.Length - sent));
                context.Response.OutputStream.Flush();
                Thread.Sleep(_pace);
            }
            context.Response.Close();
        }

        /// <summary>
        /// A whole table in language, or an empty list when since is already the data set's
        /// version.
        /// </summary>
        JsonNode Resources(string controller, long since, string language)
        {
            string list;
            JsonArray rows;
            switch (controller)
            {
                case "airport": list = "airports"; rows = _airports; break;
                case "airline": list = "airlines"; rows = _airlines; break;
                case "equipment": list = "equipments"; rows = _equipment; break;
                default: return null;
            }
            var answer = new JsonArray();
            if (since < DataSetVersion)
            {
                foreach (var row in rows)
                {
                    answer.Add(Row(row.AsObject(), language));
                }
            }
            return new JsonObject { ["lastUpdated"] = DataSetVersion, [list] = answer };
        }

        static JsonObject Row(JsonObject source, string language)
        {
            var row = new JsonObject { ["a"] = true, ["lu"] = DataSetVersion };
            foreach (var field in source.Where(f => f.Key != "names"))
            {
                row[field.Key] = field.Value.DeepClone();
            }
            row["dn"] = source["n"]?.DeepClone();
            var names = source["names"]?.AsObject();
            if (names != null)
            {
                var english = names["en"].AsArray();
                var local = (names[language] ?? english).AsArray();
                row["dn"] = english[0].DeepClone();
                row["dci"] = english[1].DeepClone();
                row["dc"] = english[2].DeepClone();
                row["n"] = local[0].DeepClone();
                row["ci"] = local[1].DeepClone();
                row["c"] = local[2].DeepClone();
            }
            return row;
        }

        /// <summary>
        /// The status API: statuses by flight ID, by flight number and date, by route and date,
        /// and the notification registration.
        /// </summary>
        JsonNode Status(string[] path, System.Collections.Specialized.NameValueCollection query)
        {
            var now = DateTimeOffset.UtcNow + _clockOffset;
            IEnumerable<JsonObject> statuses;
            if (path[0] == "flight" && path[1] == "status" && path.Length == 3)
            {
                statuses = _schedule.ById(path[2], now);
            }
            else if (path[0] == "flight" && path[1] == "status" && path.Length == 8)
            {
                statuses = _schedule.ByFlightNumber(path[2], path[3], path[4] == "dep", Date(path, 5), now);
            }
            else if (path[0] == "route" && path[1] == "status" && path.Length == 8)
            {
                statuses = _schedule.ByRoute(path[2], path[3], query["filterAirlineICAO"], path[4] == "dep", Date(path, 5), now);
            }
            else if (path[0] == "notifications" && path[1] == "set" && path.Length == 3)
            {
                return Register(path[2], query, now);
            }
            else
            {
                return null;
            }
            return new JsonObject { ["flightStatuses"] = new JsonArray(statuses.ToArray()) };
        }

        static DateOnly Date(string[] path, int index)
        {
            return new DateOnly(int.Parse(path[index]), int.Parse(path[index + 1]), int.Parse(path[index + 2]));
        }

        /// <summary>
        /// Keeps a device's registration for a flight's notifications and answers with its ID.
        /// </summary>
        JsonNode Register(string flightId, System.Collections.Specialized.NameValueCollection query, DateTimeOffset now)
        {
            lock (_notifications)
            {
                var registration = new JsonObject
                {
                    ["notificationID"] = _notifications.Count + 1,
                    ["flightID"] = flightId,
                    ["deviceNotificationsID"] = query["deviceNotificationsID"],
                    ["deploymentID"] = query["deploymentID"],
                    ["operatingSystem"] = query["operatingSystem"],
                    ["userID"] = query["userID"],
                    ["airlineICAO"] = query["airlineICAO"],
                    ["flightNumber"] = query["flightNumber"],
                    ["language"] = query["language"],
                    ["notifyOnLanded"] = bool.Parse(query["notifyOnLanded"]),
                    ["notifyOnDeparted"] = bool.Parse(query["notifyOnDeparted"]),
                    ["notifyGateChange"] = bool.Parse(query["notifyGateChange"]),
                    ["notifyBaggageChange"] = bool.Parse(query["notifyBaggageChange"]),
                    ["notifyPointsOfInterest"] = bool.Parse(query["notifyPointsOfInterest"]),
                    ["preDepartureStartTime"] = int.Parse(query["preDepartureStartTime"]),
                    ["delayIncrement"] = short.Parse(query["delayIncrement"]),
                    ["expirationEpoch"] = long.Parse(query["expirationEpoch"]),
                    ["createdOn"] = now.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")
                };
                _notifications.Add(registration);
                return new JsonObject { ["success"] = true, ["flightNotifications"] = new JsonArray(registration.DeepClone()) };
            }
        }
    }
}
