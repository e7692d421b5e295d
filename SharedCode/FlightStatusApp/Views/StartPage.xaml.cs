/*
 * Runs the start screen of a flight-tracking page: it lists saved flights as summary rows, shows
 * the selected flight in a status view, and slides a search panel and a detailed status panel over
 * the list. Every layout rectangle depends on the shared `_advertReceived` flag, so moving the ad
 * banner on or off screen re-flows the status view, the list stack and any open panel together.
 * Flights come from the app controller and pass through `AddToFlightList`, which rebuilds order,
 * selection, row backgrounds and nav-bar state in a fixed sequence. Database-update callbacks show
 * a progress overlay, and while the overlay is visible no new banner is animated in.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SharedCode.Model.FlightClasses;
using SharedCode.Model.SQLite;
using SharedCode.FlightContentViews;
using SharedCode.Model.AppController;
using SharedCode.FlightContentViews.DetailedFlightStatus;
using SharedCode.Views;
using SharedCode.Views.FlightSearch;
using SharedCode.Utilities;
using SharedCode.Views.AppSkin;
using SharedCode.UsingResxLocalization;
using SharedCode.Utilities.DeploymentInfo;
using SharedCode.Utilities.RateApp;

namespace FlightStatusApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : ContentPage, IAppSkinMan
    {
        /// <summary>
        /// Shared controller that loads, sorts, saves and deletes flights and records the current
        /// flight.
        /// </summary>
        AppController _appController = AppController.SharedInstance;

        /// <summary>
        /// Last skin received through `AppSkinDidChange`, kept for later styling.
        /// </summary>
        IAppSkin _appSkin;

        /// <summary>
        /// Progress view placed in the overlay during a database update; it is null when no update
        /// is running.
        /// </summary>
        DbUpdatingView _dbUpdatingView;

        /// <summary>
        /// True while the banner is placed below the nav bar; every rect helper and `LayoutView`
        /// branch on it.
        /// </summary>
        bool _advertReceived;

        string _languageCode;

        string _appType;

        /// <summary>
        /// Cache of summary rows, matched to flights by reference; it can hold rows that are no
        /// longer in `flightList` until `PurgeFlightViews` runs.
        /// </summary>
        List<FlightSummaryView> _flightViews = new List<FlightSummaryView>();

        /// <summary>
        /// Flights that back the rows; `SetSelection` chooses from this list.
        /// </summary>
        List<Flight> AllFlights = new List<Flight>();
        Flight SelectedFlight;

        /// <summary>
        /// Interstitial unit id set per platform; it stays null on platforms other than iOS and
        /// Android.
        /// </summary>
        string _interstitialAdUnitID;
        /// <summary>
        /// Set once interstitials have been started; `OnResume` and `OnSleep` clear it so the next
        /// trigger starts them again.
        /// </summary>
        bool _interstitialAdsStarted;

        /// <summary>
        /// When true, every cached row shows its delete control and the nav bar shows the aircraft
        /// icon.
        /// </summary>
        bool IsInDeletionMode { get; set; }

        /// <summary>
        /// True only while `ScrollToSelection` is scrolling, so `OnScrolled` can ignore scrolls the
        /// code made itself.
        /// </summary>
        bool _appIsScrolling;

        /// <summary>
        /// Created the first time the action button is tapped and discarded after a search returns
        /// flights.
        /// </summary>
        FlightSeachView flightSearchView;

        /// <summary>
        /// Non-null from the moment the detailed panel is added until its close animation finishes;
        /// the expand tap uses this to choose between open and close.
        /// </summary>
        DetailedFlightStatusView DetailedFlightView { get; set; }

        /// <summary>
        /// Construction order matters. Ad ids and app type are set before anything can start ads or
        /// query the controller. The nav-bar button starts blank because the list is still empty.
        /// Saved flights load asynchronously, so the constructor returns before any rows exist.
        /// </summary>
        public StartPage()
        {
            InitializeComponent();
            SetAdUnitID();
            SetAppType();
            SetNavBarRightButton();
            SetDataBaseCallBacks();

            SetLanguage();

            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
            _appController.PurgeNumDays = 14;

            // `SetFlightList` is async void and not awaited; rows, selection and the nav-bar icon
            // are filled in when the load completes.
            SetFlightList();

            AppLifeCycleEventMan.SetActionForOnResume(
                this,
                i =>
                {
                    OnResume();
                });
            AppLifeCycleEventMan.SetActionForOnSleep(
                this,
                i =>
                {
                    OnSleep();
                });
        }

        /// <summary>
        /// Unregisters from skin notifications when the page is finalized.
        /// </summary>
        ~StartPage()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }

        /// <summary>
        /// On each resume the interstitial flag is reset, and 1 is passed to the rating counter.
        /// </summary>
        void OnResume()
        {
            _interstitialAdsStarted = false;
            RateApp.SharedInstance.IncrementRating(1);
        }

        void OnSleep()
        {
            _interstitialAdsStarted = false;
        }

        /// <summary>
        /// Applies skin colours and fonts to the background, action button and empty-list label. A
        /// null skin is ignored, and the search view is styled only if it already exists.
        /// </summary>
        public void AppSkinDidChange(IAppSkin appSkin)
        {
            if (appSkin != null)
            {
                _appSkin = appSkin;
                mainAbsLayout.BackgroundColor = appSkin.BackGroundColour;
                mainStack.BackgroundColor = appSkin.BackGroundColour;
                if (flightSearchView != null)
                {
                    flightSearchView.BackgroundColor = appSkin.BackGroundColour;
                }
                actionButton.BackgroundColor = appSkin.ActionButtonColor;
                actionButton.CornerRadius = appSkin.ActionButtonCornerRadius;
                actionButton.BorderColor = appSkin.ActionButtonBorderColor;
                actionButton.TextColor = appSkin.ActionButtonTextColor;
                actionButton.FontSize = appSkin.ActionButtonFontSize;
                actionButton.FontAttributes = appSkin.ActionButtonFontAttributes;


                NoFlightsLabel.FontSize = appSkin.MainTitleTextFontSize;
                NoFlightsLabel.TextColor = appSkin.PrimaryForegroundColour;
                NoFlightsLabel.FontAttributes = FontAttributes.Bold;
            }
        }

        /// <summary>
        /// Selection and language are refreshed before layout, because `LayoutView` sets the button
        /// text from `_languageCode`.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            SetSelection();
            SetLanguage();
            LayoutView();
        }

        /// <summary>
        /// Re-runs the full layout whenever the page's view changes size, for example on rotation.
        /// </summary>
        public void OnViewDidChangeSize(object sender, EventArgs e)
        {
            LayoutView();
        }
            
        /// <summary>
        /// Sets the absolute bounds of the banner, status view, list stack and any open panels,
        /// without animation, for the current ad state. It is called on appear, on size change and
        /// when the search view reports a layout.
        /// </summary>
        void LayoutView()
        {
            // Xamarin reports -1 for sizes before the first layout pass, and a rect computed from
            // those values would be meaningless.
            if(mainAbsLayout.Height < 0 || mainAbsLayout.Width < 0)
            {
                return;
            }

            navBar.SetTitle(DependencyService.Get<IDeploymentInfo>().DisplayName);

            SetActionButtonText();

            // The current bounds serve as defaults; every branch below replaces them, except for
            // panels that do not exist.
            Rectangle mainStackRect = mainStack.Bounds;
            Rectangle adBannerRect = adBanner.Bounds;
            Rectangle fsvRect = flightSearchView != null ? flightSearchView.Bounds : Rectangle.Zero;
            Rectangle flightStatusViewRect = FlightStatusView.Bounds;
            Rectangle detailedFSVRect = DetailedFlightView != null ? DetailedFlightView.Bounds : Rectangle.Zero;

            if (_advertReceived)
            {
                adBannerRect = AdBannerRectAdOnScreen();
                mainStackRect = MainStackRectAdOnScreen();
                flightStatusViewRect = FlightStatusViewAdOnScreen();
                if (flightSearchView != null)
                {
                    if (flightSearchView.IsVisible)
                    {
                        fsvRect = FSVRectAdOnScreen();
                    }
                    else
                    {
                        // A hidden search view is kept just below the bottom edge, so it can slide
                        // up later.
                        fsvRect = FSVOffScreenRect();
                    }
                }
                if (DetailedFlightView != null)
                {
                    if (DetailedFlightView.IsVisible)
                    {
                        detailedFSVRect = DetailedFlightStatusViewAdOnScreen();
                    }
                    else
                    {
                        detailedFSVRect = DetailedFlightStatusViewOffScreenRect();
                    }
                }
            }
            else
            {
                adBannerRect = AdBannerRectAdOffScreen();
                mainStackRect = MainStackRectAdOffScreen();
                flightStatusViewRect = FlightStatusViewAdOffScreen();
                if (flightSearchView != null)
                {
                    if (flightSearchView.IsVisible)
                    {
                        fsvRect = FSVRectAdOffScreen();
                    }
                    else
                    {
                        fsvRect = FSVOffScreenRect();
                    }
                }
                if (DetailedFlightView != null)
                {
                    if (DetailedFlightView.IsVisible)
                    {
                        detailedFSVRect = DetailedFlightStatusViewAdOffScreen();
                    }
                    else
                    {
                        detailedFSVRect = DetailedFlightStatusViewOffScreenRect();
                    }
                }
            }

            if (flightSearchView != null)
            {
                AbsoluteLayout.SetLayoutBounds(flightSearchView, fsvRect);
            }
            if (DetailedFlightView != null)
            {
                AbsoluteLayout.SetLayoutBounds(DetailedFlightView, detailedFSVRect);
            }
            AbsoluteLayout.SetLayoutBounds(FlightStatusView, flightStatusViewRect);
            AbsoluteLayout.SetLayoutBounds(mainStack, mainStackRect);
            AbsoluteLayout.SetLayoutBounds(adBanner, adBannerRect);
        }

        /// <summary>
        /// Picks the empty-list prompt from the two-letter language of `AppResources.Culture`; any
        /// unlisted language falls back to English.
        /// </summary>
        void SetLanguage()
        {
            System.Globalization.CultureInfo ci = AppResources.Culture;
            _languageCode = ci.TwoLetterISOLanguageName;

            String noFlightsText = "";
            switch(_languageCode)
            {
                case "en":
                    noFlightsText = "Please tap the button below to search for a new flight.";
                    break;
                case "de":
                    noFlightsText = "Bitte tippen Sie auf die Schaltfläche unten, um für einen neuen Flug zu suchen.";
                    break;
                case "es":
                    noFlightsText = "Por favor, pulse en el botón de abajo para buscar un nuevo vuelo.";
                    break;
                case "fr":
                    noFlightsText = "Veuillez appuyer sur le bouton ci-dessous pour rechercher un nouveau vol.";
                    break;
                case "it":
                    noFlightsText = "Si prega di premere il pulsante qui sotto per cercare un nuovo volo.";
                    break;
                case "ja":
                    noFlightsText = "新しいフライトを検索するには、下のボタンをタップしてください。";
                    break;
                case "ko":
                    noFlightsText = "새 항공편을 검색하려면 아래 버튼을 탭하십시오.";
                    break;
                case "nl":
                    noFlightsText = "Tikt u op de onderstaande knop om te zoeken naar een nieuwe vlucht.";
                    break;
                case "pt":
                    noFlightsText = "Por favor, toque no botão abaixo para procurar um novo voo.";
                    break;
                case "zh":
                    noFlightsText = "请点按下面的按钮搜索新航班。";
                    break;
                default:
                    noFlightsText = "Please tap the button below to search for a new flight.";
                    break;
            }

            NoFlightsLabel.Text = noFlightsText;
        }

        //Navbar delete button--------------------------
        void SetNavBarRightButton()
        {
            // The same toggle action is attached in every case; only the icon changes with the
            // mode and row count.
            Action action =
                delegate
                {
                    OnNavBarDeleteButtonTapped();
                };
            if(IsInDeletionMode)
            {
                navBar.SetRightImageSource("aircraftWhite", action);
            }
            else
            {
                if (flightList.Children.Count > 0)
                {
                    navBar.SetRightImageSource("binWhite", action);
                }
                else
                {
                    // With no rows, an empty image name is given, so no delete icon is shown.
                    navBar.SetRightImageSource("", action);
                }
            }
        }

        /// <summary>
        /// Enables the nav-bar right button only while at least one row exists.
        /// </summary>
        void CheckDeletionEnabled()
        {
            if(flightList.Children.Count > 0)
            {
                navBar.EnableRightActionView();
            }
            else
            {
                navBar.DisableRightActionView();
            }
        }

        //Selection---------------------------
        void SetSelection()
        {
            if (AllFlights.Count > 0)
            {
                List<Flight> sortedList = _appController.SortedFlightList(AllFlights);

                Flight firstValid = null;
                foreach (Flight f in sortedList)
                {
                    if (firstValid == null)
                    {
                        firstValid = f;
                    }
                    else
                    {
                        // If all three dates are null, the lifted comparison is false, so that
                        // flight counts as not past and becomes the selection.
                        DateTime? actualArriveTime = f.LatestGateArrDateUTC ?? f.ArrivalDateUTC ?? f.DepartureDateUTC;
                        if(actualArriveTime < DateTime.UtcNow)
                        {
                            break;
                        }
                        else
                        {
                            firstValid = f;
                        }
                    }
                }
                SelectedFlight = firstValid;
            }
        }

        //Flight list-------------------
        async void SetFlightList()
        {
            List<Flight> flights = await _appController.GetSavedFlights();
            flightList.Children.Clear();
            AddToFlightList(flights);
        }

        /// <summary>
        /// Saves the flights through the controller first, then adds their rows.
        /// </summary>
        void AddNewFlights(List<Flight> flights)
        {
            _appController.AddFlights(flights);
            AddToFlightList(flights);
        }

        /// <summary>
        /// Adds one row and one `AllFlights` entry per flight, then runs the dependent steps in
        /// order. Stale cached rows are purged, rows are put in sorted order, the selection is
        /// recomputed, and backgrounds are set from the final row indices. After that the status
        /// view is updated and scrolled to, and visibility and nav-bar state are refreshed. A null
        /// list does nothing.
        /// </summary>
        void AddToFlightList(List<Flight> flights)
        {
            if (flights != null)
            {
                foreach (Flight f in flights)
                {
                    FlightSummaryView fsv = GetSummaryView(f);
                    flightList.Children.Add(fsv);
                    AllFlights.Add(f);
                }
                PurgeFlightViews();
                OrderFlightViews();
                SetSelection();
                SetBackgroundForFlightViews();
                CheckDeletionEnabled();
                CheckSelection();
                ScrollToSelection();
                CheckFlightStatusViewVisibility();
                SetNavBarRightButton();
            }
        }

        /// <summary>
        /// Reuses the cached row whose `Flight` is the same object, or creates and caches a new
        /// selectable row. Either way, the selection and delete handlers are attached before it is
        /// returned.
        /// </summary>
        FlightSummaryView GetSummaryView(Flight flight)
        {
            FlightSummaryView fsv = _flightViews.Where(f => (f.Flight == flight)).FirstOrDefault();
            if (fsv == null)
            {
                fsv = new FlightSummaryView
                {
                    EnableSelection = true,
                    Flight = flight,
                    ShowBottomBorder = true
                };
                _flightViews.Add(fsv);
                
            }
            fsv.OnFlightSelected += OnFlightSelected;
            fsv.OnFlightDeleted += OnFlightCallOutTapped;
            return fsv;
        }

        /// <summary>
        /// The selected row gets the selected background. Other rows alternate by index, so odd
        /// indices use the alternate background; for example, indices 0, 1, 2 give normal,
        /// alternate, normal. Only the row at index 0 gets a top border.
        /// </summary>
        void SetBackgroundForFlightViews()
        {
            foreach (View v in flightList.Children)
            {
                if (v.GetType() == typeof(FlightSummaryView))
                {
                    FlightSummaryView fsv = (FlightSummaryView)v;
                    if (SelectedFlight != null && SelectedFlight == fsv.Flight)
                    {
                        fsv.IsUsingSelectedBackground = true;
                    }
                    else
                    {
                        fsv.IsUsingSelectedBackground = false;
                        fsv.IsAlternateBackground = flightList.Children.IndexOf(v) % 2 == 1;
                    }
                    fsv.ShowTopBorder = flightList.Children.IndexOf(v) == 0;
                }
            }
        }

        /// <summary>
        /// Drops cached rows no longer present in `flightList`, so later lookups and ordering see
        /// only live rows.
        /// </summary>
        void PurgeFlightViews()
        {
            _flightViews.RemoveAll(
                fsv =>
                {
                    return !flightList.Children.Contains(fsv);
                }
            );
        }

        /// <summary>
        /// `RaiseChild` moves a child to the end of the children list. Raising each live row in the
        /// controller's sorted order therefore leaves the rows in that order. For example, sorted
        /// [B, A] raises B and then A, giving children [B, A].
        /// </summary>
        void OrderFlightViews()
        {
            List<Flight> fs = _flightViews.Select(fsv => fsv.Flight).ToList();
            fs = _appController.SortedFlightList(fs);
            foreach (Flight f in fs)
            {
                FlightSummaryView fsv = _flightViews.Where(ff => ff.Flight == f).FirstOrDefault();
                if (fsv != null && flightList.Children.Contains(fsv))
                {
                    flightList.RaiseChild(fsv);
                }
            }
        }

        async void ScrollToFlight(Flight flight)
        {
            FlightSummaryView fsv = null;
            foreach (FlightSummaryView f in _flightViews)
            {
                if (f.Flight == flight)
                {
                    fsv = f;
                    break;
                }
            }

            if(fsv != null)
            {
                double tempY = fsv.Y;
                await scrollView.ScrollToAsync(0, tempY, true);
            }
        }

        //ScrollView
        void OnScrolled(object sender, EventArgs args)
        {
            if(!_appIsScrolling)
            {
                CheckInterstitialAsManStarted();
            }
        }

        /** NavBar handlers */
        void OnNavBarDeleteButtonTapped()
        {
            IsInDeletionMode = !IsInDeletionMode;
            foreach (FlightSummaryView fsv in _flightViews)
            {
                if (IsInDeletionMode)
                {
                    fsv.EnableDeletion = true;
                }
                else
                {
                    fsv.EnableDeletion = false;
                }
            }
            SetNavBarRightButton();
            CheckDeletionEnabled();
        }

        /** Event Handlers */
        void OnFlightSelected(Flight flight, bool isSelected)
        {
            SelectedFlight = flight;
            CheckSelection();
            ScrollToSelection();
            SetBackgroundForFlightViews();
            CheckInterstitialAsManStarted();
        }

        /// <summary>
        /// Handles a row's delete callout. The row leaves the cache and the list, the flight is
        /// deleted through the controller and removed from `AllFlights`, and a deleted selection is
        /// cleared and recomputed from the remaining flights. With no rows left, deletion mode
        /// ends, so the icon does not stay on the aircraft image.
        /// </summary>
        void OnFlightCallOutTapped(FlightSummaryView fsv, Flight flight)
        {
            if (fsv != null)
            {
                if (_flightViews.Contains(fsv))
                {
                    _flightViews.Remove(fsv);
                }
                if (flightList.Children.Contains(fsv))
                {
                    flightList.Children.Remove(fsv);
                }
            }

            if (flight != null)
            {
                _appController.DeleteFlight(flight);
                if (AllFlights.Contains(flight))
                {
                    AllFlights.Remove(flight);
                }
                if (flight == SelectedFlight)
                {
                    SelectedFlight = null;
                    // The status view is cleared first, so it does not keep showing a deleted
                    // flight when `SetSelection` finds nothing.
                    FlightStatusView.Flight = null;
                    SetSelection();
                }
            }

            if (_flightViews.Count == 0)
            {
                IsInDeletionMode = false;
            }
            SetNavBarRightButton();
            CheckDeletionEnabled();
            
            CheckSelection();
            // The remaining rows take their places' backgrounds, borders and selection.
            SetBackgroundForFlightViews();
            CheckFlightStatusViewVisibility();
            CheckInterstitialAsManStarted();
        }

        /// <summary>
        /// Sends the selection to the status view, assigning only when it differs, and records it
        /// as the controller's current flight. A null selection changes nothing.
        /// </summary>
        void CheckSelection()
        {
            if (SelectedFlight != null)
            {
                if (FlightStatusView.Flight != SelectedFlight)
                {
                    FlightStatusView.Flight = SelectedFlight;
                }
                _appController.CurrentFlight = SelectedFlight;
            }
        }

        /// <summary>
        /// Scrolls the list so the selected row is at the top of the viewport. The 500 ms delay
        /// lets rows that were just added or reordered lay out before their Y is read.
        /// </summary>
        async void ScrollToSelection()
        {
            if (SelectedFlight != null)
            {
                FlightSummaryView selectedView = null;
                foreach (FlightSummaryView fsv in _flightViews)
                {
                    if (fsv.Flight == SelectedFlight)
                    {
                        selectedView = fsv;
                        break;
                    }
                }
                if (selectedView != null)
                {
                    await Task.Delay(500);

                    double tempY = selectedView.Y;
                    // The flag brackets the animated scroll, so `OnScrolled` does not treat it as
                    // user activity.
                    _appIsScrolling = true;
                    await scrollView.ScrollToAsync(0, tempY, true);
                    _appIsScrolling = false;
                }
            }
        }

        /// <summary>
        /// Shows the status view when rows exist; otherwise it shows the empty-list prompt in its
        /// place.
        /// </summary>
        void CheckFlightStatusViewVisibility()
        {
            if (flightList.Children.Count > 0)
            {
                FlightStatusView.IsVisible = true;
                NoFlightsLabel.IsVisible = false;
            }
            else
            {
                FlightStatusView.IsVisible = false;
                NoFlightsLabel.IsVisible = true;
            }
        }

        //Hide and Show Detailed flihght view
        void OnFlightStatusViewExpandsTapped(object sender, Flight flight) 
        {
            CheckInterstitialAsManStarted();
            if (DetailedFlightView == null)
            {
                ShowDetailedFlightStatusView();
            }
            else
            {
                CloseDetailedFlightStatusView();
            }
        }

        public void OnDetailedFlightViewDidClose(object sender, EventArgs args)
        {
            CloseDetailedFlightStatusView();
        }

        /// <summary>
        /// Opens the detailed panel for the flight now in the status view; nothing happens when the
        /// status view has no flight. The panel is added just below the bottom edge and slides up
        /// over 500 ms into the list-stack area. Its final rect is then stored as layout bounds, so
        /// later layout passes keep it in place.
        /// </summary>
        async void ShowDetailedFlightStatusView()
        {
            if(FlightStatusView.Flight == null)
            {
                return;
            }

            DetailedFlightView = new DetailedFlightStatusView
            {
                IsVisible = true,
                Flight = FlightStatusView.Flight
            };

            mainAbsLayout.Children.Add(DetailedFlightView, DetailedFlightStatusViewOffScreenRect(), AbsoluteLayoutFlags.None);
            DetailedFlightView.OnClose += OnDetailedFlightViewDidClose;

            Rectangle newViewRect;
            if (_advertReceived)
            {
                newViewRect = DetailedFlightStatusViewAdOnScreen();
            }
            else
            {
                newViewRect = DetailedFlightStatusViewAdOffScreen();
            }
            await DetailedFlightView.LayoutTo(newViewRect, 500, Easing.Linear);
            AbsoluteLayout.SetLayoutBounds(DetailedFlightView, newViewRect);
            DetailedFlightView.ForceLayout();
        }

        /// <summary>
        /// Slides the panel below the bottom edge, then removes it and clears the reference, so the
        /// next expand tap builds a new one.
        /// </summary>
        async void CloseDetailedFlightStatusView()
        {
            if(DetailedFlightView != null)
            {
                await DetailedFlightView.LayoutTo(DetailedFlightStatusViewOffScreenRect(), 500, Easing.Linear);
                mainAbsLayout.Children.Remove(DetailedFlightView);
                DetailedFlightView = null;
            }
        }

        /// <summary>
        /// The detailed panel takes exactly the list-stack area, from below the status view to the
        /// bottom edge.
        /// </summary>
        Rectangle DetailedFlightStatusViewAdOnScreen()
        {
            return MainStackRectAdOnScreen();
        }
        Rectangle DetailedFlightStatusViewAdOffScreen()
        {
            return MainStackRectAdOffScreen();
        }

        /// <summary>
        /// Has the same size as the on-screen panel for the current ad state, but its top sits at
        /// the layout's height, so it is just out of view below.
        /// </summary>
        Rectangle DetailedFlightStatusViewOffScreenRect()
        {
            Rectangle rect;
            if (_advertReceived)
            {
                rect = DetailedFlightStatusViewAdOnScreen();
            }
            else
            {
                rect = DetailedFlightStatusViewAdOffScreen();
            }
            rect.Y = mainAbsLayout.Height;
            return rect;
        }

        /** Set db callbacks */
        void SetDataBaseCallBacks()
        {
            FlightResourcesDbMan db = FlightResourcesDbMan.SharedInstance;
            //Start
            Action<int> startAction =
                delegate
                {
                    OnDataBaseStartUpdate();
                };
            db.AddDataBaseUpdateStartedHandler(this, startAction);
            //Update
            Action<double> updateAction =
                    delegate (double progress)
                    {
                        OnDataBaseUpdateProgress(progress);
                    };
            db.AddDataBaseUpdateProgressHandler(this, updateAction);
            //Complete
            Action<int> completeAction =
                delegate
                {
                    OnDataBaseCompleteUpdate();
                };
            db.AddDataBaseUpdateCompleteHandler(this, completeAction);
        }

        /// <summary>
        /// Puts a centred progress view into the overlay, fades the overlay in and slides the
        /// banner away. Neither task is awaited, so both animations run together.
        /// </summary>
        void OnDataBaseStartUpdate()
        {
            _dbUpdatingView = new DbUpdatingView
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            overlay.Content = _dbUpdatingView;
            ShowOverlay(null);
            MoveAdOffScreen();
        }

        /// <summary>
        /// Progress reports that arrive when no update view exists are ignored.
        /// </summary>
        void OnDataBaseUpdateProgress(double progress)
        {
            if (_dbUpdatingView != null)
            {
                _dbUpdatingView.Progress = progress;
            }
        }

        /// <summary>
        /// The overlay content is cleared only after the fade-out completes. The banner refresh is
        /// requested right away, without waiting for the fade.
        /// </summary>
        void OnDataBaseCompleteUpdate()
        {
            Action act =
                delegate ()
                {
                    overlay.Content = null;
                    _dbUpdatingView = null;
                };
            HideOverlay(act);
            adBanner.RefreshAd();
        }

        /** Add Ad Banner */
        void SetAdUnitID()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    adBanner.AdUnitId = "YOUR_IOS_BANNER_AD_UNIT_ID";
                    _interstitialAdUnitID = "YOUR_IOS_INTERSTITIAL_AD_UNIT_ID";
                    break;
                case Device.Android:
                    adBanner.AdUnitId = "YOUR_ANDROID_BANNER_AD_UNIT_ID";
                    _interstitialAdUnitID = "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";
                    break;
            }
        }

        /// <summary>
        /// Starts interstitial ads at most once until the flag is cleared again by resume or sleep.
        /// </summary>
        void CheckInterstitialAsManStarted()
        {
            if (!_interstitialAdsStarted)
            {
                InterstitialAdMan.SharedInstance.StartInterstitialAds(_interstitialAdUnitID, false);
                _interstitialAdsStarted = true;
            }
        }
            
        /// <summary>
        /// Handles a new banner ad. If a banner is already shown, it waits for both the slide-off
        /// and a 1250 ms pause before bringing the banner back. The banner is not moved on screen
        /// while the overlay is visible.
        /// </summary>
        public async void OnAdReceived(object sender, EventArgs e)
        {
            if (_advertReceived)
            {
                //Wait until the add moves offscreen before animating it back on again
                await Task.WhenAll(MoveAdOffScreen(), Task.Delay(1250));
            }
            if (overlay.IsVisible == false)
            {
                await MoveAdOnScreen();
            }
        }

        /// <summary>
        /// A failed ad load slides the banner and dependent views to their no-ad positions.
        /// </summary>
        public async void OnFailedToReceiveAd(object sender, EventArgs e)
        {
            await MoveAdOffScreen();
        }

        /** Ad Banner onscreen and offscreen le layout */
        async Task MoveAdOnScreen()
        {
            _advertReceived = true;

            Rectangle adRect = AdBannerRectAdOnScreen();
            Rectangle mainStackRect = MainStackRectAdOnScreen();
            Rectangle fsvRect = FSVRectAdOnScreen();
            Rectangle flightStatusViewRect = FlightStatusViewAdOnScreen();
            Rectangle detailedFSVRect = DetailedFlightStatusViewAdOnScreen();

            List<Task> tasks = new List<Task>();
            tasks.Add(adBanner.LayoutTo(adRect, 500, Easing.SinInOut));
            tasks.Add(FlightStatusView.LayoutTo(flightStatusViewRect, 500, Easing.SinInOut));
            tasks.Add(mainStack.LayoutTo(mainStackRect, 500, Easing.SinInOut));
            if (flightSearchView != null && flightSearchView.IsVisible)
            {
                tasks.Add(flightSearchView.LayoutTo(fsvRect, 500, Easing.SinInOut));
            }
            if (DetailedFlightView != null && DetailedFlightView.IsVisible)
            {
                tasks.Add(DetailedFlightView.LayoutTo(detailedFSVRect, 250, Easing.SinInOut));
            }
            await Task.WhenAll(tasks.ToArray());

            //This is required otherwise the autosizing of the view on device rotation will put them in the wrong place
            AbsoluteLayout.SetLayoutBounds(adBanner, AdBannerRectAdOnScreen());
            AbsoluteLayout.SetLayoutBounds(mainStack, MainStackRectAdOnScreen());
            AbsoluteLayout.SetLayoutBounds(FlightStatusView, flightStatusViewRect);
            if (flightSearchView != null && flightSearchView.IsVisible)
            {
                AbsoluteLayout.SetLayoutBounds(flightSearchView, fsvRect);
            }
            if (DetailedFlightView != null && DetailedFlightView.IsVisible)
            {
                AbsoluteLayout.SetLayoutBounds(DetailedFlightView, detailedFSVRect);
            }
        }

        /// <summary>
        /// Keeps the banner's own size, puts its top at the nav bar's bottom edge and centres it
        /// horizontally. For example, a 400-wide layout with a 320-wide banner gives X = 40.
        /// </summary>
        Rectangle AdBannerRectAdOnScreen()
        {
            Rectangle rect = adBanner.Bounds;
            rect.Y = navBar.Y + navBar.Height;
            rect.X = Math.Round((mainAbsLayout.Width - adBanner.Bounds.Width) / 2);
            return rect;
        }

        /// <summary>
        /// Fills from the bottom of the ad-on status view to the bottom edge. For example, with the
        /// nav bar ending at 64, a 50-high banner and a 200-high status view, Y = 314, and in a
        /// 900-high layout the height is 586.
        /// </summary>
        Rectangle MainStackRectAdOnScreen()
        {
            Rectangle rect = mainAbsLayout.Bounds;
            Rectangle statusViewRect = FlightStatusViewAdOnScreen();
            rect.Y = statusViewRect.Y + statusViewRect.Height;
            rect.Height = mainAbsLayout.Height - rect.Y;
            return rect;
        }

        /// <summary>
        /// Full width, starting below the nav bar and banner. Its height is half the width, capped
        /// at a third of the layout height and rounded up. For example, 400 × 900 gives 200, while
        /// 900 × 400 gives 450, capped to 133.33 and then raised to 134.
        /// </summary>
        Rectangle FlightStatusViewAdOnScreen()
        {
            Rectangle rect = mainAbsLayout.Bounds;
            rect.Y = navBar.Y + navBar.Height + adBanner.Height;
            double height = rect.Width * 0.5;
            if (height > mainAbsLayout.Bounds.Height / 3)
            {
                height = mainAbsLayout.Bounds.Height / 3;
            }
            rect.Height = Math.Ceiling(height);
            return rect;
        }

        /// <summary>
        /// The flag is cleared first, so layout during the animation uses the no-ad rects. The
        /// views animate over 250 ms, and the same rects are then stored as layout bounds.
        /// </summary>
        async Task MoveAdOffScreen()
        {
            _advertReceived = false;

            Rectangle adRect = AdBannerRectAdOffScreen();
            Rectangle mainStackRect = MainStackRectAdOffScreen();
            Rectangle fsvRect = FSVRectAdOffScreen();
            Rectangle flightStatusViewRect = FlightStatusViewAdOffScreen();
            Rectangle detailedFSVRect = DetailedFlightStatusViewAdOffScreen();

            List<Task> tasks = new List<Task>();
            tasks.Add(adBanner.LayoutTo(adRect, 250, Easing.SinInOut));
            tasks.Add(FlightStatusView.LayoutTo(flightStatusViewRect, 250, Easing.SinInOut));
            tasks.Add(mainStack.LayoutTo(mainStackRect, 250, Easing.SinInOut));
            if (flightSearchView != null && flightSearchView.IsVisible)
            {
                tasks.Add(flightSearchView.LayoutTo(fsvRect, 250, Easing.SinInOut));
            }
            if (DetailedFlightView != null && DetailedFlightView.IsVisible)
            {
                tasks.Add(DetailedFlightView.LayoutTo(detailedFSVRect, 250, Easing.SinInOut));
            }
            await Task.WhenAll(tasks.ToArray());

            //This is required otherwise the autosizing of the view on device rotation will put them in the wrong place
            AbsoluteLayout.SetLayoutBounds(adBanner, adRect);
            AbsoluteLayout.SetLayoutBounds(mainStack, mainStackRect);
            AbsoluteLayout.SetLayoutBounds(FlightStatusView, flightStatusViewRect);
            if (flightSearchView != null && flightSearchView.IsVisible)
            {
                AbsoluteLayout.SetLayoutBounds(flightSearchView, fsvRect);
            }
            if (DetailedFlightView != null && DetailedFlightView.IsVisible)
            {
                AbsoluteLayout.SetLayoutBounds(DetailedFlightView, detailedFSVRect);
            }
        }

        /// <summary>
        /// Places the banner so its bottom edge meets the nav bar's bottom edge, with the same
        /// horizontal centring as on screen.
        /// </summary>
        Rectangle AdBannerRectAdOffScreen()  
        {
            Rectangle rect = adBanner.Bounds;
            rect.Y = navBar.Y + navBar.Height - adBanner.Height;
            rect.X = Math.Round((mainAbsLayout.Width - adBanner.Bounds.Width) / 2);
            return rect;
        }

        /// <summary>
        /// Fills from the bottom of the no-ad status view to the bottom edge.
        /// </summary>
        Rectangle MainStackRectAdOffScreen() 
        {
            Rectangle rect = mainAbsLayout.Bounds;
            Rectangle statusViewRect = FlightStatusViewAdOffScreen();
            rect.Y = statusViewRect.Y + statusViewRect.Height;
            rect.Height = mainAbsLayout.Height - rect.Y;
            return rect;
        }

        /// <summary>
        /// Same sizing rule as the ad-on variant, but it starts directly below the nav bar.
        /// </summary>
        Rectangle FlightStatusViewAdOffScreen()
        {
            Rectangle rect = mainAbsLayout.Bounds;
            rect.Y = navBar.Y + navBar.Height;
            double height = rect.Width * 0.5;
            if(height > mainAbsLayout.Bounds.Height / 3)
            {
                height = mainAbsLayout.Bounds.Height / 3;
            }
            rect.Height = Math.Ceiling(height);
            return rect;
        }

        /// <summary>
        /// Names the app type by platform and passes it to the controller only when a platform
        /// matched.
        /// </summary>
        void SetAppType()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    _appType = "FlightStatusIos";
                    break;
                case Device.Android:
                    _appType = "FlightStatusDroid";
                    break;
            }
            if (!string.IsNullOrWhiteSpace(_appType))
            {
                _appController.AppType = _appType;
            }
        }

        /// <summary>
        /// Picks the button label from `_languageCode`, which `SetLanguage` must have set first; an
        /// unknown or unset code falls back to English.
        /// </summary>
        void SetActionButtonText()
        {
            String buttonText = null;
            switch (_languageCode)
            {
                case "en":
                    buttonText = "Track new flight";
                    break;
                case "de":
                    buttonText = "Verfolgen einen Flug";
                    break;
                case "es":
                    buttonText = "Rastrear un vuelo";
                    break;
                case "fr":
                    buttonText = "Suivre un vol";
                    break;
                case "it":
                    buttonText = "Traccia un volo";
                    break;
                case "ja":
                    buttonText = "飛行を追跡";
                    break;
                case "ko":
                    buttonText = "항공편 추적";
                    break;
                case "nl":
                    buttonText = "Track een vlucht";
                    break;
                case "pt":
                    buttonText = "Rastrear um vôo";
                    break;
                case "zh":
                    buttonText = "跟踪航班";
                    break;
                default:
                    buttonText = "Track new flight";
                    break;
            }

            actionButton.Text = buttonText;
        }

        //MARK-Search Flights
        async void OnActionButtonClicked(object sender, EventArgs args)
        {
            //Start the interstitial ads if not already started
            CheckInterstitialAsManStarted();

            await this.FadeTo(0.25, 125);
            await this.FadeTo(1, 125);
            await Task.Delay(125);

            if(flightSearchView == null)
            {
                flightSearchView = new FlightSeachView(overlay, _appType);
                flightSearchView.OnClose += OnFlightSearchViewDidClose;
                flightSearchView.OnLayoutUpdated += OnFlightSearchViewDidLayout;
                mainAbsLayout.Children.Add(flightSearchView, FSVOffScreenRect(), AbsoluteLayoutFlags.None);
                mainAbsLayout.RaiseChild(overlay);
            }

            // Whether the panel is new or reused after being hidden, it is placed off screen
            // before becoming visible, so it always slides up from the bottom.
            AbsoluteLayout.SetLayoutBounds(flightSearchView, FSVOffScreenRect());
            flightSearchView.IsVisible = true;

            Rectangle fsvNewRect;
            if (_advertReceived)
            {
                fsvNewRect = FSVRectAdOnScreen();
            }
            else
            {
                fsvNewRect = FSVRectAdOffScreen();
            }
            // After the 500 ms slide, the final rect is stored as layout bounds, so later layout
            // passes keep the panel in place.
            await flightSearchView.LayoutTo(fsvNewRect, 500, Easing.Linear);
            AbsoluteLayout.SetLayoutBounds(flightSearchView, fsvNewRect);
            flightSearchView.ForceLayout();
        }
          
        /// <summary>
        /// Slides the search panel down over 250 ms and hides it. If flights were chosen, the panel
        /// is removed and the next tap builds a fresh one. Otherwise it stays hidden off screen for
        /// reuse.
        /// </summary>
        public async void OnFlightSearchViewDidClose(object sender, List<Flight> newFlights)
        {
            Rectangle searchRect = FSVOffScreenRect();
            await flightSearchView.LayoutTo(searchRect, 250, Easing.Linear);
            flightSearchView.IsVisible = false;

            AbsoluteLayout.SetLayoutBounds(flightSearchView, searchRect);

            if (newFlights != null && newFlights.Count > 0)
            {
                mainAbsLayout.Children.Remove(flightSearchView);
                flightSearchView = null;

                AddNewFlights(newFlights);
            }
        }

        /// <summary>
        /// The search panel reports layout changes here, so the whole page re-flows around it.
        /// </summary>
        public void OnFlightSearchViewDidLayout(object sender, EventArgs args) 
        {
            LayoutView();
        }

        /// <summary>
        /// Fills the area below the nav bar and banner down to the bottom edge.
        /// </summary>
        Rectangle FSVRectAdOnScreen()
        {
            Rectangle rect = mainAbsLayout.Bounds;
            rect.Y = navBar.Y + navBar.Height + adBanner.Height;
            rect.Height = mainAbsLayout.Height - rect.Y;
            return rect;
        }

        /// <summary>
        /// Fills the area below the nav bar down to the bottom edge.
        /// </summary>
        Rectangle FSVRectAdOffScreen()
        {
            Rectangle rect = mainAbsLayout.Bounds;
            rect.Y = navBar.Y + navBar.Height;
            rect.Height = mainAbsLayout.Height - rect.Y;
            return rect;
        }

        /// <summary>
        /// Same size as the search panel's on-screen rect for the current ad state, with its top at
        /// the layout's height, so it sits just below the visible area.
        /// </summary>
        Rectangle FSVOffScreenRect()
        {
            Rectangle rect = mainAbsLayout.Bounds;
            if (_advertReceived)
            {
                rect = FSVRectAdOnScreen();
            }
            else
            {
                rect = FSVRectAdOffScreen();
            }
            rect.Y = mainAbsLayout.Height;
            return rect;
        }

        /** Overlay for date base update */
        async Task ShowOverlay(Action completion)
        {
            overlay.IsVisible = true;
            overlay.Opacity = 0;
            await overlay.FadeTo(1, 250, Easing.Linear);
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    if(completion != null)
                    {
                        completion();
                    }
                }
            );
        }

        /// <summary>
        /// Fades the overlay out over 250 ms, then posts the optional completion to the main
        /// thread.
        /// </summary>
        async Task HideOverlay(Action completion)
        {
            await overlay.FadeTo(0, 250, Easing.Linear);
            // IsVisible is cleared after the fade. OnAdReceived checks it to decide whether a
            // banner may appear.
            overlay.IsVisible = false;
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    if (completion != null)
                    {
                        completion();
                    }
                }
            );
        }
    }
}
