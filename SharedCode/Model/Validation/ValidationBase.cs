using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace FlightStatusApp.Model.Validation
{
    /// <summary>
    /// A view model base whose properties are checked against their DataAnnotations attributes.
    /// The errors are the attributes' ErrorMessage keys, kept per property.
    /// </summary>
    public class ValidationBase : BindableBase, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors
        {
            get { return _errors.Count > 0; }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            List<string> errors;
            return propertyName != null && _errors.TryGetValue(propertyName, out errors) ? errors : new List<string>();
        }

        /// <summary>
        /// Checks value against the attributes of the named property and keeps the errors found.
        /// </summary>
        protected void ValidateProperty(object value, [CallerMemberName] string propertyName = null)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateProperty(value, new ValidationContext(this) { MemberName = propertyName }, results);
            if (results.Count > 0)
            {
                _errors[propertyName] = results.Select(r => r.ErrorMessage).ToList();
            }
            else
            {
                _errors.Remove(propertyName);
            }
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
