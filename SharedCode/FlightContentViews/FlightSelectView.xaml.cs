/*
 * Shows one flight as a tappable card with the airline logo, name, code and number, the origin and
 * destination codes with their flags, and the departure and arrival times. It can also show a list
 * of code-share rows that expands and collapses, and a selection image. Setting Flight copies
 * values into a FlightSelectViewVM that serves as BindingContext. The two time labels are bound
 * through converters that are given each airport's time zone, and they are rebound with a 12- or
 * 24-hour format whenever the clock setting changes. The constructor registers the view with the
 * shared skin and date-format managers, and the finalizer unregisters it; skin changes restyle
 * fonts, borders and background. Tapping a code-share row swaps it with the flight's own airline
 * and number, and tapping the card toggles selection and reports it through OnFlightSelected.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SharedCode.Model.FlightClasses;
using SharedCode.UsingResxLocalization;
using SharedCode.Utilities;
using SharedCode.ViewModels;
using SharedCode.ViewModels.IValueConverters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodaTime;
using SharedCode.Model.Mfapi;
using SharedCode.Views.AppSkin;
using Math = System.Math;

namespace SharedCode.FlightContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlightSelectView : ContentView, IAppSkinMan, IAppDateTimeFormatManager
    {
        #region Private Vars

        /// <summary>
        /// A semaphore with one slot serialises SetSelectionImage, so the fade-out, image swap and
        /// fade-in from quick repeated taps run one after another instead of overlapping.
        /// </summary>
        private SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Holds the skin from the last non-null AppSkinDidChange call and is null before that; the
        /// background and border helpers read it and fall back while it is null.
        /// </summary>
        private IAppSkin _appSkin;
        private string _languageCode;
        private Flight _flight;
        /// <summary>
        /// Each end of the flight has its own converter, because departure is shown in the origin
        /// airport's zone and arrival in the destination's; SetTimeZoneBindings assigns both zones.
        /// </summary>
        private UtcToZonedDateTimeConverter _originDateConverter = new UtcToZonedDateTimeConverter();
        private UtcToZonedDateTimeConverter _destinationDateConverter = new UtcToZonedDateTimeConverter();

        private bool _enableCodeShares;
        private bool _enableCodeSharesSelection;
        private bool _enableSelection;

        // ViewModel for this view
        private FlightSelectViewVM ViewModel = new FlightSelectViewVM();

        /// <summary>
        /// OnTapped invokes this with the flight and the new selected state; when it is null, no
        /// one is told.
        /// </summary>
        public Action<Flight, bool> OnFlightSelected;

        private bool _isAlternateBackground;
        private bool _showTopBorder;
        private bool _showOutlineBorder;

        #endregion

        #region Public Properties

        /// <summary>
        /// The setter goes through SetFlight, which may queue the work on the main thread, so
        /// reading Flight right after setting it from another thread can still return the previous
        /// flight.
        /// </summary>
        public Flight Flight
        {
            get => _flight;
            set => SetFlight(value);
        }

        /// <summary>
        /// OnShowHideButtonTapped toggles this and expands or collapses the list to match;
        /// assigning it directly changes neither the list nor the button image.
        /// </summary>
        public bool IsShowingCodeShares { get; set; }

        /// <summary>
        /// Set to true to enable code share functionality
        /// </summary>
        /// <value><c>true</c> if enable code shares; otherwise, <c>false</c>.</value>
        public bool EnableCodeShares
        {
            get => _enableCodeShares;
            set
            {
                _enableCodeShares = value;
                if (_enableCodeShares)
                {
                    ShowHideDetails.IsVisible = true;
                }
                else
                {
                    ShowHideDetails.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Set to true to allow selection of code shares. Requires EnableCodeShares to be also set.
        /// </summary>
        /// <value><c>true</c> if enable code shares selection; otherwise, <c>false</c>.</value>
        public bool EnableCodeSharesSelection
        {
            get => _enableCodeSharesSelection;
            set
            {
                _enableCodeSharesSelection = value;
                // Rebuilds the code-share rows for the current flight whenever this flag changes;
                // with no flight set, the rows are cleared and only the button visibility is
                // recalculated.
                SetCodeShares(_flight);
            }
        }

        /// <summary>
        /// Can be set seprately from EnableSelection
        /// </summary>
        /// <value><c>true</c> if is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Can be set separately from IsSelected
        /// </summary>
        /// <value><c>true</c> if enable selection; otherwise, <c>false</c>.</value>
        public bool EnableSelection
        {
            get => _enableSelection;
            set
            {
                _enableSelection = value;
                if (_enableSelection)
                {
                    CallOutStack.IsVisible = true;
                }
                else
                {
                    CallOutStack.IsVisible = false;
                }
                SetSelectionImage();
            }
        }

        /// <summary>
        /// Takes the clock setting once, at construction; after that AppTimeFormatDidChange keeps
        /// it current.
        /// </summary>
        private bool Using24HourClock { get; set; } = AppDateTimeFormatManager.SharedInstance.Is24HourClock;

        /// <summary>
        /// The zones are kept so that AppTimeFormatDidChange can hand them to the converters again
        /// when it rebinds; both stay null until a flight is set.
        /// </summary>
        private DateTimeZone OriginTZ { get; set; } = null;

        private DateTimeZone DestinationTZ { get; set; } = null;
        #endregion

        #region Events

        /// <summary>
        /// ShowHideCodeSharesView raises this after changing HeightRequest, so a container can lay
        /// out again; the sender is this view and the args are null.
        /// </summary>
        public event EventHandler OnWillChangeDetailsView;

        #endregion

        #region Public Property Impliments

        public bool IsAlternateBackground
        {
            get => this._isAlternateBackground;
            set
            {
                this._isAlternateBackground = value;
                this.SetBackgroundColour();
            }
        }

        public bool ShowTopBorder
        {
            get => this._showTopBorder;
            set
            {
                this._showTopBorder = value;
                this.SetTopBorder();
            }
        }

        public bool ShowOutlineBorder
        {
            get => this._showOutlineBorder;
            set
            {
                this._showOutlineBorder = value;
                this.SetOutlineBorder();
            }
        }
        #endregion

        #region Constructors

        public FlightSelectView()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because it writes into depLabel and arrLabel,
            // which the XAML creates.
            SetLanguage();

            // Bind labels to value coverters for flight formatting
            arrTimeLabel.SetBinding(Label.TextProperty, "ArrivalDateUTC", BindingMode.Default, _destinationDateConverter, "{0:HH:mm, ddd dd MMM yyyy}");
            // These first bindings use the paths "ArrivalDateUTC" and "DepartureDateUTC"; once a
            // flight is set, SetTimeZoneBindings replaces them with bindings to "DepartureDate"
            // and "ArrivalDate".
            depTimeLabel.SetBinding(Label.TextProperty, "DepartureDateUTC", BindingMode.Default, _originDateConverter, "{0:HH:mm, ddd dd MMM yyyy}");

            // Every label binding, including the time labels above, resolves against this view
            // model.
            BindingContext = ViewModel;

            // Registering lets the managers call AppSkinDidChange and AppTimeFormatDidChange on
            // this view; the finalizer removes both registrations.
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
            AppDateTimeFormatManager.SharedInstance.RegisterForDateTimeFormatChangeNotifications(this);

        }

        ~FlightSelectView()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
            AppDateTimeFormatManager.SharedInstance.RemoveFromDateTimeFormatChangeNotifications(this);
        }
        #endregion

        #region IAppSkinMan (methods)

        /// <summary>
        /// Delegate method called by AppSkinMan when the user changes appSkin.
        /// </summary>
        /// <param name="appSkin">App skin.</param>
        public void AppSkinDidChange(IAppSkin appSkin)
        {
            // A null skin is ignored, so _appSkin and all current styling stay as they were.
            if (appSkin != null)
            {
                this.SetBackgroundColour();
                this.SetTopBorder();
                this.SetOutlineBorder();

                // The separator between the main frame and the code-share list takes the skin's
                // separator colour directly, whether or not any borders are shown.
                MiddleBorder.BackgroundColor = appSkin.ViewCellSeparatorColor;

                //// Tag

                AirlineName.FontSize = appSkin.GeneralTextFontSize;
                AirlineCodeLabel.FontSize = appSkin.GeneralTextFontSize;
                FlightNumberLabel.FontSize = appSkin.GeneralTextFontSize;

                //// Options

                depLabel.FontSize = appSkin.InfoDetailTextFontSize;
                arrLabel.FontSize = appSkin.InfoDetailTextFontSize;

                depAirportLabel.FontSize = appSkin.InfoDetailTextFontSize;
                depTimeLabel.FontSize = appSkin.InfoDetailTextFontSize;

                arrAirportLabel.FontSize = appSkin.InfoDetailTextFontSize;
                arrTimeLabel.FontSize = appSkin.InfoDetailTextFontSize;

                _appSkin = appSkin;
            }
        }

        #endregion

        #region Private Methods (for AppSkin)

        private void SetBackgroundColour()
        {
            if (this._appSkin != null)
            {
                // The alternate colour lets a list of these views be striped by setting
                // IsAlternateBackground on every other item.
                if (this.IsAlternateBackground)
                {
                    this.BackgroundColor = this._appSkin.ViewCellAlternateBackGroundColour;
                }
                else
                {
                    this.BackgroundColor = this._appSkin.ViewCellBackGroundColour;
                }
            }
        }

        private void SetTopBorder()
        {
            // Both branches colour the border, so a hidden border already has the right colour
            // when it is later shown; with no skin yet, Color.Default is used.
            if (this._showTopBorder)
            {
                this.TopBorder.IsVisible = true;
                this.TopBorder.BackgroundColor = this._appSkin != null ? this._appSkin.ViewCellSeparatorColor : Color.Default;
            }
            else
            {
                this.TopBorder.IsVisible = false;
                this.TopBorder.BackgroundColor = this._appSkin != null ? this._appSkin.ViewCellSeparatorColor : Color.Default;
            }
        }

        private void SetOutlineBorder()
        {
            if (this._showOutlineBorder)
            {
                MainFrame.OutlineColor = this._appSkin != null ? this._appSkin.ViewCellSeparatorColor : Color.Default;
            }
            else
            {
                // Transparent, not Color.Default, so no outline is drawn at all when the outline
                // is turned off.
                MainFrame.OutlineColor = Color.Transparent;
            }
        }
        #endregion

        #region Private Methods

        private void SetLanguage()
        {
            // Set label language according to phone language...
            var cultureInfo = AppResources.Culture;
            // Only the two-letter language code is used, so any regional variant of a listed
            // language gets that language's labels, and any other language falls back to English.
            // The labels are set once, at construction.
            _languageCode = cultureInfo.TwoLetterISOLanguageName;
            string depDetailText = null; string arrDetailText = null;

            switch (_languageCode)
            {
                case "en":
                    depDetailText = "Departure:";
                    arrDetailText = "Arrival:";
                    break;
                case "de":
                    depDetailText = "Abfahrt:";
                    arrDetailText = "Ankunft:";
                    break;
                case "es":
                    depDetailText = "Salida:";
                    arrDetailText = "Llegada:";
                    break;
                case "fr":
                    depDetailText = "Départ:";
                    arrDetailText = "Arrivée:";
                    break;
                case "it":
                    depDetailText = "Partenza:";
                    arrDetailText = "Arrivo:";
                    break;
                case "ja":
                    depDetailText = "出発：";
                    arrDetailText = "到着：";
                    break;

                case "ko":
                    depDetailText = "출발:";
                    arrDetailText = "도착:";
                    break;

                case "nl":
                    depDetailText = "Vertrek:";
                    arrDetailText = "Aankomst:";
                    break;
                case "pt":
                    depDetailText = "Partida:";
                    arrDetailText = "Chegada:";
                    break;
                case "zh":
                    depDetailText = "出发：";
                    arrDetailText = "到达：";
                    break;
                default:
                    depDetailText = "Departure:";
                    arrDetailText = "Arrival:";
                    break;


            }

            depLabel.Text = depDetailText; arrLabel.Text = arrDetailText;
        }

        void SetFlight(Flight flight)
        {
            // Managed thread 1 is taken to be the UI thread. Any other caller has the work queued
            // through BeginInvokeOnMainThread, which returns before the flight has been applied.
            if (Thread.CurrentThread.ManagedThreadId != 1)
                Device.BeginInvokeOnMainThread(() => { _SetFlight(flight); });
            else
                _SetFlight(flight);
        }

		void _SetFlight(Flight flight)
		{
			// The field is assigned even for null, but a null flight leaves every view-model value
			// and code-share row from the previous flight in place.
			_flight = flight;

            if (flight != null)
            {
                // With no airline, the logo, name, code and number keep whatever the previous
                // flight left in them.
                if (flight.Airline != null)
                {
                    Action<ImageSource> imageCallback = (source) =>
                    {
                        ViewModel.AirlineLogo = source;
                    };
                    // The logo arrives through the callback, possibly later, and is written to the
                    // view model whenever it comes.
                    MFapiAirlineLogoMan.SharedInstance.GetImageSourceForAirline(flight.Airline, imageCallback);
                    ViewModel.AirlineName = flight.Airline.Name; ViewModel.AirlineCode = flight.Airline.Code;
                    ViewModel.FlightNumber = flight.FlightNumber;
                }

                // Origin
                string originCode = flight.Origin.Iata; if (string.IsNullOrWhiteSpace(originCode)) { originCode = flight.Origin.Icao; }
                ViewModel.OriginCode = originCode;

                // Destination
                string destinationCode = flight.Destination.Iata; if (string.IsNullOrWhiteSpace(destinationCode)) { destinationCode = flight.Destination.Icao; }
                ViewModel.DestinationCode = destinationCode;

                ViewModel.OriginFlagFilename = flight.Origin.CountryFlag;
                ViewModel.DestinationFlagFilename = flight.Destination.CountryFlag;

                // Turns off the converters' device-time-zone mode before SetTimeZoneBindings
                // assigns the airport zones.
                _originDateConverter.IsDeviceTimeZone = false;
                _destinationDateConverter.IsDeviceTimeZone = false;

                // Grab the origin/dest IANATimeZone if it's available...
                DateTimeZone originIANATimeZone = null;
                DateTimeZone destinationIANATimeZone = null;
                if (flight.Origin.TimeZone != null)
                {
                    originIANATimeZone = flight.Origin.TimeZone;
                }
                if (flight.Destination.TimeZone != null)
                {
                    destinationIANATimeZone = flight.Destination.TimeZone;
                }
                // Set the Orgin/Dest IANATimezones (if available so we can later set them when the time format changes from the flightpager.)
                OriginTZ = originIANATimeZone;
                DestinationTZ = destinationIANATimeZone;

                // Do the time zone bindings(considering the clock time format. )
                SetTimeZoneBindings();

                ViewModel.DepartureDate = flight.DepartureDateUTC;
                // An arrival not yet known shows no time.
                ViewModel.ArrivalDate = flight.ArrivalDateUTC ?? DateTime.MinValue;

                // Refreshes the selection image, because IsSelected may have been set before this
                // flight arrived.
                SetSelectionImage();

                // Set up bits of UI & code shares
                InitialiseDetailsButton();
                SetCodeShares(flight);
            }
		}

        /// <summary>
        /// Estimates one font size for the airline name, code and number so they fit the combined
        /// width of Column2 and Column3. It uses 90% of that width and assumes each character is
        /// about half the font size wide. For example, a width of 200 with 30 characters gives
        /// floor(180 / 15) = 12. The result is clamped to 11–16, so a width of 300 with 20
        /// characters gives 27, which becomes 16. With no characters and a positive width, the
        /// division gives infinity, which also clamps to 16.
        /// </summary>
        protected void OnLabelSizeChanged(object sender, EventArgs args)
        {
            var labelSpace = Column2.Width + Column3.Width;
            var totalCharacters = 0;

            if (!string.IsNullOrWhiteSpace(AirlineName.Text)) totalCharacters = totalCharacters + AirlineName.Text.Length;
            if (!string.IsNullOrWhiteSpace(AirlineCodeLabel.Text)) totalCharacters = totalCharacters + AirlineCodeLabel.Text.Length;
            if (!string.IsNullOrWhiteSpace(FlightNumberLabel.Text)) totalCharacters = totalCharacters + FlightNumberLabel.Text.Length;


            var heightDividerModifier = 0.5;
            var newFontSize = Math.Floor(((labelSpace * 0.9) / (totalCharacters * heightDividerModifier)));

            AirlineName.FontSize = Math.Min(Math.Max(newFontSize, 11), 16);
            AirlineCodeLabel.FontSize = Math.Min(Math.Max(newFontSize, 11), 16);
            FlightNumberLabel.FontSize = Math.Min(Math.Max(newFontSize, 11), 16);

            mainStack.ForceLayout();
        }
        /// <summary>
        /// This can arrive before any flight is set; the rebinding then uses whatever zones are
        /// stored, which may be null.
        /// </summary>
        public void AppTimeFormatDidChange(bool Is24HourClock)
        {
            Using24HourClock = Is24HourClock;
            SetTimeZoneBindings();
        }

        /// <summary>
        /// Zones are assigned before rebinding, so the first conversion done by the new binding
        /// already uses them. The 24-hour pattern shows times like "14:05", and the 12-hour one
        /// like "2:05 PM", each followed by the weekday, day, month and year.
        /// </summary>
        private void SetTimeZoneBindings()
        {
            _originDateConverter.ConversionTimeZone = OriginTZ;
            _destinationDateConverter.ConversionTimeZone = DestinationTZ;
            // Choose between 12/24 hr format
            if (Using24HourClock)
            {
                depTimeLabel.SetBinding(Label.TextProperty, "DepartureDate", BindingMode.Default, _originDateConverter, "{0:HH:mm, ddd dd MMM yyyy}");
                arrTimeLabel.SetBinding(Label.TextProperty, "ArrivalDate", BindingMode.Default, _destinationDateConverter, "{0:HH:mm, ddd dd MMM yyyy}");
            }
            else
            {
                depTimeLabel.SetBinding(Label.TextProperty, "DepartureDate", BindingMode.Default, _originDateConverter, "{0:h:mm tt, ddd dd MMM yyyy}");
                arrTimeLabel.SetBinding(Label.TextProperty, "ArrivalDate", BindingMode.Default, _destinationDateConverter, "{0:h:mm tt, ddd dd MMM yyyy}");
            }
        }

        /// <summary>
        /// Builds one tappable row for each code share that differs from the flight in both flight
        /// number and airline. Because the test uses &amp;&amp;, a code share that matches the
        /// flight in only one of the two, for example the same airline with another number, gets no
        /// row. Each row is wired to OnCodeShareSelected.
        /// </summary>
        private void SetCodeShares(Flight flight)
        {

            // The old rows are cleared for every flight, so none of them stays with a flight
            // that has no code-share list.
            codeSharesView.Children.Clear();

            if (flight != null && flight.CodeShares != null)
            {
                var codeShares = flight.CodeShares;

                foreach (var codeShare in codeShares)
                {
                    if (codeShare.FlightNumber != flight.FlightNumber && codeShare.Airline != flight.Airline)
                    {
                        var csv = new CodeShareView()
                            { ShowOutlineBorder = false, ShowBottomBorder = true, CodeShare = codeShare, EnableSelection = true };

                        csv.OnCodeShareTapped += OnCodeShareSelected;
                        codeSharesView.Children.Add(csv);

                    }
                }
            }

            // The starting height allows 30 for each row; ShowHideCodeSharesView recalculates it
            // from the rows' laid-out heights when the list expands.
            codeSharesView.HeightRequest = codeSharesView.Children.Count * 30;
            if (codeSharesView.Children.Count == 0)
            {
                ShowHideDetails.IsVisible = false;
            }
            else
            {
                // The button shows only while code shares are enabled; otherwise a tap on it does
                // nothing.
                ShowHideDetails.IsVisible = EnableCodeShares;
            }
        }

        private void InitialiseDetailsButton()
        {
            ViewModel.ShowHideImage = "downDetails";
        }

        public void OnShowHideButtonTapped(object sender, EventArgs args)
        {
            // Taps are ignored unless code shares are enabled, so IsShowingCodeShares keeps its
            // value.
            if(EnableCodeShares)
            {
                IsShowingCodeShares = !IsShowingCodeShares;
                ShowHideCodeSharesView(IsShowingCodeShares);
            }
        }

        /// <summary>
        /// The new height of the whole view is the sum of the top border, main frame and middle
        /// border heights, skipping any that are not positive, such as elements not yet laid out.
        /// When expanding, each row adds its own height plus 30 on a phone, 60 on a tablet and
        /// nothing otherwise. For example, two 40-high rows on a phone add 2 × (40 + 30) = 140.
        /// Collapsing sets the height back to the base alone.
        /// </summary>
        private void ShowHideCodeSharesView(bool showCodeShares)
        {
            double currentComponentsHeight = 0;

            if(TopBorder.Height > 0)
            {
                currentComponentsHeight = currentComponentsHeight + TopBorder.Height;
            }
            if(MainFrame.Height > 0)
            {
                currentComponentsHeight = currentComponentsHeight + MainFrame.Height;
            }
            if(MiddleBorder.Height > 0)
            {
                currentComponentsHeight = currentComponentsHeight + MiddleBorder.Height;
            }

            if (currentComponentsHeight < 0)
            {
                currentComponentsHeight = 72;
            }

            if (showCodeShares)
            {
                codeSharesView.IsVisible = true;
                double newHeight = 0;
                foreach (var child in codeSharesView.Children)
                {
                    switch (Device.Idiom)
                    {
                        case TargetIdiom.Phone:
                            newHeight = newHeight + 30;
                            break;

                        case TargetIdiom.Tablet:

                            newHeight = newHeight + 60;
                            break;

                        case TargetIdiom.Desktop:
                            break;

                        default:
                            break;
                    }
                    newHeight = newHeight + child.Height;
                }
                codeSharesView.HeightRequest = newHeight;
                currentComponentsHeight = currentComponentsHeight + newHeight;
                // The image names "upDetails" and "downDetails" are also what
                // InitialiseDetailsButton and the collapse branch use, so the arrow matches the
                // list's state.
                ViewModel.ShowHideImage = "upDetails";
            }
            else
            {
                ViewModel.ShowHideImage = "downDetails";
                codeSharesView.IsVisible = false;
            }
            this.HeightRequest = currentComponentsHeight;

            OnWillChangeDetailsView?.Invoke(this, null);
        }

        /// <summary>
        /// Swaps the tapped code share with the flight's own identity. The tapped row is replaced,
        /// at the same index, by a row built from the flight's current airline, number and
        /// relationship, and then the flight takes the tapped code share's values, so tapping the
        /// new row swaps them back. The sender must be a CodeShareView inside codeSharesView,
        /// because it is cast and looked up there.
        /// </summary>
        public void OnCodeShareSelected(object sender, CodeShare codeShare)
        {
            if(codeShare != null)
            {
                var newSelectedCodeShare = codeShare;
                CodeShare originalFlightAsCodeShare = null;

                if (this.Flight != null)
                {
                    originalFlightAsCodeShare = new CodeShare()
                    {
                        Airline = Flight.Airline,
                        FlightNumber = Flight.FlightNumber,
                        Relationship = Flight.Relationship
                    };

                    if (originalFlightAsCodeShare != null)
                    {
                        var originalView = (CodeShareView)sender;
                        var originalViewIndex = codeSharesView.Children.IndexOf(originalView);
                        codeSharesView.Children.Remove(originalView);
                        var csv = new CodeShareView()
                            { ShowOutlineBorder = false, ShowBottomBorder = true, CodeShare = originalFlightAsCodeShare, EnableSelection = true };

                        csv.OnCodeShareTapped += OnCodeShareSelected;
                        codeSharesView.Children.Insert(originalViewIndex, csv);

                        // The Flight object is changed in place, so any other holder of the same
                        // instance sees the new airline, number and relationship; origin,
                        // destination and times are untouched.
                        Flight.Airline = newSelectedCodeShare.Airline;
                        Flight.FlightNumber = newSelectedCodeShare.FlightNumber;
                        Flight.Relationship = newSelectedCodeShare.Relationship;

                        if(Flight.Airline != null)
                        {
                            Action<ImageSource> imageCallback = (source) =>
                            {
                                ViewModel.AirlineLogo = source;
                            };
                            MFapiAirlineLogoMan.SharedInstance.GetImageSourceForAirline(Flight.Airline, imageCallback);
                            // Only the airline-related labels and the logo are refreshed; the
                            // selection state and the other code-share rows stay as they were.
                            ViewModel.AirlineName = Flight.Airline.Name; ViewModel.AirlineCode = $"{Flight.Airline.Code}";
                            ViewModel.FlightNumber = $"{Flight.FlightNumber}";
                        }
                    }
                }
            }
        }

        protected void OnTapped(object sender, EventArgs args)
        {
            if (EnableSelection)
            {
                // The callback gets the toggled state before the image is updated, and the image
                // animation continues on its own after this handler returns.
                IsSelected = !IsSelected;
                OnFlightSelected?.Invoke(Flight, IsSelected);
                SetSelectionImage();
            }
        }

        /// <summary>
        /// Visibility is applied right away, outside the semaphore, and the method returns early
        /// when selection is off. Otherwise the image fades to 0.25 over 250 ms, the image name is
        /// swapped, and it fades back to full opacity. IsSelected is read only after the semaphore
        /// is acquired, so calls that queue up show the latest state.
        /// </summary>
        private async void SetSelectionImage()
        {
            if (EnableSelection)
            {
                CallOutStack.IsVisible = true;
            }
            else
            {
                CallOutStack.IsVisible = false;
                return;
            }

            await semaphoreSlim.WaitAsync();

            try
            {
                await selectionImage.FadeTo(0.25, 250, Easing.Linear);

                if (IsSelected)
                {
                    ViewModel.Selection = "selectionTrue";
                }
                else
                {
                    ViewModel.Selection = "selectionFalse";
                }

                await selectionImage.FadeTo(1, 250, Easing.Linear);

            }
            finally
            {
                // The release is in finally, so a failing animation does not leave later calls
                // waiting forever.
                semaphoreSlim.Release();
            }

        }
        #endregion


    }
}
