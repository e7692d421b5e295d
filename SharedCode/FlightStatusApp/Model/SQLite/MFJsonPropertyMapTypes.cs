/*
 * JSON response shapes, each pairing a lastUpdated long with a list of Airport, Airline or
 * Equipment records; the lowercase property names are what a deserializer matches by name.
 */
using System.Collections.Generic;
using SharedCode.Model.SQLite;
using SQLite;

namespace FlightStatusApp.Model.SQLite
{
    public class MFAirportsJsonResponse
    {
        public long lastUpdated { get; set; }
        public List<Airport> airports { get; set; }
    }

    public class MFAirlinesJsonResponse
    {
        public long lastUpdated { get; set; }
        public List<Airline> airlines { get; set; }
    }

    public class MFEquipmentsJsonResponse
    {
        public long lastUpdated { get; set; }
        public List<Equipment> equipments { get; set; }
    }
}
