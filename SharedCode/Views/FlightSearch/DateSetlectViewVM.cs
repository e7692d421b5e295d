using System;
using FlightStatusApp.Model.Validation;

namespace SharedCode.Views.FlightSearch
{
    /// <summary>
    /// The date step's bindable state: the chosen date and the limits the calendar offers.
    /// </summary>
    public class DateSetlectViewVM : BindableBase
    {
        DateTime _selectedDate;
        DateTime _minDate;
        DateTime _maxDate;

        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set { SetProperty(ref _selectedDate, value); }
        }

        public DateTime MinDate
        {
            get { return _minDate; }
            set { SetProperty(ref _minDate, value); }
        }

        public DateTime MaxDate
        {
            get { return _maxDate; }
            set { SetProperty(ref _maxDate, value); }
        }
    }
}
