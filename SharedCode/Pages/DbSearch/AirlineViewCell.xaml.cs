/*
 * Renders one airline row of the database search list. It follows the shared skin through
 * AppSkinMan from construction until finalisation and shades odd rows using the skin stored by
 * AppSkinDidChange. It fetches the logo asynchronously through MFapiAirlineLogoMan. It keeps a
 * single context action that adds the airline to DbSearchPage's favourites or removes it, and
 * rebuilds that action after each toggle.
 */
using System;
using SharedCode.Model.Mfapi;
using SharedCode.Model.SQLite;
using SharedCode.Views.AppSkin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedCode.Pages.DbSearch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AirlineViewCell : ViewCell, IAppSkinMan
    {
        /// <summary>
        /// Holds the skin most recently applied. OnBindingContextChanged reads it for row shading,
        /// so a skin must have reached AppSkinDidChange before the first binding arrives.
        /// </summary>
        IAppSkin _appSkin;

        public AirlineViewCell()
        {
            InitializeComponent();
            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
        }

        /// <summary>
        /// Undoes the registration made in the constructor.
        /// </summary>
        ~AirlineViewCell()
        {
            AppSkinMan.SharedInstance.RemoveFromAppSkinChangeNotifications(this);
        }

         public void AppSkinDidChange(IAppSkin appSkin)
        {
            // A null skin is ignored, which leaves the current colours and the stored skin
            // unchanged.
            if (null != appSkin)
            {
                View.BackgroundColor = appSkin.ViewCellBackGroundColour;
                OutlineLine.OutlineColor = appSkin.ViewCellDetailTextColour;
                NameAndCode.TextColor = appSkin.ViewCellMainTextColour;
                SeparatorBox.BackgroundColor = appSkin.ViewCellSeparatorColor;
                NameAndCode.FontSize = appSkin.GeneralTextFontSize;
                _appSkin = appSkin;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The exact type comparison lets only Airline itself through, not a derived type; any
            // other context leaves the cell as it was.
            if (null != BindingContext &&  BindingContext.GetType() == typeof(Airline))
            {
                var aServer = BindingContext as Airline;

                // Odd positions in the list source take the alternate shade, e.g. index 3 is
                // shaded and index 4 is not. Both colours are set here, so a recycled cell that
                // later binds an even row loses the shade. IndexOf returns -1 when the item is
                // absent, and -1 % 2 is -1, so such a row is not shaded.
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
                    // The logo and outline stay hidden until the callback delivers an image, so a
                    // reused cell does not show the previous airline's logo.
                    AirlineLogo.IsVisible = false;
                    OutlineLine.IsVisible = false;

                    var callBack = new Action<ImageSource>((source) =>
                    {
                        // A late image for a cell rebound to another airline meanwhile is dropped.
                        if (BindingContext == aServer)
                        {
                            AirlineLogo.Source = source;
                            AirlineLogo.IsVisible = true;
                            OutlineLine.IsVisible = true;
                        }
                    });

                    MFapiAirlineLogoMan.SharedInstance.GetImageSourceForAirline(aServer, callBack);


					CheckContextActions(aServer);

                }
            }

        }


        /// <summary>
        /// Picks the one menu entry that matches the airline's current favourite state, looked up
        /// by AirlineID in DbSearchPage.FavouriteAirlines.
        /// </summary>
        void CheckContextActions(Airline airline)
        {
            
            
            if (DbSearchPage.FavouriteAirlines.Contains(airline.AirlineID))
            {
                AddContextToRemoveFromFavourites(airline);

            }
            else
            {
                AddContextToAddToFavourites(airline);
            }



        }

        void AddContextToAddToFavourites(Airline airline)
        {
            // Clearing first keeps exactly one context action on the cell, whichever entry was
            // there before.
            ContextActions.Clear();


            var menuItem = new MenuItem { Text = DbSearchPage.AddToFavouritesText };
            // The command parameter follows the cell's binding context, while the click handler
            // acts on the airline captured here.
            menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            menuItem.Clicked += (sender, e) =>
            {
                DbSearchPage.AddAirlineToFavourites(airline);
               
                // Re-checks the favourites so the menu reflects whatever AddAirlineToFavourites
                // changed.
                CheckContextActions(airline);
               
            };

            ContextActions.Add(menuItem);
        }

        void AddContextToRemoveFromFavourites(Airline airline)
        {
            ContextActions.Clear();


            var menuItem = new MenuItem { Text = DbSearchPage.RemoveFavouritesText };
            menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            menuItem.Clicked += (sender, e) =>
            {
                DbSearchPage.RemoveAirlineFromFavourites(airline);
               
                // Re-checks the favourites so the entry can switch back to "add" once the airline
                // is gone.
                CheckContextActions(airline);
            };

            ContextActions.Add(menuItem);

        }



	}
}
