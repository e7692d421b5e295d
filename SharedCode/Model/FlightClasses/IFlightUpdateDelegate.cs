/*
 * Callback contract for flight status and track changes, each passing the updated Flight.
 */
using SharedCode.Model.MFapi;
using SharedCode.Model.SQLite;

namespace SharedCode.Model.FlightClasses
{   
    public interface IFlightUpdateDelegate
    {
        void FlightUpdatedStatus(Flight flight);
        void FlightUpdatedTrack(Flight flight);
    }
}
