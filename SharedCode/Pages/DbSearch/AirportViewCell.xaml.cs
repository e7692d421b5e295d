/*
 * Renders one airport row of the database search list. It tracks the shared skin through
 * AppSkinMan and shades odd rows using the skin stored by AppSkinDidChange. It keeps a single
 * context action that adds the airport to DbSearchPage's favourites or removes it, matched by
 * AirportID, and rebuilds that action after each click.
 */
using System;
using SharedCode.Model.SQLite;
using SharedCode.Views.AppSkin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SharedCode.Model.Mfapi;

namespace SharedCode.Pages.DbSearch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AirportViewCell : ViewCell, IAppSkinMan
    {
        /// <summary>
        /// Holds the skin most recently applied. OnBindingContextChanged reads it for row shading,
        /// so a skin must be delivered before the first binding.
        /// </summary>
        IAppSkin _appSkin;

        public AirportViewCell()
        {
            InitializeComponent();
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
        }

        /// <summary>
        /// Removes the registration made in the constructor.
        /// </summary>
        ~AirportViewCell()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }


        public void AppSkinDidChange(IAppSkin appSkin)
        {
            // A null skin changes nothing, and the previous skin stays stored.
            if (null != appSkin)
            {
                View.BackgroundColor = appSkin.ViewCellBackGroundColour;
                NameAndCode.TextColor = appSkin.ViewCellMainTextColour;
                Location.TextColor = appSkin.ViewCellDetailTextColour;
                SeparatorBox.BackgroundColor = appSkin.ViewCellSeparatorColor;

                // Both labels take the same general font size from the skin.
                NameAndCode.FontSize = appSkin.GeneralTextFontSize;
                Location.FontSize = appSkin.GeneralTextFontSize;


                _appSkin = appSkin;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Only an exact Airport context is handled; other objects, including derived types,
            // leave the cell unchanged.
            if (null != BindingContext && BindingContext.GetType() == typeof(Airport))
            {
                var aServer = BindingContext as Airport;

                // Odd indexes take the alternate shade and even rows the plain one. An item missing
                // from the source gives -1, which is not shaded.
                if (DbSearchPage.ListViewSource.IndexOf(aServer) % 2 == 1)
                {
                    View.BackgroundColor = _appSkin.ViewCellAlternateBackGroundColour;
                }
                else
                {
                    View.BackgroundColor = _appSkin.ViewCellBackGroundColour;
                }

                if (null != aServer)
                {
                    CheckContextActions(aServer);
                }
            }

        }

        /// <summary>
        /// Chooses the remove entry when the AirportID is already in
        /// DbSearchPage.FavouriteAirports, and the add entry otherwise.
        /// </summary>
        void CheckContextActions(Airport airport)
        {


            if (DbSearchPage.FavouriteAirports.Contains(airport.AirportID))
            {
                AddContextToRemoveFromFavourites(airport);

            }
            else
            {
                AddContextToAddToFavourites(airport);
            }



        }

        void AddContextToAddToFavourites(Airport airport)
        {
            // Clearing before adding keeps a single context action on the cell.
            ContextActions.Clear();


            var menuItem = new MenuItem { Text = DbSearchPage.AddToFavouritesText };
            menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            menuItem.Clicked += (sender, e) =>
            {
                DbSearchPage.AddAirportToFavourites(airport);

                // Re-evaluates the favourites so the entry reflects the change just made.
                CheckContextActions(airport);

            };

            ContextActions.Add(menuItem);
        }

        void AddContextToRemoveFromFavourites(Airport airport)
        {
            ContextActions.Clear();


            var menuItem = new MenuItem { Text = DbSearchPage.RemoveFavouritesText };
            menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            menuItem.Clicked += (sender, e) =>
            {
                DbSearchPage.RemoveAirportFromFavourites(airport);

                // Re-evaluates the favourites so the menu can offer adding again.
                CheckContextActions(airport);
            };

            ContextActions.Add(menuItem);

        }



    }
}
