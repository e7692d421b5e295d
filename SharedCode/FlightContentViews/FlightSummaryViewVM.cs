/*
 * Holds the values a flight summary view shows: airline logo, name and code, flight number, origin
 * and destination codes and flag file names, departure and arrival times, and a call-out image
 * with its label. Each property keeps its value in a private field, and its setter passes the new
 * value to the inherited SetProperty instead of assigning the field directly. The class holds no
 * logic of its own, so callers fill the properties and a view reads them.
 */
using FlightStatusApp.Model.Validation;
using System;
using Xamarin.Forms;

namespace SharedCode.FlightContentViews
{
    /// <summary>
    /// Deriving from ValidationBase is what supplies SetProperty; this class adds no rules of its
    /// own on top of it.
    /// </summary>
    public class FlightSummaryViewVM : ValidationBase
    {
        private ImageSource _airlineLogo;
        public ImageSource AirlineLogo {
            get {
                return _airlineLogo;
            }
            set {
                // Going through SetProperty with the field by reference lets the base class both
                // store the value and do any work tied to a change; a direct field write would
                // skip that.
                SetProperty(ref _airlineLogo, value);
            }
        }

        private string _airlineName;
        public string AirlineName {
            get {
                return _airlineName;
            }
            set {
                SetProperty(ref _airlineName, value);
            }
        }

        private string _airlineCode;
        public string AirlineCode {
            get {
                return _airlineCode;
            }
            set {
                SetProperty(ref _airlineCode, value);
            }
        }

        private string _flightNumber;
        public string FlightNumber {
            get {
                return _flightNumber;
            }
            set {
                SetProperty(ref _flightNumber, value);
            }
        }

        /// <summary>
        /// The flag entries are plain strings, unlike AirlineLogo, which holds an ImageSource.
        /// </summary>
        private string _originFlagFilename;
        public string OriginFlagFilename {
            get {
                return _originFlagFilename;
            }
            set {
                SetProperty(ref _originFlagFilename, value);
            }
        }

        private string _destinationFlagFilename;
        public string DestinationFlagFilename {
            get {
                return _destinationFlagFilename;
            }
            set {
                SetProperty(ref _destinationFlagFilename, value);
            }
        }

        private string _originCode;
        public string OriginCode {
            get {
                return _originCode;
            }
            set {
                SetProperty(ref _originCode, value);
            }
        }

        private string _destinationCode;
        public string DestinationCode {
            get {
                return _destinationCode;
            }
            set {
                SetProperty(ref _destinationCode, value);
            }
        }


        /// <summary>
        /// Until a value is set, a DateTime field holds DateTime.MinValue, so a view bound before
        /// setup shows that date.
        /// </summary>
        private DateTime _departureDate;
        public DateTime DepartureDate {
            get {
                return _departureDate;
            }
            set {
                SetProperty(ref _departureDate, value);
            }
        }

        private DateTime _arrivalDate;
        public DateTime ArrivalDate {
            get {
                return _arrivalDate;
            }
            set {
                SetProperty(ref _arrivalDate, value);
            }
        }

        /// <summary>
        /// Despite the name, this holds an ImageSource, not a file-name string.
        /// </summary>
        private ImageSource _callOutImageFilename;
        public ImageSource CallOutImageFilename {
            get {
                return _callOutImageFilename;
            }
            set {
                SetProperty(ref _callOutImageFilename, value);
            }
        }

        private string _callOutLabelText;
        public string CallOutLabelText {
            get {
                return _callOutLabelText;
            }
            set {
                SetProperty(ref _callOutLabelText, value);
            }
        }

        
    }
}
