using System;
using SharedCode.Views.AppSkin;
using Xamarin.Forms;

namespace SharedCode.Views
{
    /// <summary>
    /// The app's own navigation bar: a back button on the left once one is set, the title in the
    /// middle and an action icon on the right, coloured by the current skin.
    /// </summary>
    public class NavBar : ContentView, IAppSkinMan
    {
        readonly Label _title = new Label { TextColor = Color.White, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        readonly Image _backImage = new Image { Source = "previous.png", IsVisible = false, WidthRequest = 24, HeightRequest = 24 };
        readonly Image _rightImage = new Image { IsVisible = false, WidthRequest = 24, HeightRequest = 24 };
        Action _backAction;
        Action _rightAction;

        public NavBar()
        {
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += (s, e) => _backAction?.Invoke();
            _backImage.GestureRecognizers.Add(backTap);

            // A disabled action view ignores taps.
            var rightTap = new TapGestureRecognizer();
            rightTap.Tapped += (s, e) =>
            {
                if (_rightImage.IsEnabled)
                {
                    _rightAction?.Invoke();
                }
            };
            _rightImage.GestureRecognizers.Add(rightTap);

            var grid = new Grid { Padding = new Thickness(10, 0), HeightRequest = 44, ColumnSpacing = 0 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 44 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 44 });
            grid.Children.Add(_backImage, 0, 0);
            grid.Children.Add(_title, 1, 0);
            grid.Children.Add(_rightImage, 2, 0);
            Content = grid;

            AppSkinMan.SharedInstance.RegisterForAppSkinChangeNotifications(this);
        }

        public void AppSkinDidChange(IAppSkin newSkin)
        {
            if (newSkin != null)
            {
                BackgroundColor = newSkin.NavBarBackground;
                _title.FontSize = newSkin.NavBarFontSize;
                _title.FontAttributes = newSkin.NavBarFontAttributes;
            }
        }

        public void SetTitle(string title)
        {
            _title.Text = title;
        }

        /// <summary>
        /// Shows the back button, which runs action when tapped.
        /// </summary>
        public void SetBackButton(Action action)
        {
            _backAction = action;
            _backImage.IsVisible = true;
        }

        /// <summary>
        /// Shows imageName on the right, which runs action when tapped. An empty name shows no icon.
        /// </summary>
        public void SetRightImageSource(string imageName, Action action)
        {
            _rightAction = action;
            _rightImage.IsVisible = !string.IsNullOrEmpty(imageName);
            _rightImage.Source = _rightImage.IsVisible ? imageName : null;
        }

        public void EnableRightActionView()
        {
            _rightImage.IsEnabled = true;
        }

        public void DisableRightActionView()
        {
            _rightImage.IsEnabled = false;
        }
    }
}
