/*
 * Shows an airport's name, its IATA/ICAO code and its flag filename, with the labels styled from
 * the current app skin. Setting the view's Airport property writes these values into an
 * AirportNameAndCodeViewVM, which is the view's binding context. The update is moved onto the main
 * thread when needed. The view registers with the shared skin manager when it is built and
 * unregisters in its finalizer, and each non-null skin it receives restyles the two labels and is
 * kept for later updates.
 */
using FlightStatusApp.Model.Validation;

using SharedCode.Model.SQLite;
using SharedCode.Views.AppSkin;

using System.Threading;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedCode.FlightContentViews.DetailedFlightStatus
{
    /// <summary>
    /// Holds an airport's city, country, coordinates and elevation; each setter goes through
    /// ValidationBase's SetProperty.
    /// </summary>
    public class AirportInfoViewVM : ValidationBase
    {
        private string _city;
        public string City
        {
            get
            {
                return _city;
            }
            set
            {
                this.SetProperty(ref _city, value);
            }
        }

        private string _country;
        public string Country
        {
            get
            {
                return _country;
            }
            set
            {
                this.SetProperty(ref _country, value);
            }
        }

        private double _latitude;
        public double Latitude
        {
            get
            {
                return _latitude;
            }
            set
            {
                this.SetProperty(ref _latitude, value);
            }
        }

        private double _longitude;
        public double Longitude
        {
            get
            {
                return _longitude;
            }
            set
            {
                this.SetProperty(ref _longitude, value);
            }
        }

        private double _elevation;
        public double Elevation
        {
            get
            {
                return _elevation;
            }
            set
            {
                this.SetProperty(ref _elevation, value);
            }
        }

        public AirportInfoViewVM()
        {
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AirportNameAndCodeView : ContentView, IAppSkinMan
    {
        /// <summary>
        /// Set only by AppSkinDidChange with a non-null skin; _setAirport reads its colours on
        /// every call.
        /// </summary>
        private IAppSkin _appSkin;

        private Airport _airport;
        public Airport Airport
        {
            get
            {
                return _airport;
            }
            set
            {
                // The field is stored before the display update, so the getter returns the new
                // airport even when the update is queued for the main thread.
                _airport = value;
                SetAirport(value);
            }
        }

        private AirportNameAndCodeViewVM ViewModel = new AirportNameAndCodeViewVM();

        public AirportNameAndCodeView()
        {
            InitializeComponent();

            BindingContext = ViewModel;

            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);

            // A null airport leaves the view model unchanged and only reapplies the skin's text
            // colours to the labels.
            SetAirport(null);
        }

        /// <summary>
        /// Unregistration happens only when the garbage collector finalizes the view, not when the
        /// view leaves the screen.
        /// </summary>
        ~AirportNameAndCodeView()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }

        public void AppSkinDidChange(IAppSkin appSkin)
        {
            // A null skin is ignored, so the previous styling and the stored _appSkin stay in
            // place.
            if (appSkin != null)
            {
                name.TextColor = appSkin.InformationAreaMainTextColour;
                code.TextColor = appSkin.InformationAreaDetailTextColour;

                name.FontAttributes = appSkin.InformationAreaMainTextFontAttributes;
                code.FontAttributes = appSkin.InformationAreaDetailTextFontAttributes;

                name.FontSize = appSkin.InfoTitleTextFontSize;
                code.FontSize = appSkin.InfoDetailTextFontSize;
                    
                _appSkin = appSkin;
            }
        }

        private void SetAirport(Airport airport)
        {
            // Managed thread ID 1 is treated as the main thread. On any other thread the update is
            // queued with BeginInvokeOnMainThread and runs later, after this method returns.
            if (Thread.CurrentThread.ManagedThreadId == 1)
                _setAirport(airport);
            else
                Device.BeginInvokeOnMainThread(
                () =>
                {
                    _setAirport(airport);
                });
        }

        private void _setAirport(Airport airport)
        {
            if (airport != null)
            {
                string nameText = airport.Name;
                // Falls back to DefaultName when Name is null, empty or whitespace.
                if (string.IsNullOrWhiteSpace(nameText))
                    nameText = airport.DefaultName;
                ViewModel.Name = nameText;

                string iataAndIcao = "";
                // Visibility is reset to true first, so a label hidden for an earlier airport
                // reappears when a new airport has a code.
                code.IsVisible = true;
                // For example, Iata "ABC" with Icao "WXYZ" gives "ABC/WXYZ", and only Icao "WXYZ"
                // gives "WXYZ". With neither code, the text is an empty string and the label is
                // hidden.
                if(!string.IsNullOrWhiteSpace(airport.Iata) && 
                    !string.IsNullOrWhiteSpace(airport.Icao))
                    {
                    iataAndIcao = $"{airport.Iata}/{airport.Icao}";
                }
                else if(!string.IsNullOrWhiteSpace(airport.Iata))
                {
                    iataAndIcao = $"{airport.Iata}";
                }
                else if (!string.IsNullOrWhiteSpace(airport.Icao))
                {
                    iataAndIcao = $"{airport.Icao}";
                }
                else
                {
                    code.IsVisible = false;
                }

                ViewModel.Code = iataAndIcao;
                ViewModel.FlagFilename = airport.CountryFlag;
            }

            // Colours are applied on every call, including a null airport, using the last skin
            // received.
            name.TextColor = _appSkin.InformationAreaMainTextColour;
            code.TextColor = _appSkin.InformationAreaDetailTextColour;

        }
    }

    /// <summary>
    /// Serves as the view's binding context; _setAirport writes Name, Code and FlagFilename through
    /// SetProperty.
    /// </summary>
    public class AirportNameAndCodeViewVM : ValidationBase
    {
        private string _flagFilename;
        public string FlagFilename
        {
            get
            {
                return _flagFilename;
            }
            set
            {
                this.SetProperty(ref _flagFilename, value);
            }
        }
        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                this.SetProperty(ref _name, value);
            }
        }
        private string _location;
        public string Location
        {
            get
            {
                return _location;
            }
            set
            {
                this.SetProperty(ref _location, value);
            }
        }
        private string _code;
        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                this.SetProperty(ref _code, value);
            }
        }
    }
}
