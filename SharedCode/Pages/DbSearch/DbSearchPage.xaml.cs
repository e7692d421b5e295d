/*
 * Implements a search page that looks up airports, airlines or aircraft types in the local flight
 * database and returns the chosen record through a callback. The search type and callback are
 * fixed at construction, and the constructor uses them to build the localized title, the
 * placeholder and the list cell template. Typing or pressing search starts a background task that,
 * under a lock, queries the database manager and posts the results to a static observable
 * collection bound to the list view. When the field is blank, the saved favourites are shown
 * instead. Favourites are static ID lists loaded once from Application.Current.Properties as JSON
 * and written back on every add or remove; picking a row or pressing back pops the page and
 * invokes the callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SharedCode.Views.AppSkin;
using SharedCode;
using System.Linq;
using System.Threading.Tasks;
using SharedCode.Model.SQLite;
using SharedCode.UsingResxLocalization;
using Newtonsoft.Json;
using System.Globalization;

namespace SharedCode.Pages.DbSearch
{
    /// <summary>
    /// Page for searching airport, airline or equipment
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DbSearchPage : ContentPage, IAppSkinMan
    {
        #region Properties

        #region Private Properties

        /// <summary>
        /// Chooses which database table, title, placeholder, cell template and favourites list the
        /// page uses; it is set once in the constructor.
        /// </summary>
        private DbSearchType _searchType;
        /// <summary>
        /// Two-letter language of AppResources.Culture, read in the constructor. Every localized
        /// switch below gives English for any code it does not list, because default shares the
        /// "en" case.
        /// </summary>
        private string _languageCode;
        /// <summary>
        /// Receives the chosen record, or _selectedObject when the back button is used; it may be
        /// null, which the ?. calls allow.
        /// </summary>
        private Action<object> _completionHandler;
        /// <summary>
        /// Assigned only in OnSelectedItem, so the back button passes null unless an item was
        /// selected first.
        /// </summary>
        private object _selectedObject;

        /// <summary>
        /// Last non-null skin passed to AppSkinDidChange.
        /// </summary>
        private IAppSkin _appSkin;
        /// <summary>
        /// Makes OnAppearing load favourites and check the hint alert only on this instance's first
        /// appearance, so returning to the page keeps the current results.
        /// </summary>
        private bool _hasLoaded;
        // Lets one search task at a time run.
        private readonly object _searchLock = new object();

        #endregion


        #region Static Properties

        /// <summary>
        /// Static, so every instance binds to the same collection. Each new page clears it in
        /// SetUpListView, which means constructing a second page empties the list the first one
        /// shows. It is changed only on the main thread, through ProcessDbResults.
        /// </summary>
        public static ObservableCollection<object> ListViewSource = new ObservableCollection<object>();

        /// <summary>
        /// Keys under which each favourites list is stored in Application.Current.Properties as a
        /// JSON array of IDs.
        /// </summary>
        protected static string FavouriteAirportsKey = "DbSearchPageFavouriteAirports";
        protected static string FavouriteAirlinesKey = "DbSearchPageFavouriteAirlines";
        protected static string FavouriteEquipmentKey = "DbSearchPageFavouriteEquipment";

        #endregion

        #region Public Properties

        /// <summary>
        /// Labels for the add/remove favourites actions. SetUpFavouritesText chooses them once,
        /// from the culture current when the class is first used; a later culture change does not
        /// update them.
        /// </summary>
        public static string AddToFavouritesText { get; private set; }
        public static string RemoveFavouritesText { get; private set; }

        #endregion


        #endregion

        #region Static Constructor

        /// <summary>
        /// Runs once, on first use of any static member or on the first page constructed, and needs
        /// Application.Current to exist by then. For each list, a missing key or a blank value
        /// gives an empty list; otherwise the stored JSON is parsed, so "[12,40]" gives IDs 12 and
        /// 40.
        /// </summary>
        static DbSearchPage()
        {
            // Get saved favourites if available
            if (Application.Current.Properties.ContainsKey(FavouriteAirportsKey))
            {
                // The stored value is cast to string, matching the JSON text that
                // SaveFavouriteLists writes.
                string favouriteAirports = (string)Application.Current.Properties[FavouriteAirportsKey];
                FavouriteAirports = string.IsNullOrWhiteSpace(favouriteAirports) ? new List<int>() : JsonConvert.DeserializeObject<List<int>>(favouriteAirports);
            }
            else
            {
                FavouriteAirports = new List<int>();
            }

            if (Application.Current.Properties.ContainsKey(FavouriteAirlinesKey))
            {
                string favouriteAirlines = (string)Application.Current.Properties[FavouriteAirlinesKey];
                FavouriteAirlines = string.IsNullOrWhiteSpace(favouriteAirlines) ? new List<int>() : JsonConvert.DeserializeObject<List<int>>(favouriteAirlines);
            }
            else
            {
                FavouriteAirlines = new List<int>();
            }

            if (Application.Current.Properties.ContainsKey(FavouriteEquipmentKey))
            {
                string favouriteEquipment = (string)Application.Current.Properties[FavouriteEquipmentKey];
                FavouriteEquipment = string.IsNullOrWhiteSpace(favouriteEquipment) ? new List<int>() : JsonConvert.DeserializeObject<List<int>>(favouriteEquipment);
            }
            else
            {
                FavouriteEquipment = new List<int>();
            }

            SetUpFavouritesText();
        }

        /// <summary>
        /// Reads AppResources.Culture directly because it runs in static setup, where no instance
        /// _languageCode exists. An unlisted language such as "sv" falls to default and gets the
        /// English labels.
        /// </summary>
        private static void SetUpFavouritesText()
        {
            // Add / Remove text
            string favouritesLanguageCode = AppResources.Culture.TwoLetterISOLanguageName;

            switch (favouritesLanguageCode)
            {
                default:
                case "en":
                    AddToFavouritesText = "Add";
                    RemoveFavouritesText = "Remove";
                    break;
                case "de":
                    AddToFavouritesText = "Hinzufügen";
                    RemoveFavouritesText = "Entfernen";
                    break;
                case "es":
                    AddToFavouritesText = "Agregar";
                    RemoveFavouritesText = "Eliminar";
                    break;
                case "fr":
                    AddToFavouritesText = "Ajouter";
                    RemoveFavouritesText = "Retirer";
                    break;
                case "it":
                    AddToFavouritesText = "Aggiungere";
                    RemoveFavouritesText = "Rimuovere";
                    break;
                case "ja":
                    AddToFavouritesText = "追加";
                    RemoveFavouritesText = "から削除";
                    break;
                case "ko":
                    AddToFavouritesText = "에 추가";
                    RemoveFavouritesText = "에서 제거";
                    break;
                case "nl":
                    AddToFavouritesText = "Toevoegen";
                    RemoveFavouritesText = "Verwijderen";
                    break;
                case "pt":
                    AddToFavouritesText = "Adicionar";
                    RemoveFavouritesText = "Remover";
                    break;
                case "zh":
                    AddToFavouritesText = "添加";
                    RemoveFavouritesText = "从删除";
                    break;
            }
        }

        /// <summary>
        /// These hold IDs only, not records; the page resolves them to rows through the database
        /// manager when showing favourites. Order is insertion order, and the Contains checks in
        /// the add methods keep each ID at most once.
        /// </summary>
        public static List<int> FavouriteAirports { get; private set; }
        public static List<int> FavouriteAirlines { get; private set; }
        public static List<int> FavouriteEquipment { get; private set; }

        /// <summary>
        /// A null airport or one already present is ignored without saving. Otherwise its ID is
        /// appended and all three lists are persisted.
        /// </summary>
        public static void AddAirportToFavourites(Airport airport)
        {
            if (airport != null && !FavouriteAirports.Contains(airport.AirportID))
            {
                FavouriteAirports.Add(airport.AirportID);
                SaveFavouriteLists();
            }
        }

        /// <summary>
        /// A null airport or one not present is ignored. List.Remove drops the single occurrence
        /// that the add guard allows, and then every list is saved.
        /// </summary>
        public static void RemoveAirportFromFavourites(Airport airport)
        {
            if (airport != null && FavouriteAirports.Contains(airport.AirportID))
            {
                FavouriteAirports.Remove(airport.AirportID);
                SaveFavouriteLists();
            }
        }

        /// <summary>
        /// Follows the same rules as the airport methods, keyed by AirlineID.
        /// </summary>
        public static void AddAirlineToFavourites(Airline airline)
        {
            if (airline != null && !FavouriteAirlines.Contains(airline.AirlineID))
            {
                FavouriteAirlines.Add(airline.AirlineID);
                SaveFavouriteLists();
            }
        }

        public static void RemoveAirlineFromFavourites(Airline airline)
        {
            if (airline != null && FavouriteAirlines.Contains(airline.AirlineID))
            {
                FavouriteAirlines.Remove(airline.AirlineID);
                SaveFavouriteLists();
            }
        }

        /// <summary>
        /// Equipment follows the same add/remove rules, keyed by EquipmentID.
        /// </summary>
        public static void AddEquipmentToFavourites(Equipment equipment)
        {
            if (equipment != null && !FavouriteEquipment.Contains(equipment.EquipmentID))
            {
                FavouriteEquipment.Add(equipment.EquipmentID);
                SaveFavouriteLists();
            }
        }

        public static void RemoveEquipmentFromFavourites(Equipment equipment)
        {
            if (equipment != null && FavouriteEquipment.Contains(equipment.EquipmentID))
            {
                FavouriteEquipment.Remove(equipment.EquipmentID);
                SaveFavouriteLists();
            }
        }

        /// <summary>
        /// Writes all three lists on every change, not just the one that changed, so the stored
        /// keys mirror the in-memory lists. For each key, the indexer branch replaces an existing
        /// entry and the Add branch creates a missing one.
        /// </summary>
        private static void SaveFavouriteLists()
        {
            string serializedAirportsList = JsonConvert.SerializeObject(FavouriteAirports);
            if (Application.Current.Properties.ContainsKey(FavouriteAirportsKey))
            {
                Application.Current.Properties[FavouriteAirportsKey] = serializedAirportsList;
            }
            else
            {
                Application.Current.Properties.Add(FavouriteAirportsKey, serializedAirportsList);
            }

            string serializedAirlinesList = JsonConvert.SerializeObject(FavouriteAirlines);
            if (Application.Current.Properties.ContainsKey(FavouriteAirlinesKey))
            {
                Application.Current.Properties[FavouriteAirlinesKey] = serializedAirlinesList;
            }
            else
            {
                Application.Current.Properties.Add(FavouriteAirlinesKey, serializedAirlinesList);
            }

            string serializedEquipmentList = JsonConvert.SerializeObject(FavouriteEquipment);
            if (Application.Current.Properties.ContainsKey(FavouriteEquipmentKey))
            {
                Application.Current.Properties[FavouriteEquipmentKey] = serializedEquipmentList;
            }
            else
            {
                Application.Current.Properties.Add(FavouriteEquipmentKey, serializedEquipmentList);
            }


            // The save is started without awaiting, so this method returns before the properties
            // reach storage.
            Application.Current.SavePropertiesAsync();
        }

        #endregion


        #region Init

        /// <summary>
        /// The search type and language must be stored before the setup calls, because the title,
        /// placeholder and cell template switch on them. InitializeComponent must come first among
        /// the setup calls, since it creates navBar, searchBar and listView.
        /// </summary>
        public DbSearchPage(DbSearchType searchType, Action<object> completionHandler)
        {
            _searchType = searchType;
            _completionHandler = completionHandler;

            CultureInfo cultureInfo = AppResources.Culture;
            _languageCode = cultureInfo.TwoLetterISOLanguageName;

            InitializeComponent();
            SetupNavBar();
            SetupSearchBar();
            SetUpListView();

            // The built-in navigation bar is hidden, and the navBar element supplies the title and
            // back button instead.
            NavigationPage.SetHasNavigationBar(this, false);

            // Registers this page so skin changes restyle its list and search bar; the finalizer
            // removes the registration.
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
        }

        ~DbSearchPage()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }

        #endregion

        #region App Skin Implementation

        /// <summary>
        /// A null skin is ignored, and the current colours and font size stay as they were.
        /// </summary>
        public void AppSkinDidChange(IAppSkin appSkin)
        {
            if (appSkin != null)
            {
                listView.BackgroundColor = appSkin.ListViewBackgroundColour;
                searchBar.FontSize = appSkin.SearchBarFontSize;

                _appSkin = appSkin;
            }
        }

        #endregion


        #region LifeCycle

        /// <summary>
        /// Resolves the stored favourite IDs for the current search type through the database
        /// manager, then sends the records down the same path as search results. A search type
        /// outside the three cases adds nothing, which clears the list.
        /// </summary>
        private void SetFavourites()
        {
            List<object> foundSearchObjects = new List<object>();

            switch (_searchType)
            {
                case DbSearchType.AirportSearch:
                    // The records are added as plain objects, so one list and one posting path
                    // serve all three record types.
                    List<Airport> airports = FlightResourcesDbMan.SharedInstance.Airports.GetAirportsWithIDs(FavouriteAirports);
                    foundSearchObjects.AddRange(airports);
                    break;

                case DbSearchType.AirlineSearch:
                    List<Airline> airlines = FlightResourcesDbMan.SharedInstance.Airlines.GetAirlinesWithIDs(FavouriteAirlines);
                    foundSearchObjects.AddRange(airlines);
                    break;

                case DbSearchType.EquipmentSearch:
                    List<Equipment> equipments = FlightResourcesDbMan.SharedInstance.Equipment.GetEquipmentsWithIDs(FavouriteEquipment);
                    foundSearchObjects.AddRange(equipments);
                    break;
            }

            ProcessDbResults(foundSearchObjects);
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!_hasLoaded)
            {
                // Favourites fill the list that SetUpListView emptied, and the hint check follows;
                // the flag makes both run once per instance.
                SetFavourites();
                CheckInitialFavouritesAlert();
                _hasLoaded = true;
            }
        }

        /// <summary>
        /// Shows a hint about how to reach the add/remove actions, worded by platform: swipe left
        /// on iOS, press and hold on Android.
        /// </summary>
        private void CheckInitialFavouritesAlert()
        {
            // Only show the alert once
            if (!Application.Current.Properties.ContainsKey("DbSearchPageHasShowenFavouritesAlert"))
            {
                // Text
                string title = null;
                string iOSmessage = null;
                string androidMessage = null;
                string accept = null;
                string cancel = null;

                // Default shares the English case, so any language not listed gets English text.
                switch (_languageCode)
                {
                    default:
                    case "en":
                        title = "Favourites";
                        iOSmessage = "Swipe left to add / remove from favourites.";
                        androidMessage = "Presss and hold to add / remove from favourites.";
                        cancel = "Remind me again";
                        accept = "Ok, got it";
                        break;
                    case "de":
                        title = "Favoriten";
                        iOSmessage = "Wischen Sie nach links, um Favoriten hinzuzufügen / zu entfernen.";
                        androidMessage = "Drücken und halten, um Favoriten hinzuzufügen / zu entfernen.";
                        cancel = "Erinnere mich erneut";
                        accept = "OK, ich verstehe";
                        break;
                    case "es":
                        title = "Favoritos";
                        iOSmessage = "Desliza el dedo hacia la izquierda para agregar / eliminar de favoritos.";
                        androidMessage = "Mantenga presionado para agregar / eliminar de favoritos.";
                        cancel = "Recuérdame de nuevo";
                        accept = "Ok, entiendo";
                        break;
                    case "fr":
                        title = "Favoris";
                        iOSmessage = "Balayez vers la gauche pour ajouter / retirer des favoris.";
                        androidMessage = "Appuyez et maintenez pour ajouter / retirer des favoris.";
                        cancel = "Rappelle-moi encore";
                        accept = "OK, je comprends";
                        break;
                    case "it":
                        title = "Preferiti";
                        iOSmessage = "Scorri verso sinistra per aggiungere / rimuovere dai preferiti.";
                        androidMessage = "Tieni premuto per aggiungere / rimuovere dai preferiti.";
                        cancel = "Ricordamelo di nuovo";
                        accept = "Ok, capisco";
                        break;
                    case "ja":
                        title = "お気に入り";
                        iOSmessage = "左にスワイプしてお気に入りを追加/削除します。";
                        androidMessage = "長押ししてお気に入りに追加/削除します。";
                        cancel = "再び私を思い出させます";
                        accept = "分かりました";
                        break;
                    case "ko":
                        title = "즐겨 찾기";
                        iOSmessage = "왼쪽으로 스 와이프하여 즐겨 찾기에서 추가 / 제거합니다.";
                        androidMessage = "즐겨 찾기에서 추가 / 제거하려면 길게 누릅니다.";
                        cancel = "다시 생각 나게해라.";
                        accept = "좋아, 나는 이해";
                        break;
                    case "nl":
                        title = "Favorieten";
                        iOSmessage = "Veeg naar links om favorieten toe te voegen of te verwijderen.";
                        androidMessage = "Houd ingedrukt om toe te voegen / te verwijderen uit favorieten.";
                        cancel = "Herinner me nog een keer";
                        accept = "Ok, ik begrijp";
                        break;
                    case "pt":
                        title = "Favoritos";
                        iOSmessage = "Deslize para a esquerda para adicionar / remover dos favoritos.";
                        androidMessage = "Pressione e segure para adicionar / remover dos favoritos.";
                        cancel = "Lembre-me novamente";
                        accept = "Ok, eu entendo";
                        break;
                    case "zh":
                        title = "最爱";
                        iOSmessage = "向左滑动以添加/删除收藏夹。";
                        androidMessage = "按住可添加/删除收藏夹。";
                        cancel = "再次提醒我";
                        accept = "好，我懂了";
                        break;
                }
                                
                // DisplayAlert is awaited inside a main-thread callback, so this method returns at
                // once without waiting for the user's answer.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bool answer = false;

                    // On any platform other than iOS or Android, no alert is shown and answer
                    // stays false. The flag is then never stored there, and the check repeats for
                    // each new page.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            answer = await DisplayAlert(title, iOSmessage, accept, cancel);
                            break;

                        case Device.Android:
                            answer = await DisplayAlert(title, androidMessage, accept, cancel);
                            break;
                    }

                    // Only the accept button records the flag. The cancel button ("Remind me
                    // again") leaves the key absent, so the alert shows again on the next page
                    // instance.
                    if (answer)
                    {
                        // Record the user has been warned on how to use the favourites function
                        Application.Current.Properties.Add("DbSearchPageHasShowenFavouritesAlert", true);
                        Application.Current.SavePropertiesAsync();
                    }

                    return;
                });
            }
        }

        #endregion


        #region Setup

        /// <summary>
        /// The back button pops first and then calls the handler, the reverse of OnSelectedItem's
        /// order. PopAsync is not awaited, so the handler runs without waiting for the pop to
        /// finish.
        /// </summary>
        private void SetupNavBar()
        {
            SetNavBarTitle();

            navBar.SetBackButton(() =>
            {
                Navigation.PopAsync(true);
                _completionHandler?.Invoke(_selectedObject);
            });
        }

        /// <summary>
        /// A search type outside the three cases leaves navTitle null, and that null is passed to
        /// SetTitle as is.
        /// </summary>
        private void SetNavBarTitle()
        {
            string navTitle = null;

            switch (_searchType)
            {
                case DbSearchType.AirportSearch:
                    navTitle = AirportSearchTitle();
                    break;

                case DbSearchType.AirlineSearch:
                    navTitle = AirlineSearchTitle();
                    break;

                case DbSearchType.EquipmentSearch:
                    navTitle = EquipmentSearchTitle();
                    break;
            }

            navBar.SetTitle(navTitle);
        }

        /// <summary>
        /// Each title and prompt helper maps _languageCode to a fixed string. Default sits on the
        /// English case, so "sv" yields "Airport Search".
        /// </summary>
        private string AirportSearchTitle()
        {
            string title = null;

            switch (_languageCode)
            {
                default:
                case "en":
                    title = "Airport Search";
                    break;
                case "de":
                    title = "Suche nach Flughafen";
                    break;
                case "es":
                    title = "Búsqueda de Aeropuerto";
                    break;
                case "fr":
                    title = "Recherche d'Aéroport";
                    break;
                case "it":
                    title = "Ricerca per l'Aeroporto";
                    break;
                case "ja":
                    title = "空港を検索";
                    break;
                case "ko":
                    title = "공항 검색";
                    break;
                case "nl":
                    title = "Zoek naar Luchthaven";
                    break;
                case "pt":
                    title = "Procurar Aeroporto";
                    break;
                case "zh":
                    title = "搜索机场";
                    break;
            }

            return title;
        }

        private string AirlineSearchTitle()
        {
            string title = null;

            switch (_languageCode)
            {
                default:
                case "en":
                    title = "Airline Search";
                    break;
                case "de":
                    title = "Suche nach Fluggesellschaft";
                    break;
                case "es":
                    title = "Búsqueda de Línea Aérea";
                    break;
                case "fr":
                    title = "Recherche Compagnie Aérienne";
                    break;
                case "it":
                    title = "Ricerca di Compagnia Aerea";
                    break;
                case "ja":
                    title = "航空会社の検索";
                    break;
                case "ko":
                    title = "항공사 검색";
                    break;
                case "nl":
                    title = "Zoeken naar Vliegmaatschappij";
                    break;
                case "pt":
                    title = "Procura por Companhia Aérea";
                    break;
                case "zh":
                    title = "搜索航空公司";
                    break;
            }

            return title;
        }

        private string EquipmentSearchTitle()
        {
            string title = null;

            switch (_languageCode)
            {
                default:
                case "en":
                    title = "Aircraft Search";
                    break;
                case "de":
                    title = "Suche nach Flugzeugtyp";
                    break;
                case "es":
                    title = "Búsqueda de Tipo de Aeronave";
                    break;
                case "fr":
                    title = "Recherche de Type d'Aéronef";
                    break;
                case "it":
                    title = "Ricerca per Tipo di Aeromobile";
                    break;
                case "ja":
                    title = "航空機のタイプの検索";
                    break;
                case "ko":
                    title = "항공기 유형에 대한 검색";
                    break;
                case "nl":
                    title = "Zoeken naar Type Vliegtuig";
                    break;
                case "pt":
                    title = "Procura por Tipo de Aeronave";
                    break;
                case "zh":
                    title = "搜索飞机类型";
                    break;
            }

            return title;
        }


        private void SetupSearchBar()
        {
            SetSearchBarPrompt();
        }

        /// <summary>
        /// For a search type outside the three cases, the placeholder is set to null.
        /// </summary>
        private void SetSearchBarPrompt()
        {
            string prompt = null;

            switch (_searchType)
            {
                case DbSearchType.AirportSearch:
                    prompt = PromptForAirportSearch();
                    break;

                case DbSearchType.AirlineSearch:
                    prompt = PromptForAirlineSearch();
                    break;

                case DbSearchType.EquipmentSearch:
                    prompt = PromptForEquipmentSearch();
                    break;
            }

            searchBar.Placeholder = prompt;

        }

        private string PromptForAirportSearch()
        {
            string prompt = null;

            switch (_languageCode)
            {
                default:
                case "en":
                    prompt = "Airport, city, country or code";
                    break;
                case "de":
                    prompt = "Flughafen, Stadt, Land oder Code";
                    break;
                case "es":
                    prompt = "Aeropuerto, ciudad, país o código";
                    break;
                case "fr":
                    prompt = "Aéroport, ville, pays ou code";
                    break;
                case "it":
                    prompt = "Aeroporto, città, paese o codice";
                    break;
                case "ja":
                    prompt = "空港、都市、国または空港コード";
                    break;
                case "ko":
                    prompt = "공항, 도시, 국가 또는 공항 코드";
                    break;
                case "nl":
                    prompt = "Luchthaven, stad, land of code";
                    break;
                case "pt":
                    prompt = "Aeroporto, cidade, país ou código";
                    break;
                case "zh":
                    prompt = "机场，城市，国家或机场代码";
                    break;
            }

            return prompt;
        }

        private string PromptForAirlineSearch()
        {
            string prompt = null;

            switch (_languageCode)
            {
                default:
                case "en":
                    prompt = "Airline name or code";
                    break;
                case "de":
                    prompt = "Fluggesellschaft Name oder Code";
                    break;
                case "es":
                    prompt = "Línea aérea nombre o código";
                    break;
                case "fr":
                    prompt = "Compagnie aérienne nom ou code";
                    break;
                case "it":
                    prompt = "compagnia aerea nome o codice";
                    break;
                case "ja":
                    prompt = "航空会社またはコードの名前";
                    break;
                case "ko":
                    prompt = "항공사 또는 코드의 이름";
                    break;
                case "nl":
                    prompt = "Vliegmaatschappij naam of code";
                    break;
                case "pt":
                    prompt = "Companhia aérea nome ou código";
                    break;
                case "zh":
                    prompt = "航空公司名称或代码";
                    break;
            }

            return prompt;
        }

        private string PromptForEquipmentSearch()
        {
            string prompt = null;

            switch (_languageCode)
            {
                default:
                case "en":
                    prompt = "Name, manufacturer or code";
                    break;
                case "de":
                    prompt = "Name, Hersteller oder Code";
                    break;
                case "es":
                    prompt = "Nombre, fabricante o código";
                    break;
                case "fr":
                    prompt = "Nom, fabricant ou code";
                    break;
                case "it":
                    prompt = "Nome, produttore o codice";
                    break;
                case "ja":
                    prompt = "航空機名、製造業者または航空機コード";
                    break;
                case "ko":
                    prompt = "항공기 이름, 제조업체 또는 항공기 코드";
                    break;
                case "nl":
                    prompt = "Naam, fabrikant of code";
                    break;
                case "pt":
                    prompt = "Nome, fabricante ou código";
                    break;
                case "zh":
                    prompt = "飞机名称，制造商或飞机代码";
                    break;
            }
            
            return prompt;
        }

        #endregion


        #region User Action

        /// <summary>
        /// Both handlers cast the sender to SearchBar and feed the same search path, so typing and
        /// pressing search behave alike.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs args)
        {
            UserChangedSearchField((SearchBar)sender);
        }

        private void OnSearchButtonPressed(object sender, EventArgs args)
        {
            UserChangedSearchField((SearchBar)sender);
        }

        /// <summary>
        /// Both typing and the search button come here. Each call starts its own background task,
        /// and the tasks search one at a time, so when typing quickly the last results shown are
        /// those for the text the field holds.
        /// </summary>
        private void UserChangedSearchField(SearchBar searchBar)
        {
            // Search for objects that match user's field
            Task.Run(() =>
            {
                // The lock is held across the whole query and the result post. A burst of
                // keystrokes therefore queues tasks that take turns instead of querying the
                // database in parallel.
                lock (_searchLock)
                {
                    // The text is read inside the task, so it is the value at the time the task
                    // runs, not the value at the moment of the event; the last task to run reads
                    // the field's last text.
                    string searchText = searchBar.Text;

                    // Blank or whitespace-only text, such as "   ", counts as a cleared field and
                    // restores the favourites instead of querying.
                    if (!string.IsNullOrWhiteSpace(searchText))
                    {
                        InstigateSearch(searchText);
                    }
                    else
                    {
                        // User has cleared text field, show favourties
                        SetFavourites();
                    }
                }

                return;
            });

        }

        #endregion


        #region Database

        /// <summary>
        /// Hands matching to the database manager's search for the current table; the page itself
        /// does no filtering. It runs on the worker thread, inside the search lock.
        /// </summary>
        private void InstigateSearch(string searchText)
        {
            // Find objects in db containing text field
            List<object> foundSearchObjects = new List<object>();

            switch (_searchType)
            {
                case DbSearchType.AirportSearch:
                    List<Airport> airports = FlightResourcesDbMan.SharedInstance.Airports.GetAirportsMatchingSearchField(searchText);
                    foundSearchObjects.AddRange(airports);
                    break;

                case DbSearchType.AirlineSearch:
                    List<Airline> airlines = FlightResourcesDbMan.SharedInstance.Airlines.GetAirlinesMatchingSearchField(searchText);
                    foundSearchObjects.AddRange(airlines);
                    break;

                case DbSearchType.EquipmentSearch:
                    List<Equipment> equipments = FlightResourcesDbMan.SharedInstance.Equipment.GetEquipmentsMatchingSearchField(searchText);
                    foundSearchObjects.AddRange(equipments);
                    break;
            }

            // A search type outside the three cases reaches here with an empty list, which clears
            // the view.
            ProcessDbResults(foundSearchObjects);
        }

        #endregion


        #region List View

        /// <summary>
        /// Binds the list to the shared static collection and clears it, so results from an earlier
        /// page instance are not shown. The cell template is chosen per search type to match the
        /// record class that InstigateSearch and SetFavourites put in the list.
        /// </summary>
        private void SetUpListView()
        {
            listView.ItemsSource = ListViewSource;
            ListViewSource.Clear();

            switch (_searchType)
            {
                case DbSearchType.AirportSearch:
                    listView.ItemTemplate = new DataTemplate(typeof(AirportViewCell));
                    break;

                case DbSearchType.AirlineSearch:
                    listView.ItemTemplate = new DataTemplate(typeof(AirlineViewCell));
                    break;

                case DbSearchType.EquipmentSearch:
                    listView.ItemTemplate = new DataTemplate(typeof(EquipmentViewCell));
                    break;
            }
        }

        /// <summary>
        /// Each call replaces the list's contents rather than merging with them, so the view shows
        /// exactly the last result set posted.
        /// </summary>
        private void ProcessDbResults(List<object> dbObjects)
        {
            // Searches run on worker threads, but the list view is bound to this collection, so
            // it is changed on the main thread only.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Clear and each Add raise their own collection change, so the view updates item
                // by item; an empty result leaves the list empty.
                ListViewSource.Clear();

                foreach (var dbObject in dbObjects)
                {
                    ListViewSource.Add(dbObject);
                }
            });
        }

        #endregion

        /// <summary>
        /// The handler receives listView.SelectedItem before the page is popped, and gets null if
        /// nothing is selected. The pop is not awaited.
        /// </summary>
        private void OnSelectedItem(object sender, EventArgs args)
        {
            _selectedObject = listView.SelectedItem;
            _completionHandler?.Invoke(_selectedObject);
            Navigation.PopAsync(true);

        }


    }


    /// <summary>
    /// Each switch in the page handles exactly these three values. A new value would fall through
    /// the title, prompt, template, favourites and search switches, leaving a null title and
    /// placeholder and an empty list.
    /// </summary>
    public enum DbSearchType
    {
        AirportSearch,
        AirlineSearch,
        EquipmentSearch
    }

}
