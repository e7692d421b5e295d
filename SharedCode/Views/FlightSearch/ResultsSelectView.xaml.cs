/*
 * Shows flight search results as selectable rows, records which flights the user picks, and passes
 * the picks to the owning search view. DidReceiveNewFlights sorts incoming flights by UTC
 * departure and builds one FlightSelectView row per flight, wiring each row's selection and
 * detail-expansion events back into this view. FlightSearchInstigated empties both lists and the
 * rows before a new search. The save button hands a copy of the selected flights to
 * MainFlightSearchView and then clears the selection. The expand button moves the rows into a full
 * overlay owned by MainFlightSearchView, and the overlay's OK button moves them back.
 */
using SharedCode.FlightContentViews;
using SharedCode.Model.FlightClasses;
using SharedCode.UsingResxLocalization;
using SharedCode.Views.AppSkin;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace SharedCode.Views.FlightSearch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultsSelectView : ContentView, IAppSkinMan
    {
        #region Instance vars
        /// <summary>
        /// Last non-null skin received; the expand overlay reads its colours from here, so
        /// AppSkinDidChange must have supplied a skin before that button is tapped.
        /// </summary>
        private IAppSkin _appSkin;
        /// <summary>
        /// Owning search view: it receives the saved selection and hosts the overlay. It must be
        /// assigned before the save button is tapped, because that handler dereferences it without
        /// a check.
        /// </summary>
        public FlightSeachView MainFlightSearchView { get; set; }
        /// <summary>
        /// Two-letter ISO code of the resource culture; SetLanguage switches on it to pick the UI
        /// text.
        /// </summary>
        private String _languageCode;
        /// <summary>
        /// Flights currently shown as rows, in display order. DidReceiveNewFlights appends to it
        /// and only FlightSearchInstigated empties it.
        /// </summary>
        private List<Flight> _flightResults = new List<Flight>();
        public List<Flight> FlightResults
        {
            get { return _flightResults; }
        }
        /// <summary>
        /// Flights the user has ticked, in the order they were ticked. OnSelectedFlight checks
        /// Contains before adding, so a flight appears at most once.
        /// </summary>
        private List<Flight> _selectedFlights = new List<Flight>();
        public List<Flight> SelectedFlights
        {
            get { return _selectedFlights; }
        }

        /// <summary>
        /// Overlay title and OK caption, localised in SetLanguage and read only when the expand
        /// overlay is built.
        /// </summary>
        private String _reducedTitle;
        private String _ok;
        #endregion

        #region Constructor Methods
        /// <summary>
        /// InitializeComponent has to run first because SetLanguage writes straight into the named
        /// XAML spans and button, which are not created until then.
        /// </summary>
        public ResultsSelectView()
        {
            // Required before accessing .xaml elements
            InitializeComponent();

            // Language
            SetLanguage();

            // Register Appskin
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
        }

        /// <summary>
        /// Unregisters from skin notifications when the view is finalised, so the manager stops
        /// calling into it.
        /// </summary>
        ~ResultsSelectView()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }
        #endregion

        #region Initializer
        /// <summary>
        /// A null skin is ignored, which leaves both the current styling and the stored _appSkin
        /// unchanged.
        /// </summary>
        public void AppSkinDidChange(IAppSkin appSkin)
        {
            if (appSkin != null)
            {
                _appSkin = appSkin;
                numberBulletSpan.ForegroundColor = appSkin.PrimaryForegroundColour;
                numberBulletSpan.FontSize = appSkin.GeneralTextFontSize;
                resultsTextSpan.ForegroundColor = appSkin.GeneralTextColour;
                resultsTextSpan.FontSize = appSkin.GeneralTextFontSize;
                saveFlightsButton.BackgroundColor = appSkin.ControlButtonColor;
                saveFlightsButton.CornerRadius = appSkin.ActionButtonCornerRadius;
                saveFlightsButton.BorderColor = appSkin.ControlButtonBorderColor;
                saveFlightsButton.TextColor = appSkin.ControlButtonTextColor;
                saveFlightsButton.FontSize = appSkin.ActionButtonFontSize;
                saveFlightsButton.FontAttributes = appSkin.ActionButtonFontAttributes;
            }
        }

        /// <summary>
        /// English is the default. A language code with no case, for example "sv", matches nothing
        /// in the switch and keeps the English text. The text is chosen only once, from the
        /// constructor, so a later culture change is not picked up.
        /// </summary>
        private void SetLanguage()
        {
            CultureInfo culture = AppResources.Culture;
            _languageCode = AppResources.Culture.TwoLetterISOLanguageName;

            // The bullet marks this as step 4 of the search flow. The Japanese and Chinese cases
            // swap in an ideographic full stop.
            String numberBullet = "4.   ";
            String messageText = "Please select the flights you wish to track. Expand the flight details to see code shares.";
            String buttonText = "Track flights";
            _reducedTitle = "Please select flights";
            _ok = "OK";
            switch (_languageCode)
            {
                case "en":
                    break;
                case "de":
                    numberBullet = "4.   ";
                    messageText = "Bitte wählen Sie die Flüge aus, die Sie verfolgen möchten. Erweitern Sie die Flugdetails, um Code Shares anzuzeigen.";
                    buttonText = "Flüge verfolgen";
                    _reducedTitle = "Bitte wählen Sie Flüge";
                    _ok = "OK";
                    break;
                case "es":
                    numberBullet = "4.   ";
                    messageText = "Por favor, seleccione los vuelos que desea rastrear. Expanda los detalles del vuelo para ver el código compartido.";
                    buttonText = "Rastrear vuelos";
                    _reducedTitle = "Por favor seleccione vuelos";
                    _ok = "Okay";
                    break;
                case "fr":
                    numberBullet = "4.   ";
                    messageText = "Veuillez sélectionner les vols que vous souhaitez suivre. Développez les détails du vol pour voir les partages de code.";
                    buttonText = "Suivre les vols";
                    _reducedTitle = "Veuillez sélectionner les vols";
                    _ok = "D'accord";
                    break;
                case "it":
                    numberBullet = "4.   ";
                    messageText = "Si prega di selezionare i voli che si desidera tracciare. Espandi i dettagli del volo per vedere le condivisioni di codice.";
                    buttonText = "Traccia i voli";
                    _reducedTitle = "Si prega di selezionare i voli";
                    _ok = "OK";
                    break;
                case "ja":
                    numberBullet = "4。   ";
                    messageText = "追跡したいフライトを選択してください。 コードシェアを表示するには、フライトの詳細を展開します。";
                    buttonText = "飛行を追跡";
                    _reducedTitle = "フライトを選択してください";
                    _ok = "オーケー";
                    break;
                case "ko":
                    numberBullet = "4.   ";
                    messageText = "추적하려는 항공편을 선택하십시오. 코드 세부 정보를 보려면 항공편 세부 정보를 확장하십시오.";
                    buttonText = "항공편 추적";
                    _reducedTitle = "항공편을 선택하십시오.";
                    _ok = "괜찮아";
                    break;
                case "nl":
                    numberBullet = "4.   ";
                    messageText = "Selecteer de vluchten die u wilt track. Vouw de vluchtgegevens uit om code shares te zien.";
                    buttonText = "Track vluchten";
                    _reducedTitle = "Selecteer vluchten";
                    _ok = "Oke";
                    break;
                case "pt":
                    numberBullet = "4.   ";
                    messageText = "Por favor, selecione os voos que você deseja rastrear. Expanda os detalhes do voo para ver os compartilhamentos de código.";
                    buttonText = "Voos de rastrear";
                    _reducedTitle = "Por favor, selecione voos";
                    _ok = "OK";
                    break;
                case "zh":
                    numberBullet = "4。   ";
                    messageText = "请选择您想要追踪的航班。 展开航班详细信息以查看代码共享。";
                    buttonText = "跟踪航班";
                    _reducedTitle = "请选择航班";
                    _ok = "好的";
                    break;
            }
            // The choice is written to the controls only after the switch, so every path,
            // including the default, sets all three.
            numberBulletSpan.Text = numberBullet;
            resultsTextSpan.Text = messageText;
            saveFlightsButton.Text = buttonText;
        }
        #endregion

        #region Selection View specific
        /// <summary>
        /// Clears the previous results before a new search. Without this, old rows would stay on
        /// screen, and flights selected earlier could still be saved with the new results.
        /// </summary>
        public void FlightSearchInstigated()
        {
            _flightResults.Clear();
            _selectedFlights.Clear();
            ResultsStack.Children.Clear();
        }

        /// <summary>
        /// A null or empty list is ignored. Rows are appended rather than replaced, so two calls
        /// without FlightSearchInstigated in between show both batches.
        /// </summary>
        public void DidReceiveNewFlights(List<Flight> flights)
        {
            if (flights != null && flights.Count > 0)
            {
                // OrderBy is a stable sort, so flights with the same departure time keep their
                // incoming order.
                List<Flight> sortedFlights = flights.OrderBy(flight => flight.DepartureDateUTC).ToList();

                foreach (Flight flight in sortedFlights)
                {
                    Boolean isAlternateBackground = false;
                    // Odd positions get the alternate background. For example, departures at
                    // 09:00, 07:00 and 08:00 sort to 07:00, 08:00 and 09:00 at indexes 0, 1 and 2.
                    // Only 08:00 is striped, and only 07:00 gets the top border. IndexOf returns
                    // the first equal match, so a flight listed twice takes the styling of its
                    // first occurrence.
                    if (sortedFlights.IndexOf(flight) % 2 == 1)
                    {
                        isAlternateBackground = true;
                    }

                    Boolean showTopBorder = false;
                    if (sortedFlights.IndexOf(flight) == 0)
                    {
                        showTopBorder = true;
                    }

                    FlightSelectView contentView = new FlightSelectView
                    {
                        IsAlternateBackground = isAlternateBackground,
                        EnableCodeShares = true,
                        EnableSelection = true,
                        ShowOutlineBorder = false,
                        ShowTopBorder = showTopBorder,
                        Flight = flight,
                        EnableCodeSharesSelection = true
                    };
                    // These handlers are how a row reports selection changes and detail expansion
                    // back to this view.
                    contentView.OnFlightSelected += OnSelectedFlight;
                    contentView.OnWillChangeDetailsView += OnFlightViewWillChangeDetailView;
                    ResultsStack.Children.Add(contentView);
                    // The list is kept in step with the rows, so both grow together.
                    _flightResults.Add(flight);
                }
            }
        }

        /// <summary>
        /// Scrolls the results so the row whose details are about to change sits at its Y position,
        /// with animation. Senders that are not FlightSelectView are ignored.
        /// </summary>
        public async void OnFlightViewWillChangeDetailView(object sender, EventArgs args)
        {
            if (sender != null && sender.GetType() == typeof(FlightSelectView))
            {
                FlightSelectView FlightView = (FlightSelectView)sender;
                Double yPos = FlightView.Y;
                await scrollview.ScrollToAsync(0, yPos, true);
            }
        }

        /// <summary>
        /// A null flight is ignored. Selecting a flight that is already selected, or deselecting
        /// one that is not, changes nothing. Contains and Remove compare with Flight's Equals.
        /// </summary>
        public void OnSelectedFlight(Flight flight, Boolean isSelected)
        {
            if (flight == null)
            {
                return;
            }

            if (isSelected && !_selectedFlights.Contains(flight))
            {
                _selectedFlights.Add(flight);
            }
            else if (!isSelected && _selectedFlights.Contains(flight))
            {
                _selectedFlights.Remove(flight);
            }
        }
        #endregion

        #region Button Actions
        /// <summary>
        /// A copy is passed so that clearing _selectedFlights afterwards does not empty the list
        /// the search view received.
        /// </summary>
        private void OnSaveFlightsButtonTapped(object sender, EventArgs args)
        {
            List<Flight> flights = _selectedFlights.ToList();
            MainFlightSearchView.UserDidSelectFlights(flights);
            _selectedFlights.Clear();
        }

        /// <summary>
        /// Builds an overlay with three parts: a title bar, a scrollable list of the result rows,
        /// and an OK bar. Nothing happens unless MainFlightSearchView and its Overlay both exist.
        /// </summary>
        private async void OnExpandButtonTapped(object sender, EventArgs args)
        {
            if (MainFlightSearchView?.Overlay != null)
            {
                StackLayout overlayStack = new StackLayout
                {
                    BackgroundColor = _appSkin.BackGroundColour,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 0
                };

                var titleFrame = new Frame
                {
                    BackgroundColor = _appSkin.PrimaryForegroundColour,
                    Padding = new Thickness(10, 10, 10, 10),
                    HasShadow = false,
                    CornerRadius = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                titleFrame.Content = new Label { Text = _reducedTitle, TextColor = _appSkin.PrimaryForegroundTextColour, FontSize = 24, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Start };
                overlayStack.Children.Add(titleFrame);

                ScrollView scrollView = new ScrollView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                StackLayout flightDetailsStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    Spacing = 0
                };
                scrollView.Content = flightDetailsStack;

                // Move the flight views into the overlay
                List<View> childrenToBeMoved = new List<View>();
                // The children are copied first because removing them from ResultsStack while
                // enumerating its Children would break the enumeration. A view can have only one
                // parent, so each row is removed before it is added to the overlay list.
                foreach (View view in ResultsStack.Children)
                {
                    childrenToBeMoved.Add(view);
                }
                foreach (View view in childrenToBeMoved)
                {
                    ResultsStack.Children.Remove(view);
                    flightDetailsStack.Children.Add(view);
                }

                overlayStack.Children.Add(scrollView); // Add the scroll view holding the flightDetailsStack, in which case we have a resizeable area

                var okFrame = new Frame
                {
                    BackgroundColor = _appSkin.PrimaryForegroundColour,
                    Padding = new Thickness(10, 10, 10, 10),
                    HasShadow = false,
                    CornerRadius = 0
                };
                var okButton = new FramedLabelButton
                {
                    TextColor = _appSkin.PrimaryForegroundTextColour,
                    FontSize = 20,
                    FontAttributes = FontAttributes.Bold,
                    Text = _ok,
                    HorizontalOptions = LayoutOptions.End
                };
                // Fades the overlay out, then returns the rows to ResultsStack in the same order.
                // The Contains check stops a row from being added twice.
                okButton.OnTapped += async (object s1, EventArgs a1) =>
                {
                    await MainFlightSearchView.Overlay.FadeTo(0, 250, Easing.Linear);

                    // Move all the flight views from the overlay back onto the ResultsStack
                    List<View> childrenToBeMovedToo = new List<View>();
                    foreach (View childView in flightDetailsStack.Children)
                    {
                        childrenToBeMovedToo.Add(childView);
                    }
                    foreach (View childView in childrenToBeMovedToo)
                    {
                        flightDetailsStack.Children.Remove(childView);
                        if (!ResultsStack.Children.Contains(childView))
                        {
                            ResultsStack.Children.Add(childView);
                        }
                    }

                    // Hide the overlay
                    MainFlightSearchView.Overlay.IsVisible = false;
                    // Clearing the content detaches overlayStack, so the next expand builds a
                    // fresh one.
                    MainFlightSearchView.Overlay.Content = null;
                    MainFlightSearchView.ContentViewDidChange(this);
                };
                okFrame.Content = okButton;
                overlayStack.Children.Add(okFrame);

                MainFlightSearchView.Overlay.Content = overlayStack;

                // Show the overlay
                MainFlightSearchView.Overlay.IsVisible = true;
                // Opacity is reset to 1 because the OK handler leaves it at 0 after its fade-out.
                MainFlightSearchView.Overlay.Opacity = 1;
                await MainFlightSearchView.Overlay.FadeTo(1, 250, Easing.Linear);
                // The search view is notified only after the overlay is visible, and again after
                // it is hidden in the OK handler.
                MainFlightSearchView.ContentViewDidChange(this);
            }
        }
        #endregion
    }
}
