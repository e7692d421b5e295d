/*
 * Represents one tracked flight: service IDs, times, status, and airport, airline and equipment
 * links kept both as IDs and as cached objects. The Initialise methods resolve cached objects by
 * ID from loaded lists, while the setters keep ID and object in step when code assigns them. Trip
 * membership is kept on both sides together with Trip.AddFlight. Views register through
 * SetDelegate and are called on thread 1 or through the main-thread dispatcher when
 * LastStatusUpdateUTC or LastTrackUpdateUTC changes value.
 */
using System;
using System.Collections.Generic;
using SharedCode.Model.Mfapi;
using SharedCode.Model.SQLite;
using System.Linq;
using Xamarin.Forms;

namespace SharedCode.Model.FlightClasses
{
	public class Flight
	{
		private DateTime? _LastStatusUpdateUTC;
		/// <summary>
		/// A change of value notifies registered delegates. On thread 1 they run synchronously
		/// before the assignment below, so reading this property from them yields the previous
		/// value; from other threads the call is posted and runs later.
		/// </summary>
		public DateTime? LastStatusUpdateUTC
		{
			get{ return _LastStatusUpdateUTC; }
			set
			{
				if (_LastStatusUpdateUTC != value)
				{
					NotifyDelegatesOfStatusUpdate();
				}
				_LastStatusUpdateUTC = value;
			}
		}
        private DateTime? _LastTrackUpdateUTC;
        /// <summary>
        /// Same notification rule as LastStatusUpdateUTC, calling FlightUpdatedTrack instead.
        /// </summary>
        public DateTime? LastTrackUpdateUTC
        {
            get { return _LastTrackUpdateUTC; }
            set
            {
                if (_LastTrackUpdateUTC != value)
                {
                    NotifyDelegatesOfTrackUpdate();
                }
                _LastTrackUpdateUTC = value;
            }
        }
        public MFFlight FlightData { get; set; }
		public string UUID { get; set; }
		public string TripID { get; set; }
		public string MfapiFlightID { get; set; }
		/// <summary>
		/// Sort key for AppController's flight list and the date PurgeFlights compares with its
		/// cut-off.
		/// </summary>
		public DateTime DepartureDateUTC { get; set; }
		public DateTime? ArrivalDateUTC { get; set; }
		public string FlightNumber { get; set; }
        public string Relationship { get; set; }
		public List<CodeShare> CodeShares { get; set; }
		public FlightStatus LatestStatus { get; set; }
		public DateTime? LatestGateDepDateUTC { get; set; }
		/// <summary>
		/// Taken before ArrivalDateUTC as the expected arrival when AppController decides whether
		/// to keep polling.
		/// </summary>
		public DateTime? LatestGateArrDateUTC { get; set; }
		public DateTime? LatestRunDepDateUTC { get; set; }
		public DateTime? LatestRunArrDateUTC { get; set; }
		public DepGateType LatestGateDepDateType { get; set; }
		public DepRunType LatestRunDepDateType { get; set; }
		public ArrGateType LatestGateArrDateType { get; set; }
		public ArrRunType LatestRunArrDateType { get; set; }
		public string DepartureTerminal { get; set; }
		public string DepartureGate { get; set; }
		public string ArrivalTerminal { get; set; }
		public string ArrivalGate { get; set; }
		public string BaggageClaim { get; set; }
		public int? OriginID { get; set; }
		public int? DestinationID { get; set; }
		public int? DivertedAirportID { get; set; }
		public int? AirlineID { get; set; }
		public int? EquipmentID { get; set; }
		public long? NotificationID { get; set; }
        public Dictionary<string, object> LastUnreadPush { get; set; }
		public string UserID { get; set; }

		/// <summary>
		/// Creates a flight with a fresh GUID string as UUID; every other member keeps its default.
		/// </summary>
		public static Flight NewFlight()
		{
			Flight flight = new Flight () {
				UUID = System.Guid.NewGuid().ToString()
			};
			return flight;
		}

        private Trip _trip;
		public Trip GetTrip()
		{
			return _trip;
		}

		/// <summary>
		/// Sets only this side of the link; Trip.AddFlight calls this to finish its own side. Null
		/// behaves like RemoveTrip.
		/// </summary>
		public void SetTrip(Trip trip)
		{
			if (trip != null) {
				_trip = trip;
				TripID = trip.UUID;
			}
			else {
				RemoveTrip ();
			}
		}

		/// <summary>
		/// Clears the flight's reference and TripID only; the trip's own list still holds the
		/// flight unless Trip.RemoveFlight made this call.
		/// </summary>
		public void RemoveTrip()
		{
			_trip = null;
			TripID = null;
		}

		/// <summary>
		/// Rebuilds the link after loading by finding the trip whose UUID equals TripID.
		/// Trip.AddFlight then adds this flight and calls SetTrip back. A null list or no match
		/// changes nothing.
		/// </summary>
		public void AssociateTrip(List<Trip> trips)
		{
			if (trips != null) {
				foreach (Trip trip in trips) {
					if (trip.UUID == TripID) {
						trip.AddFlight (this);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Lists origin, destination and diverted airport IDs in that order, skipping any that are
		/// missing or not above zero, so the result has zero to three entries.
		/// </summary>
		public List<int> AllAirportIDs()
		{
			List<int> airportIDs = new List<int> ();
			if (OriginID != null && OriginID.HasValue && (int)OriginID > 0) {
				airportIDs.Add ((int)OriginID);
			}
			if (DestinationID != null && DestinationID.HasValue && (int)DestinationID > 0) {
				airportIDs.Add ((int)DestinationID);
			}
			if (DivertedAirportID != null && DivertedAirportID.HasValue && (int)DivertedAirportID > 0) {
				airportIDs.Add ((int)DivertedAirportID);
			}
			return airportIDs;
		}

		/// <summary>
		/// Fills the cached airports from a loaded list by ID without touching the IDs. An ID with
		/// no match sets that airport to null, while a missing or non-positive ID leaves it as it
		/// was; a null list does nothing.
		/// </summary>
		public void InitialiseAirports(List<Airport> airports)
		{
			if (airports == null)
				return;

			if (OriginID != null && OriginID.HasValue && (int)OriginID > 0) {
				_origin = airports.Where (a => a.AirportID == OriginID).ToList ().FirstOrDefault ();

			}
			if (DestinationID != null && DestinationID.HasValue && (int)DestinationID > 0) {
				_destination = airports.Where (a => a.AirportID == DestinationID).ToList ().FirstOrDefault ();
			}
			if (DivertedAirportID != null && DivertedAirportID.HasValue && (int)DivertedAirportID > 0) {
				_divertedAirport = airports.Where (a => a.AirportID == DivertedAirportID).ToList ().FirstOrDefault ();
			}
		}

		private Airport _origin;
		/// <summary>
		/// The setter ignores null and keeps the current airport. A value replaces the cache and
		/// OriginID when its ID differs or nothing is cached, while one with the same ID as a
		/// cached airport is ignored.
		/// </summary>
		public Airport Origin
		{
			get
			{
				return _origin;
			}
			set
			{
				if (value != null)
				{
					if (value.AirportID != OriginID || _origin == null)
					{
						OriginID = value.AirportID;
						_origin = value;
					}
				}
			}
		}

		private Airport _destination;
		/// <summary>
		/// Same rule as Origin, for DestinationID.
		/// </summary>
		public Airport Destination
		{
			get
			{
				return _destination;
			}
			set  
			{
				if (value != null)
				{
					if (value.AirportID != DestinationID || _destination == null)
					{
						DestinationID = value.AirportID;
						_destination = value;
					}
				}
			}
		}

		private Airport _divertedAirport;
		/// <summary>
		/// Unlike Origin, assigning null clears both the airport and DivertedAirportID.
		/// </summary>
		public Airport DivertedAirport
		{
			get
			{
				return _divertedAirport;
			}
			set  
			{
				if (value != null)
				{
					if (value.AirportID != DivertedAirportID || _divertedAirport == null)
					{
						DivertedAirportID = value.AirportID;
						_divertedAirport = value;
					}
				}
				else
				{
					_divertedAirport = null;
					DivertedAirportID = null;
				}
			}
		}

		/// <summary>
		/// Resolves the cached airline by AirlineID in the same way InitialiseAirports resolves
		/// airports.
		/// </summary>
		public void InitialiseAirline(List<Airline> airlines)
		{
			if (airlines == null)
				return;
			
			if (AirlineID != null && AirlineID.HasValue && (int)AirlineID > 0)
			{
 				_airline = airlines.Where(a => a.AirlineID == AirlineID).ToList().FirstOrDefault();
			}
		}

		private Airline _airline;
		/// <summary>
		/// Null clears the airline and AirlineID; otherwise the same rule as Origin applies.
		/// </summary>
		public Airline Airline
		{
			get{ return _airline; }
			set{
				if (value != null) {
					if (value.AirlineID != AirlineID || _airline == null) {
						AirlineID = value.AirlineID;
						_airline = value;
					}
				} else {
					_airline = null;
					AirlineID = null;
				}
			}
		}

		private Equipment _equipment;
					
		public void InitialiseEquipment(List<Equipment> equipments)
		{
			if (equipments == null)
				return;
			
			if (EquipmentID != null && EquipmentID.HasValue && (int)EquipmentID > 0)
			{
				_equipment = equipments.Where(e => e.EquipmentID == EquipmentID).ToList().FirstOrDefault();
			}
		}

		public Equipment Equipment()
		{
			return _equipment;
		} 

		/// <summary>
		/// Null puts the default equipment from FlightResourcesDbMan in place rather than clearing
		/// it. If there is no default, the cache becomes null while EquipmentID keeps its old
		/// value.
		/// </summary>
		public void SetEquipment(Equipment equipment)
		{
			if (equipment != null) {
				if (equipment.EquipmentID != EquipmentID || _equipment == null) {
					EquipmentID = equipment.EquipmentID;
					_equipment = equipment;
				}
			} else {
				_equipment = FlightResourcesDbMan.SharedInstance.Equipment.GetDefaultEquipment ();
				if (_equipment != null) {
					EquipmentID = _equipment.EquipmentID;
				}
			}
		}

        #region stuff required for view update delegates

        /// <summary>
        /// Weak references let views register without the flight keeping them alive. WeakReference
        /// compares by reference, so the set cannot detect a second registration of the same
        /// target, which is why lookups scan Target.
        /// </summary>
        HashSet<WeakReference> _registeredObjects = new HashSet<WeakReference>();

        public void SetDelegate(IFlightUpdateDelegate del)
        {
            if (del == null)
                return;

            if (!RegisteredObjectContainsDelegate(del))
            {
                _registeredObjects.Add(new WeakReference(del));
            }
        }

        /// <summary>
        /// Scans for a live reference to del, then drops references whose targets were collected;
        /// this makes SetDelegate and RemoveDelegate prune dead entries too.
        /// </summary>
        private bool RegisteredObjectContainsDelegate(IFlightUpdateDelegate del)
        {
            bool containsRequestedObject = false;
            foreach (WeakReference wr in _registeredObjects)
            {
                if (((IFlightUpdateDelegate)wr.Target) == del)
                {
                    containsRequestedObject = true;
                    break;
                }
            }
            TidyRegisteredObjects();
            return containsRequestedObject;
        }

        private void TidyRegisteredObjects()
        {
            _registeredObjects.RemoveWhere(wr => wr.Target == null);
        }

        /// <summary>
        /// The contains check has already pruned dead entries, so the scan that follows finds the
        /// live reference for del and removes it.
        /// </summary>
        public void RemoveDelegate(IFlightUpdateDelegate del)
        {
            if (del == null)
                return;

            if (RegisteredObjectContainsDelegate(del))
            {
                WeakReference delRef = null;
                foreach (WeakReference wr in _registeredObjects)
                {
                    if (wr.Target == del)
                    {
                        delRef = wr;
                        break;
                    }
                }
                _registeredObjects.Remove(delRef);
            }
        }

        /// <summary>
        /// Treats managed thread 1 as the UI thread and calls delegates directly there. From any
        /// other thread the loop is posted through Device.BeginInvokeOnMainThread and reads the set
        /// when it runs, so delegates registered or removed meanwhile are included or left out
        /// accordingly.
        /// </summary>
        private void NotifyDelegatesOfStatusUpdate()
        {
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == 1)
            {
                foreach (WeakReference wr in _registeredObjects)
                {
                    IFlightUpdateDelegate del = ((IFlightUpdateDelegate)wr.Target);
                    if (del != null)
                    {
                        del.FlightUpdatedStatus(this);
                    }
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (WeakReference wr in _registeredObjects)
                    {
                        IFlightUpdateDelegate del = ((IFlightUpdateDelegate)wr.Target);
                        if (del != null)
                        {
                            del.FlightUpdatedStatus(this);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Same dispatch as NotifyDelegatesOfStatusUpdate, calling FlightUpdatedTrack.
        /// </summary>
        private void NotifyDelegatesOfTrackUpdate()
        {
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == 1)
            {
                foreach (WeakReference wr in _registeredObjects)
                {
                    IFlightUpdateDelegate del = ((IFlightUpdateDelegate)wr.Target);
                    if (del != null)
                    {
                        del.FlightUpdatedTrack(this);
                    }
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (WeakReference wr in _registeredObjects)
                    {
                        IFlightUpdateDelegate del = ((IFlightUpdateDelegate)wr.Target);
                        if (del != null)
                        {
                            del.FlightUpdatedTrack(this);
                        }
                    }
                });
            }
        }

        #endregion
    }
}
