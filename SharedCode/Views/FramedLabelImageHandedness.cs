/*
 * Says whether a framed label's image sits left or right.
 */
using Xamarin.Forms;

namespace SharedCode.Views
{
    public enum FramedLabelImageHandedness
    {
        ImageLeft,
        ImageRight,
    }
}
