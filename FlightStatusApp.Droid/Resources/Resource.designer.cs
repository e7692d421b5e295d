// Resource ids of the Android head's resources, as a Xamarin.Android build keeps them.
namespace FlightStatusApp.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }

        public partial class Mipmap
        {
            public const int ic_launcher = 0x7f020000;
        }

        public partial class String
        {
            public const int app_name = 0x7f040000;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f050000;
        }
    }
}
