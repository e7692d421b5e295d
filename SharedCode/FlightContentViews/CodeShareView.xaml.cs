/*
 * A Xamarin.Forms view that shows one code-share flight as a row with the airline logo, the
 * airline name, the flight number and an optional localized "Select" label. Assigning CodeShare
 * writes the name and number into a CodeShareViewVM, which is the view's BindingContext; the logo
 * is requested from MFapiAirlineLogoMan and set when its callback runs. Border colours and
 * visibility come from the last app skin received through AppSkinMan: the constructor registers
 * the view and the finalizer unregisters it, and the border flags reapply that cached skin. Taps
 * raise OnCodeShareTapped only while selection is enabled, and label size changes rescale the
 * three labels' fonts to fit the row.
 */
using System;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SharedCode.Model.Mfapi;
using SharedCode.Model.FlightClasses;
using SharedCode.Views.AppSkin;

using FlightStatusApp.Model.Validation;

using NodaTime;

namespace SharedCode.FlightContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeShareView : ContentView, IAppSkinMan
	{
        // *****************************************************************************
        //
        // MARK:             Private Instance Memebers
        //
        // *****************************************************************************
        #region Private Instance Memebers

        private IAppSkin _appSkin = null;

        /// <summary>
        /// Bound as BindingContext in the constructor; only _SetCodeShare writes its Name and
        /// FlightNumber.
        /// </summary>
        private CodeShareViewVM _viewModel = new CodeShareViewVM();

        /// <summary>
        /// Two-letter language code chosen by SetLanguage, which also uses it to pick the
        /// TapToSelect text.
        /// </summary>
        private string _languageCode = null;

        #endregion


        // *****************************************************************************
        //
        // MARK:             Public Properties
        //
        // *****************************************************************************
        #region Public Properties

        // MARK: Public Event Handlers

        public event EventHandler<CodeShare> OnCodeShareTapped;

        // MARK: Other Public Properties

        private bool _showOutlineBorder = false;
        /// <summary>
        /// The setter reapplies the skin only once one has been cached; until then the flag is
        /// stored and takes effect on the first AppSkinDidChange.
        /// </summary>
        public bool ShowOutlineBorder
        {
            get
            {
                return _showOutlineBorder;
            }
            set
            {
                _showOutlineBorder = value;
                if(_appSkin != null)
                {
                    AppSkinDidChange(_appSkin);
                }
            }
        }

        private bool _showBottomBorder = false;
        /// <summary>
        /// Same deferral as ShowOutlineBorder, but this flag controls the visibility of the
        /// BottomBorder element rather than a colour.
        /// </summary>
        public bool ShowBottomBorder
        {
            get
            {
                return _showBottomBorder;
            }
            set
            {
                _showBottomBorder = value;
                if(_appSkin != null)
                {
                    AppSkinDidChange(_appSkin);
                }
            }
        }

        private bool _enableSelection = false;
        /// <summary>
        /// Shows or hides the TapToSelect label and also gates OnTapped, so a hidden label means
        /// taps raise no event.
        /// </summary>
        public bool EnableSelection
        {
            get
            {
                return _enableSelection;
            }
            set
            {
                _enableSelection = value;
                if(_enableSelection)
                {
                    TapToSelect.IsVisible = true;
                }
                else
                {
                    TapToSelect.IsVisible = false;
                }
            }
        }

        private CodeShare _codeShare = null;
        /// <summary>
        /// The setter stores the value and renders it; _SetCodeShare ignores null, so assigning
        /// null clears the field but leaves the previous name, number and logo on screen.
        /// </summary>
        public CodeShare CodeShare
        {
            get
            {
                return _codeShare;
            }
            set
            {
                _codeShare = value;
                SetCodeShare(value);
            }
        }
        #endregion


        // *****************************************************************************
        //
        // MARK:             Initialization
        //
        // *****************************************************************************
        #region Initialization

        // MARK: Constructors

        public CodeShareView()
        {
            InitializeComponent();
            // SetLanguage writes TapToSelect.Text, so it must run after InitializeComponent has
            // created that label.
            SetLanguage();
            BindingContext = _viewModel;
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
        }

        /// <summary>
        /// Unregistration happens only when the finalizer runs.
        /// </summary>
        ~CodeShareView()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }
        #endregion


        // *****************************************************************************
        //
        // MARK:             Implementation of Interface IAppSkinMan
        //
        // *****************************************************************************
        #region Implementation of Interface IAppSkinMan

        public void AppSkinDidChange(IAppSkin appSkin)
        {
            // A null skin is ignored and leaves any previously cached skin in place.
            if(appSkin != null)
            {
                BottomBorder.BackgroundColor = appSkin.ViewCellSeparatorColor;
                if(ShowBottomBorder)
                {
                    BottomBorder.IsVisible = true;
                }
                else
                {
                    BottomBorder.IsVisible = false;
                }
                if(ShowOutlineBorder)
                {
                    OutlineBorder.OutlineColor = appSkin.ViewCellSeparatorColor;
                }
                else
                {
                    OutlineBorder.OutlineColor = Color.Transparent;
                }
                // Cached so the border setters can reapply it and OnLabelSizeChanged can read the
                // maximum font size.
                _appSkin = appSkin;
            }
        }
        #endregion


        // *****************************************************************************
        //
        // MARK:             Private Instance Methods
        //
        // *****************************************************************************
        #region Private Instance Methods

        private void SetLanguage()
        {
            // Only the two-letter part of the resource culture is used, so "de-CH" and "de-DE"
            // both map to "de"; "en" and any unlisted language fall to "Select".
            System.Globalization.CultureInfo ci = SharedCode.UsingResxLocalization.AppResources.Culture;
            _languageCode = ci.TwoLetterISOLanguageName;
            switch(_languageCode)
            {
                case "de":
                    TapToSelect.Text = "Wählen";
                    break;
                case "es":
                    TapToSelect.Text = "Seleccionar";
                    break;
                case "fr":
                    TapToSelect.Text = "Sélectionner";
                    break;
                case "it":
                    TapToSelect.Text = "Selezionare";
                    break;
                case "ja":
                    TapToSelect.Text = "航空会社を選択";
                    break;
                case "ko":
                    TapToSelect.Text = "항공사 선택";
                    break;
                case "nl":
                    TapToSelect.Text = "Selecteer";
                    break;
                case "pt":
                    TapToSelect.Text = "Selecione";
                    break;
                case "zh":
                    TapToSelect.Text = "选择航空公司";
                    break;
                case "en":
                default:
                    TapToSelect.Text = "Select";
                    break;
            }
        }

        private void SetCodeShare(CodeShare codeShare)
        {
            // Managed thread id 1 is treated as the UI thread; on any other thread the update is
            // posted to the main thread so the bound labels change there.
            if(Thread.CurrentThread.ManagedThreadId == 1)
            {
                _SetCodeShare(codeShare);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _SetCodeShare(codeShare);
                });
            }
        }
        
        private void _SetCodeShare(CodeShare codeShare)
        {
            if(codeShare != null)
            {
                // The logo callback may arrive on any thread, so it repeats the same thread check
                // before touching AirlineLogo.
                Action<ImageSource> completion = (source) =>
                {
                    if(Thread.CurrentThread.ManagedThreadId == 1)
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
                // The logo request starts before the text is filled in, and the image is set
                // whenever the callback fires.
                MFapiAirlineLogoMan.SharedInstance.GetImageSourceForAirline(codeShare.Airline, completion);
                string name = codeShare.Airline.Name;
                // A blank display name falls back to DefaultName.
                if(String.IsNullOrWhiteSpace(name))
                {
                    name = codeShare.Airline.DefaultName;
                }
                _viewModel.Name = name;

                // IATA is preferred over ICAO; with Iata "LH" and FlightNumber 400 the result is
                // "LH 400", and with neither code the number shows as an empty string.
                string fltNmbr = "";
                if(!String.IsNullOrWhiteSpace(codeShare.Airline.Iata))
                {
                    fltNmbr = $"{codeShare.Airline.Iata} {codeShare.FlightNumber}";
                }
                else if(!String.IsNullOrWhiteSpace(codeShare.Airline.Icao))
                {
                    fltNmbr = $"{codeShare.Airline.Icao} {codeShare.FlightNumber}";
                }
                _viewModel.FlightNumber = fltNmbr;
            }
        }

        #endregion


        // *****************************************************************************
        //
        // MARK:             Action Methods
        //
        // *****************************************************************************
        #region Action Methods 

        protected void OnTapped(object sender, EventArgs args)
        {
            if(EnableSelection)
            {
                // The payload is the current CodeShare property, which may be null if none was
                // assigned.
                OnCodeShareTapped?.Invoke(this, CodeShare);
            }
        }

        protected void OnLabelSizeChanged(object sender, EventArgs args)
        {
            // Text width is the stack width minus the logo width and its left and right margins.
            double width = DetailsStack.Width - AirlineLogo.Width - AirlineLogo.Margin.Left - AirlineLogo.Margin.Right;
            // Only non-blank labels count, so the "Select" text adds characters even when the
            // label is hidden.
            int nmbrChars = 0;
            if(!String.IsNullOrWhiteSpace(AirlineName.Text))
            {
                nmbrChars += AirlineName.Text.Length;
            }
            if(!String.IsNullOrWhiteSpace(FlightNumber.Text))
            {
                nmbrChars += FlightNumber.Text.Length;
            }
            if(!String.IsNullOrWhiteSpace(TapToSelect.Text))
            {
                nmbrChars += TapToSelect.Text.Length;
            }
            // Each character is assumed to be about half the font size wide, filling 90% of the
            // width; with a width of 300 and 30 characters, floor(270 / 15) gives 18. With no
            // characters the double division yields positive infinity, which the clamp below
            // reduces to the skin maximum.
            double fontSize = Math.Floor(width * 0.90 / (nmbrChars * 0.5));
            // Each size is clamped between 10 and the cached skin's InfoDetailTextFontSize, and
            // all three labels get the same value.
            AirlineName.FontSize = Math.Min(Math.Max(fontSize, 10.0), _appSkin.InfoDetailTextFontSize);
            FlightNumber.FontSize = Math.Min(Math.Max(fontSize, 10.0), _appSkin.InfoDetailTextFontSize);
            TapToSelect.FontSize = Math.Min(Math.Max(fontSize, 10.0), _appSkin.InfoDetailTextFontSize);
        }
        #endregion

    }

    // *****************************************************************************
    //
    // MARK:             CodeShareViewVM Class
    //
    // *****************************************************************************
    public class CodeShareViewVM : ValidationBase
    {
        #region Public Properties

        private string _name;
        /// <summary>
        /// The airline name shown in the row, set through ValidationBase.SetProperty.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        private string _flightNumber;
        /// <summary>
        /// The formatted code-plus-number string built in _SetCodeShare, possibly empty, also set
        /// through SetProperty.
        /// </summary>
        public string FlightNumber
        {
            get
            {
                return _flightNumber;
            }
            set
            {
                SetProperty(ref _flightNumber, value);
            }
        }

        #endregion
    }
}
