/*
 * Holds the display values for one flight as bindable properties: airline, flight number, origin
 * and destination codes with their flag file names, departure and arrival times, and two free-form
 * strings. There is no logic of its own. Every setter passes its backing field by reference to
 * SetProperty inherited from ValidationBase, so whatever that method does on assignment applies
 * the same way to all twelve properties.
 */
using System;
using Xamarin.Forms;

using FlightStatusApp.Model;
using FlightStatusApp.Model.Validation;

namespace SharedCode.FlightContentViews
{
    /// <summary>
    /// All behaviour comes from the base type; this class only adds the backing fields and their
    /// accessors.
    /// </summary>
    public class FlightSelectViewVM : ValidationBase
    {
        /// <summary>
        /// The logo is held as a ready Xamarin.Forms ImageSource, while the flag images below are
        /// kept only as file name strings.
        /// </summary>
        private ImageSource _airlineLogo;
        public ImageSource AirlineLogo
        {
            get { return _airlineLogo; }
            set { SetProperty(ref _airlineLogo, value); }
        }
        private string _airlineName;
        public string AirlineName
        {
            get { return _airlineName; }
            set { SetProperty(ref _airlineName, value); }
        }
        private string _airlineCode;
        public string AirlineCode
        {
            get { return _airlineCode; }
            set { SetProperty(ref _airlineCode, value); }
        }
        private string _flightNumber;
        public string FlightNumber
        {
            get { return _flightNumber; }
            set { SetProperty(ref _flightNumber, value); }
        }
        private string _originFlagFilename;
        public string OriginFlagFilename
        {
            get { return _originFlagFilename; }
            set { SetProperty(ref _originFlagFilename, value); }
        }
        private string _destinationFlagFilename;
        public string DestinationFlagFilename
        {
            get { return _destinationFlagFilename; }
            set { SetProperty(ref _destinationFlagFilename, value); }
        }
        private string _originCode;
        public string OriginCode
        {
            get { return _originCode; }
            set { SetProperty(ref _originCode, value); }
        }
        private string _destinationCode;
        public string DestinationCode
        {
            get { return _destinationCode; }
            set { SetProperty(ref _destinationCode, value); }
        }
        /// <summary>
        /// Both dates are value types, so until assigned they read as DateTime.MinValue rather than
        /// null, and any "not set" check must compare against that.
        /// </summary>
        private DateTime _departureDate;
        public DateTime DepartureDate
        {
            get { return _departureDate; }
            set { SetProperty(ref _departureDate, value); }
        }
        private DateTime _arrivalDate;
        public DateTime ArrivalDate
        {
            get { return _arrivalDate; }
            set { SetProperty(ref _arrivalDate, value); }
        }
        private string _showHideImage;
        public string ShowHideImage
        {
            get { return _showHideImage; }
            set { SetProperty(ref _showHideImage, value); }
        }
        /// <summary>
        /// Like ShowHideImage, this is an unconstrained string; the setter does no checking before
        /// handing it to SetProperty.
        /// </summary>
        private string _selection;
        public string Selection
        {
            get { return _selection; }
            set { SetProperty(ref _selection, value); }
        }

    }
}
