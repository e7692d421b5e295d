/*
 * Flight states; with no explicit values, Scheduled is 0 and therefore the default.
 */
namespace SharedCode.Model.FlightClasses
{
    public enum FlightStatus
    {
        Scheduled,
        Unknown,
        Active,
        Redirected,
        Landed,
        Diverted,
        Cancelled,
        NotOperational,
    }
}
