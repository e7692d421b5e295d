/*
 * Keeps the user's flights and trips in memory in one shared instance and saves them as JSON files
 * in a local storage folder. On first access the constructor registers OnSleep with
 * AppLifeCycleEventMan and starts loading both files. After both loads, each flight gets its
 * airports, airline and equipment from batched FlightResourcesDbMan lookups and is linked to the
 * loaded trips. Every read or change of the two lists, and each file read or write, happens while
 * one SemaphoreSlim is held, so they run one at a time. Add and delete calls change a list and
 * then start saving both files, and reads hand back copies.
 */
using System;
using System.Collections.Generic;
using PCLStorage;
using Newtonsoft.Json;
using SharedCode.Model.FlightClasses;
using System.Threading.Tasks;
using SharedCode.Model.SQLite;
using SharedCode.Utilities;
using System.Threading;
using System.Linq;
namespace SharedCode.Model.UserData
{
    public sealed class LocalDataStorage
    {
        /// <summary>
        /// Null until LoadFlightsAsync finishes; from then on it is a list, even when the file is
        /// missing or unreadable. It is read and changed only while the semaphore is held.
        /// </summary>
        List<Flight> _allFlights;
        /// <summary>
        /// Follows the same rules as _allFlights and is set by LoadTripsAsync.
        /// </summary>
        List<Trip> _allTrips;
        /// <summary>
        /// The initial and maximum count of 1 allows one holder at a time. SemaphoreSlim is not
        /// reentrant, so code that already holds it must not wait on it again.
        /// </summary>
        SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// This folder under PCLStorage local storage holds both JSON files, and every load and
        /// save creates it when it is absent.
        /// </summary>
        string folderName = "localStorageData";
        string flightsFileName = "flights.json";
        string tripsFileName = "trips.json";
        /// <summary>
        /// The constructor is private, so the only instance is the one Nested builds. The load is
        /// started but not awaited, so the constructor returns while the files may still be being
        /// read.
        /// </summary>
        LocalDataStorage()
        {
            // The lambda ignores its argument and calls OnSleep on this instance.
            Action<object> actionOnSleep = (i) =>
            {
                OnSleep();
            };
            AppLifeCycleEventMan.SetActionForOnSleep(this, actionOnSleep);

            LoadAppDataAsync();
        }
        async Task LoadAppDataAsync()
        {
            // The two loads start together, but each takes the semaphore, so they run one after
            // the other; execution continues once both have finished.
            await Task.WhenAll(new Task[] { LoadTripsAsync(), LoadFlightsAsync() });
            // Linking runs under the semaphore, so an add or delete made meanwhile waits for it.
            await semaphoreSlim.WaitAsync();
            try
            {
                InitialiseFlights();
            }
            finally
            {
                semaphoreSlim.Release();
            }

            // The check and the linking use a second, separate acquire, so another waiting holder
            // may run between resolving references and linking trips.
            if (_allTrips != null)
            {
                await semaphoreSlim.WaitAsync();
                try
                {
                    foreach (var flight in _allFlights)
                    {
                        flight.AssociateTrip(_allTrips);
                    }
                }
                finally
                {
                    semaphoreSlim.Release();
                }
            }
        }

        /// <summary>
        /// Must run with the semaphore held and after both loads. Each kind of reference is
        /// gathered across all flights, deduplicated and fetched with one lookup, and then every
        /// flight picks its own from the result. For example, airport IDs 3 and 7 from one flight
        /// and 7 and 9 from another give one query for 3, 7 and 9.
        /// </summary>
        void InitialiseFlights()
        {
            List<int> airportIDs = new List<int>();
            foreach (var flight in _allFlights)
            {
                airportIDs.AddRange(flight.AllAirportIDs());
            }

            airportIDs = airportIDs.Distinct().ToList();

            //sqlite
            var airports = FlightResourcesDbMan.SharedInstance.Airports.GetAirportsWithIDs(airportIDs);
            // A null result leaves airports unset on every flight, and the airline and equipment
            // lookups still run.
            if (airports != null)
            {
                foreach (var flight in _allFlights)
                {
                    flight.InitialiseAirports(airports);
                }
            }

            //airline

            List<int> airlineIDs = new List<int>();
            foreach (var flight in _allFlights)
            {
                int? airlineId = flight.AirlineID;
                // Null and non-positive IDs are left out, so flights with AirlineIDs 5, 5, null
                // and 0 give the list [5].
                if (airlineId != null && airlineId > 0)
                {
                    airlineIDs.Add(airlineId.Value);
                }
            }

            airlineIDs = airlineIDs.Distinct().ToList();

            var airlines = FlightResourcesDbMan.SharedInstance.Airlines.GetAirlinesWithIDs(airlineIDs);
            if (airlines != null)
            {
                foreach (var flight in _allFlights)
                {
                    flight.InitialiseAirline(airlines);
                }
            }


            List<int> equipmentIDs = new List<int>();
            foreach (var flight in _allFlights)
            {
                int? eqpId = flight.EquipmentID;
                // Uses the same filter as the airline IDs: only positive IDs are queried.
                if (eqpId != null && eqpId > 0)
                {
                    equipmentIDs.Add(eqpId.Value);
                }
            }

            equipmentIDs = equipmentIDs.Distinct().ToList();

            var equipment = FlightResourcesDbMan.SharedInstance.Equipment.GetEquipmentsWithIDs(equipmentIDs);

            if (equipment != null)
            {
                foreach (var flight in _allFlights)
                {
                    flight.InitialiseEquipment(equipment);
                }
            }
        }

        /// <summary>
        /// Writes the flights to flights.json from a snapshot of _allFlights taken under the
        /// semaphore. The lock is held through the write, so a load or another save cannot
        /// interleave with it.
        /// </summary>
        async Task SaveFlightsAsync()
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                IFolder folder = null;
                if (!await PCLHelper.IsFolderExistAsync(folderName))
                {
                    folder = await PCLHelper.CreateFolder(folderName);
                }
                else
                {
                    folder = await PCLStorage.FileSystem.Current.LocalStorage.GetFolderAsync(folderName);
                }

                if (folder != null)
                {
                    // Flights are stored in ascending departureDateUTC order, so the next load
                    // lists them by departure.
                    List<Flight> sortedFlights =  _allFlights.OrderBy(f => f.FlightData.departureDateUTC).ToList();
                    string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(sortedFlights);
                    // Serialising a list gives at least "[]", so an empty list is still written.
                    if (!string.IsNullOrWhiteSpace(jsonString))
                    {
                        await PCLHelper.WriteTextAllAsync(flightsFileName, jsonString, folder);
                    }
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Every path that completes leaves _allFlights as a list, never null. A missing folder, a
        /// missing file, empty text, JSON "null" or malformed JSON all give an empty list.
        /// </summary>
        async Task LoadFlightsAsync()
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                IFolder folder = null;
                if (!await PCLHelper.IsFolderExistAsync(folderName))
                {
                    folder = await PCLHelper.CreateFolder(folderName);
                }
                else
                {
                    folder = await PCLStorage.FileSystem.Current.LocalStorage.GetFolderAsync(folderName);
                }

                if (folder != null)
                {
                    bool fileExists = await PCLHelper.IsFileExistAsync(flightsFileName, folder);
                    string jsonString = null;
                    if (fileExists == true)
                    {
                        jsonString = await PCLHelper.ReadAllTextAsync(flightsFileName, folder);
                        List<Flight> flights = null;
                        try
                        {
                            flights = string.IsNullOrEmpty(jsonString) ? null : JsonConvert.DeserializeObject<List<Flight>>(jsonString);
                        }
                        catch (JsonException)
                        {
                            // Malformed JSON gives an empty list too, so later adds and deletes
                            // still take effect.
                        }
                        _allFlights = new List<Flight>();
                        if (flights != null && flights.Count > 0)
                        {
                            _allFlights.AddRange(flights);
                        }
                    }
                    else
                    {
                        _allFlights = new List<Flight>();
                    }
                }
                else
                {
                    _allFlights = new List<Flight>();
                }

            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        async Task SaveTripsAsync()
        {
            // Uses the same locking and folder steps as SaveFlightsAsync and writes to trips.json.
            await semaphoreSlim.WaitAsync();
            try
            {
                IFolder folder = null;
                if (!await PCLHelper.IsFolderExistAsync(folderName))
                {
                    folder = await PCLHelper.CreateFolder(folderName);
                }
                else
                {
                    folder = await PCLStorage.FileSystem.Current.LocalStorage.GetFolderAsync(folderName);
                }

                if (folder != null)
                {
                   // false sorts before true, so trips whose Flights() is non-null come first and
                   // those with null come last. Within those, the key is the latest arrivalDateUTC
                   // among the trip's flights, or 0 for an empty flight list. Example: trip A with
                   // arrivals 100 and 300 has key 300, trip B with no flights has key 0, and trip
                   // C with null Flights() goes last, giving the order B, A, C.
                   var tripsSorted =_allTrips.OrderBy(t => t.Flights() == null).ThenBy(t => t.Flights() == null ? 0 : (t.Flights().OrderByDescending(f => f.FlightData.arrivalDateUTC).ToList().FirstOrDefault()?.FlightData.arrivalDateUTC ?? 0)).ToList();
                    string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(tripsSorted);
                    if (!string.IsNullOrWhiteSpace(jsonString))
                    {
                        await PCLHelper.WriteTextAllAsync(tripsFileName, jsonString, folder);
                    }
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Mirrors LoadFlightsAsync for trips.json. On completion _allTrips is a list, which is
        /// empty when the folder or file is missing, the text is empty, or the JSON is null or
        /// malformed.
        /// </summary>
        async Task LoadTripsAsync()
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                IFolder folder = null;
                if (!await PCLHelper.IsFolderExistAsync(folderName))
                {
                    folder = await PCLHelper.CreateFolder(folderName);
                }
                else
                {
                    folder = await PCLStorage.FileSystem.Current.LocalStorage.GetFolderAsync(folderName);
                }

                if (folder != null)
                {
                    bool fileExists = await PCLHelper.IsFileExistAsync(tripsFileName, folder);
                    string jsonString = null;
                    if (fileExists == true)
                    {
                        jsonString = await PCLHelper.ReadAllTextAsync(tripsFileName, folder);
                        List<Trip> trips = null;
                        try
                        {
                            trips = string.IsNullOrEmpty(jsonString) ? null : JsonConvert.DeserializeObject<List<Trip>>(jsonString);
                        }
                        catch (JsonException)
                        {
                            // As for flights: malformed JSON gives an empty list.
                        }
                        _allTrips = new List<Trip>();
                        if (trips != null && trips.Count > 0)
                        {
                            _allTrips.AddRange(trips);
                        }
                    }
                    else
                    {
                        _allTrips = new List<Trip>();
                    }
                }
                else
                {
                    _allTrips = new List<Trip>();
                }

            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Every caller gets the same instance, which Nested builds on the first call here.
        /// </summary>
        public static LocalDataStorage SharedInstance
        {
            get
            {
                return LocalDataStorage.Nested.sharedInstance;
            }
        }

        /// <summary>
        /// Starts both saves without awaiting them and returns at once. Each save waits for the
        /// semaphore, so they run one at a time behind any current holder, and each writes its list
        /// as it stands when it gets the lock.
        /// </summary>
        public void ArchiveData()
        {
            SaveFlightsAsync();
            SaveTripsAsync();
        }

        /// <summary>
        /// Returns a new list holding the same Flight objects. Callers can change the list without
        /// touching the stored one, but changes made to a Flight are shared. The result is empty
        /// while _allFlights has not been loaded.
        /// </summary>
        public async Task<List<Flight>> AllFlightsAsync()
        {
            await semaphoreSlim.WaitAsync();
            List<Flight> ret = new List<Flight>();
            try
            {
                if (_allFlights != null)
                {
                    ret.AddRange(_allFlights);
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
            return ret;
        }
        /// <summary>
        /// AddFlightAsync is started without being awaited, so this may return before the flight is
        /// added and saved.
        /// </summary>
        public void AddFlight(Flight flight)
        {
             AddFlightAsync(flight);
        }
        private async Task AddFlightAsync(Flight flight)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                // Contains goes by Flight's equality, so a flight equal to one already stored is
                // not added twice. While _allFlights is still null, the flight is dropped.
                if(_allFlights != null && !_allFlights.Contains(flight))
                {
                    _allFlights.Add(flight);
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
            // Called after the release, because each save takes the semaphore itself and then
            // queues behind any other holder.
            ArchiveData();
        }

        public  void AddFlights(List<Flight> flights)
        {
            AddFlightsAsync(flights);
        }
        /// <summary>
        /// The whole batch uses one acquire, so no reader sees a half-added list. Duplicates inside
        /// the batch are also skipped, because each item is checked against a list that already
        /// holds the earlier ones: adding [a, a, b] to an empty list gives [a, b].
        /// </summary>
        private async Task AddFlightsAsync(List<Flight> flights)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                foreach (var flight in flights)
                {
                    if (_allFlights != null && !_allFlights.Contains(flight))
                    {
                        _allFlights.Add(flight);
                    }
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
            ArchiveData();
        }

        public  void DeleteFlight(Flight flight)
        {
              DeleteFlightAsync(flight);
        }
        /// <summary>
        /// Remove takes out only the first entry equal to flight. An absent flight leaves the list
        /// as it was, and ArchiveData still runs.
        /// </summary>
        private async Task DeleteFlightAsync(Flight flight)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                if(_allFlights != null && _allFlights.Contains(flight))
                {
                    _allFlights.Remove(flight);
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
            ArchiveData();
        }

        public  void DeleteFlights(List<Flight> flights)
        {
            DeleteFlightsAsync(flights);
        }
        /// <summary>
        /// As in AddFlightsAsync, the whole batch is removed under one acquire before a single save
        /// is started.
        /// </summary>
        private async Task DeleteFlightsAsync(List<Flight> flights)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                foreach (var flight in flights)
                {
                    if (_allFlights != null && _allFlights.Contains(flight))
                    {
                        _allFlights.Remove(flight);
                    }
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
            ArchiveData();
        }

        /// <summary>
        /// Follows the same copy rule as AllFlightsAsync: a new list holding the stored Trip
        /// objects.
        /// </summary>
        public async Task<List<Trip>> AllTripsAsync()
        {
            await semaphoreSlim.WaitAsync();
            List<Trip> ret = new List<Trip>();
            try
            {
                if (_allTrips != null)
                {
                    ret.AddRange(_allTrips);
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
            return ret;
        }

        public  void AddTrip(Trip trip)
        {
             AddTripAsync(trip);
        }

        /// <summary>
        /// This method is public and awaitable, but awaiting it covers only the list change;
        /// ArchiveData starts the save without awaiting it.
        /// </summary>
        public async Task AddTripAsync(Trip trip)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                if(_allTrips != null && !_allTrips.Contains(trip))
                {
                    _allTrips.Add(trip);
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
            ArchiveData();
         }

        public  void AddTrips(List<Trip> trips)
        {
             AddTripsAsync(trips);
        }

        /// <summary>
        /// Uses one acquire for the batch and skips duplicates in the same way as AddFlightsAsync.
        /// </summary>
        private async Task AddTripsAsync(List<Trip> trips)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                foreach (var trip in trips)
                {
                    if (_allTrips != null && !_allTrips.Contains(trip))
                    {
                        _allTrips.Add(trip);
                    }
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
            ArchiveData();
        }

        public  void DeleteTrip(Trip trip)
        {
             DeleteTripAsync(trip);
        }
        /// <summary>
        /// As with AddTripAsync, awaiting this does not wait for the save to finish.
        /// </summary>
        public async Task DeleteTripAsync(Trip trip)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                if(_allTrips != null && _allTrips.Contains(trip))
                {
                    _allTrips.Remove(trip);
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
            ArchiveData();
        }

        public  void DeleteTrips(List<Trip> trips)
        {
            DeleteTripsAsync(trips);
        }
        private async Task DeleteTripsAsync(List<Trip> trips)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                foreach (var trip in trips)
                {
                    if (_allTrips != null && _allTrips.Contains(trip))
                    {
                        _allTrips.Remove(trip);
                    }
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
            ArchiveData();
        }

        /// <summary>
        /// Starts the same two saves as ArchiveData without awaiting them, so this returns before
        /// the files are written.
        /// </summary>
        void OnSleep()
        {
             SaveFlightsAsync();
            SaveTripsAsync();
        }

        /// <summary>
        /// Holds the single instance. The empty static constructor keeps the runtime from building
        /// sharedInstance before Nested is first used, and that first use happens in the
        /// SharedInstance getter.
        /// </summary>
        class Nested
        {
            static Nested()
            {
            }

            internal static readonly LocalDataStorage sharedInstance = new LocalDataStorage();
        }
    }
}
