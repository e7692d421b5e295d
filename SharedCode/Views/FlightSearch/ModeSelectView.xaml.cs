/*
 * Shows a numbered prompt and two buttons that let the user choose between flight-number search
 * and route search, and hands the choice to a parent `FlightSeachView`. The prompt and button
 * captions are chosen once, in the constructor, from the two-letter language of
 * `AppResources.Culture`. Colours, fonts and corner radii come from `AppSkinMan`, which calls
 * `AppSkinDidChange` after this view registers. That method caches the skin in `_appSkin`, and the
 * two click handlers read their colours from that cache. This means a non-null skin must have
 * arrived before a tap, and `MainFlightSearchView` must already be assigned.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SharedCode.Views.AppSkin;
using SharedCode.UsingResxLocalization;


namespace SharedCode.Views.FlightSearch {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModeSelectView : ContentView, IAppSkinMan {

        #region Properties

        /// <summary>
        /// Only `AppSkinDidChange` reads this, to decide which button gets the highlighted colours;
        /// the click handlers in this class report the choice to `MainFlightSearchView` and leave
        /// this property unchanged.
        /// </summary>
        public FlightSearchMode FlightSearchMode { get; set; }

        /// <summary>
        /// The parent search view that receives the chosen mode and the state advance; both click
        /// handlers use it without a null check.
        /// </summary>
        public FlightSeachView MainFlightSearchView { get; set; }

        #endregion

        #region Privates

        /// <summary>
        /// The last non-null skin passed to `AppSkinDidChange`; the click handlers take their plain
        /// and highlighted button colours from it.
        /// </summary>
        IAppSkin _appSkin;

        /// <summary>
        /// Written only by `SetLanguage`; it keeps the language code that picked the current
        /// captions.
        /// </summary>
        string _languageCode;

        #endregion

        #region Initialization

        public ModeSelectView() {
			InitializeComponent ();

            // With `None`, `AppSkinDidChange` gives both buttons the plain control colours, so
            // neither looks selected at first.
            FlightSearchMode = FlightSearchMode.None;

            // Captions are set here only; nothing in this class sets them again if the culture
            // changes later.
            SetLanguage();

            // From here on, skin styling reaches this view only through `AppSkinDidChange`.
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
		}

        /// <summary>
        /// Unregisters in the finalizer so the skin manager stops sending change notifications for
        /// this view.
        /// </summary>
        ~ModeSelectView() {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }

        #endregion

        #region IAppSkinMan Methods

        /// <summary>
        /// A null skin is ignored: the previous styling and `_appSkin` stay as they were.
        /// </summary>
        public void AppSkinDidChange(IAppSkin appSkin) {
            if (appSkin != null) {
                _appSkin = appSkin;

                // The bullet and the instruction are separate spans so the number can take the
                // primary foreground colour while the text uses the general text colour; both
                // share one font size.
                this.numberBulletSpan.ForegroundColor = appSkin.PrimaryForegroundColour;
                this.searchTextSpan.ForegroundColor = appSkin.GeneralTextColour;

                this.numberBulletSpan.FontSize = appSkin.GeneralTextFontSize;
                this.searchTextSpan.FontSize = appSkin.GeneralTextFontSize;

                this.flightNumberButton.CornerRadius = appSkin.ControlButtonCornerRadius;
                this.flightNumberButton.FontSize = appSkin.ControlButtonFontSize;
                this.flightNumberButton.FontAttributes = appSkin.ControlButtonFontAttributes;

                this.routeButton.CornerRadius = appSkin.ControlButtonCornerRadius;
                this.routeButton.FontSize = appSkin.ControlButtonFontSize;
                this.routeButton.FontAttributes = appSkin.ControlButtonFontAttributes;


                // Highlights the button that matches `FlightSearchMode` and gives the other one
                // plain colours. For example, `Route` makes the route button highlighted and the
                // flight-number button plain, while `None` leaves both plain.
                switch (FlightSearchMode) {
                    case FlightSearchMode.None:
                        this.flightNumberButton.BackgroundColor = appSkin.ControlButtonColor;
                        this.flightNumberButton.BorderColor = appSkin.ControlButtonBorderColor;
                        this.flightNumberButton.TextColor = appSkin.ControlButtonTextColor;

                        this.routeButton.BackgroundColor = appSkin.ControlButtonColor;
                        this.routeButton.BorderColor = appSkin.ControlButtonBorderColor;
                        this.routeButton.TextColor = appSkin.ControlButtonTextColor;
                        break;


                    case FlightSearchMode.FlightNumber:
                        this.flightNumberButton.BackgroundColor = appSkin.HighlightedControlButtonColor;
                        this.flightNumberButton.BorderColor = appSkin.HighlightedControlButtonBorderColor;
                        this.flightNumberButton.TextColor = appSkin.HighlightedControlButtonTextColor;

                        this.routeButton.BackgroundColor = appSkin.ControlButtonColor;
                        this.routeButton.BorderColor = appSkin.ControlButtonBorderColor;
                        this.routeButton.TextColor = appSkin.ControlButtonTextColor;
                        break;

                    case FlightSearchMode.Route:
                        this.flightNumberButton.BackgroundColor = appSkin.ControlButtonColor;
                        this.flightNumberButton.BorderColor = appSkin.ControlButtonBorderColor;
                        this.flightNumberButton.TextColor = appSkin.ControlButtonTextColor;

                        this.routeButton.BackgroundColor = appSkin.HighlightedControlButtonColor;
                        this.routeButton.BorderColor = appSkin.HighlightedControlButtonBorderColor;
                        this.routeButton.TextColor = appSkin.HighlightedControlButtonTextColor;
                        break;
                }
            }
        }

        #endregion

        #region Privates

        // Set the UI language
        void SetLanguage() {
            // `TwoLetterISOLanguageName` drops any region, so a culture such as `fr-CA` yields
            // "fr" and uses the French captions.
            var currentCulture = AppResources.Culture;
            _languageCode = currentCulture.TwoLetterISOLanguageName;

            string numberString = null;
            string searchInstruction = null;
            string flightNumberString = null;
            string routeString = null;

            // Each case sets all four strings. An unlisted language, such as "sv", falls to the
            // default case, which repeats the English captions.
            switch (_languageCode) {
                case "de": // German
                    numberString = "1.   ";
                    searchInstruction = "Bitte wählen Sie Suchmethode:";
                    flightNumberString = "Flugnummer";
                    routeString = "Route";
                    break;
                case "en": // English
                    numberString = "1.   ";
                    searchInstruction = "Please select search method:";
                    flightNumberString = "Flight Number";
                    routeString = "Route";
                    break;
                case "es": // Spanish
                    numberString = "1.   ";
                    searchInstruction = "Por favor, seleccione el método de búsqueda:";
                    flightNumberString = "Número de vuelo";
                    routeString = "Ruta";
                    break;
                case "fr": // French
                    numberString = "1.   ";
                    searchInstruction = "Veuillez sélectionner une méthode de recherche:";
                    flightNumberString = "Numéro de vol";
                    routeString = "Route";
                    break;
                case "it": // Italian
                    numberString = "1.   ";
                    searchInstruction = "Si prega di selezionare il metodo di ricerca:";
                    flightNumberString = "Numero di volo";
                    routeString = "Rotta";
                    break;
                case "ja": // Japanese
                    // Japanese and Chinese use a full-width full stop after the number; every
                    // other case uses an ASCII period followed by three spaces.
                    numberString = "1。   ";
                    searchInstruction = "検索方法を選択してください：";
                    flightNumberString = "フライトナンバー";
                    routeString = "経路";
                    break;
                case "ko": // Korean
                    numberString = "1.   ";
                    searchInstruction = "검색 방법을 선택하십시오 :";
                    flightNumberString = "항공편 번호";
                    routeString = "노선";
                    break;
                case "nl": // Dutch
                    numberString = "1.   ";
                    searchInstruction = "Selecteer een zoekmethode:";
                    flightNumberString = "Vluchtnummer";
                    routeString = "Route";
                    break;
                case "pt": // Portugese
                    numberString = "1.   ";
                    searchInstruction = "Por favor, selecione método de pesquisa:";
                    flightNumberString = "Número do vôo";
                    routeString = "Rota";
                    break;
                case "zh": // Chinese
                    numberString = "1。   ";
                    searchInstruction = "请选择搜索方式：";
                    flightNumberString = "航班号码";
                    routeString = "路线";
                    break;
                default:
                    numberString = "1.   ";
                    searchInstruction = "Please select search method:";
                    flightNumberString = "Flight Number";
                    routeString = "Route";
                    break;

            }

            // Text is applied only after the switch, so each of the four controls gets exactly one
            // value from the matching case.
            this.numberBulletSpan.Text = numberString;
            this.searchTextSpan.Text = searchInstruction;

            this.flightNumberButton.Text = flightNumberString;
            this.routeButton.Text = routeString;
        }

        #endregion

        #region Event Handlers

        void OnSelectFlightNumberButtonClicked(object sender, EventArgs args) {

            // The mode is stored on the parent before its state is advanced, so the parent already
            // holds the chosen mode when `IncrementSearchStateTo` runs.
            MainFlightSearchView.CurrentSearchMode = FlightSearchMode.FlightNumber;
            MainFlightSearchView.IncrementSearchStateTo(FlightSearchViewState.FlightNumber);

            // Repaints the buttons the same way the `FlightNumber` case in `AppSkinDidChange`
            // does: flight number highlighted, route plain.
            this.flightNumberButton.BackgroundColor = _appSkin.HighlightedControlButtonColor;
            this.flightNumberButton.BorderColor = _appSkin.HighlightedControlButtonBorderColor;
            this.flightNumberButton.TextColor = _appSkin.HighlightedControlButtonTextColor;

            this.routeButton.BackgroundColor = _appSkin.ControlButtonColor;
            this.routeButton.BorderColor = _appSkin.ControlButtonBorderColor;
            this.routeButton.TextColor = _appSkin.ControlButtonTextColor;
        }

        void OnSelectRouteButtonClicked(object sender, EventArgs args) {

            // The route counterpart of the flight-number handler: it stores the `Route` mode,
            // advances the parent to the `Route` state, then highlights the route button and gives
            // the flight-number button plain colours.
            MainFlightSearchView.CurrentSearchMode = FlightSearchMode.Route;
            MainFlightSearchView.IncrementSearchStateTo(FlightSearchViewState.Route);

            this.flightNumberButton.BackgroundColor = _appSkin.ControlButtonColor;
            this.flightNumberButton.BorderColor = _appSkin.ControlButtonBorderColor; 
            this.flightNumberButton.TextColor = _appSkin.ControlButtonTextColor;

            this.routeButton.BackgroundColor = _appSkin.HighlightedControlButtonColor;
            this.routeButton.BorderColor = _appSkin.HighlightedControlButtonBorderColor;
            this.routeButton.TextColor = _appSkin.HighlightedControlButtonTextColor;
        }
        #endregion
    }
}
