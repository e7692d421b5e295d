/*
 * Shows an airport's name, location, code and flag in a themed frame, and lets the user pick
 * another airport from a search page. Setting Airport, whether at construction or after a pick,
 * runs SetAirport. SetAirport moves the work to the main thread, writes the display text into
 * AirportViewVM (the binding context) and switches label visibility directly. Theme colours and
 * fonts arrive through AppSkinDidChange and are cached in _appSkin, and both the update path and
 * the error path read that cache again. SetLanguage fills the prompt and duplicate-airport
 * messages once, before the first update uses them.
 */
using System;
using System.Globalization;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SharedCode.Model.SQLite;
using SharedCode.Pages;
using SharedCode.Pages.DbSearch;
using SharedCode.UsingResxLocalization;
using SharedCode.Views.AppSkin;
namespace SharedCode.FlightContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AirportView : ContentView, IAppSkinMan
    {
        /// <summary>
        /// Last non-null skin received; _setAirport and _SetDuplicateAirportError read colours from
        /// it, so a skin must have arrived before either of them runs.
        /// </summary>
        private IAppSkin _appSkin;
        private AirportViewVM _viewModel = new AirportViewVM();
        private string _languageCode;
        /// <summary>
        /// _selectAirportMessage becomes the name text when no airport is set;
        /// _duplicateAirportMessage replaces the location text when SetDuplicateAirportError is
        /// called.
        /// </summary>
        private string _selectAirportMessage;
        private string _duplicateAirportMessage;

        /// <summary>
        /// When this is false, taps are ignored: there is no fade and no search page is opened.
        /// </summary>
        private bool _canSelectNewAirport = true;
        public bool CanSelectNewAirport {
            get { return _canSelectNewAirport; }
            set { _canSelectNewAirport = value; }
        }

        private Airport _airport;
        public Airport Airport {
            get { return _airport; }
            // The value is stored first and then redrawn; assigning null brings back the
            // select-airport prompt.
            set { _airport = value; SetAirport(value); }
        }

        public event EventHandler<Airport> OnAirportChanged;

        //constructor
        public AirportView()
        {
            InitializeComponent();
            this.BindingContext = _viewModel;
            // SetLanguage must run before SetAirport(null) below, because the empty state displays
            // _selectAirportMessage.
            SetLanguage();
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
            //set initial state
            SetAirport(null);
        }

        //destructor
        ~AirportView()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }

        //app skin notifications
        public void AppSkinDidChange(IAppSkin appSkin)
        {
            //apply theme
            if (appSkin != null) {
                // A null skin changes nothing, and the previous _appSkin stays in place.
                mainFrame.BackgroundColor = appSkin.InformationAreaColor;
                mainFrame.OutlineColor = appSkin.InformationAreaBorderColor;
                mainFrame.CornerRadius = appSkin.InformationAreaCornerRadius;

                name.TextColor = appSkin.InformationAreaMainTextColour;
                location.TextColor = appSkin.InformationAreaDetailTextColour;
                code.TextColor = appSkin.InformationAreaDetailTextColour;

                name.FontAttributes = appSkin.InformationAreaMainTextFontAttributes;
                location.FontAttributes = appSkin.InformationAreaDetailTextFontAttributes;
                code.FontAttributes = appSkin.InformationAreaDetailTextFontAttributes;

                name.FontSize = appSkin.InfoTitleTextFontSize;
                location.FontSize = appSkin.InfoDetailTextFontSize;
                code.FontSize = appSkin.InfoDetailTextFontSize;

                // Cached so that later airport updates and the error display can reapply these
                // colours.
                _appSkin = appSkin;
            }
        }

        //state changes
        private void SetAirport(Airport airport)
        {
            // Thread id 1 is treated as the UI thread. From any other thread the update is queued
            // with BeginInvokeOnMainThread, so SetAirport returns before the labels change.
            if (Thread.CurrentThread.ManagedThreadId == 1) {
                _setAirport(airport);
            } else {
                Device.BeginInvokeOnMainThread(() => {
                    _setAirport(airport);
                });
            }
        }

        private void _setAirport(Airport airport)
        {
            // The flag and name rows show in both states; location and code start visible and are
            // hidden below only when there is nothing to put in them.
            airportFlag.IsVisible = true;
            name.IsVisible = true;

            if (airport != null) {
                location.IsVisible = true;
                code.IsVisible = true;

                //name
                String tmpName = airport.Name;
                // A missing or whitespace-only localized name falls back to DefaultName, and city
                // and country below use the same fallback.
                if (String.IsNullOrWhiteSpace(tmpName)) {
                    tmpName = airport.DefaultName;
                }
                _viewModel.Name = tmpName;

                //location
                String tmpCity = airport.City;
                if (String.IsNullOrWhiteSpace(tmpCity)) {
                    tmpCity = airport.DefaultCity;
                }

                String tmpCountry = airport.Country;
                if (String.IsNullOrWhiteSpace(tmpCountry)) {
                    tmpCountry = airport.DefaultCountry; 
                }

                // Example: city Paris and country France give "Paris (France)"; with only one of
                // the two, that value stands alone; with neither, the label is hidden and
                // _viewModel.Location keeps its previous text.
                if (!String.IsNullOrWhiteSpace(tmpCity) && !String.IsNullOrWhiteSpace(tmpCountry)) {
                    _viewModel.Location = String.Format("{0} ({1})", tmpCity, tmpCountry);
                } else if (!String.IsNullOrWhiteSpace(tmpCity)) {
                    _viewModel.Location = String.Format("{0}", tmpCity);
                } else if (!String.IsNullOrWhiteSpace(tmpCountry)) {
                    _viewModel.Location = String.Format("{0}", tmpCountry);
                } else {
                    location.IsVisible = false;
                }

                //IATA/ICAO
                String tmpCode = airport.Iata;
                // The IATA code is preferred and ICAO is used only when IATA is blank, so "ABC" is
                // shown as "(ABC)".
                if (String.IsNullOrWhiteSpace(tmpCode)) {
                    tmpCode = airport.Icao;
                }

                if (!String.IsNullOrWhiteSpace(tmpCode)) {
                    _viewModel.Code = String.Format("({0})", tmpCode);
                } else {
                    code.IsVisible = false;
                }

                //flag
                _viewModel.FlagFilename = airport.CountryFlag;
            } else {
                //flag
                _viewModel.FlagFilename = "airport";

                // With no airport, the "airport" placeholder flag is used, the prompt fills the
                // name row, and location and code are hidden.
                _viewModel.Name = _selectAirportMessage;
                location.IsVisible = false;
                code.IsVisible = false;
            }

            //colors
            name.TextColor = _appSkin.InformationAreaMainTextColour;
            // Colours are reset on every update, which clears the error colour that
            // _SetDuplicateAirportError put on the location label.
            location.TextColor = _appSkin.InformationAreaDetailTextColour;
            code.TextColor = _appSkin.InformationAreaDetailTextColour;
        }

        private void SetLanguage()
        {
            // The language comes from AppResources.Culture, not the thread culture; any language
            // not listed below gets the English default.
            CultureInfo ci = AppResources.Culture;
            _languageCode = ci.TwoLetterISOLanguageName;

            //note must use the two letter iso language name; three letter isn't transfered across properly
            switch (_languageCode) {
                case "en":
                    _selectAirportMessage = "Tap to select airport";
                    _duplicateAirportMessage = "Departure and arrival airport can not be the same";
                    break;

                case "de":
                    _selectAirportMessage = "Tippen, um den Flughafen auszuwählen";
                    _duplicateAirportMessage = "Abflug- und Ankunftsflughafen können nicht gleich sein";
                    break;

                case "es":
                    _selectAirportMessage = "Toque para seleccionar el aeropuerto";
                    _duplicateAirportMessage = "El aeropuerto de salida y llegada no puede ser el mismo";
                    break;

                case "fr":
                    _selectAirportMessage = "Appuyez pour sélectionner l'aéroport";
                    _duplicateAirportMessage = "L'aéroport de départ et d'arrivée ne peut pas être le même";
                    break;

                case "it":
                    _selectAirportMessage = "Tocca per selezionare l'aeroporto";
                    _duplicateAirportMessage = "L'aeroporto di partenza e di arrivo non può essere lo stesso";
                    break;

                case "ja":
                    _selectAirportMessage = "タップして空港を選択する";
                    _duplicateAirportMessage = "出発と到着空港は同じにすることはできません";
                    break;

                case "ko":
                    _selectAirportMessage = "탭하여 공항 선택";
                    _duplicateAirportMessage = "출발 및 도착 공항은 동일 할 수 없습니다";
                    break;

                case "nl":
                    _selectAirportMessage = "Tik om luchthaven te selecteren";
                    _duplicateAirportMessage = "Vertrek en aankomst luchthaven kan niet hetzelfde zijn";
                    break;

                case "pt":
                    _selectAirportMessage = "Toque para selecionar o aeroporto";
                    _duplicateAirportMessage = "Aeroporto de partida e chegada não pode ser o mesmo";
                    break;

                case "zh":
                    _selectAirportMessage = "点击选择机场";
                    _duplicateAirportMessage = "出发和到达机场不能相同";
                    break;

                default:
                    _selectAirportMessage = "Tap to select airport";
                    _duplicateAirportMessage = "Departure and arrival airport can not be the same";
                    break;
            }
        }

        /// <summary>
        /// Can be called from any thread; it dispatches the same way SetAirport does.
        /// </summary>
        public void SetDuplicateAirportError()
        {
            if (Thread.CurrentThread.ManagedThreadId == 1) {
                _SetDuplicateAirportError();
            } else {
                Device.BeginInvokeOnMainThread(() => {
                    _SetDuplicateAirportError();
                });
            }
        }

        private void _SetDuplicateAirportError()
        {
            // The error reuses the location row and hides the code. The error colour stays until
            // the next airport update resets the colours.
            location.TextColor = _appSkin.ErrorTextColor;
            code.IsVisible = false;
            _viewModel.Location = _duplicateAirportMessage;
        }

        //event handlers
        protected async void OnTapped(object sender, EventArgs args)
        {
            if (CanSelectNewAirport) {
                // As tap feedback, the view fades to 25% opacity and back, taking 125 ms each way,
                // before the search page opens.
                await this.FadeTo(0.25, 125);
                await this.FadeTo(1, 125);

                // Callback handed to the search page; a null result is ignored and leaves the view
                // unchanged.
                Action<object> action = (object selectedObject) =>
                {
                    if (selectedObject != null) {
                        Airport airport = (Airport) selectedObject;
                        // Assigning the property redraws the view before OnAirportChanged
                        // subscribers are told of the new airport.
                        Airport = airport;

                        EventHandler<Airport> handler = OnAirportChanged;
                        handler?.Invoke(this, airport);
                    }
                };

                // The chosen airport comes back only through action; the view does nothing else
                // after the push.
                await Navigation.PushAsync(new DbSearchPage(DbSearchType.AirportSearch, action), true);
            }
        }
    }
}
