/*
 * Contract for status bar icon brightness and background colour.
 */
using Xamarin.Forms;

namespace SharedCode.Model.StatusBar
{
    public interface IStatusBar
    {
        void MakeIconsLight();
        void MakeIconsDark();
        void SetBackgroundColour(Color color);
    }
}
