using System;
using System.Collections.Generic;

namespace SharedCode.Model.FlightClasses
{
	public class Trip
	{
		public string UUID { get; set; }
		private List<Flight> _flights { get; set; }

		public static Trip NewTrip()
		{
			Trip trip = new Trip () {
				UUID = System.Guid.NewGuid().ToString()
			};
			return trip;
		}

		private object CollisionLock = new object ();

		/// <summary>
		/// Adding the same flight twice keeps one entry; the flight's TripID is always pointed at
		/// this trip.
		/// </summary>
		public void AddFlight(Flight flight)
		{
			if (flight != null)
			{
				lock (CollisionLock) {
					// The list is created inside the lock, so two callers share one.
					if (_flights == null) {
						_flights = new List<Flight> ();
					}

					if (!_flights.Contains(flight))
					{
						_flights.Add(flight);
					}
				}

				flight.SetTrip (this);
			}
		}

		public void RemoveFlight(Flight flight)
		{
			if (_flights != null && flight != null) {
				lock (CollisionLock) {
					if (_flights.Contains (flight)) {
						_flights.Remove (flight);
					}

					// An empty trip goes back to a null list, so Flights() returns null rather than
					// an empty list. This happens inside the lock, so no flight added meanwhile is lost.
					if (_flights.Count == 0) {
						_flights = null;
					}
				}
				flight.RemoveTrip ();
			}
		}

		public List<Flight> Flights()
		{
			return _flights;
		}

	}
}
