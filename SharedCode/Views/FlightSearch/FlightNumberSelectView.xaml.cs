/*
 * Lets the user type a flight code, splits it into an airline code and a numeric part, and keeps
 * the text entry and the airline picker (airlineView) in step. Each text change is parsed on a
 * worker task, where the airline is looked up in the database, and the result is applied back on
 * the main thread. Choosing an airline in the picker rewrites the code prefix in the entry, which
 * starts that same parse-and-lookup path again. The parent search view is told of each applied
 * change, and it is asked to move to date selection when the entry is completed with a valid
 * number and airline. The view also applies localized strings and app-skin styling, and it keeps
 * the last skin so that it can resize the entry font.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Globalization;
using SharedCode.Views.AppSkin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FlightStatusApp.Model.Validation;
using SharedCode.UsingResxLocalization;
using SharedCode.Utilities;
using SharedCode.Model.SQLite;

namespace SharedCode.Views.FlightSearch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlightNumberSelectView : ContentView, IAppSkinMan
    {
        /// <summary>
        /// Holds the last non-null skin passed to AppSkinDidChange. OnFlightNumberTextChanged reads
        /// its font sizes, so a skin must be received before the first text change.
        /// </summary>
        private IAppSkin _appSkin;
        /// <summary>
        /// The two-letter ISO language code of AppResources.Culture, set by SetLanguage and used to
        /// choose the strings.
        /// </summary>
        private string _languageCode;

        /// <summary>
        /// The parent view that receives ContentViewDidChange after each applied lookup and
        /// IncrementSearchStateTo from OnCompleted.
        /// </summary>
        public FlightSeachView MainFlightSearchView { get; set; }
        private FlightNumberSelectViewVM ViewModel { get; set;}
        /// <summary>
        /// Set by the text handler to only the numeric part of the entry. Airline is set by both
        /// the text handler and OnAirlineChanged.
        /// </summary>
        public string FlightNumber { get; set; }
        public Airline Airline { get; set; }
        /// <summary>
        /// True only when a number is present and the chosen airline has a non-blank Icao. For
        /// example, "BA123" with a found airline whose Icao is blank stays invalid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FlightNumber) == false && Airline != null && string.IsNullOrWhiteSpace(Airline.Icao) == false) { return true; }
                return false;
            }
        }

        public FlightNumberSelectView()
        {
            InitializeComponent();

            ViewModel = new FlightNumberSelectViewVM();
            // The view model becomes the binding context, so bindings in the markup resolve
            // against its validated FlightNumber.
            this.BindingContext = ViewModel;

            SetLanguage();
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
        }

        /// <summary>
        /// Removes the skin registration made in the constructor when this object is finalized.
        /// </summary>
        ~FlightNumberSelectView()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }

        public void AppSkinDidChange(IAppSkin appSkin)
        {
            // A null skin is ignored, so the previous colours and _appSkin stay in place.
            if(appSkin != null)
            {
                _appSkin = appSkin;
                numberBulletSpan.ForegroundColor = appSkin.PrimaryForegroundColour;
                numberBulletSpan.FontSize = appSkin.GeneralTextFontSize;

                flightNumTextSpan.ForegroundColor = appSkin.GeneralTextColour;
                flightNumTextSpan.FontSize = appSkin.GeneralTextFontSize;

                flightNumberTitle.TextColor =  appSkin.GeneralTextColour;
                flightNumberTitle.FontSize = appSkin.GeneralTextFontSize;
                flightNumberTitle.FontAttributes = FontAttributes.Bold;

                airlineTitle.TextColor =  appSkin.GeneralTextColour;
                airlineTitle.FontSize = appSkin.GeneralTextFontSize;
                airlineTitle.FontAttributes = FontAttributes.Bold;

                flightNumber.TextColor = appSkin.EntryTextColor;
                flightNumber.PlaceholderColor = appSkin.EntryPlaceholderColor;
                // The entry starts at the placeholder size. OnFlightNumberTextChanged switches it
                // to EntryFontSize once text is present.
                flightNumber.FontSize = appSkin.PlaceholderFontSize;
                flightNumber.BackgroundColor = appSkin.EntryBackgroundColor;
                flightNumber.FontAttributes = appSkin.EntryFontAttributes;

                validation.ErrorTextColor = appSkin.ErrorTextColor;
                validation.ErrorBackgroundColor = appSkin.ErrorBackgroundColor;
                validation.ErrorFontSize = appSkin.ErrorFontSize;
                validation.ErrorFontAttributes = appSkin.ErrorFontAttributes;
            }
        }

        /// <summary>
        /// Chooses display strings by the two-letter language code. Because default shares the "en"
        /// label, any unlisted language gets English.
        /// </summary>
        private void SetLanguage()
        {
            CultureInfo currentCulture = AppResources.Culture;
            _languageCode = currentCulture.TwoLetterISOLanguageName;
            string numberBullet = null;
            string flightNumberTitle = null;
            string flightNumberPlaceholder = null;
            string formatError = null;
            string flightNumberLabel = null;
            string airlineLabel = null;

            switch (_languageCode)
            {
                case "en":
                default:
                    numberBullet = "2.   ";
                    flightNumberTitle = "Please enter the flight number.";
                    flightNumberPlaceholder = "e.g. AA100, or 100 and select airline";
                    formatError = "Incorrect flight number format! Please re-enter using the format AA100 or just the number and select the airline below.";
                    flightNumberLabel = "Flight number:";
                    airlineLabel = "Airline:";
                    break;
                case "de":
                    numberBullet = "2.   ";
                    flightNumberTitle = "Bitte geben Sie die Flugnummer.";
                    flightNumberPlaceholder = "z.B. AA100 oder 100 und Fluggesellschaft";
                    formatError = "Falsches Flugnummernformat! Bitte geben Sie das Format AA100 oder nur die Nummer ein und wählen Sie die Fluggesellschaft aus.";
                    flightNumberLabel = "Flugnummer:";
                    airlineLabel = "Fluggesellschaft:";
                    break;
                case "es":
                    numberBullet = "2.   ";
                    flightNumberTitle = "Por favor ingrese el número de vuelo.";
                    flightNumberPlaceholder = "p.ej. AA100 o 100 y aerolínea seleccionada";
                    formatError = "Formato de número de vuelo incorrecto! Vuelva a ingresar utilizando el formato AA100, o solo el número y seleccione la aerolínea a continuación.";
                    flightNumberLabel = "Número de vuelo:";
                    airlineLabel = "Aerolínea:";
                    break;
                case "fr":
                    numberBullet = "2.   ";
                    flightNumberTitle = "S'il vous plaît entrer le numéro de vol.";
                    flightNumberPlaceholder = "Par exemple. AA100 ou 100 et compagnie aérienne";
                    formatError = "Format de numéro de vol incorrect! S'il vous plaît entrer à nouveau en utilisant le format AA100, ou juste le nombre et sélectionnez la compagnie aérienne ci-dessous.";
                    flightNumberLabel = "Numéro de vol:";
                    airlineLabel = "Compagnie aérienne:";
                    break;
                case "it":
                    numberBullet = "2.   ";
                    flightNumberTitle = "Si prega di inserire il numero del volo.";
                    flightNumberPlaceholder = "Per esempio, AA100, o 100 e compagnia aerea";
                    formatError = "Formato del numero di volo errato! Si prega di reinserire utilizzando il formato AA100, o semplicemente il numero e selezionare la compagnia aerea di seguito.";
                    flightNumberLabel = "Numero di volo:";
                    airlineLabel = "Compagnia aerea:";
                    break;
                case "ja":
                    numberBullet = "2。   ";
                    flightNumberTitle = "フライト番号を入力してください。";
                    flightNumberPlaceholder = "例えば AA100、または100および航空会社を選択";
                    formatError = "フライト番号の書式が正しくない！ 形式AA100、または番号だけを入力して、下記の航空会社を選択してください。";
                    flightNumberLabel = "フライトナンバー：";
                    airlineLabel = "航空会社：";
                    break;
                case "ko":
                    numberBullet = "2.   ";
                    flightNumberTitle = "항공편 번호를 입력하십시오.";
                    flightNumberPlaceholder = "예 : AA100 또는 100을 선택하고 항공사를 선택하십시오.";
                    formatError = "부정확 한 항공편 번호 형식! 형식 AA100 또는 번호를 사용하여 다시 입력하고 아래의 항공사를 선택하십시오.";
                    flightNumberLabel = "항공편 번호:";
                    airlineLabel = "공기 호스:";
                    break;
                case "nl":
                    numberBullet = "2.   ";
                    flightNumberTitle = "Voer het vluchtnummer in.";
                    flightNumberPlaceholder = "bijv. AA100 of 100 en luchtvaartmaatschappij";
                    formatError = "Onjuiste vluchtnummerindeling! Voer opnieuw in met het formaat AA100, of alleen het nummer en selecteer hieronder de luchtvaartmaatschappij.";
                    flightNumberLabel = "Vluchtnummer:";
                    airlineLabel = "Luchtvaartmaatschappij:";
                    break;
                case "pt":
                    numberBullet = "2.   ";
                    flightNumberTitle = "Por favor, insira o número do voo.";
                    flightNumberPlaceholder = "Por exemplo, AA100 ou 100 e companhia aérea";
                    formatError = "Formato incorreto de número de voo! Por favor, entre novamente usando o formato AA100, ou apenas o número e selecione a companhia aérea abaixo.";
                    flightNumberLabel = "Número do vôo:";
                    airlineLabel = "Companhia aérea:";
                    break;
                case "zh":
                    numberBullet = "2。   ";
                    flightNumberTitle = "请输入航班号。";
                    flightNumberPlaceholder = "例如 AA100或100，然后选择一家航空公司";
                    formatError = "不正确的航班号格式！ 请重新输入使用格式AA100，或者只是号码，然后选择下方的航空公司。";
                    flightNumberLabel = "航班号：";
                    airlineLabel = "航空公司：";
                    break;
            }

            numberBulletSpan.Text = numberBullet;
            flightNumTextSpan.Text = flightNumberTitle;
            flightNumber.Placeholder = flightNumberPlaceholder;
            this.flightNumberTitle.Text = flightNumberLabel;
            this.airlineTitle.Text = airlineLabel;

            // Every branch sets formatError, so this holds for all languages. The key matches the
            // ErrorMessage on the view model's RegularExpression attribute.
            if (string.IsNullOrWhiteSpace(formatError) == false)
            {
                Dictionary<string, string> validationErrors = new Dictionary<string, string> { {"FlightNumberFormatError", formatError} };
                validation.ErrorMessages = validationErrors;
            }
        }

        private void OnFlightNumberTextChanged(object sender, EventArgs args)
        {
            // An empty entry uses the placeholder size and any text uses the entry size, so the
            // placeholder and the typed text can differ in size.
            double fontSize = 0;
            if (flightNumber.Text.Length == 0)
            {
                fontSize = _appSkin.PlaceholderFontSize;
            }
            else
            {
                fontSize = _appSkin.EntryFontSize;
            }
            // The font size is assigned only when it differs, so repeated keystrokes make no
            // redundant change.
            if (flightNumber.FontSize != fontSize)
            {
                flightNumber.FontSize = fontSize;
            }

            // Writing Text here can raise TextChanged again. On that pass the text is already
            // upper case.
            flightNumber.Text = flightNumber.Text.ToUpper();

            // The text is read here, on the UI thread. The parse and the airline lookup run on a
            // worker task, so typing is not held up while the database is queried, and the result
            // is taken back to the main thread, where it is kept only if the text is unchanged, so
            // a slower lookup for older text never wins.
            string text = flightNumber.Text;
            Task.Run(() => {

                // Inside this lambda the local flightNumber string hides the entry field, so the
                // entry is reached as this.flightNumber below.
                FlightNumberValidator validator = new FlightNumberValidator();
                Airline airline = null;
                string airlineCode = null;
                string flightNumber = null;

                if(string.IsNullOrWhiteSpace(text) == false)
                {
                    airlineCode = validator.AirlineCodeFromFlightCode(text);
                    flightNumber = validator.FlightNumberFromFlightCode(text);

                    if (string.IsNullOrWhiteSpace(airlineCode) == false)
                    {
                        // The code is upper-cased before the lookup, so the database query always
                        // receives upper-case codes.
                        airlineCode = airlineCode.ToUpper();
                        airline = FlightResourcesDbMan.SharedInstance.Airlines.GetAirlineWithCode(airlineCode);
                    }
                }

                Device.BeginInvokeOnMainThread(() => {

                    if (text != this.flightNumber.Text)
                    {
                        return;
                    }

                    // FlightNumber keeps only the numeric part, and none once the entry is
                    // cleared. For "BA123" the airline code is "BA" and the number is "123".
                    FlightNumber = flightNumber;

                    // When no code is parsed, Airline is left as it was, so an airline chosen
                    // earlier in airlineView stays paired with a bare number. A found airline with
                    // a blank Icao is shown as unsupported, and IsValid stays false.
                    if (airline != null)
                    {
                        Airline = airline;
                        airlineView.Airline = airline;

                        if (string.IsNullOrWhiteSpace(Airline.Icao) == true)
                        {
                            airlineView.SetUnsupportedAirlineError();
                        }
                    }
                    else if (airline == null && string.IsNullOrWhiteSpace(airlineCode) == false)
                    {
                        // A code that matches no airline leaves no airline chosen.
                        Airline = null;
                        airlineView.SetUnrecognisedAirlineCodeError();
                    }

                    // The parent is notified after every result that survives the stale-text
                    // check, whether or not an airline was found.
                    if(MainFlightSearchView != null)
                    {
                        MainFlightSearchView.ContentViewDidChange(this); 
                    }
                });
            });
        }

        /// <summary>
        /// Runs when the entry is completed. It moves the search on only when IsValid holds and
        /// does nothing otherwise.
        /// </summary>
        private void OnCompleted(object sender, EventArgs args)
        {
            if (IsValid == true)
            {
                MainFlightSearchView.IncrementSearchStateTo(FlightSearchViewState.DateSelection);
            }
        }

        /// <summary>
        /// Handles a choice made in airlineView by putting that airline's code in front of the
        /// typed number. The IATA code is preferred, and the ICAO code is used when IATA is blank.
        /// For example, with "BA123" in the entry and a pick whose Iata is "LH", the entry becomes
        /// "LH123".
        /// </summary>
        private void OnAirlineChanged(object sender, Airline airline)
        {
            if (Airline != airline)
            {
                if (airline != null)
                {
                    string airlineCode = airline.Iata;
                    if (string.IsNullOrWhiteSpace(airlineCode))
                    {
                        airlineCode = airline.Icao;
                    }
                    FlightNumberValidator validator = new FlightNumberValidator();

                    if (string.IsNullOrWhiteSpace(flightNumber.Text) == false)
                    {
                        // Only the parsed code is upper-cased for the comparison, so an entry
                        // already carrying the picked code, in any case, is left alone.
                        string currentCode = validator.AirlineCodeFromFlightCode(flightNumber.Text);
                        string currentFlightNumber = validator.FlightNumberFromFlightCode(flightNumber.Text);
                        
                        if (currentCode != null)
                        {
                            if (currentCode.ToUpper() != airlineCode)
                            {
                                // Setting Text raises OnFlightNumberTextChanged, which parses the
                                // new prefix, looks it up and can set Airline again from the
                                // database result.
                                flightNumber.Text = airlineCode + currentFlightNumber;
                            }

                        }
                        else
                        {
                            // When the validator finds no code in the entry, the picked airline's
                            // code is prefixed to the parsed number.
                            flightNumber.Text = airlineCode + currentFlightNumber;
                        }
                    }
                }
            }
            // Airline is assigned on every path, including null and an unchanged airline, after
            // any rewrite of the entry.
            Airline = airline;
        }
    }

    /// <summary>
    /// A view model whose FlightNumber is checked against a format pattern through ValidationBase.
    /// </summary>
    public class FlightNumberSelectViewVM : ValidationBase
    {
        string _flightNumber;
        /// <summary>
        /// The pattern is case-insensitive and has three alternatives. The first is one to four
        /// digits, such as "100". The second is a bare code of one or two letters, or a letter and
        /// digit in either order, with an optional trailing letter. The third is such a
        /// two-character code, an optional letter, one to four digits and an optional letter
        /// suffix, such as "BA123".
        /// </summary>
        [RegularExpression(@"^(?i)[0-9]{1,4}$|([a-z]{1,2}|[a-z][0-9]|[0-9][a-z])[a-z]?$|([a-z][a-z]|[a-z][0-9]|[0-9][a-z])[a-z]?[0-9]{1,4}[a-z]?$",
					   	   ErrorMessage="FlightNumberFormatError")]
        public string FlightNumber
        {
            get { return _flightNumber; }
            set
            {
                // The incoming value is validated before SetProperty stores it.
                ValidateProperty(value);
                SetProperty(ref _flightNumber, value);
            }
        }
    }
}
