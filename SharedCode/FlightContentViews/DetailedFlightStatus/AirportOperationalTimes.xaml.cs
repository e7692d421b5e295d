/*
 * Shows a flight's gate and runway times (scheduled, estimated and actual) for either its
 * departure or its arrival. SetFlight stores the flight, subscribes this view to the flight's
 * updates and calls UpdateView. UpdateView picks the time zone, fills the captions from the
 * strings SetLanguage chose once in the constructor, and writes each operational time into the
 * view model through Epoch.DateTimeWithEpoch; rows with no value are hidden. The six time labels
 * are bound to the view model through one shared converter, and SetTimeZoneBindings rebuilds those
 * bindings whenever the zone or the 12/24-hour setting changes. Skin callbacks set colours and
 * base font sizes, and size changes shrink the fonts to fit the two column widths.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using NodaTime;
using SharedCode.UsingResxLocalization;
using SharedCode.Model.FlightClasses;
using SharedCode.Utilities;
using SharedCode.ViewModels.IValueConverters;
using SharedCode.Views.AppSkin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SharedCode.Model.Mfapi;

namespace SharedCode.FlightContentViews.DetailedFlightStatus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AirportOperationalTimes : ContentView, IAppSkinMan, IAppTimeZoneManager, IAppDateTimeFormatManager,
        IFlightUpdateDelegate
    {
        /// <summary>
        /// Last non-null skin received. CheckTimeFonts reads its InfoDetailTextFontSize as the
        /// upper limit for the time fonts.
        /// </summary>
        private IAppSkin _appSkin;
        /// <summary>
        /// Two-letter language code of AppResources.Culture, read once by SetLanguage to pick the
        /// caption strings.
        /// </summary>
        private string _languageCode;

        /// <summary>
        /// Flight currently shown. This view is registered as that flight's delegate, so its
        /// updates call back into FlightUpdatedStatus and FlightUpdatedTrack.
        /// </summary>
        private Flight _flight;
        /// <summary>
        /// True shows the departure side (origin zone, departure times); false shows the arrival
        /// side (destination zone, arrival times).
        /// </summary>
        private bool _isDepartures;

        //Multingual Strings
        private string _gateDeparture;
        private string _gateArrival;
        private string _runwayDeparture;
        private string _runwayArrival;
        private string _scheduled;
        private string _estimated;
        private string _actual;
        private string _flightPlan;

        /// <summary>
        /// One converter instance shared by all six time bindings, so setting its
        /// ConversionTimeZone once changes the zone for every label.
        /// </summary>
        UtcToZonedDateTimeConverter DateConverter = new UtcToZonedDateTimeConverter();
        /// <summary>
        /// Holds the six DateTime values the time labels bind to by property name; UpdateView
        /// writes them and never clears them.
        /// </summary>
        AirportOperationalTimesViewVM ViewModel = new AirportOperationalTimesViewVM();

        /// <summary>
        /// Zone handed to DateConverter by SetTimeZoneBindings. It is set by UpdateView (with
        /// airport fallback) and by AppTimeZoneDidChange (as given).
        /// </summary>
        private DateTimeZone TimeZone { get; set; }
        /// <summary>
        /// Defaults to false, so times show in 12-hour format until AppTimeFormatDidChange reports
        /// otherwise.
        /// </summary>
        private bool Using24HourClock { get; set; }

        #region Constructors

        public AirportOperationalTimes()
        {
            // The named labels and columns must exist before anything below touches them.
            InitializeComponent();
            // The bindings created in SetTimeZoneBindings use paths such as "GateScheduledTime",
            // which resolve against this view model.
            BindingContext = ViewModel;
            // Caption strings must be filled before CheckTitleFonts or UpdateView read them.
            SetLanguage();
            //need to register for app skin callbacks do this last to avoid setting the font sizes while in initializer
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
            // Registering reports the current clock format at once, and every change after it.
            AppDateTimeFormatManager.SharedInstance.RegisterForDateTimeFormatChangeNotifications(this);
        }
		#endregion
		// This uses c# destructor syntax
		~AirportOperationalTimes()
		{
			// Unsubscribes from both shared managers when the garbage collector finalizes this
			// view.
			AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
			AppDateTimeFormatManager.SharedInstance.RemoveFromDateTimeFormatChangeNotifications(this);
		}

		#region IAppSkinManager implementation

		/// <summary>
		/// Called by the AppSkin Manager whenever the skin is changed (not during initialization).
		/// </summary>
		/// <param name="appSkin">App skin.</param>
		public void AppSkinDidChange(IAppSkin appSkin)
        {
			// A null skin is ignored, and the previous skin, colours and sizes stay in place.
			if (appSkin != null)
			{
				_appSkin = appSkin;

				// set the foregound colors and fonts
				GateTitle.TextColor = _appSkin.PrimaryForegroundColour;
				// Captions and time values share the detail colour; only the two section titles
				// use the primary foreground colour.
				GateScheduled.TextColor = _appSkin.InformationAreaDetailTextColour;
				GateEstimated.TextColor = _appSkin.InformationAreaDetailTextColour;
				GateActual.TextColor = _appSkin.InformationAreaDetailTextColour;
				GateScheduledTime.TextColor = _appSkin.InformationAreaDetailTextColour;
				GateEstimatedTime.TextColor = _appSkin.InformationAreaDetailTextColour;
				GateActualTime.TextColor = _appSkin.InformationAreaDetailTextColour;

				RunwayTitle.TextColor = _appSkin.PrimaryForegroundColour;
				RunwayScheduled.TextColor = _appSkin.InformationAreaDetailTextColour;
				RunwayEstimated.TextColor = _appSkin.InformationAreaDetailTextColour;
				RunwayActual.TextColor = _appSkin.InformationAreaDetailTextColour;
				RunwayScheduledTime.TextColor = _appSkin.InformationAreaDetailTextColour;
				RunwayEstimatedTime.TextColor = _appSkin.InformationAreaDetailTextColour;
				RunwayActualTime.TextColor = _appSkin.InformationAreaDetailTextColour;

				// Every label is reset to the skin size here, so fonts shrunk by OnSizeChanged
				// return to full size until the next size change.
				GateTitle.FontSize = _appSkin.InfoDetailTextFontSize;
				GateScheduled.FontSize = _appSkin.InfoDetailTextFontSize;
				GateEstimated.FontSize = _appSkin.InfoDetailTextFontSize;
				GateActual.FontSize = _appSkin.InfoDetailTextFontSize;
				GateScheduledTime.FontSize = _appSkin.InfoDetailTextFontSize;
				GateEstimatedTime.FontSize = _appSkin.InfoDetailTextFontSize;
				GateActualTime.FontSize = _appSkin.InfoDetailTextFontSize;

				RunwayTitle.FontSize = _appSkin.InfoDetailTextFontSize;
				RunwayScheduled.FontSize = _appSkin.InfoDetailTextFontSize;
				RunwayEstimated.FontSize = _appSkin.InfoDetailTextFontSize;
				RunwayActual.FontSize = _appSkin.InfoDetailTextFontSize;
				RunwayScheduledTime.FontSize = _appSkin.InfoDetailTextFontSize;
				RunwayEstimatedTime.FontSize = _appSkin.InfoDetailTextFontSize;
				RunwayActualTime.FontSize = _appSkin.InfoDetailTextFontSize;

                // Titles and captions are bold and the time values regular, so a caption stands
                // out from the value beside it.
                GateTitle.FontAttributes = FontAttributes.Bold;
                GateScheduled.FontAttributes = FontAttributes.Bold;
                GateEstimated.FontAttributes = FontAttributes.Bold;
                GateActual.FontAttributes = FontAttributes.Bold;
                GateScheduledTime.FontAttributes = FontAttributes.None;
                GateEstimatedTime.FontAttributes = FontAttributes.None;
                GateActualTime.FontAttributes = FontAttributes.None;

                RunwayTitle.FontAttributes = FontAttributes.Bold;
                RunwayScheduled.FontAttributes = FontAttributes.Bold;
                RunwayEstimated.FontAttributes = FontAttributes.Bold;
                RunwayActual.FontAttributes = FontAttributes.Bold;
                RunwayScheduledTime.FontAttributes = FontAttributes.None;
                RunwayEstimatedTime.FontAttributes = FontAttributes.None;
                RunwayActualTime.FontAttributes = FontAttributes.None;
		    }
        }

        #endregion

        /// <summary>
        /// Fills the eight caption fields from a fixed table keyed by the app culture's language.
        /// It runs once, in the constructor, so a later culture change does not alter the captions
        /// of an existing view.
        /// </summary>
        private void SetLanguage()
        {
            System.Globalization.CultureInfo ci = AppResources.Culture;
            // TwoLetterISOLanguageName drops any region, so a culture such as "fr-CA" gives "fr"
            // and "pt-BR" gives "pt".
            _languageCode = ci.TwoLetterISOLanguageName;

            switch (_languageCode)
            {
                //Displays the airport terms in the language of the app's culture.
                case "en":
                    // The English set is repeated in the default branch, so any language not
                    // listed here also shows English.
                    _gateDeparture = "Gate departure";
                    _gateArrival = "Gate arrival";
                    _runwayDeparture = "Runway departure";
                    _runwayArrival = "Runway arrival";
                    _scheduled = "Scheduled";
                    _estimated = "Estimated";
                    _actual = "Actual";
                    _flightPlan = "Flight plan";
                    break;
                case "de":
                    _gateDeparture = "Tor Abfahrt";
                    _gateArrival = "Tor Ankunft";
                    _runwayDeparture = "Landebahn Abfahrt";
                    _runwayArrival = "Landebahn Ankunft";
                    _scheduled = "Geplant";
                    _estimated = "Geschätzte";
                    _actual = "Tatsächlich";
                    _flightPlan = "Flugplan";
                    break;
                case "es":
                    _gateDeparture = "Salida de la portón";
                    _gateArrival = "Llegada portón";
                    _runwayDeparture = "Salida pista";
                    _runwayArrival = "Llegada a la pista";
                    _scheduled = "Planificado";
                    _estimated = "Estimado";
                    _actual = "Real";
                    _flightPlan = "Plan de vuelo";
                    break;
                case "fr":
                    _gateDeparture = "Départ porte";
                    _gateArrival = "Arrivée porte";
                    _runwayDeparture = "Départ piste";
                    _runwayArrival = "Arrivée piste";
                    _scheduled = "Prévu";
                    _estimated = "Estimation";
                    _actual = "Réel";
                    _flightPlan = "Plan de vol";
                    break;
                case "it":
                    _gateDeparture = "Partenza porta";
                    _gateArrival = "Arrivo porta";
                    _runwayDeparture = "Partenza pista";
                    _runwayArrival = "Arrivo della pista";
                    _scheduled = "Programmato";
                    _estimated = "Stima";
                    _actual = "Effettivo";
                    _flightPlan = "Piano di volo";
                    break;
                case "ja":
                    _gateDeparture = "ゲートの出発";
                    _gateArrival = "ゲート到着";
                    _runwayDeparture = "滑走路出発";
                    _runwayArrival = "滑走路到着";
                    _scheduled = "予定の";
                    _estimated = "推定";
                    _actual = "実際の";
                    _flightPlan = "飛行計画";
                    break;
                case "ko":
                    _gateDeparture = "게이트 출발";
                    _gateArrival = "게이트 도착";
                    _runwayDeparture = "활주로 출발";
                    _runwayArrival = "활주로 도착";
                    _scheduled = "계획";
                    _estimated = "예상";
                    _actual = "실제";
                    _flightPlan = "비행 계획";
                    break;
                case "nl":
                    _gateDeparture = "Poort vertrek";
                    _gateArrival = "Poort aankomst";
                    _runwayDeparture = "Landingsbaan vertrek";
                    _runwayArrival = "Landingsbaan aankomst";
                    _scheduled = "Geplande";
                    _estimated = "Geschatte";
                    _actual = "Daadwerkelijk";
                    _flightPlan = "Vluchtplan";
                    break;
                case "pt":
                    _gateDeparture = "Partida portão";
                    _gateArrival = "Chegada portão";
                    _runwayDeparture = "Partida pista";
                    _runwayArrival = "Chegada pista";
                    _scheduled = "Agendado";
                    _estimated = "Estimado";
                    _actual = "Real";
                    _flightPlan = "Plano de vôo";
                    break;
                case "zh":
                    _gateDeparture = "门出发";
                    _gateArrival = "门到达";
                    _runwayDeparture = "机场跑道出发";
                    _runwayArrival = "机场跑道到达";
                    _scheduled = "计划";
                    _estimated = "预估";
                    _actual = "实际";
                    _flightPlan = "飞行计划";
                    break;
                // Reached for every code not listed above.
                default:
                    _gateDeparture = "Gate departure";
                    _gateArrival = "Gate arrival";
                    _runwayDeparture = "Runway departure";
                    _runwayArrival = "Runway arrival";
                    _scheduled = "Scheduled";
                    _estimated = "Estimated";
                    _actual = "Actual";
                    _flightPlan = "Flight plan";
                    break;
            }
        }

        /// <summary>
        /// Entry point for callers on any thread. The flight and the view are only changed on the
        /// thread the code treats as main.
        /// </summary>
        public void SetFlight(Flight flight, bool isDepartures)
        {
            // Managed thread id 1 is taken to be the UI thread, so the work runs at once there.
            if (Thread.CurrentThread.ManagedThreadId == 1)
            {
                _SetFlight(flight, isDepartures);
            }
            else
            {
                // Other threads queue the work on the UI thread, so the view updates after this
                // method returns rather than during the call.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _SetFlight(flight, isDepartures);
                });
            }
        }

        /// <summary>
        /// Swaps the observed flight and redraws. It must run on the UI thread because it ends in
        /// UpdateView, which sets label properties.
        /// </summary>
        private void _SetFlight(Flight flight, bool isDepartures)
        {
            // The old flight is detached first, so its later updates no longer redraw this view
            // with the new flight's data.
            if (_flight != null)
            {
                _flight.RemoveDelegate(this);
            }
            // A null flight is allowed: it detaches the old flight, and UpdateView then returns
            // without changing any label.
            _flight = flight;
            if (_flight != null)
            {
                _flight.SetDelegate(this);
            }
            // This is stored before UpdateView, which reads it to choose the zone, the captions
            // and the times.
            _isDepartures = isDepartures;

            // Also applies the current zone and clock format through SetTimeZoneBindings before
            // the values are written.
            UpdateView();
        }

        /// <summary>
        /// Rebuilds the whole view from _flight. It runs on every flight update, so it re-derives
        /// the zone, re-creates the bindings and resets visibility each time.
        /// </summary>
        private void UpdateView()
        {
            // With no flight the labels keep whatever the last flight put in them.
            if (_flight == null) return;

            DateConverter.IsDeviceTimeZone = false;
            // The app-wide zone takes priority. Only when it is null does the view fall back to
            // the airport's own zone: the origin for departures and the destination for arrivals.
            DateTimeZone DTZ = AppTimeZoneManager.SharedInstance.CurrentTimeZone;
            if (AppTimeZoneManager.SharedInstance.CurrentTimeZone == null)
            {
                if (_isDepartures)
                    DTZ = _flight.Origin.TimeZone;
                else
                    DTZ = _flight.Destination.TimeZone;
            }
            TimeZone = DTZ;
            // Bindings are rebuilt before the view model values change, so the new values are
            // formatted in the new zone.
            SetTimeZoneBindings();
			// The departure and arrival branches match line for line and differ only in caption
			// strings and in which operational time fields they read.
			if (_isDepartures)
			{
			    GateTitle.Text = _gateDeparture;
			    GateScheduled.Text = _scheduled;
			    GateEstimated.Text = _estimated;
			    GateActual.Text = _actual;

			    RunwayTitle.Text = _runwayDeparture;
			    RunwayScheduled.Text = _flightPlan;
			    RunwayEstimated.Text = _estimated;
			    RunwayActual.Text = _actual;


			    // Runway captions are made visible again on every pass, so a runway section hidden
			    // for an earlier flight can reappear. The checks below hide them again where
			    // needed.
			    RunwayTitle.IsVisible = true;
			    RunwayScheduled.IsVisible = true;
			    RunwayEstimated.IsVisible = true;
			    RunwayActual.IsVisible = true;

			    // With no operational times, the captions are updated but the time values and
			    // their visibility stay as the previous update left them.
			    if (_flight.FlightData != null && _flight.FlightData.operationalTimes != null)
			    {
			        MFOperationalTimes times = _flight.FlightData.operationalTimes;

			        // The scheduled gate time is read without a null check and is always shown,
			        // unlike the nullable estimated and actual times below.
			        ViewModel.GateScheduledTime = Epoch.DateTimeWithEpoch(times.scheduledGateDeparture);

			        // A missing time hides both its caption and its value. The view model keeps
			        // the old value, but nothing displays it.
			        if (times.estimatedGateDeparture != null)
			        {
			            ViewModel.GateEstimatedTime = Epoch.DateTimeWithEpoch(times.estimatedGateDeparture.Value);
			            GateEstimatedTime.IsVisible = true;
			            GateEstimated.IsVisible = true;
			        }
			        else
			        {
			            GateEstimatedTime.IsVisible = false;
			            GateEstimated.IsVisible = false;
			        }

			        if (times.actualGateDeparture != null)
			        {
			            ViewModel.GateActualTime = Epoch.DateTimeWithEpoch(times.actualGateDeparture.Value);
			            GateActualTime.IsVisible = true;
			            GateActual.IsVisible = true;
			        }
			        else
			        {
			            GateActualTime.IsVisible = false;
			            GateActual.IsVisible = false;
			        }


			        // The runway section stays visible if at least one of its three times exists.
			        // For example, with only an estimated runway time, the estimated row shows,
			        // and the planned and actual rows are hidden individually.
			        bool hideRunway = true;
			        // The "scheduled" runway row is labelled with the flight-plan caption and
			        // shows the flight plan's planned time.
			        if (times.flightPlanPlannedDeparture != null)
			        {
			            ViewModel.RunwayScheduledTime = Epoch.DateTimeWithEpoch(times.flightPlanPlannedDeparture.Value);
			            RunwayScheduledTime.IsVisible = true;
			            hideRunway = false;
			        }
			        else
			        {
			            RunwayScheduledTime.IsVisible = false;
			            RunwayScheduled.IsVisible = false;
			        }

			        if (times.estimatedRunwayDeparture != null)
			        {
			            ViewModel.RunwayEstimatedTime = Epoch.DateTimeWithEpoch(times.estimatedRunwayDeparture.Value);
			            RunwayEstimatedTime.IsVisible = true;
			            hideRunway = false;
			        }
			        else
			        {
			            RunwayEstimatedTime.IsVisible = false;
			            RunwayEstimated.IsVisible = false;
			        }

			        if (times.actualRunwayDeparture != null)
			        {
			            ViewModel.RunwayActualTime = Epoch.DateTimeWithEpoch(times.actualRunwayDeparture.Value);
			            RunwayActualTime.IsVisible = true;
			            hideRunway = false;
			        }
			        else
			        {
			            RunwayActualTime.IsVisible = false;
			            RunwayActual.IsVisible = false;
			        }

			        // With no runway time at all, the title and every row are hidden, so no empty
			        // section is left.
			        if (hideRunway)
			        {
			            RunwayTitle.IsVisible = false;
			            RunwayScheduled.IsVisible = false;
			            RunwayEstimated.IsVisible = false;
			            RunwayActual.IsVisible = false;
			            RunwayScheduledTime.IsVisible = false;
			            RunwayEstimatedTime.IsVisible = false;
			            RunwayActualTime.IsVisible = false;
			        }
			    }
			}
			else
			{
				// Arrival view: same layout and rules as the departure branch, using the arrival
				// captions.
				GateTitle.Text = _gateArrival;
				GateScheduled.Text = _scheduled;
				GateEstimated.Text = _estimated;
				GateActual.Text = _actual;

				RunwayTitle.Text = _runwayArrival;
				RunwayScheduled.Text = _flightPlan;
				RunwayEstimated.Text = _estimated;
				RunwayActual.Text = _actual;

                RunwayTitle.IsVisible = true;
				RunwayScheduled.IsVisible = true;
				RunwayEstimated.IsVisible = true;
				RunwayActual.IsVisible = true;

                // As with departures, missing operational times leave the values and their
                // visibility from the previous update.
                if (_flight.FlightData != null && _flight.FlightData.operationalTimes != null)
				{
					MFOperationalTimes times = _flight.FlightData.operationalTimes;

					// The scheduled gate arrival is likewise read without a null check and always
					// shown.
					ViewModel.GateScheduledTime = Epoch.DateTimeWithEpoch(times.scheduledGateArrival);

					if (times.estimatedGateArrival != null)
					{
						ViewModel.GateEstimatedTime = Epoch.DateTimeWithEpoch(times.estimatedGateArrival.Value);
						GateEstimatedTime.IsVisible = true;
						GateEstimated.IsVisible = true;
					}
					else
					{
						GateEstimatedTime.IsVisible = false;
						GateEstimated.IsVisible = false;
					}

					if (times.actualGateArrival != null)
					{
						ViewModel.GateActualTime = Epoch.DateTimeWithEpoch(times.actualGateArrival.Value);
						GateActualTime.IsVisible = true;
						GateActual.IsVisible = true;
					}
					else
					{
						GateActualTime.IsVisible = false;
						GateActual.IsVisible = false;
					}

					// Any single runway arrival time keeps the runway section visible; none at all
					// hides it whole.
					bool hideRunway = true;
					if (times.flightPlanPlannedArrival != null)
					{
						ViewModel.RunwayScheduledTime = Epoch.DateTimeWithEpoch(times.flightPlanPlannedArrival.Value);
						RunwayScheduledTime.IsVisible = true;
						hideRunway = false;
					}
					else
					{
						RunwayScheduledTime.IsVisible = false;
						RunwayScheduled.IsVisible = false;
					}

					if (times.estimatedRunwayArrival != null)
					{
						ViewModel.RunwayEstimatedTime = Epoch.DateTimeWithEpoch(times.estimatedRunwayArrival.Value);
						RunwayEstimatedTime.IsVisible = true;
						hideRunway = false;
					}
					else
					{
						RunwayEstimatedTime.IsVisible = false;
						RunwayEstimated.IsVisible = false;
					}

					if (times.actualRunwayArrival != null)
					{
						ViewModel.RunwayActualTime = Epoch.DateTimeWithEpoch(times.actualRunwayArrival.Value);
						RunwayActualTime.IsVisible = true;
						hideRunway = false;
					}
					else
					{
						RunwayActualTime.IsVisible = false;
						RunwayActual.IsVisible = false;
					}

					// No runway arrival data, so the whole runway block is hidden.
					if (hideRunway)
					{
						RunwayTitle.IsVisible = false;
						RunwayScheduled.IsVisible = false;
						RunwayEstimated.IsVisible = false;
						RunwayActual.IsVisible = false;
						RunwayScheduledTime.IsVisible = false;
						RunwayEstimatedTime.IsVisible = false;
						RunwayActualTime.IsVisible = false;
					}
				}
			}
		}

        /// <summary>
        /// Re-fits both columns whenever the view's size changes. Time values use column 1 and
        /// captions use column 0.
        /// </summary>
        private void OnSizeChanged(Object sender, EventArgs args)
        {
            CheckTimeFonts();
            CheckTitleFonts();
        }

        /// <summary>
        /// Shrinks the six time labels so that the longest displayed time fits column 1, never
        /// growing them past the skin's detail size.
        /// </summary>
        private void CheckTimeFonts()
        {
            {
                // Empty labels are skipped, so only displayed text sets the width. If every time
                // label is empty, maxchars stays 0 and the division gives infinity, which the skin
                // size then caps.
                int maxchars = 0;
                maxchars = (!string.IsNullOrEmpty(GateScheduledTime.Text)) ? Math.Max(GateScheduledTime.Text.Length, maxchars) : maxchars;
                maxchars = (!string.IsNullOrEmpty(GateEstimatedTime.Text)) ? Math.Max(GateEstimatedTime.Text.Length, maxchars) : maxchars;
                maxchars = (!string.IsNullOrEmpty(GateActualTime.Text)) ? Math.Max(GateActualTime.Text.Length, maxchars) : maxchars;
                maxchars = (!string.IsNullOrEmpty(RunwayScheduledTime.Text)) ? Math.Max(RunwayScheduledTime.Text.Length, maxchars) : maxchars;
                maxchars = (!string.IsNullOrEmpty(RunwayEstimatedTime.Text)) ? Math.Max(RunwayEstimatedTime.Text.Length, maxchars) : maxchars;
                maxchars = (!string.IsNullOrEmpty(RunwayActualTime.Text)) ? Math.Max(RunwayActualTime.Text.Length, maxchars) : maxchars;
                double width = Column1.Width;
                // Before layout the column width is not yet positive. The time fonts then keep the
                // skin size from AppSkinDidChange, as the captions do.
                if (width <= 0)
                {
                    return;
                }
                // Assumes each character is about half the font size wide and uses 80% of the
                // column. For example, width 120 and a 15-character value such as "09:30,
                // dd-MM-yy" give floor(96 / 7.5) = 12.
                double newFontSize = Math.Floor((0.8 * width) / (maxchars * 0.5));
                // The skin size is the ceiling, so a wide column never enlarges the text beyond
                // what AppSkinDidChange set.
                newFontSize = Math.Min(newFontSize, _appSkin.InfoDetailTextFontSize);
                GateScheduledTime.FontSize = newFontSize;
                GateEstimatedTime.FontSize = newFontSize;
                GateActualTime.FontSize = newFontSize;
                RunwayScheduledTime.FontSize = newFontSize;
                RunwayEstimatedTime.FontSize = newFontSize;
                RunwayActualTime.FontSize = newFontSize;
            }
        }

        /// <summary>
        /// Sizes the six row captions from the longest single word among all eight caption strings,
        /// departure and arrival alike, so the size does not change when switching sides. The two
        /// section titles count toward the length but are not resized.
        /// </summary>
        private void CheckTitleFonts()
        {
            // In English, the longest words ("departure", "Scheduled", "Estimated") have 9
            // letters.
            int maxchars = MaxWordLength(_gateDeparture);
            maxchars = Math.Max(maxchars, MaxWordLength(_gateArrival));
            maxchars = Math.Max(maxchars, MaxWordLength(_runwayDeparture));
            maxchars = Math.Max(maxchars, MaxWordLength(_runwayArrival));
            maxchars = Math.Max(maxchars, MaxWordLength(_scheduled));
            maxchars = Math.Max(maxchars, MaxWordLength(_estimated));
            maxchars = Math.Max(maxchars, MaxWordLength(_actual));
            maxchars = Math.Max(maxchars, MaxWordLength(_flightPlan));
            // Unlike the time fonts, this size has no skin cap, so a wide column can make the
            // captions larger than the skin size.
            double width = Column0.Width;
            if (width > 0) {
                // Same half-width-per-character rule: width 90 and 9 letters give floor(72 / 4.5)
                // = 16.
                double newFontSize = Math.Floor((0.8 * width) / (maxchars * 0.5));
                GateScheduled.FontSize = newFontSize;
                GateEstimated.FontSize = newFontSize;
                GateActual.FontSize = newFontSize;
                RunwayScheduled.FontSize = newFontSize;
                RunwayEstimated.FontSize = newFontSize;
                RunwayActual.FontSize = newFontSize;
            }
        }

        /// <summary>
        /// Length of the longest space-separated word. For example, "Landingsbaan aankomst" gives
        /// 12. Only single spaces split words.
        /// </summary>
        private int MaxWordLength(string phrase)
        {
            // Consecutive spaces produce empty entries, which count as length 0 and do not change
            // the result.
            String[] words = phrase.Split(' ');
            int maxchars = 0;
            foreach (String word in words)
            {
                maxchars = Math.Max(maxchars, word.Length);
            }
            return maxchars;
        }

        /// <summary>
        /// Applies the app-wide zone at once by re-binding. The zone is taken as given; the airport
        /// fallback applies only when UpdateView next runs.
        /// </summary>
        public void AppTimeZoneDidChange(DateTimeZone timeZone)
        {
            TimeZone = timeZone;
            SetTimeZoneBindings();
        }

        /// <summary>
        /// Stores the clock format and re-binds so the time labels switch between 24-hour and
        /// 12-hour text at once.
        /// </summary>
        public void AppTimeFormatDidChange(bool Is24HourClock)
        {
            Using24HourClock = Is24HourClock;
            SetTimeZoneBindings();
        }

        /// <summary>
        /// Recreates all six Text bindings with the shared converter set to TimeZone. The converter
        /// output is then formatted by the string pattern chosen by Using24HourClock.
        /// </summary>
        private void SetTimeZoneBindings()
        {
            // Set before the bindings are created, so the first conversion after re-binding
            // already uses the new zone.
            DateConverter.ConversionTimeZone = TimeZone;
            if (Using24HourClock)
            {
                // 24-hour pattern: two-digit hour and minutes, then day, month and two-digit year,
                // giving a fixed 15 characters that CheckTimeFonts sizes against.
                GateScheduledTime.SetBinding(Label.TextProperty, "GateScheduledTime", BindingMode.Default, DateConverter, "{0:HH:mm, dd-MM-yy}");
                GateEstimatedTime.SetBinding(Label.TextProperty, "GateEstimatedTime", BindingMode.Default, DateConverter, "{0:HH:mm, dd-MM-yy}");
                GateActualTime.SetBinding(Label.TextProperty, "GateActualTime", BindingMode.Default, DateConverter, "{0:HH:mm, dd-MM-yy}");
                RunwayScheduledTime.SetBinding(Label.TextProperty, "RunwayScheduledTime", BindingMode.Default, DateConverter, "{0:HH:mm, dd-MM-yy}");
                RunwayEstimatedTime.SetBinding(Label.TextProperty, "RunwayEstimatedTime", BindingMode.Default, DateConverter, "{0:HH:mm, dd-MM-yy}");
                RunwayActualTime.SetBinding(Label.TextProperty, "RunwayActualTime", BindingMode.Default, DateConverter, "{0:HH:mm, dd-MM-yy}");
            }
            else
            {
                // 12-hour pattern: hour without a leading zero plus an AM/PM designator, so the
                // text is longer than the 24-hour form, for example "9:30 AM" versus "09:30".
                GateScheduledTime.SetBinding(Label.TextProperty, "GateScheduledTime", BindingMode.Default, DateConverter, "{0:h:mm tt, dd-MM-yy}");
                GateEstimatedTime.SetBinding(Label.TextProperty, "GateEstimatedTime", BindingMode.Default, DateConverter, "{0:h:mm tt, dd-MM-yy}");
                GateActualTime.SetBinding(Label.TextProperty, "GateActualTime", BindingMode.Default, DateConverter, "{0:h:mm tt, dd-MM-yy}");
                RunwayScheduledTime.SetBinding(Label.TextProperty, "RunwayScheduledTime", BindingMode.Default, DateConverter, "{0:h:mm tt, dd-MM-yy}");
                RunwayEstimatedTime.SetBinding(Label.TextProperty, "RunwayEstimatedTime", BindingMode.Default, DateConverter, "{0:h:mm tt, dd-MM-yy}");
                RunwayActualTime.SetBinding(Label.TextProperty, "RunwayActualTime", BindingMode.Default, DateConverter, "{0:h:mm tt, dd-MM-yy}");

            }
        }

        // MARK: - IFlightUpdateDelegate implementation

        public void FlightUpdatedStatus(Flight flight)
        {
            // Status updates redraw everything, including the zone choice and the bindings.
            UpdateView();
        }

        /// <summary>
        /// Track updates take the same full redraw path as status updates.
        /// </summary>
        public void FlightUpdatedTrack(Flight flight)
        {
            UpdateView(); // called when the track data has been updated so we need to refresh
        }
    }
}
