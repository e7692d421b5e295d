/*
 * Read-write contract for a whole visual theme: colours, font sizes, font attributes and corner
 * radii, grouped by element. The groups run from the status and navigation bars through buttons,
 * segmented controls, entries, error text and list cells to information areas and selection. Every
 * member has both a getter and a setter, so an implementation's values can change after it is
 * created. Corner radii are ints, while font sizes are doubles.
 */
using Xamarin.Forms;

namespace SharedCode.Views.AppSkin
{
    public interface IAppSkin
    {
        Color StatusBarBackground { get; set; }

        Color NavBarBackground { get; set; }
        double NavBarFontSize { get; set; }
        FontAttributes NavBarFontAttributes { get; set; }

        Color PrimaryForegroundColour { get; set; }
        Color PrimaryForegroundTextColour { get; set; }

        Color BackGroundColour { get; set; }
        Color GeneralTextColour { get; set; }

        double MainTitleTextFontSize { get; set; }
        double GeneralTextFontSize { get; set; }
        double InfoTitleTextFontSize { get; set; }
        double InfoDetailTextFontSize { get; set; }

        /// <summary>
        /// Action buttons come in a highlighted and a plain variant, each with fill, border and
        /// text colours, and both variants share one font, size and corner radius.
        /// </summary>
        Color HighlightedActionButtonColor { get; set; }
        Color HighlightedActionButtonBorderColor { get; set; }
        Color HighlightedActionButtonTextColor { get; set; }
        Color ActionButtonColor { get; set; }
        Color ActionButtonBorderColor { get; set; }
        Color ActionButtonTextColor { get; set; }
        FontAttributes ActionButtonFontAttributes { get; set; }
        double ActionButtonFontSize { get; set; }
        int ActionButtonCornerRadius { get; set; }

        /// <summary>
        /// Menu buttons have a single colour set, with no highlighted variant.
        /// </summary>
        Color MenuButtonColor { get; set; }
        Color MenuButtonBorderColor { get; set; }
        Color MenuButtonTextColor { get; set; }
        FontAttributes MenuButtonFontAttributes { get; set; }
        double MenuButtonFontSize { get; set; }
        int MenuButtonCornerRadius { get; set; }

        /// <summary>
        /// Control buttons repeat the action button pattern: highlighted and plain colours with a
        /// shared font, size and radius.
        /// </summary>
        Color HighlightedControlButtonColor { get; set; }
        Color HighlightedControlButtonBorderColor { get; set; }
        Color HighlightedControlButtonTextColor { get; set; }
        Color ControlButtonColor { get; set; }
        Color ControlButtonBorderColor { get; set; }
        Color ControlButtonTextColor { get; set; }
        FontAttributes ControlButtonFontAttributes { get; set; }
        double ControlButtonFontSize { get; set; }
        int ControlButtonCornerRadius { get; set; }

        /// <summary>
        /// Segmented controls have no border colours but add a separator colour.
        /// </summary>
        Color HighlightedSegmentedControlButtonColor { get; set; }
        Color HighlightedSegmentedControlButtonTextColor { get; set; }
        Color SegmentedControlButtonColor { get; set; }
        Color SegmentedControlButtonTextColor { get; set; }
        Color SegmentedControlSeparatorColor { get; set; }
        FontAttributes SegmentedControlButtonFontAttributes { get; set; }
        double SegmentedControlButtonFontSize { get; set; }
        int SegmentedControlButtonCornerRadius { get; set; }

        double SearchBarFontSize { get; set; }

        /// <summary>
        /// Entry fields give placeholder text and entered text separate colours and sizes.
        /// </summary>
        Color EntryTextColor { get; set; }
        Color EntryPlaceholderColor { get; set; }
        double PlaceholderFontSize { get; set; }
        double EntryFontSize { get; set; }
        Color EntryBackgroundColor { get; set; }
        FontAttributes EntryFontAttributes { get; set; }

        Color ErrorTextColor { get; set; }
        Color ErrorBackgroundColor { get; set; }
        FontAttributes ErrorFontAttributes { get; set; }
        double ErrorFontSize { get; set; }

        /// <summary>
        /// View cells have a normal and an alternate background colour, separate from the list
        /// view's own background.
        /// </summary>
        Color ListViewBackgroundColour { get; set; }
        Color ViewCellBackGroundColour { get; set; }
        Color ViewCellSeparatorColor { get; set; }
        Color ViewCellAlternateBackGroundColour { get; set; }
        Color ViewCellMainTextColour { get; set; }
        Color ViewCellDetailTextColour { get; set; }

        /// <summary>
        /// Information areas have a border and a corner radius and split their text into main and
        /// detail styles.
        /// </summary>
        Color InformationAreaColor { get; set; }
        Color InformationAreaBorderColor { get; set; }
        int InformationAreaCornerRadius { get; set; }
        Color InformationAreaMainTextColour { get; set; }
        FontAttributes InformationAreaMainTextFontAttributes { get; set; }
        Color InformationAreaDetailTextColour { get; set; }
        FontAttributes InformationAreaDetailTextFontAttributes { get; set; }

        Color SelectionBackgroundColor { get; set; }
    }
}
