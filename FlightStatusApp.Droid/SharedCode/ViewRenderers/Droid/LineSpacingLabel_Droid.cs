/*
 * Applies the shared LineSpacingLabel's LineHeight to the native TextView as a line-spacing
 * multiplier each time the renderer's element changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using SharedCode.Views;
using SharedCode.ViewRenderers.Droid;

using Android.Widget;
using Android.Content;

[assembly: ExportRenderer(typeof(LineSpacingLabel), typeof(LineSpacingLabel_Droid))]
namespace SharedCode.ViewRenderers.Droid
{
    /// <summary>
    /// Line spacing label.
    /// http://stackoverflow.com/questions/21867605/how-to-set-layout-line-space-between-two-tableviews/21884227#21884227
    /// </summary>
    public class LineSpacingLabel_Droid : LabelRenderer
    {        
        /// <summary>
        /// Keeps the most recent non-null element, so the spacing below comes from the label that
        /// is currently shown.
        /// </summary>
        protected LineSpacingLabel LineSpacingLabel { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            // Taken from every new element, so a reused renderer spaces the label it now shows.
            if (e.NewElement != null)
            {
                this.LineSpacingLabel = (this.Element as LineSpacingLabel);
            }

            var lineHeight = LineSpacingLabel.LineHeight;
            this.Control.SetLineSpacing(1, (float)lineHeight);
            this.UpdateLayout();
        }
    }
}
