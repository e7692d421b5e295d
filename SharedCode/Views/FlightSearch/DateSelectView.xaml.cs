/*
 * Lets the user pick a flight date and say whether it is a departure or an arrival date, as one
 * step of a flight search hosted by a FlightSeachView. The constructor fills the localized texts,
 * creates the view model with the selected date set to now and limits of one week back to one year
 * ahead, and binds the date labels through a shared converter. Skin notifications restyle the
 * controls and cache the skin, which the segment, calendar and overlay code all read, so
 * AppSkinDidChange must have run with a skin before those paths are used. Segment taps, the
 * calendar overlay's OK button and the search button report back to the parent view.
 */
using System;

using System.Globalization;
using NodaTime;
using SharedCode.UsingResxLocalization;
using SharedCode.ViewModels.IValueConverters;
using SharedCode.Views.AppSkin;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedCode.Views.FlightSearch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateSelectView : ContentView, IAppSkinMan
    {
        /// <summary>
        /// Parent view that supplies the overlay, receives change notifications and runs the
        /// search; the search handler calls it without a null check, so it must be set before that
        /// button is tapped.
        /// </summary>
        public FlightSeachView MainFlightSearchView { get; set; }

        /// <summary>
        /// Set only by AppSkinDidChange with a non-null skin; LayoutSegmentControl, the segment tap
        /// handler and the date overlay dereference it directly.
        /// </summary>
        private IAppSkin _appSkin;

        /// <summary>
        /// Set by SetLanguage to the culture's two-letter code; unmatched codes still get the
        /// English texts.
        /// </summary>
        private string _languageCode;
        /// <summary>
        /// Text of the overlay's OK button, one of the three strings SetLanguage keeps for later
        /// use instead of writing straight into a control.
        /// </summary>
        private string _ok;
        /// <summary>
        /// Title text used by SetSelectedDateTitle when IsDepartures is true, and _arrivalDate when
        /// it is false.
        /// </summary>
        private string _departureDate;
        private string _arrivalDate;

        /// <summary>
        /// Reads the same view model value as FlightDate, so both follow the calendar's two-way
        /// binding.
        /// </summary>
        public DateTime SelectedDate { get { return ViewModel.SelectedDate; } }
        private DateSetlectViewVM ViewModel { get; set; }
        /// <summary>
        /// Created lazily by the first change-date tap and set back to null by the overlay's OK
        /// button, so each opening after OK builds a new calendar.
        /// </summary>
        private SfCalendar Calendar { get; set; }


        /// <summary>
        /// Starts true in the constructor and is flipped only by segment taps; it chooses the title
        /// text and which segment is highlighted.
        /// </summary>
        public bool IsDepartures { get; set; }

        public DateTime FlightDate
        {
            get { return ViewModel.SelectedDate; }
        }

        public bool IsValid
        {
            get
            {
                // TimeSpan.Days truncates toward zero, so a future date gives a negative count and
                // is valid. Example: a date 10 days ahead gives -10, valid; 7 days 23 hours ago
                // gives 7, valid; 8 days ago gives 8, invalid.
                var daysToFlightDate = (DateTime.UtcNow - FlightDate).Days;

                // The flight date is valid unless it is more than a week ago...
                if (daysToFlightDate <= 7)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// One converter instance serves the two header labels here and the two labels in the date
        /// overlay.
        /// </summary>
        readonly UtcToZonedDateTimeConverter _dateConverter = new UtcToZonedDateTimeConverter();

        public DateSelectView()
        {
            // Must run first because SetLanguage writes into the spans, labels and button that the
            // XAML defines.
            InitializeComponent();

            // Do language setting specific conversions...
            SetLanguage();

            ViewModel = new DateSetlectViewVM();
            BindingContext = ViewModel;
            // Selected date, lower limit and upper limit all derive from the same UtcNow reading,
            // so the limits are exactly relative to the initial selection.
            ViewModel.SelectedDate = DateTime.UtcNow;
            // The one-week lower bound matches the seven-day window IsValid accepts. Example:
            // starting at time T, the calendar allows T minus 7 days through T plus 1 year.
            ViewModel.MinDate = ViewModel.SelectedDate.AddDays(-7);
            ViewModel.MaxDate = ViewModel.SelectedDate.AddYears(1);

            selectedDate.BindingContext = ViewModel;
            // The format is applied to the converter's output; "ddd dd MMMM" gives abbreviated
            // weekday, two-digit day and full month name, while the year goes to its own label.
            selectedDate.SetBinding(Label.TextProperty, "SelectedDate", converter: _dateConverter, stringFormat: "{0:ddd dd MMMM}");
            selectedYear.BindingContext = ViewModel;
            // The year is shown in parentheses beside the day and month label.
            selectedYear.SetBinding(Label.TextProperty, "SelectedDate", converter: _dateConverter, stringFormat: "{0:(yyyy)}");

            // Set before SetSelectedDateTitle, which reads it together with the _departureDate
            // text filled by SetLanguage above.
            IsDepartures = true;
            SetSelectedDateTitle();

            // Register for notifications for AppSkin changes...
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
        }


        /// <summary>
        /// Finalizer that takes the view out of the skin manager's notification list when the
        /// object is collected.
        /// </summary>
        ~DateSelectView()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }


        // IAppSkinMan Protocol...
        public void AppSkinDidChange(IAppSkin appSkin)
        {
            // A null skin is ignored, leaving the previous styling and cached skin in place.
            if (appSkin != null)
            {
                _appSkin = appSkin;

                // Update all styling...
                numberBulletSpan.ForegroundColor = appSkin.PrimaryForegroundColour;
                numberBulletSpan.FontSize = appSkin.GeneralTextFontSize;

                dateTextSpan.ForegroundColor = appSkin.GeneralTextColour;
                dateTextSpan.FontSize = appSkin.GeneralTextFontSize;

                dateFrame.BackgroundColor = appSkin.InformationAreaColor;
                dateFrame.OutlineColor = appSkin.InformationAreaBorderColor;

                searchFlightsButton.BackgroundColor = appSkin.ControlButtonColor;
                searchFlightsButton.CornerRadius = appSkin.ActionButtonCornerRadius;
                searchFlightsButton.BorderColor = appSkin.ControlButtonBorderColor;
                searchFlightsButton.TextColor = appSkin.ControlButtonTextColor;
                searchFlightsButton.FontSize = appSkin.ActionButtonFontSize;
                searchFlightsButton.FontAttributes = appSkin.ActionButtonFontAttributes;

                selectedDateTitle.TextColor = appSkin.GeneralTextColour;
                selectedDateTitle.FontSize = appSkin.GeneralTextFontSize;
                selectedDateTitle.FontAttributes = FontAttributes.Bold;

                selectedDate.TextColor = appSkin.PrimaryForegroundColour;
                selectedYear.TextColor = appSkin.PrimaryForegroundColour;

                // Runs last because it reads the _appSkin field assigned at the top of this block.
                LayoutSegmentControl();
            }
        }

        private void SetLanguage()
        {
            // Only the two-letter language name of the resource culture picks the texts, so
            // regional variants such as en-GB and en-US share one case.
            var culture = AppResources.Culture;

            // Get the language code...
            _languageCode = culture.TwoLetterISOLanguageName;
            string step;
            string introduction;
            string departure;
            string arrival;
            string findFlight;

            // Each case sets the same seven strings; step is the bullet prefix marking this as
            // step 3, and the Japanese and Chinese cases use an ideographic full stop in it.
            switch (_languageCode)
            {
                case "en":
                    {
                        step = "3.   ";
                        introduction = "Please select the departure or arrival date.";
                        departure = "Departure";
                        arrival = "Arrival";
                        _ok = "OK";
                        _departureDate = "Departure date";
                        _arrivalDate = "Arrival date";

                        findFlight = "Flight search";

                        break;
                    }

                case "de":
                    {
                        step = "3.   ";
                        introduction = "Bitte wählen Sie das Abreise- oder Ankunftsdatum.";
                        departure = "Abfahrt:";
                        arrival = "Ankunft:";
                        _ok = "OK";
                        _departureDate = "Abreisedatum";
                        _arrivalDate = "Ankunftsdatum";

                        findFlight = "Flugsuche";

                        break;
                    }

                case "es":
                    {
                        step = "3.   ";
                        introduction = "Por favor seleccione la fecha de salida o de llegada.";
                        departure = "Salida";
                        arrival = "Llegada";
                        _ok = "Okay";
                        _departureDate = "Fecha de salida";
                        _arrivalDate = "Fecha de llegada";

                        findFlight = "Búsqueda de vuelo";

                        break;
                    }

                case "fr":
                    {
                        step = "3.   ";
                        introduction = "Veuillez sélectionner la date de départ ou d'arrivée.";
                        departure = "Départ";
                        arrival = "Arrivée";
                        _ok = "D'accord";
                        _departureDate = "Date de départ";
                        _arrivalDate = "Date d'arrivée";

                        findFlight = "Recherche de vols";

                        break;
                    }

                case "it":
                    {
                        step = "3.   ";
                        introduction = "Si prega di selezionare la data di partenza o di arrivo.";
                        departure = "Partenza";
                        arrival = "Arrivo";
                        _ok = "OK";
                        _departureDate = "Data di partenza";
                        _arrivalDate = "Data d'arrivo";

                        findFlight = "Cerca volo";

                        break;
                    }

                case "ja":
                    {
                        step = "3。   ";
                        introduction = "出発または到着日を選択してください。";
                        departure = "出発";
                        arrival = "到着";
                        _ok = "オーケー";
                        _departureDate = "出発日";
                        _arrivalDate = "到着日";

                        findFlight = "フライトを検索する";

                        break;
                    }

                case "ko":
                    {
                        step = "3.   ";
                        introduction = "출발 또는 도착 날짜를 선택하십시오.";
                        departure = "출발";
                        arrival = "도착";
                        _ok = "괜찮아";
                        _departureDate = "출발일";
                        _arrivalDate = "도착 일";

                        findFlight = "항공권 검색";

                        break;
                    }

                case "nl":
                    {
                        step = "3.   ";
                        introduction = "Selecteer alstublieft de vertrek- of aankomstdatum.";
                        departure = "Vertrek";
                        arrival = "Aankomst";
                        _ok = "Oke";
                        _departureDate = "Vertrekdatum";
                        _arrivalDate = "Aankomstdatum";

                        findFlight = "Vlucht zoeken";

                        break;
                    }

                case "pt":
                    {
                        step = "3.   ";
                        introduction = "Por favor, selecione a data de partida ou chegada.";
                        departure = "Partida";
                        arrival = "Chegada";
                        _ok = "OK";
                        _departureDate = "Data de partida";
                        _arrivalDate = "Data de chegada";

                        findFlight = "Pesquisa de voo";

                        break;
                    }

                case "zh":
                    {
                        step = "3。   ";
                        introduction = "请选择出发或到达的日期。";
                        departure = "出发";
                        arrival = "抵达";
                        _ok = "好的";
                        _departureDate = "出发日期";
                        _arrivalDate = "到达日期";

                        findFlight = "搜索航班";

                        break;
                    }

                // Any language without its own case falls back to the English texts.
                default:
                    {
                        step = "3.   ";
                        introduction = "Please select the departure or arrival date.";
                        departure = "Departure";
                        arrival = "Arrival";
                        _ok = "OK";
                        _departureDate = "Departure date";
                        _arrivalDate = "Arrival date";

                        findFlight = "Flight search";

                        break;
                    }
            }

            // Only the first five values go straight to controls; the other three are kept in
            // fields for the title and the overlay.
            numberBulletSpan.Text = step;
            dateTextSpan.Text = introduction;
            departureButtonText.Text = departure;
            arrivalButtonText.Text = arrival;

            searchFlightsButton.Text = findFlight;
        }


        /// <summary>
        /// Highlights the selected segment from IsDepartures and gives the other the normal colors;
        /// font settings and the frame styling apply to both either way.
        /// </summary>
        private void LayoutSegmentControl()
        {
            if (IsDepartures)
            {
                departureButtonBox.BackgroundColor = _appSkin.HighlightedSegmentedControlButtonColor;
                departureButtonText.TextColor = _appSkin.HighlightedSegmentedControlButtonTextColor;

                arrivalButtonBox.BackgroundColor = _appSkin.SegmentedControlButtonColor;
                arrivalButtonText.TextColor = _appSkin.SegmentedControlButtonTextColor;
            }
            else
            {
                departureButtonBox.BackgroundColor = _appSkin.SegmentedControlButtonColor;
                departureButtonText.TextColor = _appSkin.SegmentedControlButtonTextColor;

                arrivalButtonBox.BackgroundColor = _appSkin.HighlightedSegmentedControlButtonColor;
                arrivalButtonText.TextColor = _appSkin.HighlightedSegmentedControlButtonTextColor;
            }

            departureButtonText.FontAttributes = _appSkin.SegmentedControlButtonFontAttributes;
            departureButtonText.FontSize = _appSkin.SegmentedControlButtonFontSize;

            arrivalButtonText.FontAttributes = _appSkin.SegmentedControlButtonFontAttributes;
            arrivalButtonText.FontSize = _appSkin.SegmentedControlButtonFontSize;

            // The frame's background shows through between the two segment boxes as the separator
            // color.
            segmentedControlFrame.BackgroundColor = _appSkin.SegmentedControlSeparatorColor;
            segmentedControlFrame.CornerRadius = _appSkin.SegmentedControlButtonCornerRadius;
        }

        /// <summary>
        /// Sizes both segment labels to the larger measured width and height. Example: arrival 80
        /// wide and departure 110 wide gives arrival a WidthRequest of 110 and the larger height;
        /// departure is untouched, and equal widths change nothing.
        /// </summary>
        private void OnSegmentControlChangeSize(object sender, EventArgs args)
        {
            var maxWidth = Math.Max(arrivalButtonText.Width, departureButtonText.Width);
            var maxHeight = Math.Max(arrivalButtonText.Height, departureButtonText.Height);

            if (arrivalButtonText.Width != maxWidth)
            {
                arrivalButtonText.WidthRequest = maxWidth;
                arrivalButtonText.HeightRequest = maxHeight;
            }

            if (departureButtonText.Width != maxWidth)
            {
                departureButtonText.WidthRequest = maxWidth;
                departureButtonText.HeightRequest = maxHeight;
            }
        }

        /// <summary>
        /// The tapped box fades to 25% opacity over 125 ms, the two box colors swap while it is
        /// dim, then it fades back; IsDepartures changes only after both animations finish.
        /// </summary>
        protected async void OnSegmentControlButtonTapped(object sender, EventArgs args)
        {
            if (sender == departureButtonBox)
            {
                await departureButtonBox.FadeTo(0.25, 125);
                arrivalButtonBox.BackgroundColor = _appSkin.SegmentedControlButtonColor;
                departureButtonBox.BackgroundColor = _appSkin.HighlightedSegmentedControlButtonColor;
                await departureButtonBox.FadeTo(1, 125);

                IsDepartures = true;
            }
            else if (sender == arrivalButtonBox)
            {
                await arrivalButtonBox.FadeTo(0.25, 125);
                arrivalButtonBox.BackgroundColor = _appSkin.HighlightedSegmentedControlButtonColor;
                departureButtonBox.BackgroundColor = _appSkin.SegmentedControlButtonColor;
                await arrivalButtonBox.FadeTo(1, 125);

                IsDepartures = false;
            }

            // Runs even when the sender is neither box, so the title and segment colors are simply
            // reapplied from the current IsDepartures.
            SetSelectedDateTitle();
            // Besides the box colors already swapped above, this also applies the matching text
            // colors and fonts.
            LayoutSegmentControl();

            // The parent is told about the change only when one is attached.
            if(MainFlightSearchView != null)
                MainFlightSearchView.ContentViewDidChange(this);
        }

        /// <summary>
        /// Chooses between the two localized title strings filled by SetLanguage, so it must run
        /// after that method.
        /// </summary>
        private void SetSelectedDateTitle()
        {
            if (IsDepartures)
                selectedDateTitle.Text = _departureDate;

            else
                selectedDateTitle.Text = _arrivalDate;
        }

        private async void OnChangeDateButtonTapped(object sender, EventArgs args)
        {
            if (Calendar == null)
            {
                // The calendar shares the view model with the header labels, so a date picked in
                // it updates them through their bindings.
                Calendar = new SfCalendar();
                Calendar.BindingContext = ViewModel;
                // The limits are one-way, from the view model to the calendar. The selected date is
                // two-way, so the date the user picks reaches the view model.
                Calendar.SetBinding(SfCalendar.MinDateProperty, "MinDate", BindingMode.OneWay);
                Calendar.SetBinding(SfCalendar.MaxDateProperty, "MaxDate", BindingMode.OneWay);
                Calendar.SetBinding(SfCalendar.SelectedDateProperty, "SelectedDate", BindingMode.TwoWay);
                // The calendar is colored once at creation; a skin change while it exists does not
                // restyle it.
                Calendar.BackgroundColor = _appSkin.BackGroundColour;
            }

            // Present an overlayView...
            var overlayView = MainFlightSearchView?.Overlay;

            if (overlayView != null)
            {
                // The overlay is a centered stack of a header with year and date, the calendar,
                // and a framed OK button.
                var overlayStack = new StackLayout
                {
                    BackgroundColor = _appSkin.BackGroundColour,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                var dateLabel = new Label
                {
                    BindingContext = ViewModel,
                    TextColor = _appSkin.PrimaryForegroundTextColour,
                    FontSize = 24,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                // These overlay labels use their own shorter formats, "ddd, dd MMM" and a bare
                // year, unlike the labels in the view itself.
                dateLabel.SetBinding(Label.TextProperty, "SelectedDate", converter: _dateConverter, stringFormat: "{0:ddd, dd MMM}");

                var yearLabel = new Label
                {
                    BindingContext = ViewModel,
                    TextColor = _appSkin.PrimaryForegroundTextColour,
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                yearLabel.SetBinding(Label.TextProperty, "SelectedDate", converter: _dateConverter, stringFormat: "{0:yyyy}");

                var datePickHeader = new Frame
                {
                    BackgroundColor = _appSkin.PrimaryForegroundColour,
                    Padding = new Thickness(10f, 10f, 10f, 10f),
                    HasShadow = false,
                    CornerRadius = 0.0f,
                    Content = new StackLayout
                    {
                        Children =
                        {
                            yearLabel,
                            dateLabel
                        }
                    }
                }; 
                
                overlayStack.Children.Add(datePickHeader);
                overlayStack.Children.Add(Calendar);

                var okButton = new FramedLabelButton
                {
                    TextColor = _appSkin.PrimaryForegroundTextColour,
                    FontSize = 20,
                    FontAttributes = FontAttributes.Bold,
                    Text = _ok,
                    HorizontalOptions = LayoutOptions.End
                };
                // Fades the overlay out over 250 ms, hides it, detaches its content and drops the
                // calendar, then notifies the parent of the possibly changed date.
                okButton.OnTapped += async (s, a) =>
                {
                    await MainFlightSearchView.Overlay.FadeTo(0.0, 250, Easing.Linear);
                    MainFlightSearchView.Overlay.IsVisible = false;
                    MainFlightSearchView.Overlay.Content = null;
                    Calendar = null;
                    MainFlightSearchView.ContentViewDidChange(this);
                };

                overlayStack.Children.Add(new Frame
                {
                    BackgroundColor = _appSkin.PrimaryForegroundColour,
                    Padding = new Thickness(10f, 10f, 10f, 10f),
                    HasShadow = false,
                    CornerRadius = 0.0f,
                    Content = okButton
                });

                // Replaces whatever the overlay held before with the newly built stack.
                MainFlightSearchView.Overlay.Content = overlayStack;

                Calendar.HorizontalOptions = LayoutOptions.Center;
                Calendar.VerticalOptions = LayoutOptions.Center;
                // The overlay is made visible and fully opaque before the fade call, and the
                // parent is notified after the fade completes.
                overlayView.IsVisible = true;
                overlayView.Opacity = 1.0;
                await overlayView.FadeTo(1.0, 250, Easing.Linear);

                MainFlightSearchView.ContentViewDidChange(this);
            }
        }

        /// <summary>
        /// Starts the search through the parent view; the date and direction are read from this
        /// view's properties such as FlightDate, IsDepartures and IsValid.
        /// </summary>
        private void OnSearchFlightsButtonTapped(object sender, EventArgs args)
        {
            MainFlightSearchView.StartFlightSearch();
        }
    }
}
