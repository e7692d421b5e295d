/*
 * Callback contract that receives the new IAppSkin after a skin change.
 */
using SharedCode.Model;
using Xamarin.Forms;

namespace SharedCode.Views.AppSkin
{
    public interface IAppSkinMan
    {
        // Delegates
        void AppSkinDidChange(IAppSkin newSkin);
    }
}
