/*
 * Exposes the application's package name and display label, read from the application context, so
 * neither depends on the activity that CrossCurrentActivity tracks.
 */
using Android.App;
using Android.Content;

[assembly: Xamarin.Forms.Dependency(typeof(SharedCode.Utilities.DeploymentInfo.Droid.DeploymentInfo_Android))]
namespace SharedCode.Utilities.DeploymentInfo.Droid
{
    public class DeploymentInfo_Android : IDeploymentInfo
    {
        public string PackageName
        {
            get { return Android.App.Application.Context.PackageName; }
        }

        public string DisplayName
        {
            get
            {
                // LoadLabel resolves the label through the package manager, so a label resource
                // comes back in the current locale.
                return Android.App.Application.Context.ApplicationInfo.LoadLabel(
                        Android.App.Application.Context.PackageManager);
            }
        }
    }
}
