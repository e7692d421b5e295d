using Xamarin.Forms;

namespace SharedCode.Pages.DbSearch
{
    /// <summary>
    /// Picks which list the database search page looks in: airports, airlines or equipment.
    /// </summary>
    public enum DbSearchType
    {
        AirportSearch,
        AirlineSearch,
        EquipmentSearch,
    }
}
