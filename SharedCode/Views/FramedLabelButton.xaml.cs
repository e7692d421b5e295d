/*
 * Gives a framed label button write-only appearance properties that store each value in a private
 * view model used as its BindingContext, while the two text alignments go straight onto the label
 * element.
 */
using FlightStatusApp.Model.Validation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedCode.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FramedLabelButton : ButtonBase
	{
		/// <summary>
		/// Setters only: each writes through to the view model, which starts with the defaults set
		/// on its backing fields.
		/// </summary>
		public Color BorderColor { set { ViewModel.BorderColor = value; } }
		public Color FillColor { set { ViewModel.FillColor = value; } }
		public Color TextColor { set { ViewModel.TextColor = value; } }
		public FontAttributes FontAttributes { set { ViewModel.FontAttributes = value; } }
		public double FontSize { set { ViewModel.FontSize = value; } }
		public int CornerRadius { set { ViewModel.CornerRadius = value; } }
		public bool HasShadow { set { ViewModel.HasShadow = value; } }
		public string Text { set { ViewModel.Text = value; } }

		public TextAlignment HorizontalTextAlignment
		{
			set
			{
				// The label is created by InitializeComponent in the constructor, so it exists by
				// the time any caller can reach this setter.
				label.HorizontalTextAlignment = value;
			}
        }

		public TextAlignment VerticalTextAlignment
		{
			set
			{
				label.VerticalTextAlignment = value;
			}
		}

		/// <summary>
		/// Field initializers run before the constructor body, so the setters above never see a
		/// null view model.
		/// </summary>
		FramedLabelButtonViewModel ViewModel = new FramedLabelButtonViewModel();

		public FramedLabelButton()
		{
			InitializeComponent();

			BindingContext = ViewModel;
		}
	}

	public class FramedLabelButtonViewModel : BindableBase
	{
		/// <summary>
		/// Defaults: transparent border and fill, black text, font size 12, zero corner radius, no
		/// shadow and empty text.
		/// </summary>
		private Color _borderColor = Color.Transparent;
		private Color _fillColor = Color.Transparent;
		private Color _textColor = Color.Black;
		private FontAttributes _fontAttributes;
		public double _fontSize = 12;
		public int _cornerRadius;
		public bool _hasShadow;
		public string _text = "";

		public Color BorderColor
		{
			get { return _borderColor; }
			set
			{
				// SetProperty receives the backing field by ref together with the property's name;
				// every property below follows this same pattern.
				SetProperty(ref _borderColor, value, nameof(BorderColor));
			}
		}

		public Color FillColor
		{
			get { return _fillColor; }
			set
			{
				SetProperty(ref _fillColor, value, nameof(FillColor));
			}
		}

		public Color TextColor
		{
			get { return _textColor; }
			set
			{
				SetProperty(ref _textColor, value, nameof(TextColor));
			}
		}

		public FontAttributes FontAttributes
		{
			get { return _fontAttributes; }
			set
			{
				SetProperty(ref _fontAttributes, value, nameof(FontAttributes));
			}
		}

		public double FontSize
		{
			get { return _fontSize; }
			set
			{
				SetProperty(ref _fontSize, value, nameof(FontSize));
			}
		}

		public int CornerRadius
		{
			get { return _cornerRadius; }
			set
			{
				SetProperty(ref _cornerRadius, value, nameof(CornerRadius));
			}
		}

		public bool HasShadow
		{
			get { return _hasShadow; }
			set
			{
				SetProperty(ref _hasShadow, value, nameof(HasShadow));
			}
		}

		public string Text
		{
			get { return _text; }
			set
			{
				SetProperty(ref _text, value, nameof(Text));
			}
		}
	}
}
