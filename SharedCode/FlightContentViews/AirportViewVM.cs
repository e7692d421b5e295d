/*
 * Holds the four bindable strings that AirportView fills and its XAML binds: the flag image name,
 * the airport name, the location line and the bracketed code. Each one is stored through
 * SetProperty from ValidationBase.
 */
using Xamarin.Forms;
using SharedCode.UsingResxLocalization;

using FlightStatusApp.Model.Validation;
namespace SharedCode.FlightContentViews
{
    public class AirportViewVM : ValidationBase
    {
        private string _flagFilename;
        public string FlagFilename {
            get { return _flagFilename; }
            set {
                SetProperty(ref _flagFilename, value);
            }
        }

        private string _name;
        public string Name {
            get { return _name; }
            set {
                SetProperty(ref _name, value);
            }
        }

        /// <summary>
        /// Holds either the city and country line or the duplicate-airport error text.
        /// </summary>
        private string _location;
        public string Location {
            get { return _location; }
            set {
                SetProperty(ref _location, value);
            }
        }

        private string _code;
        public string Code {
            get { return _code; }
            set {
                SetProperty(ref _code, value);
            }
        }
    }
}
