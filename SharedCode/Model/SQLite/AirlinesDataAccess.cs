/*
 * Keeps a local SQLite table of airlines in step with downloaded JSON and answers lookups by ID,
 * code and free-text search. Every read and write to the shared connection runs under
 * FlightResourcesDbMan.CollisionLock so that other database users do not interleave with it. A
 * download is split into rows to insert, rows to update and rows to delete, and inserts and
 * updates are written in chunks of 1000 while fractional progress is reported. The search method
 * finds candidates through the code and text lookups and then sorts them by score, highest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Xamarin.Forms;
using Newtonsoft.Json;
using FlightStatusApp.Model.SQLite;

namespace SharedCode.Model.SQLite
{
    public class AirlinesDataAccess : DataAccess
    {
        private SQLiteConnection database;

        public AirlinesDataAccess(FlightResourcesDbMan dbMan) : base(dbMan)
        {
            // The connection comes from the platform's IDatabaseConnection service, and the table
            // is created at once so that later queries never meet a missing table.
            database = DependencyService.Get<IDatabaseConnection>().DbConnection();
            database.CreateTable<Airline>();
        }

        protected override string MfapiController()
        {
            return "airline";
        }

        public override double UpdateProgressWeight()
        {
            return 0.10;
        }

        /// <summary>
        /// Dropping and recreating the table, rather than deleting rows, leaves an empty table with
        /// the current Airline schema.
        /// </summary>
        protected override void DeleteAllRows()
        {
            lock (FlightResourcesDbMan.CollisionLock)
            {
                database.DropTable<Airline>();
                database.CreateTable<Airline>();
            }
        }

        /// <summary>
        /// Returns false when the payload is null, empty, malformed JSON or has no airlines list,
        /// or when any write throws. An empty airlines list returns true and leaves the table
        /// untouched. Rows written before a failure stay written.
        /// </summary>
        protected override bool DidDownloadNewData(string downloadedData)
        {
            MFAirlinesJsonResponse airlinesJsonResponse = null;
            try {
                airlinesJsonResponse = !string.IsNullOrEmpty(downloadedData) ? JsonConvert.DeserializeObject<MFAirlinesJsonResponse>(downloadedData) : null;
            } catch (JsonException) {
                return false;
            }
            if (airlinesJsonResponse == null || airlinesJsonResponse.airlines == null) {
                return false;
            }

            if (airlinesJsonResponse.airlines.Count == 0) {
                return true;
            }

            // Existing rows are split by AirlineID: downloaded airlines whose ID already exists
            // are updated, and the rest are inserted.
            List<int> existingAirlineIDs = database.Table<Airline>().ToList().Select(a => a.AirlineID).ToList();
            List<Airline> existingAirlines = database.Table<Airline>().ToList();
            
            List<Airline> jsonAirlines = airlinesJsonResponse.airlines;
            List<Airline> matchingAirlines = jsonAirlines.Where(a => existingAirlineIDs.Contains(a.AirlineID)).ToList();
            // Both set differences use Airline's own equality, so which existing rows count as
            // missing from the download depends on how Airline compares instances.
            List<Airline> newAirlines = jsonAirlines.Except(matchingAirlines).ToList();
            List<Airline> airlinesToDelete = existingAirlines.Except(jsonAirlines).ToList();

            try {
                //break up new airlines into smaller pieces
                List<List<Airline>> newAirlinesPieces = null;
                double increments = 0;
                if (newAirlines != null && newAirlines.Count > 0) {
                    // Grouping by index / 1000 makes chunks of at most 1000. For example, 2,500
                    // new airlines give chunks of 1000, 1000 and 500, which adds 3 to increments.
                    newAirlinesPieces = newAirlines.Select((x, i) => new { Index = i, Value = x }).GroupBy(x => x.Index / 1000).Select(x => x.Select(v => v.Value).ToList()).ToList();
                    if (newAirlinesPieces != null) {
                        increments += newAirlinesPieces.Count;
                    }
                }

                //break up airlines to update into smaller pieces
                List<List<Airline>> airlinesToUpdatePieces = null;
                if (matchingAirlines != null && matchingAirlines.Count > 0) {
                    airlinesToUpdatePieces = matchingAirlines.Select((x, i) => new { Index = i, Value = x }).GroupBy(x => x.Index / 1000).Select(x => x.Select(v => v.Value).ToList()).ToList();
                    if (airlinesToUpdatePieces != null) {
                        increments += airlinesToUpdatePieces.Count;
                    }
                }

                //insert into the database using these smaller pieces
                double incrementer = 0;
                if (newAirlinesPieces != null) {
                    // The lock is held for the whole loop, so no other locked database work runs
                    // between chunks.
                    lock (FlightResourcesDbMan.CollisionLock) {
                        foreach (List<Airline> piece in newAirlinesPieces) {
                            incrementer += 1;
                            database.InsertAll(piece);
                            DataAccessInsertProgress?.Invoke(this, incrementer / increments);
                        }
                    }
                }

                //update the databse using these smaller pieces
                if (airlinesToUpdatePieces != null) {
                    lock (FlightResourcesDbMan.CollisionLock)
                    {
                        foreach (List<Airline> piece in airlinesToUpdatePieces)
                        {
                            incrementer += 1;
                            database.UpdateAll(piece);
                            DataAccessInsertProgress?.Invoke(this, incrementer / increments);
                        }
                    }
                }

                // Each deletion takes the lock separately through DeleteAirline, after the insert
                // and update locks have been released.
                foreach (Airline airline in airlinesToDelete) {
                    DeleteAirline(airline);
                }

                return true;
            } catch (Exception) {
                return false;
            }
        }

        public void DeleteAirline(Airline airline) {
            // Negative IDs are skipped. Zero and positive IDs are passed as the primary-key value
            // to delete.
            if (airline.AirlineID < 0) {
                return;
            }

            lock (FlightResourcesDbMan.CollisionLock) {
                database.Delete<Airline>(airline.AirlineID);
            }
        }

        public Airline GetAirlineWithID(int airlineID) {
            Airline airline = null;
            // Zero and negative IDs return null without querying.
            if (airlineID <= 0) {
                return airline;
            }

            lock (FlightResourcesDbMan.CollisionLock) {
                airline = database.Table<Airline>().FirstOrDefault(a => a.AirlineID == airlineID);
            }

            return airline;
        }

        public List<Airline> GetAirlinesWithIDs(List<int> airlineIDs) {
            List<Airline> airlines = new List<Airline>();
            // A null or empty list returns an empty list, not null.
            if (airlineIDs == null || airlineIDs.Count() == 0) {
                return airlines;
            }

            lock (FlightResourcesDbMan.CollisionLock) {
                airlines.AddRange(database.Table<Airline>().Where(airline => airlineIDs.Contains(airline.AirlineID)).ToList());
            }

            return airlines;
        }

        /// <summary>
        /// Three characters route to the ICAO lookup and two to the IATA lookup. Any other length
        /// throws.
        /// </summary>
        public Airline GetAirlineWithCode(string code) {
            if (code.Length == 3) {
                return GetAirlineWithICAO(code);
            }
            
            if (code.Length == 2) {
                return GetAirlineWithIATA(code);
            }

            throw new Exception("Invalid airline code passed to GetAirlineWithCode");
        }

        public Airline GetAirlineWithICAO(string icao) {
            Airline airline = null;
            if (string.IsNullOrWhiteSpace(icao)) {
                return airline;
            }
            
            lock (FlightResourcesDbMan.CollisionLock) {
                // Only the argument is upper-cased, so "ba" and "BA" match the same rows, but
                // stored codes are compared exactly as stored. FsCode and IATA lookups below
                // follow the same rule.
                airline = database.Table<Airline>().FirstOrDefault(a => a.Icao == icao.ToUpper());
            }

            return airline;
        }

        public Airline GetAirlineWithIATA(string iata) {
            Airline airline = null;
            if (string.IsNullOrWhiteSpace(iata)) {
                return airline;
            }

            lock (FlightResourcesDbMan.CollisionLock) {
                airline = database.Table<Airline>().FirstOrDefault(a => a.Iata == iata.ToUpper());
            }

            return airline;
        }

        public Airline GetAirlineWithFsCode(string fsCode) {
            Airline airline = null;
            if (string.IsNullOrWhiteSpace(fsCode)) {
                return airline;
            }

            lock (FlightResourcesDbMan.CollisionLock) {
                airline = database.Table<Airline>().FirstOrDefault(a => a.FsCode == fsCode.ToUpper());
            }

            return airline;
        }

        public List<Airline> GetAirlinesWithFsCodes(List<string> fsCodes) {
            List<Airline> airlines = new List<Airline>();
            if (fsCodes == null || fsCodes.Count() == 0) {
                return airlines;
            }

            // Upper-casing the requested codes lets them match in either case, as in the
            // single-code lookups. The ICAO and IATA list lookups do the same.
            fsCodes = fsCodes.ConvertAll(i => { return i.ToUpper(); });

            lock (FlightResourcesDbMan.CollisionLock) {
                airlines.AddRange(database.Table<Airline>().Where(airline => fsCodes.Contains(airline.FsCode)).ToList());
            }

            return airlines;
        }

        public List<Airline> GetAirlinesWithIcaoCodes(List<string> icaoCodes) {
            List<Airline> airlines = new List<Airline>();
            if (icaoCodes == null || icaoCodes.Count() == 0) {
                return airlines;
            }

            icaoCodes = icaoCodes.ConvertAll(i => { return i.ToUpper(); });

            lock (FlightResourcesDbMan.CollisionLock) {
                airlines.AddRange(database.Table<Airline>().Where(airline => icaoCodes.Contains(airline.Icao)).ToList());
            }

            return airlines;
        }

        public List<Airline> GetAirlinesWithIataCodes(List<string> iataCodes) {
            List<Airline> airlines = new List<Airline>();
            if (iataCodes == null || iataCodes.Count() == 0) {
                return airlines;
            }

            iataCodes = iataCodes.ConvertAll(i => { return i.ToUpper(); });

            lock (FlightResourcesDbMan.CollisionLock) {
                airlines.AddRange(database.Table<Airline>().Where(airline => iataCodes.Contains(airline.Iata)).ToList());
            }

            return airlines;
        }

        /// <summary>
        /// Returns an empty list for blank input. Otherwise returns the matched airlines ordered by
        /// SearchScore, highest first, after GetObjectsFromOrderedRankings has processed the ranked
        /// list.
        /// </summary>
        public List<Airline> GetAirlinesMatchingSearchField(string searchField) {
            if (string.IsNullOrWhiteSpace(searchField)) {
                return new List<Airline>();
            }

            // Only the punctuation characters found in the search text are trimmed, from both the
            // search words and the airline name words later on. For example, "B.A.," trims '.' and
            // ','.
            char[] punctuation = searchField.Where(char.IsPunctuation).Distinct().ToArray();
            List<string> words = searchField.Split() // seperates by whitespace
                                            .Select(x => x.Trim(punctuation))
                                            .ToList();

            // Single-character words are dropped so that they neither query nor count in
            // words.Count, which is later passed to the ranking step.
            words.RemoveAll(x => x.Length <= 1);
            List<Airline> matchingAirlines = new List<Airline>();
            // A word can match in more than one way. "BAW" tries the ICAO lookup and also the name
            // substring search, and a two-letter word only tries the IATA lookup.
            foreach (string parsedString in words) {
                if (string.IsNullOrEmpty(parsedString)) {
                    continue;
                }

                if (parsedString.Length == 2) {
                    Airline airline = GetAirlineWithIATA(parsedString);
                    if (airline != null) {
                        matchingAirlines.Add(airline);
                    }
                }

                if (parsedString.Length == 3) {
                    Airline airline = GetAirlineWithICAO(parsedString);
                    if (airline != null) {
                        matchingAirlines.Add(airline);
                    }
                }

                if (parsedString.Length >= 3) {
                    matchingAirlines.AddRange(GetAirlinesMatchingText(parsedString));
                }
            }

            // Distinct relies on Airline equality to merge an airline found by more than one word
            // or route.
            matchingAirlines = matchingAirlines.Distinct().ToList();

            // Rank them
            List<Dictionary<string, object>> rankings = new List<Dictionary<string, object>>();
            foreach (Airline airline in matchingAirlines) {
                // Empty placeholders keep the IATA and ICAO positions filled even when a code is
                // absent.
                List<string> fields = new List<string>();
                if (!string.IsNullOrWhiteSpace(airline.Iata)) {
                    fields.Add(airline.Iata);
                } else {
                    fields.Add("");
                }

                if (!string.IsNullOrWhiteSpace(airline.Icao)) {
                    fields.Add(airline.Icao);
                } else {
                    fields.Add("");
                }

                if (!string.IsNullOrWhiteSpace(airline.Name)) {
                    fields.AddRange(airline.Name.Split()
                                               .Select(x => x.Trim(punctuation))
                                               .ToList());
                }
                
                if (!string.IsNullOrWhiteSpace(airline.DefaultName)) {
                    fields.AddRange(airline.DefaultName.Split()
                                                       .Select(x => x.Trim(punctuation))
                                                       .ToList());
                }

                // Fields of two characters or fewer are removed, so two-letter IATA codes and the
                // empty placeholders never reach SearchScore. Only three-letter codes and longer
                // name words are scored.
                fields.RemoveAll(x => x.Length <= 2);
                double score = SearchScore(words, fields);
                Dictionary<string, object> dictionary = new Dictionary<string, object>() {
                            { ScoreKey, score },
                            { ObjectKey, airline }
                        };

                // This is an insertion into a list sorted by descending score. The new entry goes
                // before the first entry with a strictly lower score, so ties keep match order.
                // For example, with scores [0.9, 0.5], a new 0.5 passes both entries and is
                // appended at the end.
                int oIndex = 0;
                foreach (Dictionary<string, object> d in rankings) {
                    double dScore = (double)d[ScoreKey];
                    if (score > dScore) {
                        break;
                    }

                    oIndex += 1;
                }

                if (oIndex >= rankings.Count) {
                    rankings.Add(dictionary);
                } else {
                    rankings.Insert(oIndex, dictionary);
                }
            }

            List<Airline> returnAirlines = new List<Airline>();
            foreach (object o in GetObjectsFromOrderedRankings(rankings, words.Count)) {
                // The exact type check keeps plain Airline objects only, so subclass instances or
                // other objects returned by the ranking step are dropped.
                if (o.GetType() == typeof(Airline)) {
                    returnAirlines.Add((Airline)o);
                }
            }

            return returnAirlines;
        }

        private List<Airline> GetAirlinesMatchingText(string text) {
            List<Airline> airlines = new List<Airline>();
            if (string.IsNullOrWhiteSpace(text)) {
                return airlines;
            }

            // Both the search text and the stored names are upper-cased, which makes the substring
            // match case-insensitive on Name and DefaultName.
            text = text.ToUpper();
            lock (FlightResourcesDbMan.CollisionLock) {
                airlines.AddRange(database.Table<Airline>().Where(airline => airline.Name.ToUpper().Contains(text) || airline.DefaultName.ToUpper().Contains(text)).ToList());
            }

            return airlines;
        }
    }
}
