using System;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;
using FlightStatusApp.Model.SQLite;

namespace SharedCode.Model.SQLite
{
    // Airports data access and searching.
    public class AirportsDataAccess : DataAccess
    {
        private SQLiteConnection database;

        public AirportsDataAccess(FlightResourcesDbMan dbMan) : base(dbMan)
        {
            database = DependencyService.Get<IDatabaseConnection>().DbConnection();
            database.CreateTable<Airport>();
        }

        protected override string MfapiController()
        {
            return "airport";
        }

        /// <summary>
        /// This weight is this table's share when overall update progress is combined across data
        /// types.
        /// </summary>
        public override double UpdateProgressWeight()
        {
            return 1; // Airports has a weight of 1
        }

        /// <summary>
        /// The table is dropped and recreated under the lock, so readers never see it half cleared.
        /// </summary>
        protected override void DeleteAllRows()
        {
            lock (FlightResourcesDbMan.CollisionLock)
            {
                database.DropTable<Airport>();
                database.CreateTable<Airport>();
            }
        }

        protected override bool DidDownloadNewData(string downloadedData)
        {
            // Deserialise
            MFAirportsJsonResponse airportsResponse = null;
            if (!string.IsNullOrEmpty(downloadedData))
            {
                try
                {
                    airportsResponse = JsonConvert.DeserializeObject<MFAirportsJsonResponse>(downloadedData);
                }
                catch (JsonException)
                {
                    return false;
                }
            }

            // A null or empty payload, an unparsable one, or a response without an airports list,
            // counts as a failed download.
            if (airportsResponse == null || airportsResponse.airports == null)
            {
                return false;
            }

            if (airportsResponse.airports.Count == 0)
            {
                // An empty airports list counts as success and leaves the table untouched, so no
                // stored airports are removed.
                return true; // Success. No airports included
            }

            // Store a list of all existing Airport IDs
            List<int> existingAirportIDs = database.Table<Airport>().ToList().Select(a => a.AirportID).ToList();
            // And a list of all existing airports
            List<Airport> existingAirports = database.Table<Airport>().ToList();

            // Extract the list of downloaded airports
            List<Airport> allDownloadedAirports = airportsResponse.airports;

            // Split into lists of airports that are already existing and airports that are new.
            List<Airport> airportsAlreadyInDb = allDownloadedAirports.Where(a => existingAirportIDs.Contains(a.AirportID)).ToList();
            // Except here compares by reference, which works because airportsAlreadyInDb holds the
            // same instances taken from allDownloadedAirports. This leaves exactly the downloaded
            // airports whose IDs are not yet stored.
            List<Airport> newAirportsToInsert = allDownloadedAirports.Except(airportsAlreadyInDb).ToList();

            // if some airports where deleted
            List<Airport> airportsThatNeedDelete = existingAirports.Except(allDownloadedAirports).ToList();

            try
            {
                // Split the new and existing airports into segments of 1000 items each for performance reasons.
                List<List<Airport>> airportsToInsertSplit = null;
                // The progress total counts segments rather than rows, with insert and update
                // segments summed. For example, 3 insert segments plus 2 update segments gives 5,
                // so progress reports 0.2 after the first segment and 1.0 after the last.
                double totalInserts = 0;
                if (newAirportsToInsert != null && newAirportsToInsert.Count > 0)
                {
                    // Rows are grouped by position divided by 1000. For example, 2500 airports
                    // become segments of 1000, 1000 and 500, keeping their original order.
                    airportsToInsertSplit = newAirportsToInsert.Select((x, i) => new { Index = i, Value = x })
                        .GroupBy(x => x.Index / 1000)
                        .Select(x => x.Select(v => v.Value).ToList())
                        .ToList();
                    if (airportsToInsertSplit != null) totalInserts += airportsToInsertSplit.Count;
                }

                List<List<Airport>> airportsToUpdateSplit = null;
                if (airportsAlreadyInDb != null && airportsAlreadyInDb.Count > 0)
                {
                    airportsToUpdateSplit = airportsAlreadyInDb.Select((x, i) => new { Index = i, Value = x })
                        .GroupBy(x => x.Index / 1000)
                        .Select(x => x.Select(v => v.Value).ToList())
                        .ToList();
                    if (airportsToUpdateSplit != null) totalInserts += airportsToUpdateSplit.Count;
                }

                // This counter continues from the insert phase into the update phase, so progress
                // rises monotonically across both phases.
                double noOfInserts = 0;
                if (airportsToInsertSplit != null)
                {
                    // The lock is held across every insert segment, so other database users wait
                    // until all inserts are done rather than interleaving between segments.
                    lock (FlightResourcesDbMan.CollisionLock)
                    {
                        foreach (var airportsSegment in airportsToInsertSplit)
                        {
                            noOfInserts++;
                            // Insert the new Airports
                            database.InsertAll(airportsSegment, true);
                            DataAccessInsertProgress?.Invoke(this, noOfInserts / totalInserts);
                        }
                    }
                }

                // Update existing data in the database. IMPORTANT: Do this in segments (eg 1000 at a time), since for some reason it is many times slower to do 20,000 in a single call than it is to do 20 calls of 1000 each or 200 calls of 100 each.
                if (airportsToUpdateSplit != null)
                {
                    lock (FlightResourcesDbMan.CollisionLock)
                    {
                        foreach (var airportsSegment in airportsToUpdateSplit)
                        {
                            noOfInserts++;
                            // Update the existing Airports
                            database.UpdateAll(airportsSegment, true);
                            DataAccessInsertProgress?.Invoke(this, noOfInserts / totalInserts);
                        }
                    }
                }

                // delete airport if needed
                foreach (var airport in airportsThatNeedDelete)
                {
                    // Each delete takes the lock on its own, outside the update lock above.
                    DeleteAirport(airport);
                }

                return true; // Success
            }
            catch (Exception)
            {
                // Any exception during the write phases reports failure. Work committed before the
                // exception remains in the table.
                return false;
            }
        }

        public void DeleteAirport(Airport airport)
        {
            // Negative IDs are ignored. An ID of zero is still passed to the delete.
            if (airport.AirportID < 0)
            {
                return;
            }

            lock (FlightResourcesDbMan.CollisionLock)
            {
                database.Delete<Airport>(airport.AirportID);
            }
        }

        public Airport GetAirportWithID(int airportID)
        {
            Airport airport = null;

            // IDs of zero or below are never looked up and give null.
            if (airportID <= 0)
            {
                return airport;
            }

            lock (FlightResourcesDbMan.CollisionLock)
            {
                airport = database.Table<Airport>().FirstOrDefault(airp => airp.AirportID == airportID);
            }

            return airport;
        }

        // Return a specific airport.
        public Airport GetAirportWithICAO(string icao)
        {
            Airport airport = null;

            if (string.IsNullOrWhiteSpace(icao))
            {
                return airport;
            }

            lock (FlightResourcesDbMan.CollisionLock)
            {
                // Only the argument is upper-cased, so stored ICAO codes match only if they are
                // already upper case.
                airport = database.Table<Airport>().FirstOrDefault(airp => airp.Icao == icao.ToUpper());
            }

            return airport;
        }

        /// <summary>
        /// Returns a specific Airport.
        /// </summary>
        public Airport GetAirportWithIATA(string iata)
        {
            Airport airport = null;

            if (string.IsNullOrWhiteSpace(iata))
            {
                return airport;
            }

            lock (FlightResourcesDbMan.CollisionLock)
            {
                airport = database.Table<Airport>().FirstOrDefault(airp => airp.Iata == iata.ToUpper());
            }

            return airport;
        }

        /// <summary>
        /// First calls GetAirportWithICAO(icao), and if that returns nil, calls GetAirportWithIATA(iata).
        /// </summary>

        public Airport GetAirportWithCodes(string icao, string iata)
        {
            Airport airport = null;

            // ICAO takes priority, and IATA is tried only when ICAO is blank or finds nothing. The
            // initial null check is always true here.
            if (airport == null && !string.IsNullOrWhiteSpace(icao))
            {
                airport = GetAirportWithICAO(icao);
            }

            if (airport == null && !string.IsNullOrWhiteSpace(iata))
            {
                airport = GetAirportWithIATA(iata);
            }

            return airport;
        }

        /// <summary>
        /// Returns the airport that has a FSCode parameter matching fsCode.
        /// </summary>
        public Airport GetAirportWithFsCode(string fsCode)
        {
            Airport airport = null;

            if (string.IsNullOrWhiteSpace(fsCode))
            {
                return airport;
            }

            lock (FlightResourcesDbMan.CollisionLock)
            {
                airport = database.Table<Airport>().FirstOrDefault(airp => airp.FsCode == fsCode.ToUpper());
            }

            return airport;
        }

        #region Batch queries

        /// <summary>
        /// Returns a list of all airports that have a airportID matching any of the airportIDs.
        /// </summary>
        public List<Airport> GetAirportsWithIDs(List<int> airportIDs)
        {
            List<Airport> airports = new List<Airport>();

            if (airportIDs == null || airportIDs.Count() == 0)
            {
                return airports;
            }

            lock (FlightResourcesDbMan.CollisionLock)
            {
                airports.AddRange(database.Table<Airport>().Where(airport => airportIDs.Contains(airport.AirportID)).ToList());
            }

            return airports;
        }

        /// <summary>
        /// Returns a list of all airports that have a FSCode parameter matching any of the fsCodes. 
        /// 
        /// Note that an airport will not be included in this list if the fscode is missing or null.
        /// </summary>
        public List<Airport> GetAirportsWithFsCodes(List<String> fsCodes)
        {
            List<Airport> airports = new List<Airport>();

            if (fsCodes == null || fsCodes.Count() == 0)
            {
                return airports;
            }

            // Every code is upper-cased before matching, so the list must not contain null
            // entries, because ToUpper would throw on them.
            fsCodes = fsCodes.ConvertAll(i => i.ToUpper());
            lock (FlightResourcesDbMan.CollisionLock)
            {
                airports.AddRange(database.Table<Airport>().Where(airport => fsCodes.Contains(airport.FsCode)).ToList());
            }

            return airports;
        }

        /// <summary>
        /// Returns a list of all Airports that have an ICAO parameter matching any of the icaoCodes.
        /// </summary>
        public List<Airport> GetAirportsWithIcaoCodes(List<String> icaoCodes)
        {
            List<Airport> airports = new List<Airport>();

            if (icaoCodes == null || icaoCodes.Count() == 0)
            {
                return airports;
            }

            icaoCodes = icaoCodes.ConvertAll(i => i.ToUpper());
            lock (FlightResourcesDbMan.CollisionLock)
            {
                airports.AddRange(database.Table<Airport>().Where(airport => icaoCodes.Contains(airport.Icao)).ToList());
            }

            return airports;
        }

        /// <summary>
        /// Returns a list of all Airports that have an IATA parameter matching any of the iataCodes.
        /// </summary>
        public List<Airport> GetAirportsWithIataCodes(List<String> iataCodes)
        {
            List<Airport> airports = new List<Airport>();

            if (iataCodes == null || iataCodes.Count() == 0)
            {
                return airports;
            }

            iataCodes = iataCodes.ConvertAll(i => i.ToUpper());
            lock (FlightResourcesDbMan.CollisionLock)
            {
                airports.AddRange(database.Table<Airport>().Where(airport => iataCodes.Contains(airport.Iata)).ToList());
            }

            return airports;
        }

        #endregion

        #region Location

        /*
        Warning: this function may return airports that cross the 180 meridian.
        In other words, calling this function with a top left longitude of 170 degrees east and a bottom
        right longitude of -170 degrees may return airports with a longitude between 170 and 180, 
        and between -180 and -170.
        */

        public List<Airport> GetAirportsWithinLatLonBox(double latTopLeft, double lonTopLeft, double latBottomRight, double lonBottomRight)
        {
            List<Airport> airports = new List<Airport>();

            /*
                The Peldevik datafiles store each airport encounters, however if a region (specifed by lat/lons)
                crosses the 180 meridian, the Peldevik datafiles store the longitude as the equivalent number
                that does not crosss the 180 meridian. For example, an airport at 179 degrees east would be
                stored in the DB as 181 degrees east, and an airport at 171 degrees west would be stored as 189 degrees east.
         
                To correctly handle the 180 meridian, we need to do a couple things. First we check if the passed longitudes
                specify a location that crosses the 180 meridian, and save the result as a BOOL. Next, we transform 
                the lat/lons into the peldevik convention of preventing locations from crossing the 180 meridian. 
                Next we query the datafile. Finally, if the passed lat / lons crossed 180 we re-transform the flightstat's
                convention back into a convention where the long crosses 180 (eg 181 becomes -179). 
                We use this convention since the phone's GPS system returns coordinates that way (wrapping the 180 meridian).
            */

            // Check for a crossing of the 180 meridian (in either direction)
            bool crossingOccurs = false;
            // A box crosses the 180 meridian when one edge has been pushed past -180 and the other
            // is still in range. For example, edges of -185 and -175 describe 175 east through to
            // 175 west.
            if (Math.Min(lonTopLeft, lonBottomRight) < -180 && Math.Max(lonTopLeft, lonBottomRight) >= -180 && Math.Max(lonTopLeft, lonBottomRight) <= 180)
            {
                crossingOccurs = true;
            }
            else if (Math.Max(lonTopLeft, lonBottomRight) > 180 && Math.Min(lonTopLeft, lonBottomRight) <= 180 && Math.Min(lonTopLeft, lonBottomRight) >= -180)
            {
                crossingOccurs = true;
            }


            // Each edge is folded back into the -180..180 range. For example, -185 becomes 175 and
            // 185 becomes -175. After a crossing, this leaves lonTopLeft greater than
            // lonBottomRight.
            if (lonTopLeft < -180)
            {
                // If this is true, longitudes have been passed that cross the 180 meridian. Convert the lat / lons to match the peldevik convention.
                lonTopLeft = 360 + lonTopLeft;
            }
            if (lonTopLeft > 180)
            {
                lonTopLeft = -360 + lonTopLeft;
            }
            if (lonBottomRight < -180)
            {
                lonBottomRight = 360 + lonBottomRight;
            }
            if (lonBottomRight > 180)
            {
                lonBottomRight = -360 + lonBottomRight;
            }

            // The centre is computed from the folded edges and is used only to order results by
            // squared degree distance. For example, a box from 10..20 latitude and 30..40
            // longitude has its centre at 15, 35.
            double centreLat = (latTopLeft + latBottomRight) / 2;
            double centreLon = (lonBottomRight + lonTopLeft) / 2;

            lock (FlightResourcesDbMan.CollisionLock)
            {
                // After folding a crossing box, its folded left edge is east of its folded right
                // edge, so the query keeps what lies east of the one or west of the other, with the
                // meridian between them.
                if (crossingOccurs)
                {
                    // For example, a top left longitude of 170 and bottom right longitude of -170 match locations with a longitude of 170 -> 180, and -180 -> -170.
                    airports.AddRange(database.Table<Airport>().Where(airport => airport.Latitude <= latTopLeft && (airport.Longitude >= lonTopLeft || airport.Longitude <= lonBottomRight) && airport.Latitude >= latBottomRight).ToList().OrderBy(airport => Math.Pow(Math.Abs(airport.Latitude - centreLat), 2) + Math.Pow(Math.Abs(airport.Longitude - centreLon), 2)));
                }
                else
                    airports.AddRange(database.Table<Airport>().Where(airport => airport.Latitude <= latTopLeft && airport.Longitude >= lonTopLeft && airport.Latitude >= latBottomRight && airport.Longitude <= lonBottomRight).ToList().OrderBy(airport => Math.Pow(Math.Abs(airport.Latitude - centreLat), 2) + Math.Pow(Math.Abs(airport.Longitude - centreLon), 2)));
            }


            return airports;
        }

        /// <summary>
        /// Returns a list of all Airports within a box of one degree of latitude and longitude on each side of the specified lat/lon.
        /// </summary>
        public List<Airport> GetAirportsNearLatLon(double lat, double lon)
        {
            // The box is one degree on each side, so its longitude can pass ±180. For example,
            // 179.5 gives 178.5..180.5, which the box search folds back into range.
            double latTopLeft = lat + 1;
            double lonTopLeft = lon - 1;
            double latBottomRight = lat - 1;
            double lonBottomRight = lon + 1;

            return GetAirportsWithinLatLonBox(latTopLeft, lonTopLeft, latBottomRight, lonBottomRight);
        }
        #endregion

        #region Searching


        /// <summary>
        /// Free-text search splits the input into terms and gathers exact code matches plus text
        /// matches. It then orders the results by SearchScore, with higher scores first.
        /// </summary>
        public List<Airport> GetAirportsMatchingSearchField(string searchField)
        {

            if (string.IsNullOrWhiteSpace(searchField))
            {
                return new List<Airport>();
            }

            // The punctuation set is taken from the search text only. The same set is later used
            // to trim words in airport fields, so both sides are trimmed alike.
            char[] punctuation = searchField.Where(Char.IsPunctuation).Distinct().ToArray();
            List<string> searchTerms = searchField.Split().Select(x => x.Trim(punctuation)).ToList();
            // Terms of two characters or fewer are dropped. For example, "LA" alone gives an empty
            // result.
            searchTerms.RemoveAll(x => x.Length <= 2); // Remove empty strings too (eg when multiple spaces in a row ' ').

            var airports = new List<Airport>();

            foreach (string term in searchTerms)
            {
                if (string.IsNullOrEmpty(term))
                {
                    continue;
                }

                // A three-letter term is tried as an IATA code and, further down, also as text, so
                // the same airport can be added twice.
                if (term.Length == 3)
                {
                    Airport airport = GetAirportWithIATA(term);
                    if (airport != null)
                    {
                        airports.Add(airport);
                    }
                }

                // A four-letter term is tried as an ICAO code as well as text.
                if (term.Length == 4)
                {
                    Airport airport = GetAirportWithICAO(term);
                    if (airport != null)
                    {
                        airports.Add(airport);
                    }
                }

                if (term.Length >= 3)
                {
                    airports.AddRange(GetAirportsMatchingText(term));
                }
            }

            // Remove duplicates (these happen since this search finds exact matches of ICAO and IATA fields, and then also searches text fields).
            airports = airports.Distinct().ToList();

            // Rank airports based on the airport fields that contain a given search term.
            var rankings = new List<Dictionary<string, object>>();
            // Add 'Airport' to the search terms for use in the ranking
            searchTerms.Insert(0, "Airport");
            // "Airport" is always added to the terms, and a localised word is added in front of it
            // for de, es, fr and pt. This lets those words in airport names count toward the
            // score, while they were never used to fetch airports.
            switch (DbMan.GetCurrentLanguageCode())
            {
                case "de":
                    searchTerms.Insert(0, "Flughafen");
                    break;
                case "es":
                    searchTerms.Insert(0, "Aeropuerto");
                    break;
                case "fr":
                    searchTerms.Insert(0, "Aéroport");
                    break;
                case "pt":
                    searchTerms.Insert(0, "Aeroporto");
                    break;
                default:
                    break;
            }
            
            foreach (Airport airport in airports)
            {
                // Blank codes are added as empty strings so that IATA and ICAO always take the
                // first two slots. The RemoveAll below then drops them again.
                var airportFields = new List<string>();
                if (!string.IsNullOrWhiteSpace(airport.Iata))
                {
                    airportFields.Add(airport.Iata);
                }
                else
                {
                    airportFields.Add("");
                }

                if (!string.IsNullOrWhiteSpace(airport.Icao))
                {
                    airportFields.Add(airport.Icao);
                }
                else
                {
                    airportFields.Add("");
                }

                if (!string.IsNullOrWhiteSpace(airport.Name))
                {
                    airportFields.AddRange(airport.Name.Split().Select(x => x.Trim(punctuation)).ToList());
                }

                if (!string.IsNullOrWhiteSpace(airport.City))
                {
                    airportFields.AddRange(airport.City.Split().Select(x => x.Trim(punctuation)).ToList());
                }

                if (!string.IsNullOrWhiteSpace(airport.Country))
                {
                    airportFields.AddRange(airport.Country.Split().Select(x => x.Trim(punctuation)).ToList());
                }

                if (!string.IsNullOrWhiteSpace(airport.Region))
                {
                    airportFields.AddRange(airport.Region.Split().Select(x => x.Trim(punctuation)).ToList());
                }

                if (!string.IsNullOrWhiteSpace(airport.DefaultName))
                {
                    airportFields.AddRange(airport.DefaultName.Split().Select(x => x.Trim(punctuation)).ToList());
                }

                if (!string.IsNullOrWhiteSpace(airport.DefaultCity))
                {
                    airportFields.AddRange(airport.DefaultCity.Split().Select(x => x.Trim(punctuation)).ToList());
                }

                if (!string.IsNullOrWhiteSpace(airport.DefaultCountry))
                {
                    airportFields.AddRange(airport.DefaultCountry.Split().Select(x => x.Trim(punctuation)).ToList());
                }

                if (!string.IsNullOrWhiteSpace(airport.DefaultRegion))
                {
                    airportFields.AddRange(airport.DefaultRegion.Split().Select(x => x.Trim(punctuation)).ToList());
                }
                
                // Fields are filtered with the same length rule as the search terms, so a
                // two-character word can never score.
                airportFields.RemoveAll(x => x.Length <= 2); // Remove empty fields, and fields of two characters or fewer, since search terms that short are removed as well.
                double score = SearchScore(searchTerms, airportFields);

                // Rank the airports with scores. Place the certain airport in the list of rankings automatically in descending order of score.
                var element = new Dictionary<string, object>() { { ScoreKey, score }, { ObjectKey, airport } };
                // The new entry goes before the first entry with a strictly lower score. Airports
                // with equal scores therefore keep the order in which they were found.
                int index = 0;
                foreach (var elem in rankings)
                {
                    double elemScore = (double)elem[ScoreKey];
                    if (score > elemScore)
                    {
                        break;
                    }
                    index++;
                }
                // If no lower score is found, the entry belongs at the end of the list.
                if (index >= rankings.Count)
                {
                    rankings.Add(element);
                }
                else
                {
                    rankings.Insert(index, element);
                }
            }

            // Combine rankings into a sorted list of airports
            var returnAirports = new List<Airport>();
            // The total term count, including the added "Airport" words, is passed along with the
            // rankings.
            foreach (var item in GetObjectsFromOrderedRankings(rankings, searchTerms.Count))
            {
                if (item.GetType() == typeof(Airport))
                {
                    returnAirports.Add(item as Airport);
                }
            }
            return returnAirports;
        }

        // This finds airports that match exactly, or match partially, search terms.
        private List<Airport> GetAirportsMatchingText(string text)
        {
            var airports = new List<Airport>();

            if (string.IsNullOrWhiteSpace(text))
            {
                return airports;
            }
            // Both the term and each column are upper-cased, so text matching ignores case. Any
            // match on a name, city, country, region or district column counts.
            text = text.ToUpper();
            lock (FlightResourcesDbMan.CollisionLock)
            {
                airports.AddRange(database.Table<Airport>().Where(airport =>
                airport.Name.ToUpper().Contains(text) ||
                airport.DefaultName.ToUpper().Contains(text) ||
                airport.City.ToUpper().Contains(text) ||
                airport.DefaultCity.ToUpper().Contains(text) ||
                airport.Country.ToUpper().Contains(text) ||
                airport.DefaultCountry.ToUpper().Contains(text) ||
                airport.Region.ToUpper().Contains(text) ||
                airport.DefaultRegion.ToUpper().Contains(text) ||
                airport.District.ToUpper().Contains(text) ||
                airport.DefaultDistrict.ToUpper().Contains(text)).ToList());
            }
            return airports;
        }

        #endregion
    }
}
