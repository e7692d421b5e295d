/*
 * Enums for flight search modes and search page view states; None and ModeSelection are zero and
 * hence the defaults.
 */
using Xamarin.Forms;

namespace SharedCode.Views.FlightSearch
{
    public enum FlightSearchMode
    {
        None,
        FlightNumber,
        Route,
    }

    public enum FlightSearchViewState
    {
        ModeSelection,
        FlightNumber,
        Route,
        DateSelection,
        ResultsSelection,
    }
}
