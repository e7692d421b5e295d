/*
 * Runs a multi-step flight search panel: five child panels sit in _contentViews in step order, and
 * four frame and box views mark progress. The Next and Back handlers map the current state to a
 * target state and call IncrementSearchStateTo or DecrementSearchStateTo. Those slide the panels,
 * shrink and grow the progress boxes, commit _currentState, then rerun layout, which parks every
 * other panel one width to the left or right and refreshes both buttons. StartFlightSearch reads
 * the date, flight-number and route panels, sends the request through MFapiMan, shows a
 * cancellable activity overlay and jumps to results. Its callback either hands flights to the
 * results panel or shows an alert that steps back to the entry panel. OnClose reports the chosen
 * flights, or null when the close button is pressed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SharedCode.Model.FlightClasses;
using SharedCode.Model.Mfapi;
using System;
using SharedCode.Model.SQLite;
using SharedCode.Views.Alert;
using SharedCode.UsingResxLocalization;
using SharedCode.Utilities.RateApp;
using SharedCode.Views.AppSkin;
using System.Globalization;
using System.Threading;

namespace SharedCode.Views.FlightSearch
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FlightSeachView : ContentView, IAppSkinMan
    {
        /// <summary>
        /// Raised with a null list from the close button and with the chosen list from
        /// UserDidSelectFlights; both paths raise it on the main thread.
        /// </summary>
        public event EventHandler<List<Flight>> OnClose;

        /// <summary>
        /// Plain backing-field property: setting it does not refresh layout, so the Next button's
        /// enabled state only follows the new mode on the next LayoutView pass, e.g. from
        /// ContentViewDidChange.
        /// </summary>
        public FlightSearchMode CurrentSearchMode { get { return _currentSearchMode; } set { _currentSearchMode = value; } }

        public ContentView Overlay { get; }

        /// <summary>
        /// Raised with null event args at the end of every layout pass that runs, after both
        /// buttons have been updated.
        /// </summary>
        public event EventHandler OnLayoutUpdated;

        /// <summary>
        /// Holds the last non-null skin delivered to AppSkinDidChange. StartActivityIndicator
        /// dereferences it for the cancel label colour, so a skin must have arrived before a search
        /// starts.
        /// </summary>
        private IAppSkin _appSkin;
        /// <summary>
        /// Two-letter code taken from AppResources.Culture. It picks the strings in SetLanguage and
        /// SetButtonText and is also sent with each flight status request.
        /// </summary>
        private string _languageCode;
        /// <summary>
        /// These localised strings are filled once by SetLanguage and used later by the activity
        /// overlay and by FlightNotFoundError.
        /// </summary>
        private string _cancel;
        private string _ok;
        private string _flightsNotFoundMessageFlightNum;
        private string _flightsNotFoundMessageRoute;
        private string _flightsNotFoundTitle;
        /// <summary>
        /// Indexed by the integer value of FlightSearchViewState, so the order the constructor adds
        /// panels in must match the enum's numeric order of the steps.
        /// </summary>
        private List<ContentView> _contentViews = new List<ContentView>();
        /// <summary>
        /// Parallel to _boxViews, four entries each; the frame at _boxIndex gives the full-size
        /// rectangle that the matching box grows back to.
        /// </summary>
        private List<View> _frameViews = new List<View>();
        private List<View> _boxViews = new List<View>();
        /// <summary>
        /// Starts at the enum's default value, which indexes the first panel added (mode
        /// selection); it changes only after a step animation finishes.
        /// </summary>
        private FlightSearchViewState _currentState;
        private FlightSearchMode _currentSearchMode;
        /// <summary>
        /// Position of the active progress box, kept in 0..3. Each Increment moves it forward by
        /// one and each Decrement moves it back by one, however many states the call skips.
        /// </summary>
        private int _boxIndex;
        private string _appType;
        /// <summary>
        /// Both references are created by StartActivityIndicator and cleared by
        /// StopActivityIndicator; a null _activity means no indicator is running.
        /// </summary>
        private ActivityView _activity;
        private StackLayout _activityStack;

        private string _nextText;
        private string _backText;

        /// <summary>
        /// InitializeComponent must run first so that the XAML-named panels, frames and boxes exist
        /// before they are collected into the lists below.
        /// </summary>
        public FlightSeachView(ContentView overlay, string appType)
        {
            InitializeComponent();
            Overlay = overlay;
            
            _contentViews.Add(modeSelectView);
            _contentViews.Add(flightNumberSelectView);
            _contentViews.Add(routeSelectView);
            _contentViews.Add(dateSelectView);
            _contentViews.Add(resultsSelectView);

            // Every child panel gets a reference back to this view before the first layout pass.
            modeSelectView.MainFlightSearchView = this;
            flightNumberSelectView.MainFlightSearchView = this;
            routeSelectView.MainFlightSearchView = this;
            dateSelectView.MainFlightSearchView = this;
            resultsSelectView.MainFlightSearchView = this;
            
            _frameViews.Add(frameView1);
            _frameViews.Add(frameView2);
            _frameViews.Add(frameView3);
            _frameViews.Add(frameView4);

            _boxViews.Add(boxView1);
            _boxViews.Add(boxView2);
            _boxViews.Add(boxView3);
            _boxViews.Add(boxView4);
            
            _appType = appType;
            // Before the first real layout the content layout can still report a negative size, in
            // which case this call does nothing and OnSizeChanged repeats it later.
            LayoutView();
            // Runs after LayoutView, so the button labels are set here rather than during the
            // first layout pass.
            SetLanguage();

            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
        }

        /// <summary>
        /// Unregistration happens in the finalizer, which runs only when the garbage collector
        /// finalizes this view, not at a fixed point such as when the view is closed.
        /// </summary>
        ~FlightSeachView()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }

        /// <summary>
        /// App skin change notification
        /// </summary>
        /// <param name="appSkin">App skin.</param>
        public void AppSkinDidChange(IAppSkin appSkin)
        {
            // A null skin is ignored, so the colours and the skin kept in _appSkin stay as they
            // were.
            if (appSkin == null) { return; }
            _appSkin = appSkin;

            topTitle.TextColor = appSkin.GeneralTextColour;
            topTitle.FontSize = appSkin.MainTitleTextFontSize;

            // The inner boxes take the background colour while their frames and the progress boxes
            // take the foreground colour, so each frame appears as a coloured outline around a
            // background-coloured centre.
            mainStack.BackgroundColor = appSkin.BackGroundColour;
            intBoxView1.BackgroundColor = appSkin.BackGroundColour;
            intBoxView2.BackgroundColor = appSkin.BackGroundColour;
            intBoxView3.BackgroundColor = appSkin.BackGroundColour;
            intBoxView4.BackgroundColor = appSkin.BackGroundColour;

            frameView1.BackgroundColor = appSkin.PrimaryForegroundColour;
            frameView1.OutlineColor = appSkin.PrimaryForegroundColour;
            frameView2.BackgroundColor = appSkin.PrimaryForegroundColour;
            frameView2.OutlineColor = appSkin.PrimaryForegroundColour;
            frameView3.BackgroundColor = appSkin.PrimaryForegroundColour;
            frameView3.OutlineColor = appSkin.PrimaryForegroundColour;
            frameView4.BackgroundColor = appSkin.PrimaryForegroundColour;
            frameView4.OutlineColor = appSkin.PrimaryForegroundColour;

            boxView1.BackgroundColor = appSkin.PrimaryForegroundColour;
            boxView2.BackgroundColor = appSkin.PrimaryForegroundColour;
            boxView3.BackgroundColor = appSkin.PrimaryForegroundColour;
            boxView4.BackgroundColor = appSkin.PrimaryForegroundColour;
            separator.BackgroundColor = appSkin.PrimaryForegroundColour;

            closeButton.TextColor = appSkin.MenuButtonTextColor;
            closeButton.FontSize = appSkin.MenuButtonFontSize;
            closeButton.FontAttributes = appSkin.MenuButtonFontAttributes;
            closeButton.BorderColor = appSkin.MenuButtonBorderColor;
            closeButton.BackgroundColor = appSkin.MenuButtonColor;
            closeButton.CornerRadius = appSkin.MenuButtonCornerRadius;

            // Next and Back only get text styling; unlike the close button, their border,
            // background and corner radius keep their XAML values.
            nextButton.TextColor = appSkin.MenuButtonTextColor;
            nextButton.FontSize = appSkin.MenuButtonFontSize;
            nextButton.FontAttributes = appSkin.MenuButtonFontAttributes;

            backButton.TextColor = appSkin.MenuButtonTextColor;
            backButton.FontSize = appSkin.MenuButtonFontSize;
            backButton.FontAttributes = appSkin.MenuButtonFontAttributes;
        }

        private void SetLanguage()
        {
            // TwoLetterISOLanguageName reduces a regional culture to its language, e.g. "de-AT"
            // gives "de", so every regional variant shares one set of strings.
            CultureInfo culture = AppResources.Culture;
            _languageCode = culture.TwoLetterISOLanguageName;

            string close = null;
            string title = null;

            // The default label shares the English branch, so any language not listed, e.g. "sv",
            // gets the English strings.
            switch (_languageCode)
            {
                case "en":
                default:
                    close = "Close";
                    title = "Search for Flight";
                    _cancel = "Cancel";
                    _ok = "OK";
                    _flightsNotFoundMessageFlightNum = "Please check flight number and dates and try again.";
                    _flightsNotFoundMessageRoute = "Please check your flight dates and, your departure and arrival airports.";
                    _flightsNotFoundTitle = "No flights found";
                    break;
                case "de":
                     close = "Schließen";
                     title = "Suche nach Flug";
                    _cancel = "Stornieren";
                    _ok = "OK";
                    _flightsNotFoundMessageFlightNum = "Überprüfen Sie bitte die Flugnummer und Datum und versuchen Sie es erneut.";
                    _flightsNotFoundMessageRoute = "Bitte überprüfen Sie Ihre Flugdaten und Ihre Abfahrts- und Ankunftsflughäfen.";
                    _flightsNotFoundTitle = "Keine Flüge gefunden";
                    break;
                case "es":
                     close = "Cerca";
                     title = "Búsqueda de Vuelo";
                    _cancel = "Cancelar";
                    _ok = "Okay";
                    _flightsNotFoundMessageFlightNum = "Por favor, compruebe el número de vuelo y las fechas y vuelva a intentarlo.";
                    _flightsNotFoundMessageRoute = "Por favor, compruebe las fechas de sus vuelos y sus aeropuertos de salida y llegada.";
                    _flightsNotFoundTitle = "No se encontraron vuelos";
                    break;
                case "fr":
                     close = "Fermer";
                     title = "Rechercher un vol";
                    _cancel = "Annuler";
                    _ok = "D'accord";
                    _flightsNotFoundMessageFlightNum = "S'il vous plaît vérifier le numéro de vol et les dates et essayez à nouveau.";
                    _flightsNotFoundMessageRoute = "S'il vous plaît vérifier vos dates de vol et, vos aéroports de départ et d'arrivée.";
                    _flightsNotFoundTitle = "Aucun vol trouvé";
                    break;
                case "it":
                     close = "Chiudi";
                     title = "Cerca volo";
                    _cancel = "Annulla";
                    _ok = "OK";
                    _flightsNotFoundMessageFlightNum = "Si prega di verificare il numero del volo e le date e riprovare.";
                    _flightsNotFoundMessageRoute = "Si prega di verificare le date del volo e gli aeroporti di partenza e di arrivo.";
                    _flightsNotFoundTitle = "Nessun volo trovato";
                    break;
                case "ja":
                     close = "閉じる";
                    title = "フライトを検索します";
                    _cancel = "キャンセル";
                    _ok = "オーケー";
                    _flightsNotFoundMessageFlightNum = "フライト番号と日付を確認して、もう一度お試しください。";
                    _flightsNotFoundMessageRoute = "フライトの日付と出発空港と到着空港を確認してください。";
                    _flightsNotFoundTitle = "フライトは見つかりませんでした";
                    break;
                case "ko":
                    _cancel = "취소";
                    _ok = "괜찮아";
                     close = "닫기";
                    title = "비행 검색";
                    _flightsNotFoundMessageFlightNum = "항공편 번호와 날짜를 확인하고 다시 시도하십시오.";
                    _flightsNotFoundMessageRoute = "항공편 날짜와 출발 및 도착 공항을 확인하십시오.";
                    _flightsNotFoundTitle = "항공편을 찾지 못했습니다.";
                    break;
                case "nl":
                    close = "Sluiten";
                    title = "Zoeken naar vlucht";
                    _cancel = "Annuleer";
                    _ok = "Oke";
                    _flightsNotFoundMessageFlightNum = "Controleer het vluchtnummer en de vluchtdata en probeer het opnieuw.";
                    _flightsNotFoundMessageRoute = "Controleer uw vluchtdata en uw vertrek- en aankomstluchthavens.";
                    _flightsNotFoundTitle = "Geen vluchten gevonden";
                    break;
                case "pt":
                    close = "Fechar";
                    title = "Pesquisar Voo";
                    _cancel = "Cancelar";
                    _ok = "OK";
                    _flightsNotFoundMessageFlightNum = "Por favor, verifique o número do voo e as datas e tente novamente.";
                    _flightsNotFoundMessageRoute = "Por favor, verifique as datas de vôo e, sua partida e chegada aeroportos.";
                    _flightsNotFoundTitle = "Não foram encontrados voos";
                    break;
                case "zh":
                    close = "关闭";
                    title = "搜索航班";
                    _cancel = "取消";
                    _ok = "好的";
                    _flightsNotFoundMessageFlightNum = "请检查航班号和日期，然后重试。";
                    _flightsNotFoundMessageRoute = "请检查您的航班日期，以及您的出发和到达机场。";
                    _flightsNotFoundTitle = "没有找到航班";
                    break;
            }
        
            closeButton.Text = close;
            topTitle.Text = title;

            // Must run after _languageCode has been set above, because SetButtonText switches on
            // it.
            SetButtonText();
        }

        /// <summary>
        /// Safe  the size change handler.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnSizeChanged(object sender, EventArgs args)
        {
            // Every size change reruns layout, because the off-screen X positions of the panels
            // are absolute values taken from the current width.
            LayoutView();
        }

        /// <summary>
        /// Content the view did change.
        /// </summary>
        /// <param name="contentView">Content view.</param>
        public void ContentViewDidChange(View contentView)
        {
            // Reruns layout so that Next and Back reflect the latest validity and mode set by the
            // child panels.
            LayoutView();
        }

        private void LayoutView()
        {
            // Thread id 1 is taken to be the UI thread and runs layout at once; any other thread
            // queues it with Device.BeginInvokeOnMainThread, so there it completes later.
            if(Thread.CurrentThread.ManagedThreadId == 1)
            {
                _LayoutView();
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                _LayoutView();
            });
        }

        private void _LayoutView()
        {
            // Xamarin.Forms reports -1 for Width and Height before the first layout pass, so
            // nothing is placed until real sizes exist.
            if (contentLayout.Height < 0 || contentLayout.Width  < 0) { return; }

            // Panels before the current state go one width to the left, later ones one width to
            // the right, and the current one sits at 0. Example with width 360 and the date step
            // current (index 3): indexes 0 to 2 get X = -360, index 3 gets X = 0, index 4 gets X =
            // 360.
            foreach (ContentView contentView in _contentViews)
            {
                double xValue = 0;

                if (_contentViews.IndexOf(contentView) < (int)_currentState)  
                {
                    xValue = -contentLayout.Bounds.Width;
                }
                else if (_contentViews.IndexOf(contentView) > (int)_currentState)
                {
                    xValue = contentLayout.Bounds.Width;
                }

                // Update bounds
                AbsoluteLayout.SetLayoutFlags(contentView, AbsoluteLayoutFlags.HeightProportional | AbsoluteLayoutFlags.WidthProportional);
                // Only width and height are proportional (1.0 fills the layout); X stays an
                // absolute value, which is why it is given in pixels above.
                AbsoluteLayout.SetLayoutBounds(contentView, new Rectangle(xValue, 0f, 1.0f, 1.0f));
            }

            // Button states are refreshed on every pass, so any change of state or validity that
            // reaches LayoutView updates them.
            CheckBackButtonStatus();
            CheckNextButtonStatus();
            OnLayoutUpdated?.Invoke(this, null);
        }
        /// <summary>
        /// Ons the close button clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnCloseButtonClicked(object sender, EventArgs args)
        {
            // Same main-thread rule as LayoutView: the close event is raised either directly or
            // through BeginInvokeOnMainThread.
            if(Thread.CurrentThread.ManagedThreadId == 1)
            {
                OnClose?.Invoke(this, null);
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                OnClose?.Invoke(this, null);
            });
        }

        /// <summary>
        /// Increments the state of the search to.
        /// </summary>
        public async void IncrementSearchStateTo(FlightSearchViewState newSearchState)
        {
            // Asking for the current state is a no-op, so no animation runs and _boxIndex does not
            // move.
            if (_currentState == newSearchState) { return; }

            List<Task> tasks = new List<Task>();

            ContentView currentView = _contentViews[(int)_currentState];
            ContentView newView = _contentViews[(int)newSearchState];
            View currentFrame = _frameViews[_boxIndex];
            View currentBox = _boxViews[_boxIndex];
            View nextFrame = null;
            View nextBox = null;

            // The progress index advances by one. At the last box it is clamped and nextFrame
            // stays null, so neither box animates and only the panels slide.
            _boxIndex++;

            if(_boxIndex >= _boxViews.Count)
            {
                _boxIndex = _boxViews.Count - 1;
            }
            else
            {
                nextFrame = _frameViews[_boxIndex];
                nextBox = _boxViews[_boxIndex];
            }

            Rectangle currentViewRect = currentView.Bounds;
            // The outgoing panel's target is one of its own widths to the left, so it slides fully
            // off screen.
            currentViewRect.X = -currentViewRect.Width;

            tasks.Add(currentView.LayoutTo(currentViewRect, 500, Easing.SinInOut));

            Rectangle currentBoxRect = currentFrame.Bounds;

            if(nextFrame != null)
            {
                // The box shrinks to the centre of its frame, e.g. a frame at (10,10) sized 20x20
                // gives (20,20) sized 0x0.
                currentBoxRect.X += currentBoxRect.Width / 2;
                currentBoxRect.Y += currentBoxRect.Height / 2;
                currentBoxRect.Size = new Size(0, 0);

                tasks.Add(currentBox.LayoutTo(currentBoxRect, 500, Easing.Linear));
            }

            // The incoming panel's target is the layout area minus the horizontal padding, e.g.
            // width 360 with 10 padding each side gives X 10 and width 340.
            Rectangle newViewRect = contentLayout.Bounds;
            newViewRect.Y = 0;
            newViewRect.X = contentLayout.Padding.Left;
            newViewRect.Width -= contentLayout.Padding.Left + contentLayout.Padding.Right;

            // The incoming panel is first placed instantly one width to the right, so it always
            // slides in from the right wherever earlier layout passes left it.
            Rectangle updateViewRect = contentLayout.Bounds;
            updateViewRect.X = currentViewRect.Width;
            updateViewRect.Y = 0;

            newView.Layout(updateViewRect);

            tasks.Add(newView.LayoutTo(newViewRect, 500, Easing.SinInOut));

            Rectangle nextBoxRect = nextFrame != null ? nextFrame.Bounds : new Rectangle();

            if (nextFrame != null)
            {
                Rectangle nextBoxUpdateRect = nextFrame.Bounds;
                nextBoxUpdateRect.X += nextBoxUpdateRect.Size.Width / 2;
                nextBoxUpdateRect.Y += nextBoxUpdateRect.Size.Height / 2;
                nextBoxUpdateRect.Width = 0;
                nextBoxUpdateRect.Height = 0;

                // The next box first snaps to zero size at its frame's centre, awaited for 10 ms,
                // and only then grows to full size, so it appears to pop out of the centre.
                await nextBox.LayoutTo(nextBoxUpdateRect, 10, Easing.Linear);

                tasks.Add(nextBox.LayoutTo(nextBoxRect, 500, Easing.Linear));
            }

            // Wait for animation to complete.
            await Task.WhenAll(tasks.ToArray());

            // The final rectangles are stored as layout bounds so later layout passes do not move
            // the panels and boxes back. LayoutView then resets the panels to proportional bounds,
            // while the boxes keep these values.
            AbsoluteLayout.SetLayoutBounds(currentView, currentViewRect);
            AbsoluteLayout.SetLayoutBounds(newView, newViewRect);
            AbsoluteLayout.SetLayoutBounds(currentBox, currentBoxRect);

            if (nextFrame != null)
            {
                AbsoluteLayout.SetLayoutBounds(nextBox, nextBoxRect);
            }

            // The state is committed only after the animations end; until then Next, Back and
            // layout still see the old state.
            _currentState = newSearchState;
            LayoutView();
        }
        /// <summary>
        /// Decrements the state of the search to.
        /// </summary>
        public async void DecrementSearchStateTo(FlightSearchViewState newSearchState)
        {
            // Mirrors IncrementSearchStateTo with the directions reversed: the old panel leaves to
            // the right, the new one enters from the left, and the progress moves back one box.
            if (_currentState == newSearchState) { return; }

            List<Task> tasks = new List<Task>();

            ContentView currentView = _contentViews[(int)_currentState];
            ContentView newView = _contentViews[(int)newSearchState];
            View currentFrame = _frameViews[_boxIndex];
            View currentBox = _boxViews[_boxIndex];
            View nextFrame = null;
            View nextBox = null;

            // At the first box the index is clamped to 0 and nextFrame stays null, so only the
            // panels slide.
            _boxIndex--;

            if (_boxIndex < 0)
            {
                _boxIndex = 0;
            }
            else
            {
                nextFrame = _frameViews[_boxIndex];
                nextBox = _boxViews[_boxIndex];
            }

            Rectangle currentViewRect = currentView.Bounds;

            // The outgoing panel slides one width to the right.
            currentViewRect.X = contentLayout.Width;
            tasks.Add(currentView.LayoutTo(currentViewRect, 500, Easing.SinInOut));

            Rectangle currentBoxRect = currentFrame.Bounds;

            if (nextFrame != null)
            {
                currentBoxRect.X += currentBoxRect.Width / 2;
                currentBoxRect.Y += currentBoxRect.Height / 2;
                currentBoxRect.Size = new Size(0, 0);
                tasks.Add(currentBox.LayoutTo(currentBoxRect, 500, Easing.Linear));
            }

            Rectangle newViewRect = contentLayout.Bounds;

            Rectangle updateViewRect = contentLayout.Bounds;
            // The incoming panel is placed instantly one width to the left before it slides to its
            // padded position.
            updateViewRect.X = -currentViewRect.Width;
            updateViewRect.Y = 0;

            newView.Layout(updateViewRect);

            newViewRect.X = contentLayout.Padding.Left;
            newViewRect.Y = 0;
            newViewRect.Width -= contentLayout.Padding.Left + contentLayout.Padding.Right;

            tasks.Add(newView.LayoutTo(newViewRect, 500, Easing.SinInOut));

            Rectangle nextBoxRect = nextFrame != null ? nextFrame.Bounds : new Rectangle();

            if (nextFrame != null)
            {
                Rectangle nextBoxUpdateRect = nextFrame.Bounds;
                nextBoxUpdateRect.X += nextBoxUpdateRect.Size.Width / 2;
                nextBoxUpdateRect.Y += nextBoxUpdateRect.Size.Height / 2;
                nextBoxUpdateRect.Width = 0;
                nextBoxUpdateRect.Height = 0;

                await nextBox.LayoutTo(nextBoxUpdateRect, 10, Easing.Linear);

                tasks.Add(nextBox.LayoutTo(nextBoxRect, 500, Easing.Linear));
            }

            // Wait for animation to complete.
            await Task.WhenAll(tasks.ToArray());

            // The final rectangles are stored as layout bounds, for the same reason as in
            // IncrementSearchStateTo.
            AbsoluteLayout.SetLayoutBounds(currentView, currentViewRect);
            AbsoluteLayout.SetLayoutBounds(newView, newViewRect);
            AbsoluteLayout.SetLayoutBounds(currentBox, currentBoxRect);

            if (nextFrame != null)
            {
                AbsoluteLayout.SetLayoutBounds(nextBox, nextBoxRect);
            }

            _currentState = newSearchState;

            LayoutView();
        }

        private void SetButtonText()
        {
            // Same language mapping as SetLanguage, with English for any unlisted code.
            switch (_languageCode)
            {
                case "en":
                default:
                    _nextText = "Next";
                    _backText = "Back";
                    break;
                case "de":
                    _nextText = "Nächste";
                    _backText = "Zurück";
                    break;
                case "es":
                    _nextText = "Próximo";
                    _backText = "Regresar";
                    break;
                case "fr":
                    _nextText = "Prochain";
                    _backText = "Retour";
                    break;
                case "it":
                    _nextText = "Prossimo";
                    _backText = "Indietro";
                    break;
                case "ja":
                    _nextText = "次";
                    _backText = "戻る";
                    break;
                case "ko":
                    _nextText = "다음";
                    _backText = "돌아 가기";
                    break;
                case "nl":
                    _nextText = "Volgende";
                    _backText = "Terug";
                    break;
                case "pt":
                    _nextText = "Próximo";
                    _backText = "Volte";
                    break;
                case "zh":
                    _nextText = "下一个";
                    _backText = "回去";
                    break;
            }

            nextButton.Text = _nextText;
            backButton.Text = _backText;
        }

        /// <summary>
        /// Ons the next button clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnNextButtonClicked(object sender, EventArgs args)
        {
            // The guard ignores taps while Next is disabled by CheckNextButtonStatus.
            if (!nextButton.IsEnabled) { return; }

            switch(_currentState)
            {
                case FlightSearchViewState.ModeSelection:
                    // From mode selection the target depends on the chosen mode, skipping the
                    // branch not taken; with no mode chosen nothing happens.
                    if(CurrentSearchMode == FlightSearchMode.FlightNumber)
                    {
                        IncrementSearchStateTo(FlightSearchViewState.FlightNumber);
                    }
                    else if (CurrentSearchMode == FlightSearchMode.Route)
                    {
                        IncrementSearchStateTo(FlightSearchViewState.Route);
                    }
                    break;
                case FlightSearchViewState.FlightNumber:
                    IncrementSearchStateTo(FlightSearchViewState.DateSelection);
                    break;
                case FlightSearchViewState.Route:
                    IncrementSearchStateTo(FlightSearchViewState.DateSelection);
                    break;
                case FlightSearchViewState.DateSelection:
                    IncrementSearchStateTo(FlightSearchViewState.ResultsSelection);
                    break;
                // Results is the last step; the search itself is started through
                // StartFlightSearch, not by Next.
                case FlightSearchViewState.ResultsSelection:
                    break;
            }
        }

        /// <summary>
        /// Ons the back button clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnBackButtonClicked(object sender, EventArgs args)
        {
            if (!backButton.IsEnabled) { return; }
         
            switch (_currentState)
            {
                // There is no step before mode selection, so Back does nothing here.
                case FlightSearchViewState.ModeSelection:
                    break;
                case FlightSearchViewState.FlightNumber:
                    DecrementSearchStateTo(FlightSearchViewState.ModeSelection);
                    break;
                case FlightSearchViewState.Route:
                    DecrementSearchStateTo(FlightSearchViewState.ModeSelection);
                    break;
                case FlightSearchViewState.DateSelection:
                    // Back from the date step returns to whichever entry panel the current mode
                    // used; with no mode set nothing happens.
                    if(CurrentSearchMode == FlightSearchMode.FlightNumber)
                    {
                        DecrementSearchStateTo(FlightSearchViewState.FlightNumber);
                    }
                    else if(CurrentSearchMode == FlightSearchMode.Route)
                    {
                        DecrementSearchStateTo(FlightSearchViewState.Route);
                    }
                    break;
                case FlightSearchViewState.ResultsSelection:
                    DecrementSearchStateTo(FlightSearchViewState.DateSelection);
                    break;
            }
        }
        /// <summary>
        /// Checks the next button status.
        /// </summary>
        private void CheckNextButtonStatus()
        {
            // On the results step Next is hidden as well as disabled; on every other step it is
            // visible and enabled by the switch below.
            if (_currentState == FlightSearchViewState.ResultsSelection)
            {
                nextButton.IsVisible = false;
                nextButton.IsEnabled = false;
                return;
            }
            else { nextButton.IsVisible = true; }

            switch(_currentState)
            {
                case FlightSearchViewState.ModeSelection:
                        if(CurrentSearchMode != FlightSearchMode.None) { nextButton.IsEnabled = true; }
                        else { nextButton.IsEnabled = false; }
                    break;
                case FlightSearchViewState.FlightNumber:
                        if (flightNumberSelectView.IsValid) { nextButton.IsEnabled = true; }
                        else { nextButton.IsEnabled = false; }
                    break;
                case FlightSearchViewState.Route:
                        if (routeSelectView.IsValid) { nextButton.IsEnabled = true; }
                        else { nextButton.IsEnabled = false; }
                    break;
                case FlightSearchViewState.DateSelection:
                        // Next from the date step is enabled only once the results panel already
                        // holds at least one flight, e.g. after a finished search followed by a
                        // step back.
                        if(resultsSelectView.FlightResults.Count > 0) { nextButton.IsEnabled = true; }
                        else { nextButton.IsEnabled = false; }
                    break;
                case FlightSearchViewState.ResultsSelection:
                    break;
            }
        }
        /// <summary>
        /// Checks the back button status.
        /// </summary>
        private void CheckBackButtonStatus()
        {
            // Back is hidden and disabled only on the first step, and enabled everywhere else
            // without any validity check.
            if (_currentState == FlightSearchViewState.ModeSelection)
            {
                backButton.IsVisible = false;
                backButton.IsEnabled = false;
            }
            else
            {
                backButton.IsVisible = true;
                backButton.IsEnabled = true;
            }
        }
        /// <summary>
        /// Starts the flight search.
        /// </summary>
        public void StartFlightSearch()
        {
            // With no search mode chosen, no request is sent.
            switch(_currentSearchMode)
            {
                case FlightSearchMode.FlightNumber:
                    FlightNumberSearch();
                    break;
                case FlightSearchMode.Route:
                    RouteSearch();
                    break;
            }
        }

        private void FlightNumberSearch()
        {
            bool isDeparture = dateSelectView.IsDepartures;
            DateTime date = dateSelectView.SelectedDate;
            string flightNum = flightNumberSelectView.FlightNumber;
            Airline airline = flightNumberSelectView.Airline;

            // The request is sent only with a non-blank flight number, an airline with a non-blank
            // ICAO code and a date whose year is greater than 2016; otherwise the method returns
            // without an alert or a state change.
            if (!string.IsNullOrWhiteSpace(flightNum) && airline != null && 
                !string.IsNullOrWhiteSpace(airline.Icao) && date.Year > 2016)
            {
                // A new API manager is created for each search and given the app type passed to
                // the constructor.
                MFapiMan mfApiMan = new MFapiMan(_appType);

                // Completion handler for flight status requets.
                Action<bool, MFStatusResponseRoot> handler = async (bool success, MFStatusResponseRoot mfapiResponse) =>
                {
                    // A failed request shows the not-found alert too, and the activity indicator
                    // is stopped whatever the answer.
                    if (success && mfapiResponse != null)
                    {
                        MFapiResponseProcessor processor = new MFapiResponseProcessor();
                        // ToList never returns null, so in effect the check below only tests
                        // whether any flight came back.
                        List<Flight> flights = mfapiResponse.flightStatuses.Select(f => processor.CreateNewFlightWithStatus(f)).ToList();

                        if (flights != null && flights.Count > 0)
                        {
                            resultsSelectView.DidReceiveNewFlights(flights);
                            // A flight-number search adds 0.5 to the ad counter, where a route
                            // search adds 1; both add 3 to the rating counter.
                            InterstitialAdMan.SharedInstance.IncrementAdCounter(0.5);
                            RateApp.SharedInstance.IncrementRating(3f);
                        }
                        else
                        {
                            FlightNotFoundError();
                        }
                    }
                    else
                    {
                        FlightNotFoundError();
                    }

                    // Stop activity indicator.
                    await StopActivityIndicator();
                };

                // The request is sent first, and the results panel, overlay and step change are
                // set up right after. The handler stops the overlay whatever the outcome.
                mfApiMan.GetFlightStatusesByFlightNumber(handler, airline.Icao, flightNum, isDeparture,
                    date.Year, date.Month, date.Day, _languageCode);
                resultsSelectView.FlightSearchInstigated();
                StartActivityIndicator();
                // Jumps straight to the results step while the request is still pending; the
                // progress moves on by one box.
                IncrementSearchStateTo(FlightSearchViewState.ResultsSelection);
            }
        }

        private void RouteSearch()
        {
            bool isDeparture = dateSelectView.IsDepartures;
            DateTime date = dateSelectView.SelectedDate;
            Airport origin = routeSelectView.Origin;
            Airport destination = routeSelectView.Destination;
            Airline airline = routeSelectView.Airline;

            // Both airports and the date check are required; the airline is optional here, unlike
            // in a flight-number search.
            if (origin != null && destination != null && date.Year > 2016)
            {
                MFapiMan mfApiMan = new MFapiMan(_appType);

                // Completion handler for flight status requets.
                Action<bool, MFStatusResponseRoot> handler = async (bool success, MFStatusResponseRoot mfapiResponse) =>
                {
                    MFapiResponseProcessor processor = new MFapiResponseProcessor();
                    // A failed request has no response, and shows the not-found alert.
                    List<Flight> flights = success && mfapiResponse != null ? mfapiResponse.flightStatuses.Select(f => processor.CreateNewFlightWithStatus(f)).ToList() : null;

                    if (flights != null && flights.Count > 0)
                    {
                        resultsSelectView.DidReceiveNewFlights(flights);
                        InterstitialAdMan.SharedInstance.IncrementAdCounter(1);
                        RateApp.SharedInstance.IncrementRating(3f);
                    }
                    else
                    {
                        FlightNotFoundError();
                    }

                    // Stop activity indicator.
                    await StopActivityIndicator();
                };

                // The ICAO code is preferred, with IATA as the fallback, e.g. a blank Icao and an
                // Iata of "LHR" sends "LHR".
                string oCode = string.IsNullOrWhiteSpace(origin.Icao) ? origin.Iata : origin.Icao;
                string dCode = string.IsNullOrWhiteSpace(destination.Icao) ? destination.Iata : destination.Icao;
                // With no airline selected a null airline code is sent, so the search is not
                // narrowed to one airline.
                string code = airline?.Icao;

                mfApiMan.GetFlightStatusesByRoute(handler, oCode, dCode, isDeparture,
                date.Year, date.Month, date.Day, code, _languageCode);
                resultsSelectView.FlightSearchInstigated();
                StartActivityIndicator();
                IncrementSearchStateTo(FlightSearchViewState.ResultsSelection);
            }
        }

        private void FlightNotFoundError()
        {
            string message = "";

            // Only flight-number mode gets its own message; every other mode, None included, gets
            // the route text.
            if (CurrentSearchMode == FlightSearchMode.FlightNumber)
            {
                message = _flightsNotFoundMessageFlightNum;
            }
            else
            {
                message = _flightsNotFoundMessageRoute;
            }

            // After the alert is dismissed, the view steps back from results straight to the entry
            // panel for the mode, skipping the date step; with no mode set it stays put.
            Action completion = () =>
            {
                switch (CurrentSearchMode)
                {
                    case FlightSearchMode.FlightNumber:
                        DecrementSearchStateTo(FlightSearchViewState.FlightNumber);
                        break;
                    case FlightSearchMode.Route:
                        DecrementSearchStateTo(FlightSearchViewState.Route);
                        break;
                }
            };

            // The alert uses the localised title and OK text from SetLanguage, and the completion
            // above runs after it is dismissed.
            Alert.Alert.DisplayAlert(_flightsNotFoundTitle, message, _ok, completion);
        }

        /// <summary>
        /// Users the did select flights.
        /// </summary>
        /// <param name="flights">Flights.</param>
        public void UserDidSelectFlights(List<Flight> flights)
        {
            // Raises OnClose with the selected flights, following the same main-thread rule as the
            // close button.
            if(Thread.CurrentThread.ManagedThreadId == 1) { OnClose?.Invoke(this, flights); return; }

            Device.BeginInvokeOnMainThread(() => { OnClose?.Invoke(this, flights); });
        }
        /// <summary>
        /// Starts the activity indicator.
        /// </summary>
        private async void StartActivityIndicator()
        {
            // A new overlay stack is built for every search and replaces any earlier one in
            // contentOverlay.
            _activityStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            _activity = new ActivityView()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            _activityStack.Children.Add(_activity);

            // The cancel label takes its colour from the last received skin, so this needs
            // _appSkin to be set.
            FramedLabelButton cancel = new FramedLabelButton()
            {
                Text = _cancel,
                TextColor = _appSkin.PrimaryForegroundColour,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End
            };

            // A tap on cancel runs StopActivityIndicator through OnActivityCancelled.
            cancel.OnTapped += OnActivityCancelled;

            _activityStack.Children.Add(cancel);

            // The overlay is shown fully opaque straight away; the indicator starts only after the
            // 250 ms fade has been awaited.
            contentOverlay.Content = _activityStack;
            contentOverlay.IsVisible = true;
            contentOverlay.Opacity = 1;

            await contentOverlay.FadeTo(1, 250, Easing.Linear);

            _activity.Start();
        }

        /// <summary>
        /// Stops the activity indicator.
        /// </summary>
        private async Task StopActivityIndicator()
        {
            // Clears _activity and _activityStack, so a second call, e.g. when the answer comes
            // after the user cancelled, finds _activity null and has nothing to stop.
            _activity?.Stop();

            // The overlay fades out before it is hidden and before both references are cleared.
            await contentOverlay.FadeTo(0, 250, Easing.Linear);

            contentOverlay.IsVisible = false;
            _activity = null;
            _activityStack = null;
        }

        /// <summary>
        /// Cancelling only hides the overlay: the view stays on the results step, and the request's
        /// handler still runs when the answer arrives.
        /// </summary>
        private async void OnActivityCancelled(object sender, EventArgs args)
        {
            await StopActivityIndicator();
        }
    }
}
