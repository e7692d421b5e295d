/*
 * Shows one flight as a list row: airline logo, name, code and number, origin and destination
 * codes with flags, and departure and arrival times, with optional selection, two-tap deletion and
 * borders. Setting Flight fills a FlightSummaryViewVM, which is the binding context, and picks the
 * time zone for each end. Two UtcToZonedDateTimeConverter instances then turn the bound dates into
 * local times. The view registers with the shared skin, time zone and date format managers and
 * re-colours, re-zones or re-formats the times when they notify it. Size-change handlers shrink or
 * grow label fonts to fit the measured column widths.
 */
using NodaTime;
using SharedCode.Model.FlightClasses;
using SharedCode.Model.Mfapi;
using SharedCode.Model.SQLite;
using SharedCode.Utilities;
using System;
using System.Threading;
using SharedCode.UsingResxLocalization;
using System.Timers;
using System.Globalization;
using SharedCode.Views.AppSkin;
using SharedCode.ViewModels.IValueConverters;
using Xamarin.Forms;

namespace SharedCode.FlightContentViews
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FlightSummaryView : Xamarin.Forms.ContentView, IAppSkinMan, IAppTimeZoneManager, IAppDateTimeFormatManager
    {
        public FlightSummaryView()
        {
            // InitializeComponent must run first, since the named labels and borders it creates
            // are used by every step below.
            InitializeComponent();

            //bindings should be set here and not in xaml since UI updates are very slow
            arrTimeLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "ArrivalDateUTC", 
                                    converter: _destinationDateConverter, 
                                    stringFormat: "{0:HH:mm, ddd dd MMM yyyy}");
            // These first bindings stay in place only until SetTimeZoneBindings runs, when a
            // flight is set or the zone or clock format changes; it rebinds both labels to
            // DepartureDate and ArrivalDate.
            depTimeLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "DepartureDateUTC",
                                    converter: _originDateConverter,
                                    stringFormat: "{0:HH:mm, ddd dd MMM yyyy}");

            // Field initializers run before this body, so ViewModel already exists when it becomes
            // the binding context.
            BindingContext = ViewModel;
            // Label texts are set once here from the current resource culture and are not
            // refreshed later by this class.
            SetLanguage();
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
            AppTimeZoneManager.SharedInstance.RegisterForTimeZoneChangeNotifications(this);
            AppDateTimeFormatManager.SharedInstance.RegisterForDateTimeFormatChangeNotifications(this);
        }

        /// <summary>
        /// Undoes the three registrations made in the constructor.
        /// </summary>
        ~FlightSummaryView()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
            AppTimeZoneManager.SharedInstance.RemoveFromTimeZoneChangeNotifications(this);
            AppDateTimeFormatManager.SharedInstance.RemoveFromDateTimeFormatChangeNotifications(this);
        }

        private Flight _flight ;
        public Flight Flight
        {
            get
            {
                return _flight;
            }
            set
            {
                // Stores and displays the flight through SetFlight, which may defer the work to
                // the main thread, so the new value can show a moment later.
                SetFlight(value);
            }
        }

        public bool IsSelected { get; set; }
        public bool EnableSelection { get; set; }
        /// <summary>
        /// Arms the second tap of the two-tap delete in OnCallOutTapped; SetDeletion clears it.
        /// </summary>
        private bool HardDeletion { get; set; }

        private bool _enableDeletion = false;
        public bool EnableDeletion
        {
            get
            {
                return _enableDeletion;
            }
            set
            {
                _enableDeletion = value;
                SetDeletion(_enableDeletion);
            }
        }

        private bool _isAlternateBackground;
        public bool IsAlternateBackground
        {
            get
            {
                return _isAlternateBackground;
            }
            set
            {
                _isAlternateBackground = value;
                SetBackground();
            }
        }

        private bool _isUsingSelectedBackground = false;
        public bool IsUsingSelectedBackground
        {
            get
            {
                return _isUsingSelectedBackground;
            }
            set
            {
                _isUsingSelectedBackground = value;
                SetBackground();
            }
        }

        /// <summary>
        /// Zones that the two date converters use; SetTimeZoneBindings copies them into the
        /// converters.
        /// </summary>
        private DateTimeZone OriginTZ { get; set; }
        private DateTimeZone DestinationTZ { get; set; }
        /// <summary>
        /// Seeded from the shared format manager. After that it follows AppTimeFormatDidChange.
        /// </summary>
        private bool Using24HourClock { get; set; } = AppDateTimeFormatManager.SharedInstance.Is24HourClock; 


        private bool _showTopBorder = false;
        public bool ShowTopBorder
        {
            get
            {
                return _showTopBorder;
            }
            set
            {
                _showTopBorder = value;
                TopBorder.IsVisible = _showTopBorder;
            }
        }

        private bool _showBottomBorder = false;
        public bool ShowBottomBorder
        {
            get
            {
                return _showBottomBorder;
            }
            set
            {
                _showBottomBorder = value;
                BottomBorder.IsVisible = _showBottomBorder;
            }
        }

        private bool _showLeftBorder = false;
        public bool ShowLeftBorder
        {
            get
            {
                return _showLeftBorder; 
            }
            set
            {
                _showLeftBorder = value;
                LeftBorder.IsVisible = _showLeftBorder;
            }
        }

        private bool _showRightBorder = false;
        public bool ShowRightBorder
        {
            get
            {
                return _showRightBorder;
            }
            set
            {
                _showRightBorder = value;
                RightBorder.IsVisible = _showRightBorder;
            }
        }


        private bool _showAllBorders = false;
        public bool ShowAllBorders
        {
            get
            {
                return _showAllBorders;
            }
            set
            {
                // Writes the four borders directly and leaves the four single-border properties as
                // they were, so their getters can then disagree with what is shown.
                _showAllBorders = value;
                TopBorder.IsVisible = _showAllBorders;
                BottomBorder.IsVisible = _showAllBorders;
                LeftBorder.IsVisible = _showAllBorders;
                RightBorder.IsVisible = _showAllBorders;
            }
        }

        /// <summary>
        /// The view model backs every binding in the row; the two converters are per view so origin
        /// and destination can each convert into their own zone.
        /// </summary>
        private FlightSummaryViewVM ViewModel = new FlightSummaryViewVM();
        private UtcToZonedDateTimeConverter _originDateConverter = new UtcToZonedDateTimeConverter();
        private UtcToZonedDateTimeConverter _destinationDateConverter = new UtcToZonedDateTimeConverter();
        /// <summary>
        /// Called from OnTapped with the flight and its new selected state.
        /// </summary>
        public Action<Flight,bool> OnFlightSelected;
        /// <summary>
        /// Called on the second tap of the delete callout, with this view so the owner can remove
        /// the row.
        /// </summary>
        public Action<FlightSummaryView,Flight> OnFlightDeleted;
        private string _languageCode;
        private IAppSkin _appSkin;
        private Xamarin.Forms.Color SelectedBackground;
        #region methods

        /// <summary>
        /// A null skin is ignored. The skin is stored first, so the background is set from it.
        /// </summary>
        public void AppSkinDidChange(IAppSkin appSkin)
        {
            if (appSkin != null)
            {
                _appSkin = appSkin;
                // Depends on _appSkin being assigned on the line above, since SetBackground reads
                // the field and does nothing while it is null.
                SetBackground();
                AirlineName.TextColor = appSkin.GeneralTextColour;
                AirlineCodeLabel.TextColor = appSkin.GeneralTextColour;
                FlightNumberLabel.TextColor = appSkin.GeneralTextColour;
                depLabel.TextColor = appSkin.GeneralTextColour;
                arrLabel.TextColor = appSkin.GeneralTextColour;
                depAirportLabel.TextColor = appSkin.GeneralTextColour;
                depTimeLabel.TextColor = appSkin.GeneralTextColour;
                arrAirportLabel.TextColor = appSkin.GeneralTextColour;
                arrTimeLabel.TextColor = appSkin.GeneralTextColour;
                TopBorder.BackgroundColor = appSkin.ViewCellSeparatorColor;
                BottomBorder.BackgroundColor = appSkin.ViewCellSeparatorColor;
                LeftBorder.BackgroundColor = appSkin.ViewCellSeparatorColor;
                RightBorder.BackgroundColor = appSkin.ViewCellSeparatorColor;
                SelectedBackground = appSkin.SelectionBackgroundColor;

                // Airline name, code and number sizes set here are later replaced by
                // OnLabelSizeChanged whenever those labels change size.
                AirlineName.FontSize = appSkin.GeneralTextFontSize;
                AirlineCodeLabel.FontSize = appSkin.GeneralTextFontSize;
                FlightNumberLabel.FontSize = appSkin.GeneralTextFontSize;
                depLabel.FontSize = appSkin.InfoDetailTextFontSize;
                arrLabel.FontSize = appSkin.InfoDetailTextFontSize;
                depAirportLabel.FontSize = appSkin.InfoDetailTextFontSize;
                depTimeLabel.FontSize = appSkin.InfoDetailTextFontSize;
                arrAirportLabel.FontSize = appSkin.InfoDetailTextFontSize;
                arrTimeLabel.FontSize = appSkin.InfoDetailTextFontSize;

                CalOutLabel.FontSize = appSkin.InfoDetailTextFontSize;
            }
        }

        private void SetBackground()
        {
            if (_appSkin != null)
            {
                // Selection colour takes priority over the alternating colours.
                if (IsUsingSelectedBackground)
                {
                    MainGrid.BackgroundColor = _appSkin.SelectionBackgroundColor;
                    return;
                }

                // When IsAlternateBackground is true the row uses ViewCellBackGroundColour; when
                // false it uses ViewCellAlternateBackGroundColour.
                if (IsAlternateBackground)
                {
                    MainGrid.BackgroundColor = _appSkin.ViewCellBackGroundColour;
                }
                else
                {
                    MainGrid.BackgroundColor = _appSkin.ViewCellAlternateBackGroundColour;
                }
            }
        }

        private void SetLanguage()
        {
            // TwoLetterISOLanguageName gives e.g. "de" for German (Germany), which selects the
            // German texts below; any language not listed falls back to English.
            CultureInfo ci = AppResources.Culture;
            _languageCode = ci.TwoLetterISOLanguageName;

            //To keep it simple only the label texts are set here. This makes the assumption that these labels will always fit regardless of language.
            string depLabel = null;
            string arrLabel = null;
            string cancelLabel = null;

            switch (_languageCode)
            {
                case "en":
                default:
                    depLabel = "Departure:";
                    arrLabel = "Arrival:";
                    // The '\r' splits the confirm text over two lines, and CallOutSizeChange
                    // measures each part separately to fit the callout width.
                    cancelLabel = "Confirm\rdelete";
                    break;
                case "de":
                    depLabel = "Abfahrt:";
                    arrLabel = "Ankunft:";
                    cancelLabel = "Löschen\rbestätigen";
                    break;
                case "es":
                    depLabel = "Salida:";
                    arrLabel = "Llegada:";
                    cancelLabel = "Confirmar\reliminación";
                    break;
                case "fr":
                    depLabel = "Départ:";
                    arrLabel = "Arrivée:";
                    cancelLabel = "Confirmer\rsuppression";
                    break;
                case "it":
                    depLabel = "Partenza:";
                    arrLabel = "Arrivo:";
                    cancelLabel = "Conferma\reliminazione";
                    break;
                case "ja":
                    depLabel = "出発：";
                    arrLabel = "到着：";
                    cancelLabel = "削除の確認";
                    break;
                case "ko":
                    depLabel = "출발:";
                    arrLabel = "도착:";
                    cancelLabel = "삭제 확인";
                    break;
                case "nl":
                    depLabel = "Vertrek:";
                    arrLabel = "Aankomst:";
                    cancelLabel = "Bevestig\rverwijderen";
                    break;
                case "pt":
                    depLabel = "Partida:";
                    arrLabel = "Chegada:";
                    cancelLabel = "Confirme\rexclusão";
                    break;
                case "zh":
                    depLabel = "出发：";
                    arrLabel = "到达：";
                    cancelLabel = "确认删除";
                    break;
            }

            // The locals above shadow the label fields of the same names, so this. is needed to
            // reach the labels.
            this.depLabel.Text = depLabel;
            this.arrLabel.Text = arrLabel;
            CalOutLabel.Text = cancelLabel;
        }

        private void SetFlight(Flight flight)
        {
            // Thread id 1 is treated as the UI thread; any other thread posts the update to the
            // main thread because _SetFlight changes controls.
            if (Thread.CurrentThread.ManagedThreadId == 1)
            {
                _SetFlight(flight);
            }
            else
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    _SetFlight(flight);
                });
            }
        }

        private async void _SetFlight(Flight flight)
        {
            // _flight is written before the await so a later call can be detected by the check
            // after the logo lookup.
            _flight = flight;
            if (flight != null)
            {
                Airline airline = flight.Airline;
                if (airline != null )
                {
                    // Name, code and number are set once the logo is found, unless another flight
                    // was set meanwhile; that flight's own call shows it.
                    ImageSource logo = await MFapiAirlineLogoMan.SharedInstance.GetImageSourceForAirlineAsync(airline, null);
                    if (_flight != flight)
                    {
                        return;
                    }
                    ViewModel.AirlineLogo = logo;
                    ViewModel.AirlineName = airline.Name;
                    // Only this branch waits on the logo lookup; the code, flag and time steps
                    // below run once that lookup returns, after the stale-flight check.
                    ViewModel.AirlineCode = flight.Airline.Code;
                    ViewModel.FlightNumber = flight.FlightNumber;
                }
                else
                {
                    // A flight with no airline shows no airline of the flight shown before.
                    ViewModel.AirlineLogo = null;
                    ViewModel.AirlineName = null;
                    ViewModel.AirlineCode = null;
                    ViewModel.FlightNumber = flight.FlightNumber;
                }

                // A blank IATA code falls back to the ICAO code; e.g. an airport with an empty
                // IATA code shows its four-letter ICAO code.
                string originCode = flight.Origin.Iata;
                if (string.IsNullOrWhiteSpace(originCode))
                {
                    originCode = flight.Origin.Icao;
                }
                ViewModel.OriginCode = originCode;

                string destinationCode = flight.Destination.Iata;
                if (string.IsNullOrWhiteSpace(destinationCode))
                {
                    destinationCode = flight.Destination.Icao;
                }
                ViewModel.DestinationCode = destinationCode;
                ViewModel.OriginFlagFilename = flight.Origin.CountryFlag;
                ViewModel.DestinationFlagFilename = flight.Destination.CountryFlag;
                // Both converters convert into an explicit zone rather than the device zone; the
                // zone is set just below.
                _originDateConverter.IsDeviceTimeZone = false;
                _destinationDateConverter.IsDeviceTimeZone = false;

                // An app-wide zone, when set, is used for both ends; only when it is null does
                // each end use its own airport's zone.
                DateTimeZone oTz = AppTimeZoneManager.SharedInstance.CurrentTimeZone;
                DateTimeZone dTz = AppTimeZoneManager.SharedInstance.CurrentTimeZone;
                if (AppTimeZoneManager.SharedInstance.CurrentTimeZone == null)
                {
                    oTz = flight.Origin.TimeZone;
                    dTz = flight.Destination.TimeZone;
                }
                OriginTZ = oTz;
                DestinationTZ = dTz;
                // Called before the dates are written so the converters already hold the right
                // zones when the new values are converted.
                SetTimeZoneBindings();

                ViewModel.DepartureDate = flight.DepartureDateUTC;
                // An arrival not yet known shows no time.
                ViewModel.ArrivalDate = flight.ArrivalDateUTC ?? DateTime.MinValue;

                // This runs after any awaited logo lookup, so it replaces whatever callout image
                // name SetDeletion chose earlier.
                ViewModel.CallOutImageFilename = "aircraft";

                detailsStack.ForceLayout();
            }
        }

        protected void OnLabelSizeChanged(Object sender, EventArgs args)
        {
            // Sizes the airline text so that name, code and number together fill about 90% of
            // columns 2 and 3, estimating each character at half the font size wide.
            double width = Column2.Width + Column3.Width;

            int maxChars = 0;
            if (!string.IsNullOrWhiteSpace(AirlineName.Text) )
            {
                maxChars += AirlineName.Text.Length;
            }            
            if (!string.IsNullOrWhiteSpace(AirlineCodeLabel.Text))
            {
                maxChars += AirlineCodeLabel.Text.Length;
            }           
            if (!string.IsNullOrWhiteSpace(FlightNumberLabel.Text))
            {
                maxChars += FlightNumberLabel.Text.Length;
            }            

            // e.g. width 200 and 30 characters gives floor(180 / 15) = 12; with no text maxChars
            // is 0, a positive width gives infinity, and the clamp below turns that into 16.
            double fontSize = Math.Floor((0.9 * width) / (maxChars * 0.5));
            // Clamped to 11 to 16 so very short or very long names still give a readable size.
            AirlineName.FontSize = Math.Min(Math.Max(fontSize, 11), 16);
            AirlineCodeLabel.FontSize = Math.Min(Math.Max(fontSize, 11), 16);
            FlightNumberLabel.FontSize = Math.Min(Math.Max(fontSize, 11), 16);
            MainGrid.ForceLayout();
        }

        private void SetDeletion(bool enableDeletion)
        {
            // Any pending confirm is cancelled, so a delete always needs two fresh taps after the
            // mode changes.
            HardDeletion = false;
            CalOutLabel.IsVisible = false;
            CallOutImage.IsVisible = true;

            if (enableDeletion)
            {
                ViewModel.CallOutImageFilename = "bin";
            }
            else
            {
                // Only the disable branch clears the callout background.
                CallOutLayout.BackgroundColor = Xamarin.Forms.Color.Transparent;
                ViewModel.CallOutImageFilename = "aircraft";
            }
        }

        protected async void OnCallOutTapped(Object sender, EventArgs args)
        {
            if (EnableDeletion)
            {
                // Fades to 25% and back over 125 ms each as tap feedback; both awaits finish
                // before the delete state is checked.
                await CallOutImage.FadeTo(0.25, 125U);
                await CallOutImage.FadeTo(1, 125U);
                if (HardDeletion)
                {
                    // Second tap: the confirm label is showing, so the owner is told to delete
                    // this flight.
                    OnFlightDeleted?.Invoke(this, Flight);
                }
                else
                {
                    // First tap swaps the bin image for the confirm text and arms the next tap.
                    CalOutLabel.IsVisible = true;
                    CallOutImage.IsVisible = false;
                    HardDeletion = true;
                }
            }
        }

        protected void CallOutSizeChange(Object sender, EventArgs args)
        {
            // Uses the longest '\r'-separated line; e.g. "Confirm\rdelete" gives 7 for "Confirm".
            string[] strArray = CalOutLabel.Text.Split('\r');
            int maxChars = 0;
            foreach (string substr in strArray)
            {
                maxChars = Math.Max(maxChars, substr.Length);
            }
            double width = CallOutLayout.Width;
            // Fills about 80% of the callout width, e.g. width 60 and 7 characters gives floor(48
            // / 3.5) = 13; the result is capped at 14 with no lower limit.
            double fontSize = Math.Floor((0.8 * width) / (maxChars * 0.5));
            CalOutLabel.FontSize = Math.Min(fontSize, 14);
        }

        /// <summary>
        /// A zone chosen in the app replaces the per-airport zones on both ends; clearing it goes
        /// back to each airport's own zone.
        /// </summary>
        public void AppTimeZoneDidChange(DateTimeZone timeZone)
        {
            // With no flight set and a null zone, both ends become null.
            OriginTZ = timeZone ?? _flight?.Origin.TimeZone;
            DestinationTZ = timeZone ?? _flight?.Destination.TimeZone;
            SetTimeZoneBindings();
        }

        public void AppTimeFormatDidChange(bool Is24HourClock)
        {
            // Changing the format rebinds the labels so the new stringFormat applies at once.
            Using24HourClock = Is24HourClock;
            SetTimeZoneBindings();
        }

        private void SetTimeZoneBindings()
        {
            // The converter zones are updated before the labels are rebound, so the fresh bindings
            // convert with the new zones.
            _originDateConverter.ConversionTimeZone = OriginTZ;
            _destinationDateConverter.ConversionTimeZone = DestinationTZ;

            if (Using24HourClock)
            {
                // 24-hour text: a 14:05 time shows as "14:05, ..." while the 12-hour branch shows
                // "2:05 PM, ..." under an English culture.
                depTimeLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "DepartureDate",
                                                        converter: _originDateConverter,
                                                        stringFormat: "{0:HH:mm, ddd dd MMM yyyy}");
                arrTimeLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "ArrivalDate",
                                            converter: _destinationDateConverter,
                                            stringFormat: "{0:HH:mm, ddd dd MMM yyyy}");
            }
            else
            {
                depTimeLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "DepartureDate",
                                                        converter: _originDateConverter,
                                                        stringFormat: "{0:h:mm tt, ddd dd MMM yyyy}");
                arrTimeLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "ArrivalDate",
                                            converter: _destinationDateConverter,
                                            stringFormat: "{0:h:mm tt, ddd dd MMM yyyy}");
            }
        }

        protected void OnTapped(Object sender, EventArgs args)
        {
            if (EnableSelection)
            {
                // Only the selected flag changes here; the selected background is driven
                // separately through IsUsingSelectedBackground.
                IsSelected = !IsSelected;
                // Reports the state after the toggle, so the first tap on an unselected row sends
                // true.
                OnFlightSelected?.Invoke(Flight, IsSelected);
            }
        }
        #endregion
    }
}
