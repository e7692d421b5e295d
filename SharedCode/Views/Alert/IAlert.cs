/*
 * Contract for alerts, either a single-button alert or a yes/no choice, with each button paired
 * with its own Action handler.
 */
using System;
using Xamarin.Forms;

namespace SharedCode.Views.Alert
{
    public interface IAlert
    {
        void DisplayAlert(string title, string message, string okButtonTitle, Action okButtonHandler);
        void DisplayYesNo(string title, string message, string yesButtonTitle, Action yesButtonHandler, string noButtonTitle, Action noButtonHandler);
    }
}
