/*
 * Four enums grade departure and arrival gates and runways from scheduled or planned, through
 * estimated, to actual times; each one's first member is zero and the default, meaning invalid or
 * none.
 */
namespace SharedCode.Model.FlightClasses
{ 
    public enum DepGateType
    {
        Invalid,
        ScheduledGateDep,
        EstimatedGateDep,
        ActualGateDep,
    }
    
    public enum ArrGateType
    {
        Invalid,
        ScheduledGateArr,
        EstimatedGateArr,
        ActualGateArr,
    }

    public enum DepRunType
    {
        NoRunDep,
        FlightPlanPlannedRunDep,
        EstimatedRunDep,
        ActualRunDep,
    }

    public enum ArrRunType
    {
        NoRunArr,
        FlightPlanPlannedRunArr,
        EstimatedRunArr,
        ActualRunArr,
    }
}
