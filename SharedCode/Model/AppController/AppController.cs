/*
 * Holds the app's single controller, which keeps the in-memory flight list in step with
 * LocalDataStorage and polls the status service for the one flight marked current. GetSavedFlights
 * loads, purges and sorts stored flights. AddFlights and DeleteFlight change both the list and
 * storage under CollisionLock. Setting CurrentFlight, or an app resume, starts a one-shot timer.
 * Its callback asks MFapiMan for that flight's status, applies any match, and arms another
 * five-minute timer while AnotherStatusUpdateRequired allows; app sleep stops it.
 */
using System;
using System.Timers;
using SharedCode.Model.FlightClasses;
using SharedCode.Utilities;
using System.Linq;
using NodaTime;
using System.Collections.Generic;
using SharedCode.Model.UserData;
using SharedCode.Model.Mfapi;
using SharedCode.Views;
using System.Threading.Tasks;
using SharedCode.Utilities.RateApp;
using System.Globalization;
using System.Threading;
using SharedCode.UsingResxLocalization;


namespace SharedCode.Model.AppController
{
	public class AppController
	{
        #region stuff required for singleton, and nested data class

        /// <summary>
        /// The nested class's explicit static constructor makes the instance get created on first
        /// access to SharedInstance, and the runtime runs that initializer once.
        /// </summary>
        public static AppController SharedInstance => Nested.sharedInstance;      

        MFapiMan MfAPIman;
        /// <summary>
        /// Two-letter language of AppResources.Culture, read once in the constructor and sent with
        /// every status request; a later culture change is not picked up.
        /// </summary>
        string _languageCode;

		private AppController()
		{
            // Resume and sleep are forwarded to StartProcessor and StopProcessor, so polling
            // pauses while the app sleeps and resumes with it.
            Action<object> appFocussed = (i) => {
                OnResume();
            };
            AppLifeCycleEventMan.SetActionForOnResume(this, appFocussed);
            Action<object> appNoFocus = (j) => {
                OnSleep();
            };
            AppLifeCycleEventMan.SetActionForOnSleep(this, appNoFocus);

            CultureInfo ci = AppResources.Culture;
            _languageCode = ci.TwoLetterISOLanguageName;
        }

        ~AppController()
        {
            AppLifeCycleEventMan.RemoveFromActions(this);
        }

        class Nested
        {
            internal static readonly AppController sharedInstance = new AppController();

            static Nested()
            {
            }
        }

        #endregion

		System.Timers.Timer NextStatusTimer;
		Flight _currentFlight;
        /// <summary>
        /// Assigning a flight restarts polling for it. Assigning null leaves any running timer in
        /// place, and its callback then returns without a request because no flight is current.
        /// </summary>
        public Flight CurrentFlight 
		{
			get { return _currentFlight; } 
			set 
			{ 
				_currentFlight = value;
				if (_currentFlight != null) 
				{
					StartProcessor();
				}
			}
		}
        public List<Flight> AllFlights = new List<Flight>();
		readonly object CollisionLock = new object ();

		string _appType;
		/// <summary>
		/// Each assignment builds a new MFapiMan for the given type; a timer uses whichever
		/// instance is current when it fires.
		/// </summary>
		public string AppType
		{
			get{ return _appType; }
			set{ 
				_appType = value;
				MfAPIman = new MFapiMan (_appType);
			}
		}

		/// <summary>
		/// Age limit in days for stored flights; zero or negative turns purging off in
		/// PurgeFlights.
		/// </summary>
		int _purgeNumDays;
		public int PurgeNumDays
		{
			get{ return _purgeNumDays; }
			set{ _purgeNumDays = value; }
		}

		void OnResume()
		{
			StartProcessor ();
		}

		void OnSleep()
		{
			StopProcessor ();
		}

		#region Flight Methods (addeding/removing/saving/reading from local store)

		/// <summary>
		/// Loads every stored flight, deletes from storage those that departed before the purge
		/// cut-off, sorts newest departure first and copies the result into AllFlights. The
		/// returned list is the sorted list itself, a separate object from AllFlights.
		/// </summary>
		public async Task<List<Flight>> GetSavedFlights()
		{
			List<Flight> flightList = await LocalDataStorage.SharedInstance.AllFlightsAsync();
            PurgeFlights(flightList);
            flightList = SortFlights(flightList);

            lock (CollisionLock)
            {
                AllFlights.Clear();
                AllFlights.AddRange(flightList);
            }

            return flightList;
		}

		/// <summary>
		/// Adds the flights in memory and in storage; null or empty input does nothing. Duplicates
		/// are not checked, so adding a flight already present lists it twice.
		/// </summary>
		public void AddFlights(List<Flight> flights)
		{
            if (flights == null || flights.Count == 0)
                return;

            lock (CollisionLock)
            {
                AllFlights.AddRange(flights);
                // SortFlights returns a new list, so AllFlights is replaced rather than changed in
                // place; a reference a caller took earlier no longer sees later additions.
                AllFlights = SortFlights(AllFlights);

                LocalDataStorage.SharedInstance.AddFlights(flights);
            }
		}

		/// <summary>
		/// Removes the flight from memory and storage, and stops polling if it is the current
		/// flight. A request already out still updates the captured flight object, but its callback
		/// arms no new timer since NextStatusTimer is then null.
		/// </summary>
		public void DeleteFlight(Flight flight)
		{
            if (flight == null)
                return;

            lock (CollisionLock)
            {
                if (AllFlights.Contains(flight))
                {
                    AllFlights.Remove(flight);
                }

                LocalDataStorage.SharedInstance.DeleteFlight(flight);
            }

            if (flight == _currentFlight)
			{
				_currentFlight = null;
				StopProcessor ();
			}
		}

		public List<Flight> SortedFlightList(List<Flight> flights)
		{
			return SortFlights (flights);
		}
		#endregion

		#region Timer Code for Processing Flights

		/// <summary>
		/// Replaces any pending timer with one that fires five minutes after the flight's last
		/// status update, at least three seconds from now. Example: last update 2 minutes ago gives
		/// (5 - 2) * 60 = 180 s; 9 minutes ago gives -240, so 3 s; never updated gives 300 s. When
		/// no update is needed, the old timer is still stopped and no new one starts.
		/// </summary>
		void StartProcessor()
		{
            if (NextStatusTimer != null)
                NextStatusTimer.Stop();

			if (AnotherStatusUpdateRequired())
			{
                DateTime? lastUpdate = _currentFlight.LastStatusUpdateUTC;
				int minutesSinceLastUpdateCheck = 0;
                if (lastUpdate != null)
                {
                    // Whole minutes, truncated; a last update stamped later than now gives a
                    // negative count and so a wait longer than five minutes.
                    minutesSinceLastUpdateCheck = (int)(DateTime.UtcNow - (DateTime)lastUpdate).TotalMinutes;
                }

				int secondsToNextCheck = Math.Max ((5 - minutesSinceLastUpdateCheck) * 60, 3);
				NextStatusTimer = new System.Timers.Timer(secondsToNextCheck * 1000);
				NextStatusTimer.Elapsed += OnNextStatusTimerFired;
				NextStatusTimer.Start ();
			}
		}

		void StopProcessor()
		{
            if (NextStatusTimer != null)
            {
                NextStatusTimer.Stop();
                NextStatusTimer = null;
            }
		}

		void OnNextStatusTimerFired (object sender, ElapsedEventArgs e)
		{
            // The timer is one-shot here: it is stopped before the request and stays
            // NextStatusTimer meanwhile, so the callback starts a new one only if neither sleep nor
            // another flight has stopped or replaced it.
            ((System.Timers.Timer)sender).Stop();

            // Builds the service client when none exists yet and a type is known.
            if (MfAPIman == null && !string.IsNullOrWhiteSpace(_appType))
            {
                MfAPIman = new MFapiMan(_appType);
            }

            // Returning here arms no new timer, so polling stays off until StartProcessor runs
            // again.
            if (MfAPIman == null || _currentFlight == null || string.IsNullOrWhiteSpace(_currentFlight.MfapiFlightID))
            {
                return;
            }

            // The answer is for this flight, even if it is deleted or another is chosen meanwhile.
            Flight flight = _currentFlight;
            // Runs when the request completes. It picks the status whose flightID matches and
            // applies it through MFapiResponseProcessor. It then raises the ad counter by 0.5 when
            // something changed, and the rating by 3.0 for status L or D or 2.0 for any other. A
            // failed or null response goes straight to rescheduling.
            Action<bool, MFStatusResponseRoot> responseCallback = async (bool success, MFStatusResponseRoot mfapiResponse) =>
            {
                if (success && mfapiResponse != null)
                {
                    MFFlight mfFlight = null;
                    foreach (MFFlight mf in mfapiResponse.flightStatuses)
                    {
                        if (mf.flightID == flight.MfapiFlightID)
                        {
                            mfFlight = mf;
                            break;
                        }
                    }
                    if (mfFlight != null)
                    {
                        var processor = new MFapiResponseProcessor();
                        var wasUpdated = processor.UpdateFlightWithNewStatus(flight, mfFlight);
                        if (wasUpdated)
                        {
                            InterstitialAdMan.SharedInstance.IncrementAdCounter(0.5);
                        }

                        string flightStatus = mfFlight.status;
                        if (flightStatus == "L" || flightStatus == "D")
                        {
                            RateApp.SharedInstance.IncrementRating(3.0);
                        }
                        else
                        {
                            RateApp.SharedInstance.IncrementRating(2.0);
                        }
                    }
                }

                // AnotherStatusUpdateRequired is checked after the update above, so it sees
                // whatever status and update time this response applied to the current flight.
                if (NextStatusTimer == sender && AnotherStatusUpdateRequired())
                {
                    NextStatusTimer = new System.Timers.Timer(5 * 60 * 1000); // five minutes
                    NextStatusTimer.Elapsed += OnNextStatusTimerFired;
                    NextStatusTimer.Start();
                }
            };

            MfAPIman.GetFlightStatusByFlightId(responseCallback, flight.MfapiFlightID, _languageCode);
        }
					
		#endregion

		#region helper methods

		/// <summary>
		/// Returns a new list ordered by DepartureDateUTC, latest first; the input is left
		/// unchanged, null gives null, and flights with equal departure keep their input order.
		/// </summary>
		List<Flight> SortFlights(List<Flight> flights)
		{
            if (flights != null)
            {
                return flights.OrderByDescending(flight => flight.DepartureDateUTC).ToList();
            }

            return null;
		}

		/// <summary>
		/// Removes flights that departed more than PurgeNumDays ago, from both the given list and
		/// storage. Example: 30 days gives 30 * 86400 = 2,592,000 seconds, so a flight that
		/// departed 31 days ago falls before the cut-off and is deleted.
		/// </summary>
		void PurgeFlights(List<Flight> flights)
		{
			if (PurgeNumDays > 0) 
			{
				int purgePeriodSeconds = PurgeNumDays * (60 * 60 * 24);
				long now = Epoch.EpochForNow ();
				long cutOff = now - purgePeriodSeconds;
				List<Flight> flightsToRemove = flights.Where (flight => Epoch.EpochForDateTime (flight.DepartureDateUTC) < cutOff).ToList();
				flights.RemoveAll ((Flight flight) => { return flightsToRemove.Contains (flight); });
				if (flightsToRemove != null && flightsToRemove.Count > 0) {
					LocalDataStorage.SharedInstance.DeleteFlights (flightsToRemove);
				}
			}
		}
			
		/// <summary>
		/// Decides whether the current flight needs more polling. Cancelled or not-operational
		/// flights stop at once, while a flight never updated continues. Landed or diverted flights
		/// stop once the last update is over 120 minutes old.
		/// </summary>
		bool AnotherStatusUpdateRequired()
		{
			if (_currentFlight != null) {
				if (_currentFlight.LatestStatus == FlightStatus.Cancelled || _currentFlight.LatestStatus == FlightStatus.NotOperational) {
					return false;
				}

				DateTime? lastUpdatedTime = _currentFlight.LastStatusUpdateUTC;
				int minutesSinceLastUpdatedCheck = 0;
				if (lastUpdatedTime != null)
				{
					TimeSpan ts = DateTime.UtcNow - (DateTime)lastUpdatedTime;
					minutesSinceLastUpdatedCheck = (int)ts.TotalMinutes;

					if (_currentFlight.LatestStatus == FlightStatus.Landed || _currentFlight.LatestStatus == FlightStatus.Diverted) {
						if (minutesSinceLastUpdatedCheck > 120) {
							return false;
						}
					}
					
					// The expected arrival is the latest gate arrival, else the scheduled one.
					// Polling stops once the last update came more than four hours after it; this
					// compares the update with arrival, not with now. Example: arrival 14:00 and
					// last update 18:30 give 4.5 hours, so false.
					DateTime? lastArrivalDate = _currentFlight.LatestGateArrDateUTC;
					if (lastArrivalDate == null)
						lastArrivalDate = _currentFlight.ArrivalDateUTC;
					
					if (lastArrivalDate != null) {
						TimeSpan lastUpdateAfterArrival = (TimeSpan)(_currentFlight.LastStatusUpdateUTC - lastArrivalDate);
						if (lastUpdateAfterArrival.TotalHours > 4)
						{
							return false;
						}
					}
				}

				return true;
			}
			return false;
		}

		#endregion
	}
}
