/*
 * Shows one end of a flight, origin or destination, by handing the flight and side to two child
 * views and choosing which airport the info and name views display. It also recolours its grid and
 * middle border whenever the shared skin manager reports a skin change.
 */
using SharedCode.Model.FlightClasses;
using SharedCode.UsingResxLocalization;
using SharedCode.Views.AppSkin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedCode.FlightContentViews.DetailedFlightStatus
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class DetailedAirportStatusView : ContentView, IAppSkinMan
    {

        private IAppSkin _appSkin;

        private Flight _flight;

        private bool _isOrigin;

        public DetailedAirportStatusView()
        {
            InitializeComponent();
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
        }

        ~DetailedAirportStatusView()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }

        public void AppSkinDidChange(IAppSkin appSkin)
        {
            // A null skin is ignored, so the colours from the previous skin stay.
            if (appSkin != null)
            {
                _appSkin = appSkin;
                MainGrid.BackgroundColor = appSkin.InformationAreaColor;
                MiddleBorder.BackgroundColor = appSkin.InformationAreaDetailTextColour;
            }
        }

        public void SetFlight (Flight flight, bool isOrigin)
        {
            // A null flight returns before anything is stored, so the previous flight stays on
            // screen.
            if (flight == null)
                return;
            _flight = flight;
            _isOrigin = isOrigin;

            //pick up my property for setting my visual elements
            OperationalTimes.SetFlight (flight, isOrigin);
            AirportResources.SetFlight (flight, isOrigin);
            // When isOrigin is true, both views get flight.Origin; when it is false, they get
            // flight.Destination.
            if (_isOrigin)
            {
                InfoView.SetAirport (flight.Origin);
                NameAndCodeView.Airport = flight.Origin;
            }
            else
            {
                InfoView.SetAirport (flight.Destination);
                NameAndCodeView.Airport = flight.Destination;
            }
        }
    }
}
