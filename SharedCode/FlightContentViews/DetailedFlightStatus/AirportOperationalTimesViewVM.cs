/*
 * Holds a flight's gate and runway times, each at three stages: scheduled, estimated and actual.
 * Every setter passes its backing field by reference to the inherited SetProperty, so any shared
 * change handling lives in ValidationBase. The six values are independent, and nothing here orders
 * or cross-checks them.
 */
using System;
using FlightStatusApp.Model.Validation;
using FlightStatusApp.Model;
using Xamarin.Forms;

namespace SharedCode.FlightContentViews.DetailedFlightStatus
{
    public class AirportOperationalTimesViewVM : ValidationBase
    {
        /// <summary>
        /// Until it is assigned, each of these DateTime fields holds DateTime.MinValue, so the type
        /// alone cannot show that a time was never set.
        /// </summary>
        private DateTime _gateScheduledTime;
        public DateTime GateScheduledTime {
            get { return _gateScheduledTime; }
            set { SetProperty(ref _gateScheduledTime, value); }
        }

        private DateTime _gateEstimatedTime;
        public DateTime GateEstimatedTime {
            get { return _gateEstimatedTime; }
            set { SetProperty(ref _gateEstimatedTime, value); }
        }

        private DateTime _gateActualTime;
        public DateTime GateActualTime {
            get { return _gateActualTime; }
            set { SetProperty(ref _gateActualTime, value); }
        }

        /// <summary>
        /// The runway group mirrors the gate group above, with its own three separate fields.
        /// </summary>
        private DateTime _runwayScheduledTime;
        public DateTime RunwayScheduledTime {
            get { return _runwayScheduledTime; }
            set { SetProperty(ref _runwayScheduledTime, value); }
        }


        private DateTime _runwayEstimatedTime;
        public DateTime RunwayEstimatedTime {
            get { return _runwayEstimatedTime; }
            set { SetProperty(ref _runwayEstimatedTime, value); }
        }

        private DateTime _runwayActualTime;
        public DateTime RunwayActualTime {
            get { return _runwayActualTime; }
            set { SetProperty(ref _runwayActualTime, value); }
        }
    }
}
