/*
 * Shows the terminal, gate and baggage belt for one airport of a flight, with a clock ticking in
 * that airport's time zone and a label naming the zone. SetFlight (always run on the UI thread)
 * makes this view the flight's delegate, picks the origin or destination airport, fixes AirportTZ,
 * binds the clock label and starts a 100 ms timer, then fills the view model through UpdateView.
 * After that, flight updates and app time zone changes rerun UpdateView, while clock format
 * changes rebind the clock through SetTimeZoneBindings. These paths share _flight, _isDepartures,
 * Airport, AirportTZ, Using24HourClock and the single DateConverter instance.
 */
using System;
using System.Threading;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodaTime;

using SharedCode.ViewModels.IValueConverters;
using SharedCode.Model;
using SharedCode.Model.Mfapi;
using SharedCode.Model.SQLite;
using SharedCode.Model.FlightClasses;
using SharedCode.Views.AppSkin;
using SharedCode.Utilities;
using SharedCode.UsingResxLocalization;


namespace SharedCode.FlightContentViews.DetailedFlightStatus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AirportResourcesView : ContentView, IAppSkinMan, IAppTimeZoneManager, IAppDateTimeFormatManager, IFlightUpdateDelegate
    {
        #region Property Access
        /// <summary>
        /// Holds the last non-null skin passed to AppSkinDidChange.
        /// </summary>
        private IAppSkin _appSkin;
        private string _languageCode;
        /// <summary>
        /// The only converter used by the clock binding; SetTimeZoneBindings sets its
        /// ConversionTimeZone, and UpdateView sets IsDeviceTimeZone to false.
        /// </summary>
        UtcToZonedDateTimeConverter DateConverter = new UtcToZonedDateTimeConverter();

        /// <summary>
        /// Serves as the BindingContext; UpdateView writes its Terminal, Gate, Baggage and
        /// TimeZone, and both UpdateView and the timer write CurrentTime.
        /// </summary>
        private AirportResourcesViewVM ViewModel = new AirportResourcesViewVM();
        private Flight _flight;
        private bool _isDepartures;
        private string _terminal;
        private string _gate;
        private string _baggage;
        /// <summary>
        /// For departures this is the flight's origin, and otherwise its destination;
        /// AppTimeZoneDidChange falls back to this airport's zone.
        /// </summary>
        private Airport Airport { get; set; }
        /// <summary>
        /// Holds the app-wide time zone when one is set, and otherwise the chosen airport's own
        /// zone.
        /// </summary>
        private DateTimeZone AirportTZ { get; set; }
        private bool Using24HourClock { get; set; }
        #endregion

        #region Construction / Factory Methods
        public AirportResourcesView()
        {
            InitializeComponent();
            BindingContext = ViewModel;
            // Needs InitializeComponent to have run first, because it writes the Text of the three
            // title labels.
            SetLanguage();
            // Must be assigned before any SetFlight call, because the clock timer captures this
            // reference rather than the view itself.
            weakThis = new WeakReference(this);
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
            // Registering reports the current clock format at once, and every change after it.
            AppDateTimeFormatManager.SharedInstance.RegisterForDateTimeFormatChangeNotifications(this);
        }

        /// <summary>
        /// Unregisters from skin and clock format notifications when the view is finalised.
        /// </summary>
        ~AirportResourcesView()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
            AppDateTimeFormatManager.SharedInstance.RemoveFromDateTimeFormatChangeNotifications(this);
        }
        #endregion

        #region IAppSkinMan Conformance
        /// <summary>
        /// A null skin is ignored, so the labels keep their previous colours and fonts.
        /// </summary>
        public void AppSkinDidChange(IAppSkin appSkin)
        {
            if (appSkin != null)
            {
                _appSkin = appSkin;
                this.BackgroundColor = _appSkin.PrimaryForegroundColour;

                TerminalTitle.TextColor = _appSkin.PrimaryForegroundTextColour;
                GateTitle.TextColor = _appSkin.PrimaryForegroundTextColour;
                BaggageTitle.TextColor = _appSkin.PrimaryForegroundTextColour;

                CurrentTime.TextColor = _appSkin.PrimaryForegroundTextColour;

                Terminal.TextColor = _appSkin.PrimaryForegroundTextColour;
                Gate.TextColor = _appSkin.PrimaryForegroundTextColour;
                Baggage.TextColor = _appSkin.PrimaryForegroundTextColour;

                TimeZone.TextColor = _appSkin.PrimaryForegroundTextColour;

                TerminalTitle.FontSize = _appSkin.GeneralTextFontSize;
                GateTitle.FontSize = _appSkin.GeneralTextFontSize;
                BaggageTitle.FontSize = _appSkin.GeneralTextFontSize;

                CurrentTime.FontSize = _appSkin.GeneralTextFontSize;

                Terminal.FontSize = _appSkin.GeneralTextFontSize;
                Gate.FontSize = _appSkin.GeneralTextFontSize;
                Baggage.FontSize = _appSkin.GeneralTextFontSize;

                // The time zone label uses the smaller info-detail size and the skin's own font
                // attributes, while every other label is bold.
                TimeZone.FontSize = _appSkin.InfoDetailTextFontSize;


                TerminalTitle.FontAttributes = FontAttributes.Bold;
                GateTitle.FontAttributes = FontAttributes.Bold;
                BaggageTitle.FontAttributes = FontAttributes.Bold;

                CurrentTime.FontAttributes = FontAttributes.Bold;

                Terminal.FontAttributes = FontAttributes.Bold;
                Gate.FontAttributes = FontAttributes.Bold;
                Baggage.FontAttributes = FontAttributes.Bold;

                TimeZone.FontAttributes = _appSkin.InformationAreaDetailTextFontAttributes;

            }
        }
        #endregion

        #region Language Support
        void SetLanguage()
        {
            // Only the two-letter language code is used, so a culture such as de-CH gives "de" and
            // the titles Terminal, Tor and Gepäck; any code without a case gets the English
            // titles.
            var ci = AppResources.Culture;
            _languageCode = ci.TwoLetterISOLanguageName;
            switch (_languageCode)
            {
                case "en":
                    _terminal = "Terminal";
                    _gate = "Gate";
                    _baggage = "Baggage";
                    break;
                case "de":
                    _terminal = "Terminal";
                    _gate = "Tor";
                    _baggage = "Gepäck";
                    break;
                case "es":
                    _terminal = "Terminal";
                    _gate = "Portón";
                    _baggage = "Equipaje";
                    break;
                case "fr":
                    _terminal = "Terminal";
                    _gate = "Porte";
                    _baggage = "Bagage";
                    break;
                case "it":
                    _terminal = "Terminal";
                    _gate = "Porta";
                    _baggage = "Bagaglio";
                    break;
                case "ja":
                    _terminal = "ターミナル";
                    _gate = "ゲート";
                    _baggage = "荷物";
                    break;
                case "ko":
                    _terminal = "터미널";
                    _gate = "게이트";
                    _baggage = "여행 가방";
                    break;
                case "nl":
                    _terminal = "Terminal";
                    _gate = "Poort";
                    _baggage = "Bagage";
                    break;
                case "pt":
                    _terminal = "Terminal";
                    _gate = "Portão";
                    _baggage = "Bagagem";
                    break;
                case "zh":
                    _terminal = "航站楼";
                    _gate = "大门";
                    _baggage = "行李";
                    break;
                default:
                    _terminal = "Terminal";
                    _gate = "Gate";
                    _baggage = "Baggage";
                    break;
            }
            TerminalTitle.Text = _terminal;
            GateTitle.Text = _gate;
            BaggageTitle.Text = _baggage;
        }
        #endregion

        #region Flights
        WeakReference weakThis;
        public void SetFlight(Flight flight, bool isDepartures)
        {
            // Managed thread id 1 is treated as the UI thread; from any other thread, the work is
            // queued with BeginInvokeOnMainThread and runs later, not before SetFlight returns.
            if (Thread.CurrentThread.ManagedThreadId != 1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _SetFlight(flight, isDepartures);
                });
            }
            else
            {
                _SetFlight(flight, isDepartures);
            }
        }
  
        private void _SetFlight(Flight flight, bool isDepartures)
        {
            // Detaches from the previous flight so that its status and track updates stop reaching
            // this view.
            if (_flight != null)
            {
                _flight.RemoveDelegate(this);
            }
            _flight = flight;
            if (_flight != null)
                _flight.SetDelegate(this);
            _isDepartures = isDepartures;
            // A null flight only detaches the previous one; the labels keep their last content.
            if (_flight == null)
            {
                return;
            }
            // Departures show the origin airport's resources and arrivals show the destination's;
            // the same choice later decides which fields UpdateView reads.
            Airport = (_isDepartures ? _flight.Origin : _flight.Destination);
            // An app-wide zone takes priority; only when it is null does the clock use the
            // airport's own zone.
            AirportTZ = AppTimeZoneManager.SharedInstance.CurrentTimeZone;
            if (AirportTZ == null)
            {
                if (_isDepartures)
                {
                    AirportTZ = _flight.Origin.TimeZone;
                }
                else
                {
                    AirportTZ = _flight.Destination.TimeZone;
                }

            }
            // Runs after AirportTZ is set, so the converter gets this flight's zone before the
            // clock binding is created.
            SetTimeZoneBindings();

            // Every 100 ms the view model's CurrentTime is set to the current UTC time. The
            // binding set in SetTimeZoneBindings converts it into AirportTZ and formats it, which
            // gives the live clock. The timer holds the view only weakly and stops once the view
            // has been collected.
            WeakReference weakView = weakThis;
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                AirportResourcesView view = (AirportResourcesView)weakView.Target;
                if (view != null)
                    view.ViewModel.CurrentTime = DateTime.UtcNow;
                return view != null;
            });
            UpdateView();
        }

        private void UpdateView()
        {
            // Leaves the view as it is while the flight has no data; a later status or track
            // update calls this method again.
            if ((_flight == null)||(_flight.FlightData == null)) return;
            DateConverter.IsDeviceTimeZone = false;

            ViewModel.CurrentTime = DateTime.UtcNow;
            // The default ZonedDateTime acts as a marker for "no time computed" and is checked
            // again before the abbreviation is picked.
            ZonedDateTime currentTime = new ZonedDateTime();
            if ((ViewModel.CurrentTime != DateTime.MinValue) && (AirportTZ != null))
            {
                currentTime = Instant.FromDateTimeUtc(ViewModel.CurrentTime).InZone(AirportTZ);
            }

            // An abbreviation is shown only when the app has no override zone; with an override,
            // the label shows the zone's id instead, for example Europe/London.
            if ((AppTimeZoneManager.SharedInstance.CurrentTimeZone == null) && (AirportTZ != null) && (Airport != null))
            {
                if (currentTime != new ZonedDateTime())
                {
                    // The DST flag of the airport's current local time chooses between the
                    // airport's summer abbreviation and its standard one.
                    if (currentTime.IsDaylightSavingTime())
                    {
                        ViewModel.TimeZone = Airport.TzAbbreviationDST;
                    }
                    else
                    {
                        ViewModel.TimeZone = Airport.TzAbbreviation;
                    }
                }
            }
            else
                if (AirportTZ != null)
            {
                ViewModel.TimeZone = AirportTZ.Id;
            }

            // When airportResources is null, Terminal, Gate and Baggage keep whatever values they
            // held before.
            MFAirportResources _flightResources = _flight.FlightData.airportResources;

            if (_flightResources != null)
            {
                if (_isDepartures)
                {
                    ViewModel.Terminal = _flightResources.departureTerminal;
                    ViewModel.Gate = _flightResources.departureGate;
                    // Departures never show a baggage belt: the null value hides both the baggage
                    // title and its value below.
                    ViewModel.Baggage = null;
                }
                else
                {
                    ViewModel.Terminal = _flightResources.arrivalTerminal;
                    ViewModel.Gate = _flightResources.arrivalGate;
                    ViewModel.Baggage = _flightResources.baggage;      
                }
            }

            // Each title and value pair is shown or hidden together; a value that is null, empty
            // or only whitespace hides both.
            if (String.IsNullOrWhiteSpace(ViewModel.Terminal))
            {
                TerminalTitle.IsVisible = false;
                Terminal.IsVisible = false;
            }
            else
            {
                TerminalTitle.IsVisible = true;
                Terminal.IsVisible = true;
            }

            if (String.IsNullOrWhiteSpace(ViewModel.Gate))
            {
                GateTitle.IsVisible = false;
                Gate.IsVisible = false;
            }
            else
            {
                GateTitle.IsVisible = true;
                Gate.IsVisible = true;
            }

            if (String.IsNullOrWhiteSpace(ViewModel.Baggage))
            {
                BaggageTitle.IsVisible = false;
                Baggage.IsVisible = false;
            }
            else
            {
                BaggageTitle.IsVisible = true;
                Baggage.IsVisible = true;
            }
        }
        #endregion

        #region Related Events
        private void OnSizeChanged(object sender, EventArgs args)
        {
            CheckFonts();
        }

        private void CheckFonts()
        {
        }
        #endregion

        #region IAppTimeZone Conformance
        /// <summary>
        /// Switching the app time zone replaces AirportTZ and refreshes the zone label; clearing it
        /// goes back to the airport's own zone. The clock binding keeps its previous zone until
        /// SetTimeZoneBindings runs again.
        /// </summary>
        public void AppTimeZoneDidChange(DateTimeZone timeZone)
        {
            AirportTZ = timeZone ?? Airport?.TimeZone;
            UpdateView();
        }

        #endregion

        #region IAppTimeFormat Conformance
        /// <summary>
        /// Rebinds with whatever AirportTZ holds at that moment; this can happen before any flight
        /// is set, when AirportTZ may still be null.
        /// </summary>
        public void AppTimeFormatDidChange(bool Is24HourClock)
        {
            Using24HourClock = Is24HourClock;
            SetTimeZoneBindings();
        }
        #endregion

        #region TimeZone Management
        /// <summary>
        /// Each call replaces the clock label's previous binding; the converter shifts CurrentTime
        /// into AirportTZ, then the format string renders it, for example 14:05:09 with the 24-hour
        /// clock or 2:05:09 PM without it.
        /// </summary>
        private void SetTimeZoneBindings()
        {
            DateConverter.ConversionTimeZone = AirportTZ;
            if (Using24HourClock)
            {
                CurrentTime.SetBinding(Label.TextProperty, new Binding("CurrentTime", stringFormat: "{0:HH:mm:ss}", converter: DateConverter));
            }
            else
            {
                CurrentTime.SetBinding(Label.TextProperty, new Binding("CurrentTime", stringFormat: "{0:h:mm:ss tt}", converter: DateConverter));
            }
        }
        #endregion

        #region IFlightUpdateDelegate Conformance
        /// <summary>
        /// Status and track updates are handled the same way: both re-read the airport resources
        /// and the zone label from the current flight data.
        /// </summary>
        public void FlightUpdatedStatus(Flight flight)
        {
            UpdateView();
        }


        public void FlightUpdatedTrack(Flight flight)
        {
            UpdateView();
        }
        #endregion

    }
}
