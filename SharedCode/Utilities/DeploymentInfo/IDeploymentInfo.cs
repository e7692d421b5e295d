/*
 * Contract that exposes the app's package name and display name, both read-only.
 */
namespace SharedCode.Utilities.DeploymentInfo
{
    public interface IDeploymentInfo
    {
        string PackageName { get; }
        string DisplayName { get; }
    }
}
