/*
 * Returns the fixed app-type string that shared code resolves through the Xamarin.Forms dependency
 * service.
 */
[assembly: Xamarin.Forms.Dependency(typeof(SharedCode.Model.MFapi.Droid.AppType_Android))]
namespace SharedCode.Model.MFapi.Droid
{
    public class AppType_Android : IAppType
    {
        public string GetAppType()
        {
            return "FlightStatusDroid";
        }
    }
}
