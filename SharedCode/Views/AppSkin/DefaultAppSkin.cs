/*
 * Supplies a concrete IAppSkin whose settable properties hold the colours, font sizes, font
 * attributes and corner radii used to style the UI, all filled in by the constructor. The
 * constructor first assigns fixed phone values, some copied from properties assigned earlier in
 * it, then on tablets scales the font sizes up by half. Every property has a public setter, so
 * callers can override single values after construction, but values copied from another property
 * are not recalculated when that property changes.
 */
using System;
using Xamarin.Forms;

namespace SharedCode.Views.AppSkin
{
    /// <summary>
    /// Default app skin. 
    /// </summary>
    public class DefaultAppSkin : IAppSkin
    {
        //IStatusBarColor
        public Color StatusBarBackground { get; set; }

        //INavigationBarColor
        public Color NavBarBackground { get; set; }
        public double NavBarFontSize { get; set; }
        public FontAttributes NavBarFontAttributes { get; set; }

        //IPageLevelColor
        public Color PrimaryForegroundColour { get; set; }
        public Color PrimaryForegroundTextColour { get; set; }
        public Color BackGroundColour { get; set; }
        public Color GeneralTextColour { get; set; }

        public double MainTitleTextFontSize { get; set; }
        public double GeneralTextFontSize { get; set; }
        public double InfoTitleTextFontSize { get; set; }
        public double InfoDetailTextFontSize { get; set; }

        //IActionButtonColor
        public Color HighlightedActionButtonColor { get; set; }
        public Color HighlightedActionButtonBorderColor { get; set; }
        public Color HighlightedActionButtonTextColor { get; set; }
        public Color ActionButtonColor { get; set; }
        public Color ActionButtonBorderColor { get; set; }
        public Color ActionButtonTextColor { get; set; }
        public FontAttributes ActionButtonFontAttributes { get; set; }
        public double ActionButtonFontSize { get; set; }
        public int ActionButtonCornerRadius { get; set; }

        //IControlButtonColor
        public Color HighlightedControlButtonColor { get; set; }
        public Color HighlightedControlButtonBorderColor { get; set; }
        public Color HighlightedControlButtonTextColor { get; set; }
        public Color ControlButtonColor { get; set; }
        public Color ControlButtonBorderColor { get; set; }
        public Color ControlButtonTextColor { get; set; }
        public FontAttributes ControlButtonFontAttributes { get; set; }
        public double ControlButtonFontSize { get; set; }
        public int ControlButtonCornerRadius { get; set; }

        //IMenuButtonColor
        public Color MenuButtonColor { get; set; }
        public Color MenuButtonBorderColor { get; set; }
        public Color MenuButtonTextColor { get; set; }
        public FontAttributes MenuButtonFontAttributes { get; set; }
        public double MenuButtonFontSize { get; set; }
        public int MenuButtonCornerRadius { get; set; }

        //ISegmentedControlButtonColor
        public Color HighlightedSegmentedControlButtonColor { get; set; }
        public Color HighlightedSegmentedControlButtonTextColor { get; set; }
        public Color SegmentedControlButtonColor { get; set; }
        public Color SegmentedControlButtonTextColor { get; set; }
        public Color SegmentedControlSeparatorColor { get; set; }
        public FontAttributes SegmentedControlButtonFontAttributes { get; set; }
        public double SegmentedControlButtonFontSize { get; set; }
        public int SegmentedControlButtonCornerRadius { get; set; }

        public double SearchBarFontSize { get; set; }

        public Color EntryTextColor { get; set; }
        public Color EntryPlaceholderColor { get; set; }
        public double PlaceholderFontSize { get; set; }
        public double EntryFontSize { get; set; }
        public Color EntryBackgroundColor { get; set; }
        public FontAttributes EntryFontAttributes { get; set; }
        
        public Color ErrorTextColor { get; set; }
        public Color ErrorBackgroundColor { get; set; }
        public FontAttributes ErrorFontAttributes { get; set; }
        public double ErrorFontSize { get; set; }

        public Color ListViewBackgroundColour { get; set; }
        public Color ViewCellBackGroundColour { get; set; }
        public Color ViewCellSeparatorColor { get; set; }
        public Color ViewCellAlternateBackGroundColour { get; set; }
        
        public Color ViewCellMainTextColour { get; set; }
        public Color ViewCellDetailTextColour { get; set; }

        public Color InformationAreaColor { get; set; }
        public Color InformationAreaBorderColor { get; set; }

        public int InformationAreaCornerRadius { get; set; }
        public Color InformationAreaMainTextColour { get; set; }
        public Color InformationAreaDetailTextColour { get; set; }
        public FontAttributes InformationAreaMainTextFontAttributes { get; set; }
        public FontAttributes InformationAreaDetailTextFontAttributes { get; set; }

        public Color SelectionBackgroundColor { get; set; }

        /// <summary>
        /// Assignments run top to bottom and several read values set earlier (borders from fills,
        /// menu text from the primary colour, selection from the control button colour), so
        /// reordering lines can copy a default Color instead of the intended one.
        /// </summary>
        public DefaultAppSkin()
        {
            // Built from 0–255 channel values divided by 255, since this Color constructor takes
            // 0–1 fractions; the three-argument form leaves the colour opaque.
            StatusBarBackground = new Color(21.0 / 255.0, 118.0 / 255.0, 177.0 / 255.0);
            // Same hex as PrimaryForegroundColour below, so the nav bar and primary foreground
            // match; they are separate values, so changing one later does not change the other.
            NavBarBackground = Color.FromHex("#1BA1F2");
            NavBarFontSize = 16;
            NavBarFontAttributes = FontAttributes.Bold;

            PrimaryForegroundColour = Color.FromHex("#1BA1F2");
            PrimaryForegroundTextColour = Color.White;
            BackGroundColour = Color.White;
            GeneralTextColour = Color.Black;

            MainTitleTextFontSize = 18;
            GeneralTextFontSize = 16;
            InfoTitleTextFontSize = 14;
            InfoDetailTextFontSize = 12;

            // Action, control and segmented-control buttons use the same highlighted and normal
            // fill values, written out separately in each group, so a change must be repeated in
            // each group to keep them alike.
            HighlightedActionButtonColor = new Color(0.137, 0.663, 0.945, 1.0);
            // Border set to the fill, so it does not stand out from the button; setting
            // HighlightedActionButtonColor after construction leaves this border at the old value.
            HighlightedActionButtonBorderColor = HighlightedActionButtonColor;
            HighlightedActionButtonTextColor = Color.Black;
            ActionButtonColor = new Color(0.6, 0.835, 0.971, 1.0);
            ActionButtonBorderColor = ActionButtonColor;
            ActionButtonTextColor = Color.Black;
            ActionButtonFontAttributes = FontAttributes.Bold;
            ActionButtonFontSize = 16;
            ActionButtonCornerRadius = 0;

            HighlightedControlButtonColor = new Color(0.137, 0.663, 0.945, 1.0);
            HighlightedControlButtonBorderColor = HighlightedControlButtonColor;
            HighlightedControlButtonTextColor = Color.Black;
            ControlButtonColor = new Color(0.6, 0.835, 0.971, 1.0);
            ControlButtonBorderColor = ControlButtonColor;
            ControlButtonTextColor = Color.Black;
            ControlButtonFontAttributes = FontAttributes.Bold;
            ControlButtonFontSize = 16;
            ControlButtonCornerRadius = 0;

            // Transparent fill and border, so menu buttons show only their text, which takes the
            // primary foreground colour assigned above.
            MenuButtonColor = Color.Transparent;
            MenuButtonBorderColor = MenuButtonColor;
            MenuButtonTextColor = PrimaryForegroundColour;
            MenuButtonFontAttributes = FontAttributes.None;
            MenuButtonFontSize = 16;
            MenuButtonCornerRadius = 0;

            HighlightedSegmentedControlButtonColor = new Color(0.137, 0.663, 0.945, 1.0);
            HighlightedSegmentedControlButtonTextColor = Color.Black;
            SegmentedControlButtonColor = new Color(0.6, 0.835, 0.971, 1.0);
            SegmentedControlButtonTextColor = Color.Black;
            SegmentedControlSeparatorColor = new Color(0.031, 0.424, 0.635, 1.0);
            SegmentedControlButtonFontAttributes = FontAttributes.Bold;
            SegmentedControlButtonFontSize = 14;
            // Segmented controls are the only buttons here given rounded corners; action, control
            // and menu buttons use a radius of 0.
            SegmentedControlButtonCornerRadius = 8;

            SearchBarFontSize = 16;

            EntryTextColor = Color.Black;
            EntryPlaceholderColor = Color.DimGray;
            EntryFontSize = 16;
            // Placeholder text is set 2 smaller than entered text (14 against 16), and the tablet
            // block keeps that ratio (21 against 24).
            PlaceholderFontSize = 14;
            EntryBackgroundColor = Color.White;
            EntryFontAttributes = FontAttributes.None;

            ErrorTextColor = Color.Red;
            ErrorBackgroundColor = Color.LightGray;
            ErrorFontAttributes = FontAttributes.None;
            ErrorFontSize = 14;
            
            ListViewBackgroundColour = new Color(0.9, 0.9, 0.9, 1.0);
            ViewCellBackGroundColour = Color.White;
            ViewCellSeparatorColor = Color.LightGray;
            // Alternate cell background is a slightly lighter grey than the list background (0.95
            // against 0.9).
            ViewCellAlternateBackGroundColour = new Color(0.95, 0.95, 0.95, 1.0);

            ViewCellMainTextColour = Color.Black;
            ViewCellDetailTextColour = Color.DimGray;

            InformationAreaColor = new Color(0.9, 0.9, 0.9);
            InformationAreaBorderColor = Color.Black;
            InformationAreaCornerRadius = 0;

            InformationAreaMainTextColour = Color.Black;
            InformationAreaDetailTextColour = new Color(0.35, 0.35, 0.35);
            InformationAreaMainTextFontAttributes = FontAttributes.Bold;
            // Main and detail information text are both bold; they differ only in colour, black
            // against a dark grey.
            InformationAreaDetailTextFontAttributes = FontAttributes.Bold;

            // Reuses the control button's normal fill, so a selected item matches an unhighlighted
            // control button.
            SelectionBackgroundColor = ControlButtonColor;

            // Device.Idiom is checked once, at construction, so a skin made on a tablet keeps the
            // larger sizes. Only font sizes are scaled; colours, font attributes and corner radii
            // stay as set above.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // Each size is multiplied by 1.5 and rounded: 16 becomes 24, 18 becomes 27, 14
                // becomes 21 and 12 becomes 18. All current defaults give whole results, so
                // Math.Round only matters if a default changes, e.g. 15 gives 22.5, which rounds
                // to 22 under round-half-to-even.
                double factor = 1.5;

                NavBarFontSize = Math.Round(NavBarFontSize * factor);
                MainTitleTextFontSize = Math.Round(MainTitleTextFontSize * factor);
                GeneralTextFontSize = Math.Round(GeneralTextFontSize * factor);
                InfoTitleTextFontSize = Math.Round(InfoTitleTextFontSize * factor);
                InfoDetailTextFontSize = Math.Round(InfoDetailTextFontSize * factor);

                ActionButtonFontSize = Math.Round(ActionButtonFontSize * factor);

                ControlButtonFontSize = Math.Round(ControlButtonFontSize * factor);

                MenuButtonFontSize = Math.Round(MenuButtonFontSize * factor);

                SegmentedControlButtonFontSize = Math.Round(SegmentedControlButtonFontSize * factor);

                SearchBarFontSize = Math.Round(SearchBarFontSize * factor);

                EntryFontSize = Math.Round(EntryFontSize * factor);
                PlaceholderFontSize = Math.Round(PlaceholderFontSize * factor);
                // ErrorFontSize is the last size scaled; a new font size property needs its own
                // line here to grow on tablets.
                ErrorFontSize = Math.Round(ErrorFontSize * factor);
            }
        }
    }
}
