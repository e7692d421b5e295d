/*
 * Holds the display text and a time for one airport's status as bindable properties. Each setter
 * hands the new value to SetProperty, inherited from ValidationBase, and the class adds no
 * formatting or checks of its own.
 */
using System;
using Xamarin.Forms;
using SharedCode.UsingResxLocalization;

using FlightStatusApp.Model.Validation;
namespace SharedCode.FlightContentViews
{
    public class AirportStatusViewVM : ValidationBase
    {
        private string _title;
        public string Title {
            get { return _title; }
            set {
                SetProperty(ref _title, value);
            }
        }

        private string _airportName;
        public string AirportName {
            get { return _airportName; }
            set {
                SetProperty(ref _airportName, value);
            }
        }

        private string _timeZone;
        public string TimeZone {
            get { return _timeZone; }
            set {
                SetProperty(ref _timeZone, value);
            }
        }

        private string _delay;
        public string Delay {
            get { return _delay; }
            set {
                SetProperty(ref _delay, value);
            }
        }

        /// <summary>
        /// Time is the one property kept as a DateTime rather than as text, unlike the other
        /// properties here.
        /// </summary>
        private DateTime _time;
        public DateTime Time {
            get { return _time; }
            set {
                SetProperty(ref _time, value);
            }
        }

        private string _terminalInfo;
        public string TerminalInfo {
            get { return _terminalInfo; }
            set {
                SetProperty(ref _terminalInfo, value);
            }
        }

        private string _baggage;
        public string Baggage {
            get { return _baggage; }
            set {
                SetProperty(ref _baggage, value);
            }
        }
    }
}
