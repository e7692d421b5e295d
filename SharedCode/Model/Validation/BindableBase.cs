using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FlightStatusApp.Model.Validation
{
    /// <summary>
    /// Base of the view models: stores a property's value and raises PropertyChanged when it
    /// changes.
    /// </summary>
    public class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores value in field and raises PropertyChanged, unless the value is unchanged.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
