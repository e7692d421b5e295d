/*
 * Contract that supplies the app's type as a string.
 */
namespace SharedCode.Model.MFapi
{
    public interface IAppType
    {
        string GetAppType();
    }
}
