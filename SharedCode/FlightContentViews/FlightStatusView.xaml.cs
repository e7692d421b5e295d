/*
 * Shows a summary card for one flight: airline logo, airline name, code with flight number,
 * departure date, a localized status word and an expand button. Setting Flight moves the work onto
 * the UI thread, subscribes the view to that flight's update callbacks and redraws through
 * UpdateView, which writes into FlightStatusViewVM, the binding context. App-wide skin, time-zone
 * and time-format managers call back into the view, and those callbacks restyle labels or rebind
 * the date label through one shared UtcToZonedDateTimeConverter. Status words and the empty-state
 * text are picked once, from the resource culture's language, when the view is built.
 */
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Threading;

using NodaTime;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SharedCode.Model.FlightClasses;
using SharedCode.Model.Mfapi;
using SharedCode.Model.SQLite;
using SharedCode.Utilities;
using SharedCode.ViewModels.IValueConverters;
using SharedCode.Views.AppSkin;

namespace SharedCode.FlightContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlightStatusView : ContentView, IAppSkinMan, IAppTimeZoneManager, IAppDateTimeFormatManager, IFlightUpdateDelegate
    {
        // Delegates
        public event EventHandler<Flight> FlightStatusExpandButtonTapped;

        // Views
        private FlightStatusViewVM ViewModel = new FlightStatusViewVM();

        // Converters
        private UtcToZonedDateTimeConverter DateConverter = new UtcToZonedDateTimeConverter();

        /// <summary>
        /// Last non-null skin passed to AppSkinDidChange; a null skin never replaces it.
        /// </summary>
        private IAppSkin _appSkin;
        private string _languageCode;
        /// <summary>
        /// Localized status words filled by SetLanguage and copied into BottomRightText by
        /// UpdateView.
        /// </summary>
        private string _scheduled;
        private string _delayed;
        private string _taxiing;
        private string _enRoute;
        private string _landed;
        private string _arrived;
        private string _diverted;
        private string _cancelled;

        // Time Zone
        private DateTimeZone TimeZone { get; set; }
        /// <summary>
        /// Updated by AppTimeFormatDidChange; the date format string used in SetTimeZoneBindings
        /// has no time part, so this value does not change the date label's text.
        /// </summary>
        private bool Using24HourClock { get; set; } = false;

        /// <summary>
        /// Starts true so the button first shows the "expand" image; _SetFlight resets it to true
        /// for each new flight.
        /// </summary>
        private bool _imageIsExpands = true;
        private bool ImageIsExpands
        {
            get => _imageIsExpands;
            set
            {
                _imageIsExpands = value;
                if (_imageIsExpands)
                {
                    ViewModel.CallOutImage = "expand";
                }
                else
                {
                    ViewModel.CallOutImage = "contract";
                }
            }
        }

        // Data
        private Flight _flight;
        public Flight Flight
        {
			get => _flight;
			// Routed through SetFlight so that assigning from a background thread still updates
			// the view on the UI thread.
			set => SetFlight(value);
        }

		public FlightStatusView()
		{
            // The named XAML elements must exist before the callbacks registered below run, since
            // they write to MainGrid, DateLabel and the labels directly.
            InitializeComponent();
            BindingContext = ViewModel;

            SetLanguage();

            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);

            AppTimeZoneManager.SharedInstance.RegisterForTimeZoneChangeNotifications(this);

            AppDateTimeFormatManager.SharedInstance.RegisterForDateTimeFormatChangeNotifications(this);
        }

        /// <summary>
        /// Unregistering happens in the finalizer, so the view stays registered with the three
        /// managers until the garbage collector finalizes it.
        /// </summary>
        ~FlightStatusView()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);

            AppTimeZoneManager.SharedInstance.RemoveFromTimeZoneChangeNotifications(this);

            AppDateTimeFormatManager.SharedInstance.RemoveFromDateTimeFormatChangeNotifications(this);
        }

		void OnViewSizeChanged(object sender, EventArgs args)
		{
			const double SidePaddingFactor = 0.05;
			// Worked example, Height 100 and Width 400: 5% of 100 is 5, raised to the floor of 10,
			// so sidePadding is 10.
			double sidePadding = Math.Min(Height, Width) * SidePaddingFactor;
			sidePadding = Math.Max(sidePadding, 10);
            sidePadding = Math.Ceiling(sidePadding);

            double newMargin = Height;
            // Subtracting twice the height and halving leaves the grid about 2 × Height wide and
            // centred; with Height 100 and Width 400 each side margin is ceil((400 − 200) / 2) =
            // 100.
            double leftRightMargins = Math.Ceiling((Width - (2 * newMargin)) / 2);
			MainGrid.Margin = new Thickness(leftRightMargins, sidePadding, leftRightMargins, sidePadding);
            MainGrid.Padding = new Thickness(sidePadding);

            double detailSidePadding = Math.Ceiling(sidePadding / 2);
            // With sidePadding 10, detailSidePadding is 5 and this is max(0, 0) = 0; Origin gets
            // the reduced value on its outer left and bottom edges, Destination on its outer right
            // and bottom edges.
            double sidePaddingLessStandard = Math.Max(0, detailSidePadding - 5);
            Origin.Margin = new Thickness(sidePaddingLessStandard, detailSidePadding, detailSidePadding, sidePaddingLessStandard);
            Destination.Margin = new Thickness(detailSidePadding, detailSidePadding, sidePaddingLessStandard, sidePaddingLessStandard);
		}

        public void AppSkinDidChange(SharedCode.Views.AppSkin.IAppSkin appSkin)
        {
            // A null skin is ignored, so the current colours and fonts remain.
            if (appSkin != null)
            {
                MainGrid.BackgroundColor = appSkin.InformationAreaColor;
                TopDivider.BackgroundColor = appSkin.InformationAreaDetailTextColour;
                MiddleDivider.BackgroundColor = appSkin.InformationAreaDetailTextColour;

                TopLeftLabel.FontSize = appSkin.InfoTitleTextFontSize;
                TopRightLabel.FontSize = appSkin.InfoTitleTextFontSize;
                DateLabel.FontSize = appSkin.InfoTitleTextFontSize;
                BottomRightLabel.FontSize = appSkin.InfoTitleTextFontSize;

                TopLeftLabel.TextColor = appSkin.InformationAreaDetailTextColour;
                TopRightLabel.TextColor = appSkin.InformationAreaDetailTextColour;
                DateLabel.TextColor = appSkin.InformationAreaDetailTextColour;
                // The status label uses the primary foreground colour and is always bold, while
                // the other three labels share the detail colour and font attributes.
                BottomRightLabel.TextColor = appSkin.PrimaryForegroundColour;

                TopLeftLabel.FontAttributes = appSkin.InformationAreaDetailTextFontAttributes;
                TopRightLabel.FontAttributes = appSkin.InformationAreaDetailTextFontAttributes;
                DateLabel.FontAttributes = appSkin.InformationAreaDetailTextFontAttributes;
                BottomRightLabel.FontAttributes = FontAttributes.Bold;

                _appSkin = appSkin;
            }
        }

        private void SetLanguage()
        {
            // Only the two-letter language code is compared, so a regional culture maps to its
            // base language's strings.
            CultureInfo ci = SharedCode.UsingResxLocalization.AppResources.Culture;
            _languageCode = ci.TwoLetterISOLanguageName;
            string noFlightsText = "";

            switch (_languageCode)
            {
                // Any language not listed falls into this branch and gets the English strings.
                case "en":
                default:
                    _scheduled = "Scheduled";
                    _delayed = "Delayed";
                    _taxiing = "Taxiing";
                    _enRoute = "En route";
                    _landed = "Landed";
                    _arrived = "Arrived";
                    _diverted = "Diverted";
                    _cancelled = "Cancelled";
                    noFlightsText = "Please tap the button below to search for a new flight.";
                    break;   
                case "de":
                    _scheduled = "Geplant";
                    _delayed = "Verspätet";
                    _taxiing = "Abgereist";
                    _enRoute = "Unterwegs";
                    _landed = "Gelandet";
                    _arrived = "Angekommen";
                    _diverted = "Umgeleitet";
                    _cancelled = "Abgebrochen";
                    noFlightsText = "Bitte tippen Sie auf die Schaltfläche unten, um für einen neuen Flug zu suchen.";
                    break;
                case "es":
                    _scheduled = "Programado";
                    _delayed = "Retrasado";
                    _taxiing = "Salido";
                    _enRoute = "En ruta";
                    _landed = "Aterrizado";
                    _arrived = "Llegado";
                    _diverted = "Desviado";
                    _cancelled = "Cancelado";
                    noFlightsText = "Por favor, pulse en el botón de abajo para buscar un nuevo vuelo.";
                    break;
                case "fr":
                    _scheduled = "Prévu";
                    _delayed = "Différé";
                    _taxiing = "Parti";
                    _enRoute = "En route";
                    _landed = "A atterri";
                    _arrived = "Arrivée";
                    _diverted = "Redirigé";
                    _cancelled = "Annulé";
                    noFlightsText = "Veuillez appuyer sur le bouton ci-dessous pour rechercher un nouveau vol.";
                    break;
                case "it":
                    _scheduled = "In programma";
                    _delayed = "Ritardato";
                    _taxiing = "Partì";
                    _enRoute = "In viaggio";
                    _landed = "Atterrato";
                    _arrived = "Arrivato";
                    _diverted = "Deviato";
                    _cancelled = "Annullato";
                    noFlightsText = "Si prega di premere il pulsante qui sotto per cercare un nuovo volo.";
                    break;
                case "ja":
                    _scheduled = "予定の";
                    _delayed = "遅れた";
                    _taxiing = "ディパーテッド";
                    _enRoute = "エンルート";
                    _landed = "着陸した";
                    _arrived = "到着した";
                    _diverted = "逃げた";
                    _cancelled = "キャンセルされた";
                    noFlightsText = "新しいフライトを検索するには、下のボタンをタップしてください。";
                    break;
                case "ko":
                    _scheduled = "예정";
                    _delayed = "지연된";
                    _taxiing = "출발 함";
                    _enRoute = "도중에";
                    _landed = "상륙 한";
                    _arrived = "도착 함";
                    _diverted = "리디렉션 됨";
                    _cancelled = "취소 된";
                    noFlightsText = "새 항공편을 검색하려면 아래 버튼을 탭하십시오.";
                    break;
                case "nl":
                    _scheduled = "Geplande";
                    _delayed = "Vertraagd";
                    _taxiing = "Vertrokken";
                    _enRoute = "Onderweg";
                    _landed = "Geland";
                    _arrived = "Aangekomen";
                    _diverted = "Omgeleid";
                    _cancelled = "Geannuleerd";
                    noFlightsText = "Tikt u op de onderstaande knop om te zoeken naar een nieuwe vlucht.";
                    break;
                case "pt":
                    _scheduled = "Agendado";
                    _delayed = "Atrasado";
                    _taxiing = "Partiu";
                    _enRoute = "En route";
                    _landed = "Desembarcou";
                    _arrived = "Chegou";
                    _diverted = "Desviados";
                    _cancelled = "Cancelado";
                    noFlightsText = "Por favor, toque no botão abaixo para procurar um novo voo.";
                    break;
                case "zh":
                    _scheduled = "计划的";
                    _delayed = "延迟";
                    _taxiing = "死者";
                    _enRoute = "在路上";
                    _landed = "登陆";
                    _arrived = "到了";
                    _diverted = "改道";
                    _cancelled = "取消";
                    noFlightsText = "请点按下面的按钮搜索新航班。";
                    break;
            }

            // The empty-state text lives only in the view model; the status words stay in fields
            // until UpdateView uses them.
            ViewModel.NoFlightsText = noFlightsText;
        }

        public void SetFlight(Flight flight)
        {
            // Managed thread id 1 is treated as the UI thread; from any other thread the update is
            // queued with Device.BeginInvokeOnMainThread and runs later.
            if (Thread.CurrentThread.ManagedThreadId == 1)
            {
                _SetFlight(flight);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => { _SetFlight(flight); });
            }
        }

        private void _SetFlight(Flight flight)
        {
            // Leaving the old flight's delegates first means its later status or track updates no
            // longer redraw this view.
            if (_flight != null)
            {
                _flight.RemoveDelegate(this);
            }
            _flight = flight;
            if (_flight != null)
            {
                _flight.SetDelegate(this);
            }

            // The origin and destination subviews receive the same flight, null included, so they
            // clear or refresh together with this card.
            Origin.SetFlight(_flight, true);
            Destination.SetFlight(_flight, false);


            this.ImageIsExpands = true;

            // With a null flight UpdateView returns at once, so the airline, date and status texts
            // of the previous flight stay in the view model.
            UpdateView();
        }

        /// <summary>
        /// Async void: it returns at the first await on the logo, and the rest runs afterwards, so
        /// several calls can overlap and the airline check after the await decides which one
        /// writes.
        /// </summary>
        private async void UpdateView()
        {
			if (_flight == null)
			{
				return;
			}

            Airline airline = _flight.Airline;
            if (airline != null)
            {
                // Passes the airline object itself to the logo manager, and the comparison below
                // is by reference against the current flight's airline.
                ImageSource logo = await MFapiAirlineLogoMan.SharedInstance.GetImageSourceForAirlineAsync(airline, null);
                // A flight of another airline set meanwhile is shown by its own update.
                if (airline != _flight?.Airline)
                {
                    return;
                }
                ViewModel.AirlineLogo = logo;
                ViewModel.TopLeftText = airline.Name;
                ViewModel.TopRightText = $"({airline.Code} {_flight.FlightNumber})";
            }
            else
            {
                // A flight with no airline shows no airline of the flight shown before.
                ViewModel.AirlineLogo = null;
                ViewModel.TopLeftText = null;
                ViewModel.TopRightText = null;
            }

            // We are not defaulting to the device time zone, because the application will likely be presented to
            // the user in a location different to the depaarture location, therefore appearing to be innaccurate.
            DateConverter.IsDeviceTimeZone = false;

            // The app-wide zone wins when one is set; otherwise the origin airport's zone is used.
            DateTimeZone timeZone = AppTimeZoneManager.SharedInstance.CurrentTimeZone;
            if (AppTimeZoneManager.SharedInstance.CurrentTimeZone == null)
            {
                timeZone = _flight.Origin.TimeZone;
            }

            TimeZone = timeZone;
            // Setting the zone before Date means the label converts the new departure time with
            // the right zone.
            SetTimeZoneBindings();
            ViewModel.Date = _flight.DepartureDateUTC;
         
			// An enum value not listed here leaves BottomRightText with whatever the previous
			// flight or update put there.
			switch (_flight.LatestStatus)
			{
				case FlightStatus.Scheduled:
					ViewModel.BottomRightText = _scheduled;
					break;
				case FlightStatus.Unknown:
					ViewModel.BottomRightText = "";
					break;
				case FlightStatus.Active:
					// An active flight whose runway departure is still only estimated is shown as
					// taxiing; any other departure type shows as en route.
					if (_flight.LatestRunDepDateType == DepRunType.EstimatedRunDep)
					{
						ViewModel.BottomRightText = _taxiing;
					}
					else
					{
						ViewModel.BottomRightText = _enRoute;
					}
					break;
				// Redirected and Diverted both show the same diverted word.
				case FlightStatus.Redirected:
					ViewModel.BottomRightText = _diverted;
					break;
				case FlightStatus.Landed:
					// A landed flight counts as arrived only once an actual gate arrival is
					// recorded; otherwise it shows as landed.
					if (_flight.LatestGateArrDateType == ArrGateType.ActualGateArr)
					{
						ViewModel.BottomRightText = _arrived;
					}
					else
					{
						ViewModel.BottomRightText = _landed;
					}
					break;
				case FlightStatus.Diverted:
                    ViewModel.BottomRightText = _diverted;
                    break;
				// NotOperational shares the cancelled word.
				case FlightStatus.NotOperational:
                case FlightStatus.Cancelled:
                    ViewModel.BottomRightText = _cancelled;
                    break;
			}
         
			// The button frame is shown only if someone had subscribed to
			// FlightStatusExpandButtonTapped when this update ran; subscribing later takes effect
			// at the next update.
			if (FlightStatusExpandButtonTapped != null)
			{
                ExpandsFrame.IsVisible = true;
			}
			else
			{
                ExpandsFrame.IsVisible = false;
			}
         
			MainGrid.ForceLayout();
        }

        /// <summary>
        /// A time-zone change only rebinds the date; clearing the zone goes back to the origin
        /// airport's zone. Status text and logo stay as they are until the next flight update.
        /// </summary>
        public void AppTimeZoneDidChange(DateTimeZone timeZone)
        {
            TimeZone = timeZone ?? _flight?.Origin.TimeZone;
            SetTimeZoneBindings();
        }

        public void AppTimeFormatDidChange(bool Is24HourClock)
        {
            // The flag is stored and the binding reapplied, the same route as a time-zone change.
            Using24HourClock = Is24HourClock;
            SetTimeZoneBindings();
        }

        private void SetTimeZoneBindings()
        {
            // The converter instance is shared, so setting its zone and then calling SetBinding
            // again makes DateLabel reread Date through the converter with the new zone.
            DateConverter.ConversionTimeZone = TimeZone;
            DateLabel.SetBinding(Label.TextProperty, "Date", converter: DateConverter, stringFormat: "{0:ddd dd MMM yyyy}");
        }

        private async void OnExpandButtonTapped(object sender, EventArgs args)
        {
			// Fades to a quarter opacity over 125 ms, swaps the image while dimmed, then fades
			// back over 125 ms, so listeners are told only after the animation ends.
			await ExpandButton.FadeTo(0.25, 125, null);

            ImageIsExpands = !ImageIsExpands;

            await ExpandButton.FadeTo(1, 125, null);

			// Passes the current Flight, which may be null, and sends nothing when no handler is
			// attached.
			FlightStatusExpandButtonTapped?.Invoke(this, Flight);
        }

        public void FlightUpdatedStatus(Flight flight)
        {
            // The flight argument is not read; the redraw always uses the flight currently held in
            // _flight.
            UpdateView();
        }

        public void FlightUpdatedTrack(Flight flight)
        {
            // Track updates redraw the whole card just as status updates do.
            UpdateView();
        }
    }
}
