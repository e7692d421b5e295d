using Xamarin.Forms;

namespace SharedCode.Views
{
    /// <summary>
    /// A Label subclass that adds a plain LineHeight auto-property.
    /// </summary>
    public class LineSpacingLabel : Label
    {
        public double LineHeight { get; set; }
    }
}
