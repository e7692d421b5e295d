/*
 * Holds the display state for a flight status view: two images, text for three corner positions, a
 * date and a no-flights message. Each property keeps a private backing field and passes every
 * assignment, with a reference to that field, to the inherited SetProperty, so storing the value
 * and any side effects are left to the base class. No property has logic of its own or depends on
 * another.
 */
using System;
using FlightStatusApp.Model.Validation;
using Xamarin.Forms;

namespace SharedCode.FlightContentViews
{
    public class FlightStatusViewVM : ValidationBase
    {
        #region Properties

        private ImageSource _airlineLogo;
        public ImageSource AirlineLogo
        {
            get => _airlineLogo;
            set
            {
                SetProperty(ref _airlineLogo, value);
            }
        }

        private ImageSource _callOutImage;
        public ImageSource CallOutImage
        {
            get => _callOutImage;
            set
            {
                SetProperty(ref _callOutImage, value);
            }
        }

        private string _topLeftText;
        public string TopLeftText
        {
            get => _topLeftText;
            set
            {
                SetProperty(ref _topLeftText, value);
            }
        }

        private string _topRightText;
        public string TopRightText
        {
            get => _topRightText;
            set
            {
                SetProperty(ref _topRightText, value);
            }
        }

        /// <summary>
        /// Date is a value type, so until it is assigned it reads as DateTime.MinValue rather than
        /// null, unlike the image and text properties.
        /// </summary>
        private DateTime _date;
        public DateTime Date
        {
            get => _date;
            set
            {
                SetProperty(ref _date, value);
            }
        }

        private string _bottomRightText;
        public string BottomRightText
        {
            get => _bottomRightText;
            set
            {
                SetProperty(ref _bottomRightText, value);
            }
        }

        /// <summary>
        /// Like the other strings, this reads as null until it is first assigned.
        /// </summary>
        private string _noFlightsText;
        public string NoFlightsText
        {
            get => _noFlightsText;
            set
            {
                SetProperty(ref _noFlightsText, value);
            }
        }

        #endregion
    }
}
