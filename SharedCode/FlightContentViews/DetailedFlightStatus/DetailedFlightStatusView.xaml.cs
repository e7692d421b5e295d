/*
 * Full-status panel for a flight, with one airport view for the origin, one for the destination, a
 * close button and skin handling. Assigning Flight pushes the flight into both airport views. The
 * close button text is picked once from the resource culture at construction. Clicking the button
 * raises OnClose for subscribers to handle.
 */
using System;
using SharedCode.Model.FlightClasses;
using SharedCode.UsingResxLocalization;
using SharedCode.Views.AppSkin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedCode.FlightContentViews.DetailedFlightStatus
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class DetailedFlightStatusView : ContentView, IAppSkinMan
    {

        /// <summary>
        /// Raised with this view as the sender and null in place of event args.
        /// </summary>
        public event EventHandler OnClose;

        private IAppSkin _appSkin;

        private string _languageCode;

        private Flight _flight;

        public Flight Flight
        {
            get { return _flight; }
            // A null value is stored and passed on as it is; the same flight goes to OriginStatus
            // with true and to DestinationStatus with false.
            set
            {
                _flight = value;
				OriginStatus.SetFlight(_flight, true);
                DestinationStatus.SetFlight(_flight, false);
            }
        }

        public DetailedFlightStatusView()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes to CloseButton, which the XAML
            // creates.
            SetLanguage();
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
		}

        ~DetailedFlightStatusView()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }

        public void AppSkinDidChange (IAppSkin appSkin)
        {
            // Null skins are ignored; otherwise the view background, the top border and every
            // close-button style property take the skin's values.
            if (appSkin != null)
            {
                _appSkin = appSkin;

                BackgroundColor = appSkin.BackGroundColour;
                TopBorder.BackgroundColor = appSkin.InformationAreaDetailTextColour;

                //button skin
                CloseButton.BackgroundColor = appSkin.ActionButtonColor;
                CloseButton.CornerRadius = appSkin.ActionButtonCornerRadius;
                CloseButton.BorderColor = appSkin.ActionButtonBorderColor;
                CloseButton.TextColor = appSkin.ActionButtonTextColor;
                CloseButton.FontSize = appSkin.ActionButtonFontSize;
				CloseButton.FontAttributes = appSkin.ActionButtonFontAttributes;
            }
        }

        #region Language
        /// <summary>
        /// The culture is read only here, at construction, so a later change of
        /// AppResources.Culture does not update the button text.
        /// </summary>
        private void SetLanguage()
        {
            //localise
            var ci = AppResources.Culture;
            _languageCode = ci.TwoLetterISOLanguageName;

            // Only the two-letter language counts: a culture of pt-BR gives "pt" and "Fechar", and
            // any regional English culture gives "Close".
            switch (_languageCode)
            {
                case "en":
                    //English
                    CloseButton.Text = "Close";
                    break;
                case "de":
                    //German
                    CloseButton.Text = "Schließen";
                    break;
                case "es":
                    //Spanish
                    CloseButton.Text = "Cerrar";
                    break;
                case "fr":
                    //French
                    CloseButton.Text = "Fermer";
                    break;
                case "it":
                    //Italian
                    CloseButton.Text = "Chiudere";
                    break;
                case "ja":
                    //Japanese
                    CloseButton.Text = "閉じる";
                    break;
                case "ko":
                    //Korean    
                    CloseButton.Text = "닫다";
                    break;
                case "nl":
                    //Nederlands
                    CloseButton.Text = "Sluiten";
                    break;
                case "pt":
                    //Portuguese-Brazil
                    CloseButton.Text = "Fechar";
                    break;
                case "zh":
                    //Chinese (simplified)
                    CloseButton.Text = "关闭";
                    break;
                // A language with no case, such as "sv", falls back to the English text.
                default:
                    //Anything else we default to English
                    CloseButton.Text = "Close";
                    break;
            }
        }
        #endregion

        #region Event responses
        private void OnCloseButtonClicked(object sender, EventArgs args)
        {
            // The null-conditional call does nothing when no handler is subscribed.
            OnClose?.Invoke(this, null); 
        }
        #endregion

    }
}
