/*
 * Static wrappers that fill in default button titles and hand alerts to the platform IAlert
 * implementation obtained from DependencyService; that implementation shows the dialog itself.
 */
using System;
using Xamarin.Forms;

namespace SharedCode.Views.Alert
{
    /// <summary>
    /// Alert.
    /// </summary>
    public class Alert
    {
        public static void DisplayAlert(string title, string message, string okButtonTitle, Action okButtonHandler)
        {
            if (string.IsNullOrWhiteSpace(okButtonTitle))
            {
                okButtonTitle = "Ok";
            }

            DependencyService.Get<IAlert>().DisplayAlert(title, message, okButtonTitle, okButtonHandler);
        }

        public static void DisplayYesNo(string title, string message, string yesButtonTitle, Action yesButtonHandler, string noButtonTitle, Action noButtonHandler)
        {
            // With either handler missing, a single-button alert is shown using the yes title and
            // yes handler instead; a blank yes title then becomes "Ok", not "Yes", because the
            // defaulting below is skipped.
            if (yesButtonHandler == null || noButtonHandler == null)
            {
                DisplayAlert(title, message, yesButtonTitle, yesButtonHandler);
                return;
            }

            if (string.IsNullOrWhiteSpace(yesButtonTitle))
            {
                yesButtonTitle = "Yes";
            }

            if (string.IsNullOrWhiteSpace(noButtonTitle))
            {
                noButtonTitle = "No";
            }

            DependencyService.Get<IAlert>().DisplayYesNo(title, message, yesButtonTitle, yesButtonHandler, noButtonTitle, noButtonHandler);
        }
    }
}
