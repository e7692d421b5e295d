/*
 * Shows one airline in a framed card: its name, its code and its logo, or else a localized prompt
 * or error text. Name and Code go through an AirlineViewVM that serves as the binding context,
 * while colours and fonts come from the app skin pushed into AppSkinDidChange. Every path that
 * touches the controls checks whether it runs on managed thread 1 and otherwise re-posts itself
 * with Device.BeginInvokeOnMainThread. Logos arrive later through callbacks from
 * MFapiAirlineLogoMan. Tapping the card opens an airline search, and a chosen airline is written
 * back through the Airline property.
 */
using System;
using System.Globalization;
using System.Runtime;
using FlightStatusApp.Model.Validation;
using SharedCode;
using SharedCode.Model.Mfapi;
using SharedCode.Model.SQLite;
using SharedCode.Pages.DbSearch;
using SharedCode.Views.AppSkin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedCode.FlightContentViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AirlineView : ContentView, IAppSkinMan
	{
		/// <summary>
		/// Last non-null skin received; the airline and error setters read its colours, so a skin
		/// is expected to have arrived before any of them runs.
		/// </summary>
		private IAppSkin _appSkin;
		private string _languageCode;
		/// <summary>
		/// These four texts are filled once by SetLanguage in the constructor and are not refreshed
		/// if the culture changes later.
		/// </summary>
		private string _selectAirlineMessage;
		private string _incorrectAirlineCodeMessage;
		private string _incorrectAirlineCodeActionMessage;
		private string _unsupportedAirlineMessage;
		/// <summary>
		/// Raised only from a selection made after a tap, never when code assigns Airline directly.
		/// </summary>
		public event EventHandler<Airline> OnAirlineChanged;
		AirlineViewVM _viewModel = new AirlineViewVM();

		/// <summary>
		/// When false, OnTapped ignores taps, so the shown airline can only be changed from code.
		/// </summary>
		private bool _canSelectNewAirline = true;
		public bool CanSelectNewAirline
		{
			get => _canSelectNewAirline;
			set => _canSelectNewAirline = value;
		}

		private Airline _airline;
		public Airline Airline
		{
			get => _airline;
			// The field is updated at once, but the display may update later when the call is not
			// on thread 1, so a read right after a set can run ahead of the screen.
			set
			{
				_airline = value;
				SetAirline(value);
			}
		}

		public AirlineView()
		{
			InitializeComponent();
			BindingContext = _viewModel;
			// Must run before SetAirline(null) below, because the null path shows
			// _selectAirlineMessage.
			SetLanguage();
			// Registering first lets a skin be delivered before SetAirline(null) reads _appSkin
			// colours.
			AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
			SetAirline(null);
		}

		/// <summary>
		/// Unregisters in the finalizer, so the view stays in the skin manager's list until it is
		/// collected.
		/// </summary>
		~AirlineView()
		{
			AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
		}

		public void AppSkinDidChange(IAppSkin appSkin)
		{
			// A null skin is ignored, and the colours of the previous skin stay in place.
			if (appSkin != null)
			{
				// Colours and fonts
				mainFrame.BackgroundColor = appSkin.InformationAreaColor;
				mainFrame.OutlineColor = appSkin.InformationAreaBorderColor;
				mainFrame.CornerRadius = appSkin.InformationAreaCornerRadius;
				name.TextColor = appSkin.InformationAreaMainTextColour;
				code.TextColor = appSkin.InformationAreaDetailTextColour;
				name.FontAttributes = appSkin.InformationAreaMainTextFontAttributes;
				code.FontAttributes = appSkin.InformationAreaDetailTextFontAttributes;
				name.FontSize = appSkin.InfoTitleTextFontSize;
				code.FontSize = appSkin.InfoDetailTextFontSize;

				// Kept so that later airline or error updates can restore the normal colours.
				_appSkin = appSkin;
			}
		}

		public void SetUnrecognisedAirlineCodeError()
		{
			// Thread 1 is treated as the UI thread, and any other caller has the update queued
			// onto the main thread.
			if (System.Threading.Thread.CurrentThread.ManagedThreadId == 1)
			{
				_SetUnrecognisedAirlineCodeError();
			}
			else
			{
				Device.BeginInvokeOnMainThread(() => { _SetUnrecognisedAirlineCodeError(); });
			}
			// Runs outside the thread check because the image callback does its own marshalling.
			SetDefaultAirlineImage();
		}

		private void _SetUnrecognisedAirlineCodeError()
		{
			// The name line carries the error in the error colour, and the code line below it
			// shows the action prompt in the normal detail colour.
			name.TextColor = _appSkin.ErrorTextColor;
			code.TextColor = _appSkin.InformationAreaDetailTextColour;
			code.IsVisible = true;
			_viewModel.Name = _incorrectAirlineCodeMessage;
			_viewModel.Code = _incorrectAirlineCodeActionMessage;
		}

		public void SetUnsupportedAirlineError()
		{
			if (System.Threading.Thread.CurrentThread.ManagedThreadId == 1)
			{
				_SetUnsupportedAirlineError();
			}
			else
			{
				Device.BeginInvokeOnMainThread(() => { _SetUnsupportedAirlineError(); });
			}
		}

		private void _SetUnsupportedAirlineError()
		{
			// Only the code line changes here. The name line keeps whatever text it had, such as
			// the name of the airline already shown.
			code.TextColor = _appSkin.ErrorTextColor;
			name.TextColor = _appSkin.InformationAreaMainTextColour;
			code.IsVisible = true;
			_viewModel.Code = _unsupportedAirlineMessage;
		}

		private void SetAirline(Airline airline)
		{
			if (System.Threading.Thread.CurrentThread.ManagedThreadId == 1)
			{
				_SetAirline(airline);
			}
			else
			{
				Device.BeginInvokeOnMainThread(() => { _SetAirline(airline); });
			}
		}


		private void _SetAirline(Airline airline)
		{
			if (airline != null)
			{
				// Both are hidden until the new logo arrives, so the previous airline's logo is
				// not left on screen in the meantime.
				AirlineLogo.IsVisible = false;
				OutlineLine.IsVisible = false;
				Action<ImageSource> imageCallback = (source) =>
				{
					if (System.Threading.Thread.CurrentThread.ManagedThreadId == 1)
					{
						AirlineLogo.Source = source;
						AirlineLogo.IsVisible = true;
						OutlineLine.IsVisible = true;
					}
					else
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							AirlineLogo.Source = source;
							AirlineLogo.IsVisible = true;
							OutlineLine.IsVisible = true;
						});
					}
				};

				// The callback can come back on any thread, which is why it checks the thread id
				// itself.
				MFapiAirlineLogoMan.SharedInstance.GetImageSourceForAirline(airline, imageCallback);

				string name = airline.Name;
				// An empty or whitespace Name falls back to DefaultName.
				if (String.IsNullOrWhiteSpace(name))
				{
					name = airline.DefaultName;
				}

				_viewModel.Name = name;
				code.IsVisible = true;
				// IATA is preferred over ICAO. For example, an Iata of "AB" shows "(AB)", and if
				// both codes are blank the code line is hidden.
				if (!String.IsNullOrWhiteSpace(airline.Iata))
				{
                    _viewModel.Code = $"({airline.Iata})";
				}
				else if (!String.IsNullOrWhiteSpace(airline.Icao))
				{
                    _viewModel.Code = $"({airline.Icao})";
				}
				else
				{
					code.IsVisible = false;
				}
			}
			else
			{
				// With no airline, the card shows the default logo and the localized prompt to
				// tap.
				SetDefaultAirlineImage();
				_viewModel.Name = _selectAirlineMessage;
				code.IsVisible = false;
			}
			// This reset clears any error colour left by the two error setters, in both the
			// airline and the null case.
			name.TextColor = _appSkin.InformationAreaMainTextColour;
			code.TextColor = _appSkin.InformationAreaDetailTextColour;
		}

		private void SetDefaultAirlineImage()
		{
			// Only the source is swapped; the logo's visibility is left as it was.
			Action<ImageSource> imageCallback = (source) =>
			{
				if (System.Threading.Thread.CurrentThread.ManagedThreadId == 1)
				{
					AirlineLogo.Source = source;
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						AirlineLogo.Source = source;
					});
				}
			};

			MFapiAirlineLogoMan.SharedInstance.GetDefaultImageSource(imageCallback);
		}

		private void SetLanguage()
		{
			CultureInfo culture = UsingResxLocalization.AppResources.Culture;
			// The two-letter language code selects the string set, and any language without its
			// own case, such as "sv", falls through to English.
			_languageCode = culture.TwoLetterISOLanguageName;
			switch (_languageCode)
			{
				case "en":
					// English
					_selectAirlineMessage = "Tap to select airline";
					_incorrectAirlineCodeMessage = "Error - airline code not recognised";
					_incorrectAirlineCodeActionMessage = "Please tap to search for airline";
                    _unsupportedAirlineMessage = "Apologies - unsupported airline";
                    break;
				case "de":
					// German
					_selectAirlineMessage = "Tippen Sie, um die Fluggesellschaft auszuwählen";
					_incorrectAirlineCodeMessage = "Fehler - Airline-Code nicht erkannt";
					_incorrectAirlineCodeActionMessage = "Bitte tippen Sie auf, um nach einer Fluggesellschaft zu suchen";
                    _unsupportedAirlineMessage = "Entschuldigungen - nicht unterstützte Fluggesellschaft";
					break;
				case "es":
					// Spanish
					_selectAirlineMessage = "Toque para seleccionar aerolínea";
					_incorrectAirlineCodeMessage = "Error - código de línea aérea no reconocido";
					_incorrectAirlineCodeActionMessage = "Toca para buscar aerolínea";
                    _unsupportedAirlineMessage = "Disculpas - línea aérea no soportado";
                    break;
				case "fr":
					// French
					_selectAirlineMessage = "Appuyez pour sélectionner la compagnie aérienne";
					_incorrectAirlineCodeMessage = "Erreur - code de compagnie aérienne non reconnu";
					_incorrectAirlineCodeActionMessage = "Veuillez appuyer pour rechercher la compagnie aérienne";
                    _unsupportedAirlineMessage = "Excuses - compagnie aérienne non supportée";
                    break;
				case "it":
					// Italian
					_selectAirlineMessage = "Tocca per selezionare compagnia aerea";
					_incorrectAirlineCodeMessage = "Errore - codice della compagnia aerea non riconosciuto";
					_incorrectAirlineCodeActionMessage = "Si prega di toccare per cercare compagnia aerea";
                    _unsupportedAirlineMessage = "Scuse: compagnia aerea non supportata";
                    break;
				case "ja":
					// Japanese
					_selectAirlineMessage = "タップして航空会社を選択";
					_incorrectAirlineCodeMessage = "エラー - 航空会社コードが認識されません";
					_incorrectAirlineCodeActionMessage = "航空会社を検索するにはタップしてください";
                    _unsupportedAirlineMessage = "謝罪 - サポートされていない航空会社";
                    break;
				case "ko":
					// Korean
					_selectAirlineMessage = "탭하여 항공사 선택";
					_incorrectAirlineCodeMessage = "오류 - 항공사 코드가 인식되지 않습니다.";
					_incorrectAirlineCodeActionMessage = "항공사를 검색하려면 누르십시오.";
                    _unsupportedAirlineMessage = "사과 - 지원되지 않는 항공사";
                    break;
				case "nl":
					// Dutch
					_selectAirlineMessage = "Tik om luchtvaartmaatschappij te selecteren";
					_incorrectAirlineCodeMessage = "Fout - code van de luchtvaartmaatschappij niet herkend";
					_incorrectAirlineCodeActionMessage = "Gelieve tik op om te zoeken naar de luchtvaartmaatschappij";
                    _unsupportedAirlineMessage = "Excuses - niet-ondersteunde luchtvaartmaatschappij";
                    break;
				case "pt":
					// Portuguese
					_selectAirlineMessage = "Toque para selecionar companhia aérea";
					_incorrectAirlineCodeMessage = "Erro - código da companhia aérea não reconhecido";
					_incorrectAirlineCodeActionMessage = "Por favor, toque para procurar companhia aérea";
                    _unsupportedAirlineMessage = "Desculpas - companhia aérea não suportada";
                    break;
				case "zh":
					// Chinese
					_selectAirlineMessage = "点击选择航空公司";
					_incorrectAirlineCodeMessage = "错误 - 航空公司代码未被识别";
					_incorrectAirlineCodeActionMessage = "请点击搜索航空公司";
                    _unsupportedAirlineMessage = "道歉 - 不受支持的航空公司";
                    break;
				default:
					// Default will always be English
					_selectAirlineMessage = "Tap to select airline";
					_incorrectAirlineCodeMessage = "Error - airline code not recognised";
					_incorrectAirlineCodeActionMessage = "Please tap to search for airline";
                    _unsupportedAirlineMessage = "Apologies - unsupported airline";
                    break;
			}
		}

		/// <summary>
		/// Tapping does nothing when CanSelectNewAirline is false. A chosen airline is stored
		/// and shown through Airline, and only then is OnAirlineChanged raised, so the host sees the
		/// view already updated. A null selection leaves both the view and the host untouched.
		/// </summary>
		protected async void OnTapped(object sender, EventArgs args)
		{
			if (CanSelectNewAirline)
			{
				// The two 125 ms fades give about a quarter second of tap feedback before the
				// search page is pushed.
				await this.FadeTo(0.25, 125);
				await this.FadeTo(1, 125);

				Action<object> selectionMade = (selectedObject) =>
				{
					if (selectedObject != null)
					{
						// The cast assumes the airline search only hands back Airline objects.
						var newAirline = (Airline)selectedObject;
						Airline = newAirline;
						OnAirlineChanged?.Invoke(this, newAirline);
					}
				};
				// The search page gets the callback and decides when to invoke it.
				await Navigation.PushAsync(new DbSearchPage(DbSearchType.AirlineSearch, selectionMade));
			}
		}
	}

	/// <summary>
	/// Holds the two display strings that AirlineView writes; both setters go through
	/// ValidationBase.SetProperty.
	/// </summary>
	public class AirlineViewVM : ValidationBase
	{
		private string _name;
		public string Name
		{
			get => _name;
			set => SetProperty(ref _name, value);
		}

		private string _code;
		public string Code
		{
			get => _code;
			set => SetProperty(ref _code, value);
		}
	}
}
