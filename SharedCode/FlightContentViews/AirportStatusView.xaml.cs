/*
 * A Xamarin.Forms panel that shows one end of a flight: a departure or arrival title, the airport
 * code, the latest gate time, the time zone abbreviation and how early or late that time is.
 * SetFlight stores the flight and airport and registers the view as the flight's delegate. Flight
 * updates, size changes and SetFlight all run UpdateView. UpdateView writes text into
 * AirportStatusViewVM for the XAML bindings and sizes each label from the AbsoluteLayout's width
 * and height. Skin, time-zone and clock-format changes from three shared managers arrive through
 * the interface callbacks and restyle or rebind the labels in place.
 */
using System;
using System.Threading;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NodaTime;

using SharedCode.Views.AppSkin;
using SharedCode.Model.FlightClasses;
using SharedCode.Model.SQLite;
using SharedCode.Utilities;
using SharedCode.Utilities.FontMetrics;
using SharedCode.ViewModels.IValueConverters;
using SharedCode.UsingResxLocalization;

namespace SharedCode.FlightContentViews {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AirportStatusView : ContentView, IAppSkinMan, IAppTimeZoneManager, IAppDateTimeFormatManager, IFlightUpdateDelegate {

        /// <summary>
        /// Binding context for the XAML labels. UpdateView writes the title, airport code, UTC
        /// time, zone abbreviation and delay text into it.
        /// </summary>
        AirportStatusViewVM ViewModel = new AirportStatusViewVM();

        /// <summary>
        /// One converter instance is shared by the time and AM/PM bindings. Setting its
        /// ConversionTimeZone in SetTimeZoneBindings changes both labels at once.
        /// </summary>
        UtcToZonedDateTimeConverter DateConverter = new UtcToZonedDateTimeConverter();

        /// <summary>
        /// Last non-null skin received. SetDelay reads its detail text colour for the on-time case.
        /// </summary>
        private IAppSkin _appSkin = null;

        private String _languageCode;

        /// <summary>
        /// The flight being shown. It is replaced only through _SetFlight, which also moves the
        /// delegate registration from the old flight to the new one.
        /// </summary>
        Flight Flight;

        Airport Airport;

        /// <summary>
        /// True shows the departure side (origin airport, gate departure times). False shows the
        /// arrival side.
        /// </summary>
        bool IsOrigin {
            get;
            set;
        }

        /// <summary>
        /// Starts from the shared format manager's setting and is updated by
        /// AppTimeFormatDidChange. It picks the binding formats and the 5- or 6-character width
        /// used to size the time.
        /// </summary>
        bool Using24HourClock {
            get;
            set;
        } = AppDateTimeFormatManager.SharedInstance.Is24HourClock;

        /// <summary>
        /// System font ascender from IFontMetrics. SetTimeSize divides half the layout height by it
        /// to get the largest time font size.
        /// </summary>
        double Ascender {
            get;
            set;
        }

        double Descender {
            get;
            set;
        }

        /// <summary>
        /// Zone the time is shown in: the app-wide override when one is set, otherwise the
        /// airport's own zone.
        /// </summary>
        DateTimeZone AirportTZ {
            get;
            set;
        }

        string _departureTitle;

        string _arrivalTitle;

        string _onTime;

        string _minsLate;

        string _minEarly;

        /// <summary>
        /// Text colour for the delay label when the time is more than two minutes early.
        /// </summary>
        Color EarlyColor {
            get;
            set;
        } = Color.FromHex("#449944");

        /// <summary>
        /// Text colour for the delay label when the time is more than two minutes late.
        /// </summary>
        Color DelayColor {
            get;
            set;
        } = Color.FromHex("#FF4444");

        ZonedDateTime zonedTimeNow {
            get;
            set;
        }

        /// <summary>
        /// The call order matters. SetLanguage fills the title and delay strings, and SetAmPm sets
        /// the initial AM/PM visibility. Both run before any update can happen. The font metrics
        /// are read once here for every later SetTimeSize.
        /// </summary>
        public AirportStatusView() {
            InitializeComponent();

            BindingContext = ViewModel;

            this.SetLanguage();

            this.SetAmPm();

            this.Ascender = DependencyService.Get<IFontMetrics>().SystemDefaultAscender;

            this.Descender = DependencyService.Get<IFontMetrics>().SystemDefaultDescender;

            // Registers with the three shared managers so skin, zone and clock-format changes
            // reach this view. The finalizer removes these registrations.
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);

            AppTimeZoneManager.SharedInstance.RegisterForTimeZoneChangeNotifications(this);

            AppDateTimeFormatManager.SharedInstance.RegisterForDateTimeFormatChangeNotifications(this);

        }

        /// <summary>
        /// Undoes the constructor's registrations and detaches from the current flight, if any.
        /// </summary>
        ~AirportStatusView() {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);

            AppTimeZoneManager.SharedInstance.RemoveFromTimeZoneChangeNotifications(this);

            AppDateTimeFormatManager.SharedInstance.RemoveFromDateTimeFormatChangeNotifications(this);

            if (Flight != null) {
                Flight.RemoveDelegate(this);
            }
        }

        /// <summary>
        /// A null skin is ignored, so the labels keep their previous colours and _appSkin keeps the
        /// previous skin.
        /// </summary>
        public void AppSkinDidChange(IAppSkin appSkin) {

            if(appSkin != null) {
                TitleLabel.TextColor = appSkin.InformationAreaMainTextColour;

                AirportLabel.TextColor = appSkin.InformationAreaDetailTextColour;

                TimeZoneLabel.TextColor = appSkin.InformationAreaDetailTextColour;

                DelayLabel.TextColor = appSkin.InformationAreaDetailTextColour;

                TitleLabel.FontAttributes = appSkin.InformationAreaMainTextFontAttributes;

                TimeZoneLabel.FontAttributes = appSkin.InformationAreaDetailTextFontAttributes;

                DelayLabel.FontAttributes = appSkin.InformationAreaDetailTextFontAttributes;

                TimeLabel.TextColor = appSkin.PrimaryForegroundColour;

                AmPmLabel.TextColor = appSkin.PrimaryForegroundColour;

                _appSkin = appSkin;
            }

        }

        /// <summary>
        /// Picks the title and delay strings from the two-letter code of AppResources.Culture. Any
        /// language not matched falls to the default branch.
        /// </summary>
        void SetLanguage() {

            var iso = AppResources.Culture;

            _languageCode = iso.TwoLetterISOLanguageName;

            switch (_languageCode) {

                case "de": // German

                    _departureTitle = "Fährt ";
                    _arrivalTitle = "Kommt";
                    _onTime = "Pünktlich";
                    _minsLate = "Minuten spät";
                    _minEarly = "Minuten früh";

                break;

                case "es": // Spanish

                    _departureTitle = "Sale";
                    _arrivalTitle = "Llega";
                    _onTime = "A tiempo";
                    _minsLate = "minutos tarde";
                    _minEarly = "minutos antes";

                break;

                case "fr": // French

                    _departureTitle = "Départ";
                    _arrivalTitle = "Arrive";
                    _onTime = "À temps";
                    _minsLate = "mins de retard";
                    _minEarly = "mins en avance";

                break;

                case "it": // Italian

                    _departureTitle = "Parte";
                    _arrivalTitle = "Arriva";
                    _onTime = "Puntuale";
                    _minsLate = "minuti ritardo";
                    _minEarly = "minuti anticipo";

                break;

                case "ja": // Japanese

                    _departureTitle = "出発する";
                    _arrivalTitle = "到着";
                    _onTime = "定刻";
                    _minsLate = "分遅れ";
                    _minEarly = "分早く";

                break;

                case "ko": // Korean

                    _departureTitle = "출발하다";
                    _arrivalTitle = "도착하다";
                    _onTime = "정시에";
                    _minsLate = "분 늦다.";
                    _minEarly = "분 일찍";

                break;

                case "nl": // Dutch

                    _departureTitle = "Vertrekt";
                    _arrivalTitle = "Arriveert";
                    _onTime = "Op tijd";
                    _minsLate = "minuten laat";
                    _minEarly = "minuten vroeg";

                break;

                case "pt": // Portuguese

                    _departureTitle = "Parte";
                    _arrivalTitle = "Chega";
                    _onTime = "Na hora";
                    _minsLate = "mins atrasados";
                    _minEarly = "mins adiantados";

                break;

                case "zh": // Chinese

                    _departureTitle = "出发";
                    _arrivalTitle = "到达";
                    _onTime = "准时";
                    _minsLate = "迟到分钟";
                    _minEarly = "提前分钟";

                break;

                default: // Catch all

                    _departureTitle = "Departs";
                    _arrivalTitle = "Arrives";
                    _onTime = "On time";
                    _minsLate = "mins late";
                    _minEarly = "mins early";

                break;
            }

        }

        /// <summary>
        /// Runs _SetFlight at once when the caller is on managed thread 1. From any other thread
        /// the call is queued with Device.BeginInvokeOnMainThread, because _SetFlight changes
        /// labels.
        /// </summary>
        public void SetFlight(Flight flight, bool isOrigin) {

            if (Thread.CurrentThread.ManagedThreadId == 1) {

                _SetFlight(flight, isOrigin);

                return;
            }

            Device.BeginInvokeOnMainThread(() => {

                _SetFlight(flight, isOrigin);

            });

        }

        /// <summary>
        /// A null flight, or the flight already shown, leaves everything unchanged and does not
        /// rebuild the view. Passing the same flight with a different isOrigin is therefore
        /// ignored.
        /// </summary>
        void _SetFlight(Flight flight, bool isOrigin) {

            if (flight == null || Flight == flight) {
                return;
            }

            // The view detaches from the old flight first, so it receives callbacks from only one
            // flight at a time.
            if (this.Flight != null) {
                this.Flight.RemoveDelegate(this);
            }

            this.Flight = flight;

            this.IsOrigin = isOrigin;

            this.Flight.SetDelegate(this);

            if (this.IsOrigin) {
                this.Airport = this.Flight.Origin;
            } else {
                this.Airport = this.Flight.Destination;
            }

            UpdateView();
        }

        /// <summary>
        /// The full refresh is skipped while the layout has no size. OnSizeChanged runs it again
        /// once the layout has been measured.
        /// </summary>
        void UpdateView() {

            if (this.Flight == null) {
                return;
            }

            // Returns only when both dimensions are zero or less. With one positive dimension the
            // Set* methods still run, and each hides its own label.
            if ((AbsLayout.Width <= 0) && (AbsLayout.Height <= 0)) {
                return;
            }

            // Set the title and airport name in the view model.
            SetAirportName();

            SetTitle();

            LayoutTitleAndAirport();

            // Set the time in the view model.
            SetTime();

            // size and position the time label, time zone label and time am/pm label.
            LayoutTime();

            // Set the delay in the view model.
            SetDelay();

            // size and position the time zone and delay laels.
            LayoutTimeZoneAndDelay();


        }

        /// <summary>
        /// Sizes the title to half the layout width. For width 200, height 100 and "Departs":
        /// maxWidth 100, maxHeight 30. The formula gives floor(90 / 3.5) = 25, which is under 30.
        /// An airport font of 40 caps it at 20, and the floor of 11 leaves it at 20.
        /// </summary>
        void SetTitle() {

            String title = null;

            if (this.IsOrigin) {
                title = _departureTitle;
            } else {
                title = _arrivalTitle;
            }

            // If we can work out the size the size the font accordingly.
            if ((AbsLayout.Width > 0) && (AbsLayout.Height > 0)) {

                double maxWidth = (AbsLayout.Width * 0.5);

                double maxHeight = (AbsLayout.Height) * 0.3;

                // Set the font size.
                double size;

                // Treats each character as about half the font size wide, so the font that fits n
                // characters in 90% of maxWidth is 0.9 × maxWidth / (n × 0.5).
                size = System.Math.Floor((0.9 * maxWidth) / (title.Length * 0.5));

                // Make sure the height isn't too big.
                size = System.Math.Min(size, maxHeight);

                // Check the size is no bigger than the airport label.
                if (size > (AirportLabel.FontSize * 0.5)) {
                    size = (AirportLabel.FontSize * 0.5);
                }

                // NOTE: We use a minimum size otherwise empty lables with infinite sizes cause issues( and our iPhone 4 image has a height only 10 pixels small).

                TitleLabel.FontSize = System.Math.Max(size, 11);

                TitleLabel.IsVisible = true;


            } else {
                // Can't see the label.

                TitleLabel.IsVisible = false;
            }

            ViewModel.Title = title;

        }

        /// <summary>
        /// Sizes the airport code from half the layout width. For "LHR" at width 200: floor(95 /
        /// 1.5) = 63. A height of 100 gives maxHeight 30, so the font is 30.
        /// </summary>
        void SetAirportName() {

            if ((AbsLayout.Width > 0) && (AbsLayout.Height > 0)) {

                double maxWidth = (AbsLayout.Width * 0.5);

                double maxHeight = (AbsLayout.Height) * 0.3;

                // Set the font size.
                double size;

                string airportCode = this.Airport.Code;

                size = System.Math.Floor((0.95 * maxWidth) / (airportCode.Length * 0.5));

                // Make sure its between 11 and max height.
                size = System.Math.Min(System.Math.Max(size, 11), maxHeight);

                AirportLabel.FontSize = size;

                AirportLabel.IsVisible = true;


            } else {
                // Can't see the label.

                AirportLabel.IsVisible = false;
            }

            ViewModel.AirportName = this.Airport.Code;

        }

        /// <summary>
        /// Title sits at the left edge (X proportional 0) and the airport code at the right edge (X
        /// proportional 1). Both get a negative Y of 20% of their font size, which lifts them
        /// toward the top edge.
        /// </summary>
        void LayoutTitleAndAirport() {

            AbsoluteLayout.SetLayoutFlags(TitleLabel, AbsoluteLayoutFlags.XProportional);

            AbsoluteLayout.SetLayoutBounds(TitleLabel, new Rectangle(0, (-TitleLabel.FontSize * 0.2), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(AirportLabel, AbsoluteLayoutFlags.XProportional);

            AbsoluteLayout.SetLayoutBounds(AirportLabel, new Rectangle(1, (-AirportLabel.FontSize * 0.2), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        }

        /// <summary>
        /// Takes the latest gate departure or arrival time in UTC from the flight's nullable
        /// property through .Value. It then settles AirportTZ before rebinding and sizing the time.
        /// </summary>
        void SetTime() {
            // Actually depending on the device, timezone setting and whether the displaytime has call passed into this view
            // we may not actually use these but place them into our view model anyway.

            if (this.IsOrigin) {

                ViewModel.Time = Flight.LatestGateDepDateUTC.Value;

            } else {

                ViewModel.Time = Flight.LatestGateArrDateUTC.Value;
            }

            AirportTZ = AppTimeZoneManager.SharedInstance.CurrentTimeZone;

            // If the shared instance doesn't have an overide use the airport time zone.
            if (AirportTZ == null) {

                AirportTZ = this.Airport.TimeZone;

                TimeZoneLabel.IsVisible = true;

                SetTimeZone();
            } else {

                TimeZoneLabel.IsVisible = false;
            }

            // The rebind must come after AirportTZ is set, because it copies AirportTZ into the
            // converter.
            SetTimeZoneBindings();


            SetTimeSize();
        }

        /// <summary>
        /// For width 300, height 200 and ascender 1.25: maxHeight = floor(100 / 1.25) = 80. With a
        /// 12-hour clock, 6 characters give floor(270 / 3) = 90, so the time font is 80. The AM/PM
        /// font is max(80 / 3, 11) ≈ 26.7, with a bottom margin of 12.8.
        /// </summary>
        void SetTimeSize() {

            if ((AbsLayout.Width > 0) && (AbsLayout.Height > 0)) {
                // Set the width.
                double labelWidth = AbsLayout.Width;

                double maxHeight = System.Math.Floor((AbsLayout.Height * 0.5) / this.Ascender);

                double size;

                // Work out the size at default font.

                if (ViewModel.Time > DateTime.MinValue) {
                    double chars = 5.0; // Displaying HH:mm i.e. five characters.

                    if (!Using24HourClock) {
                        // Adding in 1.0 for the am/pm on the end.
                        chars += 1;

                        // Work out the font size for width.
                        size = System.Math.Floor((0.9 * labelWidth) / (chars * 0.5));

                    } else {

                        // Work out the font size based on width.
                        size = System.Math.Floor((0.9 * labelWidth) / (chars * 0.5));
                    }

                    // Make sure its between 11 and the labels Max height.
                    TimeLabel.FontSize = System.Math.Min(System.Math.Max(size, 11), maxHeight);

                } else {
                    TimeLabel.FontSize = 11;
                }

                // Set the AM/PM lables font.
                AmPmLabel.FontSize = System.Math.Max((TimeLabel.FontSize / 3.0), 11);

                // The bottom margin of 16% of the time font size lifts the AM/PM text relative to
                // the time in TimeStack.
                AmPmLabel.Margin = new Thickness(0, 0, 0, (TimeLabel.FontSize * 0.16));

                TimeLabel.IsVisible = true;

                // In 24-hour mode the AM/PM visibility is left as SetTimeZoneBindings set it.
                if (Using24HourClock) {
                    TimeLabel.HorizontalOptions = LayoutOptions.Center;
                } else {
                    // Want the AM/PM label to be just off the end of the time label.
                    TimeLabel.HorizontalOptions = LayoutOptions.EndAndExpand;

                    AmPmLabel.IsVisible = true;
                }

            } else {
                // Can't size the label.

                TimeLabel.IsVisible = false;

                AmPmLabel.IsVisible = false;
            }
        }

        /// <summary>
        /// TimeStack is centred in the layout at proportional position (0.5, 0.5) at its natural
        /// size.
        /// </summary>
        void LayoutTime() {
            AbsoluteLayout.SetLayoutFlags(TimeStack, AbsoluteLayoutFlags.PositionProportional);

            AbsoluteLayout.SetLayoutBounds(TimeStack, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

        }

        /// <summary>
        /// A default ZonedDateTime marks "not converted". An unset time or a missing zone leaves
        /// the abbreviation empty, and the label is hidden.
        /// </summary>
        void SetTimeZone() {

            string timeZone = "";

            ZonedDateTime zDT = new ZonedDateTime();

            // Instant.FromDateTimeUtc accepts only DateTime values whose Kind is Utc.
            if (ViewModel.Time != DateTime.MinValue && AirportTZ != null) {
                // Convert into the airport time zone.
                zDT = Instant.FromDateTimeUtc(ViewModel.Time).InZone(AirportTZ);
            }

            if (AirportTZ != null) {
                if (zDT != new ZonedDateTime()) {
                    // Whether daylight saving is in effect at that instant chooses between the
                    // airport's daylight and standard abbreviations.
                    if (zDT.IsDaylightSavingTime()) {
                        timeZone = this.Airport.TzAbbreviationDST;
                    } else {
                        timeZone = this.Airport.TzAbbreviation;
                    }
                }
            }

            ViewModel.TimeZone = timeZone;

            if (!String.IsNullOrWhiteSpace(timeZone)) {
                TimeZoneLabel.IsVisible = true;

                // Work out the size of the label and then font when it lines up the view.
                double maxWidth = (AbsLayout.Width) * 0.5;

                // The zone label is limited to 20% of the layout height. "BST" at width 200 and
                // height 100 gives floor(90 / 1.5) = 60, capped to 20.
                double maxHeight = (AbsLayout.Height) * 0.2;
                // Set the font size.
                double size;

                size = System.Math.Floor((0.9 * maxWidth) / (timeZone.Length * 0.5));

                // Make sure its between 10 and max height.
                TimeZoneLabel.FontSize = System.Math.Min(System.Math.Max(size, 10), maxHeight);

            } else {
                TimeZoneLabel.IsVisible = false;
            }

        }

        /// <summary>
        /// Compares the scheduled time with the latest gate time. If either is null, mins stays 0
        /// and the time shows as on time.
        /// </summary>
        void SetDelay() {

            if (this.Flight == null) {
                return;
            }

            int mins = 0;
            string delay = "";
            DateTime? departsExpected = null;
            DateTime? departsGate = null;

            if (this.IsOrigin) {
                departsExpected = this.Flight.DepartureDateUTC;
                departsGate = this.Flight.LatestGateDepDateUTC;
            } else {
                departsExpected = this.Flight.ArrivalDateUTC;
                departsGate = this.Flight.LatestGateArrDateUTC;
            }

            if (departsExpected != null && departsGate != null) {

                // workout the delay
                mins = (int)(departsGate.Value - departsExpected.Value).TotalMinutes;
            }

            // A difference of two minutes or less either way counts as on time.
            if ((mins >= -2) && (mins <= 2)) {

                // Departing or arriving on time.
                delay = _onTime;

                DelayLabel.TextColor = _appSkin.InformationAreaDetailTextColour;

            } else if (mins < -2) {

                // Departing or arriving early.
                delay = String.Format("{0} {1}", Math.Abs(mins), _minEarly);

                DelayLabel.TextColor = EarlyColor;

            } else {

                // Departing or arriving after expected time.
                delay = String.Format("{0} {1}", Math.Abs(mins), _minsLate);
                DelayLabel.TextColor = DelayColor;
            }

            ViewModel.Delay = delay;

            if (!String.IsNullOrWhiteSpace(delay)) {

                DelayLabel.IsVisible = true;

                // Work out the size of the label and then font when it lines up the view..
                double maxWidth = (AbsLayout.Width) * 0.5;

                // The delay label is limited to 15% of the layout height. With width 200 and "On
                // time" (7 characters): floor(90 / 3.5) = 25, capped to 15 at height 100.
                double maxHeight = (AbsLayout.Height) * 0.15;

                // Set the font size.
                double size;

                size = System.Math.Floor((0.9 * maxWidth) / (delay.Length * 0.5));

                // Make sure its between 10 and max height.
                DelayLabel.FontSize = System.Math.Min(System.Math.Max(size, 10), maxHeight);
            } else {
                DelayLabel.IsVisible = false;
            }

        }

        /// <summary>
        /// Delay sits at the bottom-left corner and the zone abbreviation at the bottom-right, both
        /// at proportional Y 1.0.
        /// </summary>
        void LayoutTimeZoneAndDelay() {

            // Size and layout delay and timezone.
            AbsoluteLayout.SetLayoutFlags(DelayLabel, AbsoluteLayoutFlags.PositionProportional);

            AbsoluteLayout.SetLayoutBounds(DelayLabel, new Rectangle(0, 1.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // Size and layout delay and timezone.
            AbsoluteLayout.SetLayoutFlags(TimeZoneLabel, AbsoluteLayoutFlags.PositionProportional);

            AbsoluteLayout.SetLayoutBounds(TimeZoneLabel, new Rectangle(1.0, 1.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        }

        /// <summary>
        /// Only the time binding is refreshed here; clearing the app zone goes back to the
        /// airport's own zone. The zone abbreviation label is not recalculated until the next
        /// UpdateView.
        /// </summary>
        public void AppTimeZoneDidChange(DateTimeZone timeZone) {

            // When both the override and the airport zone are null, AirportTZ ends up null.
            AirportTZ = timeZone ?? this.Airport?.TimeZone;

            SetTimeZoneBindings();
        }

        /// <summary>
        /// Only the bindings switch format here. The time font stays sized for the old character
        /// count until the next UpdateView.
        /// </summary>
        public void AppTimeFormatDidChange(bool Is24HourClock) {

            Using24HourClock = Is24HourClock;

            SetTimeZoneBindings();
        }

        /// <summary>
        /// Sets the initial AM/PM visibility from the clock setting, before any flight is bound.
        /// </summary>
        void SetAmPm() {

            if (Using24HourClock) {

                AmPmLabel.IsVisible = false;

            } else {

                AmPmLabel.IsVisible = true;
            }

        }

        /// <summary>
        /// Rebinding Label.TextProperty replaces the previous binding. The 12-hour branch splits
        /// the time into "h:mm" on TimeLabel and "tt" on AmPmLabel, both from the same Time value.
        /// </summary>
        void SetTimeZoneBindings() {

            DateConverter.ConversionTimeZone = AirportTZ;

            if (Using24HourClock) {

                TimeLabel.SetBinding(Label.TextProperty, "Time", stringFormat: "{0:HH:mm}", converter: DateConverter);

                AmPmLabel.IsVisible = false;

            } else {

                TimeLabel.SetBinding(Label.TextProperty, "Time", stringFormat: "{0:h:mm}", converter: DateConverter);

                AmPmLabel.SetBinding(Label.TextProperty, "Time", stringFormat: "{0:tt}", converter: DateConverter);

                AmPmLabel.IsVisible = true;
            }

        }

        /// <summary>
        /// Delegate callback from the flight registered in _SetFlight. It rebuilds the whole view
        /// from this.Flight rather than from the argument.
        /// </summary>
        public void FlightUpdatedStatus(Flight flight) {

            UpdateView();

        }

        /// <summary>
        /// Track updates also go through the full UpdateView, the same as status updates.
        /// </summary>
        public void FlightUpdatedTrack(Flight flight) {

            UpdateView();

        }

        /// <summary>
        /// Reruns the refresh whenever the view is resized. This is how a view that was skipped at
        /// zero size gets its first layout and font sizes.
        /// </summary>
        protected void OnSizeChanged(object sender, EventArgs args) {
            UpdateView();
        }
    }
}
