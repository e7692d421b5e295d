/*
 * Shows an airport's city, country, latitude, longitude and elevation, with row titles translated
 * for the current resource culture. The constructor binds the labels to a view model, picks the
 * title strings, then registers for skin change notifications, and the finalizer unregisters. A
 * skin change restyles every label and then CheckFonts shrinks or grows the titles to fit the
 * first column, which the OnSizeChanged handler also redoes. SetAirport stores the airport and
 * copies its fields into the view model on the main thread, and a time zone change refreshes the
 * same fields.
 */
using System;
using System.Globalization;
using System.Threading;
using SharedCode.Utilities;
using SharedCode.Model.SQLite;
using SharedCode.UsingResxLocalization;
using SharedCode.ViewModels.IValueConverters;
using SharedCode.Views.AppSkin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodaTime;

namespace SharedCode.FlightContentViews.DetailedFlightStatus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AirportInfoView : ContentView, IAppSkinMan, IAppTimeZoneManager
    {

        /// <summary>
        /// Last non-null skin passed to AppSkinDidChange; a null skin leaves the previous one in
        /// place.
        /// </summary>
        IAppSkin _appSkin;

        /// <summary>
        /// Zone picked by UpdateView: the app-wide zone when the manager has one, otherwise the
        /// airport's own zone.
        /// </summary>
        private DateTimeZone _timeZone { get; set; }

        private bool Using24HourClock { get; set; }

        UtcToZonedDateTimeConverter DateConverter = new UtcToZonedDateTimeConverter();

        private Airport _airport;

		/// <summary>
		/// Serves as the BindingContext, so writing its properties in UpdateView is what updates
		/// the value labels.
		/// </summary>
		AirportInfoViewVM ViewModel = new AirportInfoViewVM();

        string _languageCode;

        /// <summary>
        /// Localized title strings chosen by SetLanguage; CheckFonts reads their lengths, so all
        /// five must be non-null before it runs.
        /// </summary>
        string _city;
        string _country;
        string _latitude;
        string _longitude;
        string _elevation;

        public AirportInfoView()
		{
			InitializeComponent();
			BindingContext = ViewModel;

            // Runs before skin registration, so the title strings exist before any later call
            // reaches CheckFonts.
            SetLanguage();

            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
        }

        ~AirportInfoView()
        {
            // Runs only when the view is finalized, removing it from the skin manager's
            // notification list.
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }

        public void AppSkinDidChange(IAppSkin appSkin)
        {
            // A null skin skips all styling, but CheckFonts below still rescales the titles.
            if (appSkin != null)
            {
                _appSkin = appSkin;

                CityTitle.TextColor = _appSkin.InformationAreaDetailTextColour;
                CountryTitle.TextColor = _appSkin.InformationAreaDetailTextColour;
                LatitudeTitle.TextColor = _appSkin.InformationAreaDetailTextColour;
                LongitudeTitle.TextColor = _appSkin.InformationAreaDetailTextColour;
                ElevationTitle.TextColor = _appSkin.InformationAreaDetailTextColour;

                City.TextColor = _appSkin.InformationAreaDetailTextColour;
                Country.TextColor = _appSkin.InformationAreaDetailTextColour;
                Latitude.TextColor = _appSkin.InformationAreaDetailTextColour;
                Longitude.TextColor = _appSkin.InformationAreaDetailTextColour;
                Elevation.TextColor = _appSkin.InformationAreaDetailTextColour;

                // Title sizes set here are overwritten by CheckFonts whenever the first column
                // already has a width.
                CityTitle.FontSize = _appSkin.InfoDetailTextFontSize;
                CountryTitle.FontSize = _appSkin.InfoDetailTextFontSize;
                LatitudeTitle.FontSize = _appSkin.InfoDetailTextFontSize;
                LongitudeTitle.FontSize = _appSkin.InfoDetailTextFontSize;
                ElevationTitle.FontSize = _appSkin.InfoDetailTextFontSize;

                City.FontSize = _appSkin.InfoDetailTextFontSize;
                Country.FontSize = _appSkin.InfoDetailTextFontSize;
                Latitude.FontSize = _appSkin.InfoDetailTextFontSize;
                Longitude.FontSize = _appSkin.InfoDetailTextFontSize;
                Elevation.FontSize = _appSkin.InfoDetailTextFontSize;

                CityTitle.FontAttributes = FontAttributes.Bold;
                CountryTitle.FontAttributes = FontAttributes.Bold;
                LatitudeTitle.FontAttributes = FontAttributes.Bold;
                LongitudeTitle.FontAttributes = FontAttributes.Bold;
                ElevationTitle.FontAttributes = FontAttributes.Bold;

                City.FontAttributes = FontAttributes.None;
                Country.FontAttributes = FontAttributes.None;
                Latitude.FontAttributes = FontAttributes.None;
                Longitude.FontAttributes = FontAttributes.None;
                Elevation.FontAttributes = FontAttributes.None;
            }

            CheckFonts();
        }

        private void SetLanguage()
        {
            CultureInfo culture = AppResources.Culture;
            _languageCode = culture.TwoLetterISOLanguageName;

            // Matches only the two-letter language code, so a regional culture such as a Swiss
            // German one still lands on the "de" case; any language not listed falls back to the
            // English titles.
            switch (_languageCode)
            {
                case "en":
                    _city = "City";
                    _country = "Country";
                    _latitude = "Latitude";
                    _longitude = "Longitude";
                    _elevation = "Elevation";
                    break;

                case "de":
                    _city = "Stadt";
                    _country = "Land";
                    _latitude = "Breitengrad";
                    _longitude = "Längengrad";
                    _elevation = "Elevation";
                    break;

                case "es":
                    _city = "Ciudad";
                    _country = "País";
                    _latitude = "Latitud";
                    _longitude = "Longitud";
                    _elevation = "Elevación";
                    break;

                case "fr":
                    _city = "Ville";
                    _country = "Pays";
                    _latitude = "Latitude";
                    _longitude = "Longitude";
                    _elevation = "Élévation";
                    break;

                case "it":
                    _city = "Città";
                    _country = "Paese";
                    _latitude = "Latitudine";
                    _longitude = "Longitudine";
                    _elevation = "Elevazione";
                    break;

                case "ja":
                    _city = "シティ";
                    _country = "国";
                    _latitude = "緯度";
                    _longitude = "経度";
                    _elevation = "標高";
                    break;

                case "ko":
                    _city = "시티";
                    _country = "국가";
                    _latitude = "위도";
                    _longitude = "황경";
                    _elevation = "높이";
                    break;

                case "nl":
                    _city = "Stad";
                    _country = "Provincie";
                    _latitude = "Breedtegraad";
                    _longitude = "Lengtegraad";
                    _elevation = "Verhoging";
                    break;

                case "pt":
                    _city = "Cidade";
                    _country = "País";
                    _latitude = "Latitude";
                    _longitude = "Longitude";
                    _elevation = "Elevação";
                    break;

                case "zh":
                    _city = "市";
                    _country = "国家";
                    _latitude = "纬度";
                    _longitude = "经度";
                    _elevation = "海拔";
                    break;

                default:
                    _city = "City";
                    _country = "Country";
                    _latitude = "Latitude";
                    _longitude = "Longitude";
                    _elevation = "Elevation";
                    break;
            }

            // Only the title labels are set here; the value labels get their text through bindings
            // to the view model.
            CityTitle.Text = _city;
            CountryTitle.Text = _country;
            LatitudeTitle.Text = _latitude;
            LongitudeTitle.Text = _longitude;
            ElevationTitle.Text = _elevation;
        }

        void OnSizeChanged(object sender, EventArgs args)
        {
            CheckFonts();
        }

        /// <summary>
        /// Fits the title font to the first column, assuming each character is about half the font
        /// size wide and leaving a tenth of the width spare.
        /// </summary>
        private void CheckFonts()
        {
            int MaximumTextLength = _city.Length;
            MaximumTextLength = Math.Max(MaximumTextLength, _country.Length);
            MaximumTextLength = Math.Max(MaximumTextLength, _latitude.Length);
            MaximumTextLength = Math.Max(MaximumTextLength, _longitude.Length);
            MaximumTextLength = Math.Max(MaximumTextLength, _elevation.Length);

            double width = Column0.Width;
            // Before layout the column width is zero or negative, so the skin's font size is kept
            // until a later size change.
            if (width > 0)
            {
                // Example with English titles: the longest are "Longitude" and "Elevation" at 9
                // characters; with a 200-unit column, 0.9 × 200 = 180, divided by 9 × 0.5 = 4.5
                // gives 40, so the titles get size 40.
                double fontSize = Math.Floor(0.9 * width / (MaximumTextLength * 0.5));

                CityTitle.FontSize = fontSize;
                CountryTitle.FontSize = fontSize;
                LatitudeTitle.FontSize = fontSize;
                LongitudeTitle.FontSize = fontSize;
                ElevationTitle.FontSize = fontSize;
            }
        }

        public void SetAirport(Airport airport)
        {
            // Treats managed thread ID 1 as the UI thread and updates at once; any other thread
            // queues the same work with BeginInvokeOnMainThread.
            if (Thread.CurrentThread.ManagedThreadId == 1)
            {
                _airport = airport;
                UpdateView();
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                _airport = airport;
                UpdateView();
            });
        }

        private void UpdateView()
        {
            // A null airport leaves whatever values the view model already holds.
            if (_airport == null)
            {
                return;
            }

            DateConverter.IsDeviceTimeZone = false;

            // An app-wide zone set in the manager takes priority over the airport's zone.
            var Timezone = AppTimeZoneManager.SharedInstance.CurrentTimeZone;
            if (AppTimeZoneManager.SharedInstance.CurrentTimeZone == null)
            {
                Timezone = _airport.TimeZone;
            }
            _timeZone = Timezone;

            var City = _airport.City;
            // An empty or whitespace-only city falls back to DefaultCity; the country below uses
            // the same rule with DefaultCountry.
            if (string.IsNullOrWhiteSpace(City))
            {
                City = _airport.DefaultCity;
            }
            ViewModel.City = City;

            var Country = _airport.Country;
            if (string.IsNullOrWhiteSpace(Country))
            {
                Country = _airport.DefaultCountry;
            }
            ViewModel.Country = Country;

            // Latitude, longitude and elevation are handed over unchanged; any formatting is left
            // to the view model or its bindings.
            ViewModel.Latitude = _airport.Latitude;
            ViewModel.Longitude = _airport.Longitude;
            ViewModel.Elevation = _airport.Elevation;
        }

        public void AppTimeZoneDidChange(DateTimeZone timeZone)
        {
            // UpdateView then derives the zone again from the manager, or from the airport when
            // the manager has none. So the passed value stays stored only while no airport has
            // been set.
            _timeZone = timeZone;
            UpdateView();
        }

    }
}
