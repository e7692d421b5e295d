/*
 * Starts the Xamarin.Forms app: on iOS and Android it applies the device culture to resources
 * before building the UI, then shows StartPage inside a NavigationPage. Lifecycle events go to
 * AppLifeCycleEventMan.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SharedCode.Utilities;
using SharedCode.Model.SQLite;
using SharedCode.UsingResxLocalization;
using SharedCode.Model.UserData;
using FlightStatusApp.Views;

namespace FlightStatusApp
{
    public partial class App : Application
    {
        public App()
        {
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                var culture = DependencyService.Get<ILocalise>().GetCurrentCultureInfo();
                // Set before InitializeComponent and page creation, so resource text read
                // afterwards uses this culture.
                AppResources.Culture = culture;
                DependencyService.Get<ILocalise>().SetLocale(culture);
            }

            InitializeComponent();

            MainPage = new NavigationPage(new StartPage());
        }

        protected override void OnStart()
        {
            // Each lambda only reads a SharedInstance and discards it, so running it just creates
            // that shared object.
            AppLifeCycleEventMan.OnAppStartTasks(new Action[]{() => { var db = FlightResourcesDbMan.SharedInstance; },
                                                              () => {var d = LocalDataStorage.SharedInstance; } });
        }

        protected override void OnSleep()
        {
            AppLifeCycleEventMan.OnSleep();
        }

        protected override void OnResume()
        {
            AppLifeCycleEventMan.OnResume();
        }
    }
}
