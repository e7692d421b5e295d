/*
 * Holds the terminal, gate, baggage, time zone and current time as bindable values for an airport
 * resources view; every setter passes its backing field to SetProperty, inherited from
 * ValidationBase, rather than assigning it directly.
 */
using System;
using SharedCode.Model.FlightClasses;
using FlightStatusApp.Model.Validation;

namespace SharedCode.FlightContentViews.DetailedFlightStatus
{
    public class AirportResourcesViewVM : ValidationBase
    {
        private string _terminal;
        public string Terminal
        {
            get { return _terminal; }
            set { SetProperty(ref _terminal, value); }
        }
        /// <summary>
        /// It has no access modifier, so it is private like the other backing fields.
        /// </summary>
        string _gate;
        public string Gate
        {
            get { return _gate; }
            set { SetProperty (ref _gate, value); }
        }

        private string _baggage;
        public string Baggage
        {
            get { return _baggage; }
            set { SetProperty (ref _baggage, value); }
        }

        private string _timeZone;
        public string TimeZone
        {
            get { return _timeZone; }
            set { SetProperty (ref _timeZone, value); }
        }

        private DateTime _currentTime;
        public DateTime CurrentTime
        {
            get { return _currentTime; }
            set { SetProperty (ref _currentTime, value); }
        }
    }
}
