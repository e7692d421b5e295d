/*
 * Implements a framed button that shows text and an image, styled through write-only properties
 * that pass each value to a private nested view model. The constructor builds the children defined
 * in markup, puts the image on the right by default, and then makes the view model the binding
 * context. Values set later therefore reach the visuals through the view model. Handedness is the
 * one setting applied directly to the visual tree, by reordering the image within the stack.
 */
using FlightStatusApp.Model.Validation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedCode.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FramedLabelImageButton : ButtonBase
    {
        /// <summary>
        /// Write-only. ImageLeft and ImageRight reorder the image, and any other value leaves the
        /// current order unchanged.
        /// </summary>
        public FramedLabelImageHandedness Handedness
        {
            set { SetHandedness(value); }
        }

        /// <summary>
        /// Like the styling properties below, this is write-only and only stores into the view
        /// model, so the value can be read back only through the binding context.
        /// </summary>
        public Color BorderColor
        {
            set { this.ViewModel.BorderColor = value; }
        }

        public Color FillColor
        {
            set { this.ViewModel.FillColor = value; }
        }

        public Color TextColor
        {
            set { this.ViewModel.TextColor = value; }
        }

        public FontAttributes FontAttributes
        {
            set { this.ViewModel.FontAttributes = value; }
        }

        public double FontSize
        {
            set { this.ViewModel.FontSize = value; }
        }

        public int CornerRadius
        {
            set { this.ViewModel.CornerRadius = value; }
        }

        public bool HasShadow
        {
            set { this.ViewModel.HasShadow = value; }
        }

        public string Text
        {
            set { this.ViewModel.Text = value; }
        }

        public string ImageFilename
        {
            set { this.ViewModel.ImageFilename = value; }
        }

        /// <summary>
        /// Created once per control and never replaced, so every setter writes to the same instance
        /// that serves as the binding context.
        /// </summary>
        private FramedLabelImageButtonViewModel ViewModel { get; } = new FramedLabelImageButtonViewModel();

        public FramedLabelImageButton()
        {
            // Must run first because it creates stack and image, which SetHandedness uses.
            InitializeComponent();

            // Default placement. A Handedness value assigned after construction, for example from
            // markup attributes, overrides it.
            this.SetHandedness(FramedLabelImageHandedness.ImageRight);
            this.BindingContext = this.ViewModel;
        }

        private void SetHandedness(FramedLabelImageHandedness handedness)
        {
            switch (handedness)
            {
                case FramedLabelImageHandedness.ImageLeft:
                    // LowerChild moves the image to the start of the stack's children, so it comes
                    // before its siblings in layout order.
                    stack.LowerChild(image);
                    break;

                case FramedLabelImageHandedness.ImageRight:
                    // RaiseChild moves the image to the end of the children, after its siblings.
                    stack.RaiseChild(image);
                    break;
            }
        }

        /// <summary>
        /// Holds the button's display state. The defaults are transparent border and fill, black
        /// text at size 12, empty text, no image filename and a corner radius of 0.
        /// </summary>
        public class FramedLabelImageButtonViewModel : BindableBase
        {
            private Color _borderColor = Color.Transparent;
            private Color _fillColor = Color.Transparent;
            private Color _textColor = Color.Black;
            private FontAttributes _fontAttributes;
            public  int _cornerRadius;
            public double _fontSize = 12d;
            public bool _hasShadow;
            public string _text = "";
            public string _imageFilename;

            public Color BorderColor
            {
                get { return _borderColor; }
                set { this.SetProperty(ref _borderColor, value); }
            }

            public Color FillColor
            {
                get { return _fillColor; }
                set { this.SetProperty(ref _fillColor, value); }
            }

            public Color TextColor
            {
                get { return _textColor; }
                set { this.SetProperty(ref _textColor, value); }
            }

            public FontAttributes FontAttributes
            {
                get { return _fontAttributes; }
                set { this.SetProperty(ref _fontAttributes, value); }
            }

            public double FontSize
            {
                get { return _fontSize; }
                set { this.SetProperty(ref _fontSize, value); }
            }

            public int CornerRadius
            {
                get { return _cornerRadius; }
                set { this.SetProperty(ref _cornerRadius, value); }
            }

            public bool HasShadow
            {
                get { return _hasShadow; }
                set { this.SetProperty(ref _hasShadow, value); }
            }

            public string Text
            {
                get { return _text; }
                set { this.SetProperty(ref _text, value); }
            }

            public string ImageFilename
            {
                get { return _imageFilename; }
                set { this.SetProperty(ref _imageFilename, value); }
            }
        }
    }
}
