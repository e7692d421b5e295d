/*
 * Shows one Equipment record as a row in the database search list. The static constructor picks
 * the model and manufacturer label texts from the resource culture's language. The instance
 * constructor applies those labels and subscribes the cell to skin changes, and AppSkinDidChange
 * paints the colours and fonts and keeps the skin for later rows. Each time the binding context
 * becomes an Equipment, the row takes its background from its position in
 * DbSearchPage.ListViewSource and hides blank fields. It also requests a thumbnail through a
 * callback and rebuilds a one-item context menu that toggles favourite status against
 * DbSearchPage.FavouriteEquipment.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SharedCode.Views.AppSkin;
using SharedCode.Model.Mfapi;
using SharedCode.Model.SQLite;

namespace SharedCode.Pages.DbSearch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentViewCell : ViewCell, IAppSkinMan
    {
        /// <summary>
        /// Holds the last non-null skin passed to AppSkinDidChange. OnBindingContextChanged reads
        /// its plain and alternate row background colours from here.
        /// </summary>
        IAppSkin _appSkin;
        /// <summary>
        /// These label texts are shared by every cell and set once by the static constructor, from
        /// the culture in effect when the type is first used. A later culture change does not
        /// update them.
        /// </summary>
        protected static string LanguageModel;        
        protected static string LanguageManufacturer;

        static EquipmentViewCell()
        {
            // Only the two-letter language is compared, so for example de-AT and de-DE both get
            // the German labels. Any language not listed here falls through to the English
            // default.
            switch (UsingResxLocalization.AppResources.Culture.TwoLetterISOLanguageName)
            {
                case "en":
                    LanguageModel = "Model:";
                    LanguageManufacturer = "Manufacturer:";
                    break;
                case "de":
                    LanguageModel = "Modell:";
                    LanguageManufacturer = "Hersteller:";
                    break;
                case "es":
                    LanguageModel = "Modelo:";
                    LanguageManufacturer = "Manufacturero:";
                    break;
                case "fr":
                    LanguageModel = "Modèle:";
                    LanguageManufacturer = "Fabricant:";
                    break;
                case "it":
                    LanguageModel = "Modello:";
                    LanguageManufacturer = "Fabbricante:";
                    break;
                case "ja":
                    LanguageModel = "モデル：";
                    LanguageManufacturer = "メーカー：";
                    break;
                case "ko":
                    LanguageModel = "유형:";
                    LanguageManufacturer = "제조업체 :";
                    break;
                case "nl":
                    LanguageModel = "Model:";
                    LanguageManufacturer = "Fabrikant:";
                    break;
                case "pt":
                    LanguageModel = "Modelo:";
                    LanguageManufacturer = "Fabricante:";
                    break;
                case "zh":
                    LanguageModel = "类型：";
                    LanguageManufacturer = "制造商：";
                    break;
                default:
                    LanguageModel = "Model:";
                    LanguageManufacturer = "Manufacturer:";
                    break;
            }
        }
        public EquipmentViewCell()
        {
            // SetLanguage has to run after InitializeComponent, because the named label elements
            // it writes to are created there.
            InitializeComponent();

            SetLanguage();

            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
        }

        /// <summary>
        /// Ends the skin subscription made in the constructor when the cell is collected.
        /// </summary>
        ~EquipmentViewCell()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }

        /// <summary>
        /// Each label and value pair gets matching settings: manufacturer uses the main text colour
        /// and general font size, and model uses the detail colour and info-title size. A null skin
        /// changes nothing and leaves the previous skin in _appSkin. The plain background set here
        /// is replaced for odd rows only on the next binding change.
        /// </summary>
        public void AppSkinDidChange(IAppSkin appSkin)
        {
            if (appSkin != null)
            {
                View.BackgroundColor = appSkin.ViewCellBackGroundColour;
                OutlineLine.OutlineColor = appSkin.ViewCellMainTextColour;

                Manufacturer.TextColor = appSkin.ViewCellMainTextColour;
                EquipmentManufacturer.TextColor = appSkin.ViewCellMainTextColour;

                Type.TextColor = appSkin.ViewCellDetailTextColour;
                EquipmentType.TextColor = appSkin.ViewCellDetailTextColour;

                SeparatorBox.BackgroundColor = appSkin.ViewCellSeparatorColor;

                Manufacturer.FontSize = appSkin.GeneralTextFontSize;
                EquipmentManufacturer.FontSize = appSkin.GeneralTextFontSize;

                Type.FontSize = appSkin.InfoTitleTextFontSize;
                EquipmentType.FontSize = appSkin.InfoTitleTextFontSize;

                _appSkin = appSkin;
            }
        }

        void SetLanguage()
        {
            Manufacturer.Text = LanguageManufacturer;
            Type.Text = LanguageModel;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The check is for an exact type match. A subclass of Equipment, or any other context,
            // leaves the row with its previous content and context actions.
            if (BindingContext != null && BindingContext.GetType() == typeof(Equipment))
            {
                var equipment = (Equipment)BindingContext;

                // Odd positions in the page list get the alternate colour, e.g. index 3 gives 3 %
                // 2 == 1, and even rows the plain one. An item not in the list gives -1, so it
                // counts as even.
                if (DbSearchPage.ListViewSource.IndexOf(equipment) % 2 == 1)
                {
                    View.BackgroundColor = _appSkin.ViewCellAlternateBackGroundColour;
                }
                else
                {
                    View.BackgroundColor = _appSkin.ViewCellBackGroundColour;
                }
                    

                // IsNullOrWhiteSpace hides both the label and the value for a name made only of
                // spaces. The else branch shows them again, because the same cell keeps the
                // visibility set for the item it was bound to before.
                if (equipment != null && 
                        String.IsNullOrWhiteSpace(equipment.ManufacturerName))
                {
                    Manufacturer.IsVisible = false;
                    EquipmentManufacturer.IsVisible = false;
                }
                else
                {
                    Manufacturer.IsVisible = true;
                    EquipmentManufacturer.IsVisible = true;
                }

                // The model label and value follow the same rule, based on ModelCode.
                if (equipment != null && 
                        String.IsNullOrWhiteSpace(equipment.ModelCode))
                {
                    Type.IsVisible = false;
                    EquipmentType.IsVisible = false;
                }
                else
                {
                    Type.IsVisible = true;
                    EquipmentType.IsVisible = true;
                }

                if (equipment != null)
                {
                    // The image manager reports the picture through this callback, which sets the
                    // thumbnail unless the cell has been rebound to another aircraft meanwhile.
                    Action<ImageSource> a = (ImageSource source) =>
                    {
                        if (BindingContext == equipment)
                        {
                            EquipmentThumbnail.Source = source;
                        }
                    };
                    MFapiEquipmentImageMan.SharedInstance.GetImageSourceForEquipmentSmlImage(equipment, a);

                    // The menu is rebuilt on every binding, so a rebound cell offers the action
                    // that matches the new item's favourite state.
                    CheckContextActions(equipment);
                }
            }
        }

        /// <summary>
        /// Favourite state is decided by EquipmentID, so two items with the same ID show the same
        /// action. Both builders clear ContextActions first, which keeps the menu at one item.
        /// </summary>
        void CheckContextActions(Equipment equipment)
        {
            if (DbSearchPage.FavouriteEquipment.Contains(equipment.EquipmentID))
            {
                AddContextToRemoveFromFavourites(equipment);
            }
            else
            {
                AddContextToAddToFavourites(equipment);
            }
        }

        void AddContextToAddToFavourites(Equipment equipment)
        {
            ContextActions.Clear();

            var addToFavourites = new MenuItem { Text = DbSearchPage.AddToFavouritesText };
            // The command parameter is bound to the cell's own binding context, while the Clicked
            // handler uses the equipment captured when the menu was built.
            addToFavourites.SetBinding(MenuItem.CommandParameterProperty, new Binding ("."));
            addToFavourites.Clicked += (sender ,e) =>
            {
                DbSearchPage.AddEquipmentToFavourites(equipment);
                // Re-reading FavouriteEquipment after the add swaps the menu to whichever action
                // now matches. For example, once the ID is in the set, the next menu offers
                // removal.
                CheckContextActions(equipment);
            };
            ContextActions.Add(addToFavourites);
        }

        void AddContextToRemoveFromFavourites(Equipment equipment)
        {
            ContextActions.Clear();

            var favouriteToRemove = new MenuItem { Text = DbSearchPage.RemoveFavouritesText };
            favouriteToRemove.SetBinding(MenuItem.CommandParameterProperty, new Binding ("."));
            favouriteToRemove.Clicked += (sender ,e) =>
            {
                DbSearchPage.RemoveEquipmentFromFavourites(equipment);
                // Mirrors the add handler: the menu reverts to the add action once the ID has left
                // the set.
                CheckContextActions(equipment);
            };
            ContextActions.Add(favouriteToRemove);
        }
    }
}
