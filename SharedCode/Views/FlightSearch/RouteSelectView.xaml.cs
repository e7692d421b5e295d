/*
 * Provides the route step of the flight search: the user picks an origin airport, a destination
 * airport and an optional airline, and IsValid reports whether the route can be used. The
 * constructor loads the XAML controls, fills their texts for the current language and registers
 * with the shared skin manager, which at once calls AppSkinDidChange with the current skin so
 * colours and fonts apply from the start. The airport change handlers store the new choice, flag
 * an airport picked for both ends and tell MainFlightSearchView that this view changed. The
 * airline handler only stores its choice.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SharedCode.Model.SQLite;
using SharedCode.Views.AppSkin;
using SharedCode.FlightContentViews;



namespace SharedCode.Views.FlightSearch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RouteSelectView : ContentView, IAppSkinMan
    {
        /// <summary>
        /// The skin most recently applied by AppSkinDidChange; it is replaced only by a non-null
        /// skin.
        /// </summary>
        private IAppSkin _appSkin;
        /// <summary>
        /// Two-letter language code chosen by SetLanguage, for example "de" for a German culture.
        /// </summary>
        private string _languageCode;

        /// <summary>
        /// Containing search view told of airport changes; while it is null, changes are kept here
        /// but not reported.
        /// </summary>
        public FlightSeachView MainFlightSearchView { get; set; }
        public Airport Origin { get; set; }
        public Airport Destination { get; set; }
        /// <summary>
        /// Optional filter; it has no part in IsValid.
        /// </summary>
        public Airline Airline { get; set; }

        /// <summary>
        /// A route is usable only with both airports set and distinct, for example Origin and
        /// Destination holding the same airport gives false, as does a null Destination.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Airports are compared with the == and != operators, so equality follows whatever
                // those operators mean for Airport.
                if (Origin != null
                && Destination != null
                && Origin != Destination)
                {
                    return true;
                }

                return false;
            }
        }

		public RouteSelectView()
        {
            // InitializeComponent must run first because SetLanguage and the skin callback both
            // write to the named spans and labels it creates.
            InitializeComponent();
            SetLanguage();

            // The manager keeps only a weak reference, so this registration does not keep the view
            // alive; the call also applies the current skin straight away.
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
        }

        /// <summary>
        /// Runs at finalization to drop this view from the skin manager's set; the manager also
        /// discards references whose targets are gone whenever it checks a registration.
        /// </summary>
        ~RouteSelectView()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }

        #region Protocol Methods
        /// <summary>
        /// Customizes the view to a given skin.
        /// </summary>
        /// <param name="appSkin">App skin.</param>
        public void AppSkinDidChange(IAppSkin appSkin)
        {
            // A null skin leaves the current look unchanged.
            if (appSkin != null)
            {
                _appSkin = appSkin;

                numberBulletSpan.ForegroundColor = appSkin.PrimaryForegroundColour;
                numberBulletSpan.FontSize = appSkin.GeneralTextFontSize;

                routeTextSpan.ForegroundColor = appSkin.GeneralTextColour;
                routeTextSpan.FontSize = appSkin.GeneralTextFontSize;

                departureTitle.TextColor = appSkin.GeneralTextColour;
                departureTitle.FontSize = appSkin.GeneralTextFontSize;
                // The three field titles are bold in every skin; only their colour and size come
                // from the skin.
                departureTitle.FontAttributes = FontAttributes.Bold;

                destinationTitle.TextColor = appSkin.GeneralTextColour;
                destinationTitle.FontSize = appSkin.GeneralTextFontSize;
                destinationTitle.FontAttributes = FontAttributes.Bold;

                airlineTitle.TextColor = appSkin.GeneralTextColour;
                airlineTitle.FontSize = appSkin.GeneralTextFontSize;
                airlineTitle.FontAttributes = FontAttributes.Bold;
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Sets the language of the displayed texts from the current culture.
        /// </summary>
        private void SetLanguage()
        {
            // Only the language part of the resource culture is used, so "fr-CA" and "fr-FR" both
            // give French texts.
            var ci = UsingResxLocalization.AppResources.Culture;
            _languageCode = ci.TwoLetterISOLanguageName;

            string numberBullet = null;
            string routeText = null;
            string departureText = null;
            string destinationText = null;
            string airlineText = null;

            // Each case sets all five texts; any code not listed, such as "sv", falls to the
            // English default.
            switch (_languageCode)
            {         
                case "de":
                    // The bullet marks this as the second step of the search, with trailing spaces
                    // to separate it from the route text.
                    numberBullet = "2.   ";
                    routeText = "Bitte wählen Sie die Abflug- und Ankunftsflughäfen.";  
                    departureText = "Abflughafen:";
                    destinationText = "Ankunftsflughafen:";
                    airlineText = "Optionale Fluggesellschaft(um Ergebnisse zu filtern).";
                    break;

                case "es":
                    numberBullet = "2.   ";
                    routeText = "Por favor, seleccione los aeropuertos de salida y llegada.";
                    departureText = "Aeropuerto de salida:";
                    destinationText = "Aeropuerto de llegada:";
                    airlineText = "Línea aérea opcional (para filtrar los resultados).";
                    break;

                case "fr":
                    numberBullet = "2.   ";
                    routeText = "S'il vous plaît sélectionner les aéroports de départ et d'arrivée.";
                    departureText = "Aéroport de départ:";
                    destinationText = "Aéroport d'arrivée:";
                    airlineText = "Compagnie aérienne optionnelle (pour filtrer les résultats).";
                    break;

                case "it":
                    numberBullet = "2.   ";
                    routeText = "Si prega di selezionare gli aeroporti di partenza e di arrivo.";
                    departureText = "Aeroporto di partenza:";
                    destinationText = "Aeroporto di arrivo:";
                    airlineText = "Compagnia aerea opzionale (per filtrare i risultati).";
                    break;

                case "ja":
                    // Japanese and Chinese use the full-width ideographic full stop after the
                    // number.
                    numberBullet = "2。   ";
                    routeText = "出発と到着空港を選択してください。";
                    departureText = "出発空港：";
                    destinationText = "到着空港：";
                    airlineText = "オプションの航空会社（結果をフィルタリングするため）。";
                    break;

                case "ko":
                    numberBullet = "2.   ";
                    routeText = "출발 및 도착 공항을 선택하십시오.";
                    departureText = "출발 공항 :";
                    destinationText = "도착 공항 :";
                    airlineText = "옵션 항공사 (결과를 필터링하기 위해).";
                    break;

                case "nl":
                    numberBullet = "2.   ";
                    routeText = "Selecteer de luchthaven van vertrek en aankomst.";
                    departureText = "Vertrek luchthaven:";
                    destinationText = "Aankomst vliegveld:";
                    airlineText = "Optionele luchtvaartmaatschappij (om resultaten te filteren).";
                    break;

                case "pt":
                    numberBullet = "2.   ";
                    routeText = "Por favor, selecione os aeroportos de partida e chegada.";
                    departureText = "Aeroporto de partida:";
                    destinationText = "Aeroporto de chegada:";
                    airlineText = "Companhia aérea opcional (para filtrar resultados).";
                    break;

                case "zh":
                    numberBullet = "2。   ";
                    routeText = "请选择出发和到达机场。";
                    departureText = "出发机场：";
                    destinationText = "到达机场：";
                    airlineText = "可选航空公司（过滤结果）。";
                    break;

                default: // Assume English!
                    numberBullet = "2.   ";
                    routeText = "Please select the departure and arrival airports.";
                    departureText = "Departure airport:";
                    destinationText = "Arrival airport:";
                    airlineText = "Optional airline (used to filter results).";
                    break;
            }

            // Texts are written to the controls once, here; they follow the culture in effect at
            // construction, not later changes.
            numberBulletSpan.Text = numberBullet;
            routeTextSpan.Text = routeText;
            departureTitle.Text = departureText;
            destinationTitle.Text = destinationText;
            airlineTitle.Text = airlineText;
        }
        #endregion
        #region Event Handler Methods
        /// <summary>
        /// Handles the origin airport change event.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="airport">Airport which has changed.</param>
        void OnDepartureAirportChanged(object sender, Airport airport)
        {
            // Checks for a change of airport.
            if (Origin != airport)
            {
                // The new choice is stored before the duplicate check so the comparison uses it.
                Origin = airport;

                // A cleared selection is no duplicate, even while no destination is chosen.
                if (Origin != null && Origin == Destination)
                {
                    // Only the departure selector is flagged; the destination selector keeps
                    // whatever state it had.
                    departureAirport.SetDuplicateAirportError();
                }

                // Notifies the content view that it has been changed.
                if (MainFlightSearchView != null)
                {
                    // Sent for every real change, including a cleared selection or a duplicate, so
                    // the containing view can re-read IsValid.
                    MainFlightSearchView.ContentViewDidChange(this);
                }
            }
        }

        /// <summary>
        /// Handles the destination airport change event.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="airport">Airport which has changed.</param>
        void OnDestinationAirportChanged(object sender, Airport airport)
        {
            // Checks for a change of airport.
            if (Destination != airport)
            {
                // Stored first so the duplicate check below compares the new destination.
                Destination = airport;

                // A cleared destination is no duplicate; a match with Origin flags only the
                // destination selector.
                if (Destination != null && Origin == Destination)
                {
                    destinationAirport.SetDuplicateAirportError();
                }

                // If possible, notifies the containing view that it has been changed.
                if (MainFlightSearchView != null)
                {
                    // Reported whether or not the new route is valid.
                    MainFlightSearchView.ContentViewDidChange(this);
                }
            }
        }

        /// <summary>
        /// Handles the airline change event.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="airline">Airline object.</param>
        void OnAirlineChanged(object sender, Airline airline)
        {
            // This is set irrespective of other views in the flight search!
            Airline = airline;
        }
		#endregion
	}
}
