/*
 * Turns flight status records from the MFapi feed into Flight objects and folds newer records into
 * flights that already exist. CreateNewFlightWithStatus builds a fresh flight and sends it through
 * UpdateFlightWithNewStatus. That method accepts a record only when it is newer than the stored
 * one, merges it into the flight's FlightData, then runs a fixed chain of Check steps. Those steps
 * derive the flight's own properties from the merged data: ID, status, airports, dates, equipment,
 * gates and code shares. Airline, airport and equipment lookups all go through
 * FlightResourcesDbMan.SharedInstance, so that store must be ready before any record is processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedCode.Model.FlightClasses;
using SharedCode.Model.SQLite;
using SharedCode.Utilities;
using SQLite;

namespace SharedCode.Model.Mfapi
{
    public class MFapiResponseProcessor
    {
        /// <summary>
        /// Returns null when given no status. Otherwise it returns a new flight with the record
        /// applied, the flight number and airline set from the record, and the code-share
        /// relationship that matches this flight's own airline and number.
        /// </summary>
        public Flight CreateNewFlightWithStatus(MFFlight status)
        {
            if (status == null)
            {
                return null;
            }

            Flight flight = Flight.NewFlight();
            // The status is applied before FlightNumber and Airline are assigned, so the Check
            // steps run without them. The relationship loop below needs both, so it has to stay
            // after these assignments.
            UpdateFlightWithNewStatus(flight, status);
            flight.FlightNumber = status.flightNumber;
            string airlineIcao = status.airlineICAO;
            // When no airline matches the ICAO code, the airline that Flight.NewFlight set is left
            // in place.
            Airline airlineForIcao = FlightResourcesDbMan.SharedInstance.Airlines.GetAirlineWithICAO(airlineIcao);
            if (airlineForIcao != null)
            {
                flight.Airline = airlineForIcao;
            }

            if (flight.FlightData != null && flight.FlightData.codeShares != null)
            {
                // The flight's own airline and number are compared with every code-share entry. If
                // several entries match, the relationship of the last one wins.
                foreach (MFCodeShare codeShare in flight.FlightData.codeShares)
                {
                    if (codeShare.airlineICAO == flight.Airline.Icao && codeShare.flightNumber == flight.FlightNumber)
                    {
                        flight.Relationship = codeShare.relationship;
                    }
                }
            }

            return flight;
        }

        /// <summary>
        /// Returns true only when the record was applied. A record whose lastStatusUpdate is not
        /// strictly greater than the stored one is ignored. For example, stored 1000 and incoming
        /// 1000 returns false and changes nothing. A flight with no FlightData accepts any record.
        /// </summary>
        public bool UpdateFlightWithNewStatus(Flight flight, MFFlight status)
        {
            if (status == null || flight == null)
            {
                return false;
            }

            if (flight.FlightData == null || status.lastStatusUpdate > flight.FlightData.lastStatusUpdate)
            {
                // The merge must run first because every Check step reads flight.FlightData rather
                // than the incoming record. Fields that the record left empty therefore keep their
                // earlier values in the derived properties too.
                this.UpdateStatusData(flight, status);

                this.CheckMFapiFlightID(flight);
                this.CheckFlightStatus(flight);
                this.CheckAirports(flight);
                // CheckDates sets the schedule dates before the gate and runway steps inside it
                // run. The gate steps use those schedule dates as their fallback.
                this.CheckDates(flight);
                this.CheckEquipment(flight);
                this.CheckLatestDepartureInfo(flight);
                this.CheckLatestArrivalInfo(flight);
                this.CheckCodeShares(flight);

                // This is read from the merged data after the merge, which always copies
                // lastStatusUpdate. It therefore equals the accepted record's timestamp.
                flight.LastStatusUpdateUTC = Epoch.DateTimeWithEpoch(flight.FlightData.lastStatusUpdate);

                return true;
            }

            return false;
        }

        /// <summary>
        /// When the flight has no data yet, the incoming record becomes its data as is. Otherwise
        /// the merge rule is: a non-null reference field replaces the stored value, and null keeps
        /// the old one. Date numbers replace the stored value only when greater than zero, so 0
        /// counts as absent. Nested objects and collections such as codeShares and operationalTimes
        /// are replaced whole, never merged item by item.
        /// </summary>
        void UpdateStatusData(Flight flight, MFFlight mfapiData)
        {
            if (flight.FlightData == null)
            {
                flight.FlightData = mfapiData;
            }
            else
            {
                MFFlight statusData = flight.FlightData;
                statusData.flightID = mfapiData.flightID != null ? mfapiData.flightID : statusData.flightID;
                // The timestamp is copied without a check. UpdateFlightWithNewStatus has already
                // shown it is newer.
                statusData.lastStatusUpdate = mfapiData.lastStatusUpdate;

                statusData.fsFlightID = mfapiData.fsFlightID != null ? mfapiData.fsFlightID : statusData.fsFlightID;
                statusData.originICAO = mfapiData.originICAO != null ? mfapiData.originICAO : statusData.originICAO;
                statusData.destinationICAO = mfapiData.destinationICAO != null ? mfapiData.destinationICAO : statusData.destinationICAO;
                statusData.divertedICAO = mfapiData.divertedICAO != null ? mfapiData.divertedICAO : statusData.divertedICAO;
                statusData.departureDateUTC = mfapiData.departureDateUTC > 0 ? mfapiData.departureDateUTC : statusData.departureDateUTC;
                statusData.departureDateLocal = mfapiData.departureDateLocal > 0 ? mfapiData.departureDateLocal : statusData.departureDateLocal;
                statusData.arrivalDateUTC = mfapiData.arrivalDateUTC > 0 ? mfapiData.arrivalDateUTC : statusData.arrivalDateUTC;
                statusData.arrivalDateLocal = mfapiData.arrivalDateLocal > 0 ? mfapiData.arrivalDateLocal : statusData.arrivalDateLocal;
                statusData.status = mfapiData.status != null ? mfapiData.status : statusData.status;
                statusData.aircraftRegNumber = mfapiData.aircraftRegNumber != null ? mfapiData.aircraftRegNumber : statusData.aircraftRegNumber;
                statusData.uplineID = mfapiData.uplineID != null ? mfapiData.uplineID : statusData.uplineID;
                statusData.downlineID = mfapiData.downlineID != null ? mfapiData.downlineID : statusData.downlineID;
                statusData.scheduledEquipmentIATA = mfapiData.scheduledEquipmentIATA != null ? mfapiData.scheduledEquipmentIATA : statusData.scheduledEquipmentIATA;
                statusData.actualEquipmentIATA = mfapiData.actualEquipmentIATA != null ? mfapiData.actualEquipmentIATA : statusData.actualEquipmentIATA;
                statusData.originIATA = mfapiData.originIATA != null ? mfapiData.originIATA : statusData.originIATA;
                statusData.destinationIATA = mfapiData.destinationIATA != null ? mfapiData.destinationIATA : statusData.destinationIATA;
                statusData.divertedIATA = mfapiData.divertedIATA != null ? mfapiData.divertedIATA : statusData.divertedIATA;
                statusData.airportResources = mfapiData.airportResources != null ? mfapiData.airportResources : statusData.airportResources;
                statusData.codeShares = mfapiData.codeShares != null ? mfapiData.codeShares : statusData.codeShares;
                statusData.flightDurations = mfapiData.flightDurations != null ? mfapiData.flightDurations : statusData.flightDurations;
                statusData.operationalTimes = mfapiData.operationalTimes != null ? mfapiData.operationalTimes : statusData.operationalTimes;
                statusData.services = mfapiData.services != null ? mfapiData.services : statusData.services;
            }
        }

        /// <summary>
        /// Uses the same merge rule as UpdateStatusData, but only for lastTrackUpdate, trackPoints
        /// and wayPoints. All other stored fields are left untouched.
        /// </summary>
        void UpdateTrackData(Flight flight, MFFlight mfapiData)
        {
            if (flight.FlightData == null)
            {
                flight.FlightData = mfapiData;
            }
            else
            {
                MFFlight trackData = flight.FlightData;
                trackData.lastTrackUpdate = mfapiData.lastTrackUpdate != null ? mfapiData.lastTrackUpdate : trackData.lastTrackUpdate;
                trackData.trackPoints = mfapiData.trackPoints != null ? mfapiData.trackPoints : trackData.trackPoints;
                trackData.wayPoints = mfapiData.wayPoints != null ? mfapiData.wayPoints : trackData.wayPoints;
            }
        }

        /// <summary>
        /// Because the merge keeps the old flightID when the feed sends none, the flight's
        /// MfapiFlightID only changes when the feed supplies a different ID.
        /// </summary>
        void CheckMFapiFlightID(Flight flight)
        {
            if (flight == null || flight.FlightData == null)
            {
                return;
            }

            if (flight.MfapiFlightID != flight.FlightData.flightID)
            {
                flight.MfapiFlightID = flight.FlightData.flightID;
            }
        }

        /// <summary>
        /// Maps the feed's status code to FlightStatus. Only the exact codes listed are recognised,
        /// and matching is case-sensitive. A blank code or any other code becomes Scheduled, not
        /// Unknown. Unknown is set only for "U".
        /// </summary>
        void CheckFlightStatus(Flight flight)
        {
            if (flight == null || flight.FlightData == null)
            {
                return;
            }

            var status = flight.FlightData.status;
            
            if (!string.IsNullOrWhiteSpace(status))
            {
                switch (status)
                {
                    case "S":
                        flight.LatestStatus = FlightStatus.Scheduled;
                        break;
                    case "A":
                        flight.LatestStatus = FlightStatus.Active;
                        break;
                    case "U":
                        flight.LatestStatus = FlightStatus.Unknown;
                        break;
                    case "R":
                        flight.LatestStatus = FlightStatus.Redirected;
                        break;
                    case "L":
                        flight.LatestStatus = FlightStatus.Landed;
                        break;
                    case "D":
                        flight.LatestStatus = FlightStatus.Diverted;
                        break;
                    case "C":
                        flight.LatestStatus = FlightStatus.Cancelled;
                        break;
                    case "NO":
                        flight.LatestStatus = FlightStatus.NotOperational;
                        break;
                    default:
                        flight.LatestStatus = FlightStatus.Scheduled;
                        break;
                }
            }
            else
            {
                flight.LatestStatus = FlightStatus.Scheduled;
            }
        }

        /// <summary>
        /// Each airport is looked up again only when none is cached or when either its ICAO or IATA
        /// code differs from the data. This avoids a database query on every update. If the lookup
        /// finds nothing, the null result is stored.
        /// </summary>
        void CheckAirports(Flight flight)
        {
            if (flight == null || flight.FlightData == null)
            {
                return;
            }

            var origin = flight.Origin;
            if (origin == null || origin.Icao != flight.FlightData.originICAO || origin.Iata != flight.FlightData.originIATA)
            {
                origin = FlightResourcesDbMan.SharedInstance.Airports.GetAirportWithCodes(flight.FlightData.originICAO, flight.FlightData.originIATA);
                flight.Origin = origin;
            }

            var destination = flight.Destination;
            if (destination == null || destination.Icao != flight.FlightData.destinationICAO || destination.Iata != flight.FlightData.destinationIATA)
            {
                destination = FlightResourcesDbMan.SharedInstance.Airports.GetAirportWithCodes(flight.FlightData.destinationICAO, flight.FlightData.destinationIATA);
                flight.Destination = destination;
            }

            // The diverted airport is only refreshed when the data carries a non-blank diverted
            // code. Without one, any DivertedAirport already set on the flight is left as it was.
            if (!string.IsNullOrWhiteSpace(flight.FlightData.divertedIATA) || !string.IsNullOrWhiteSpace(flight.FlightData.divertedICAO))
            {
                var divertedAirport = flight.DivertedAirport;
                if (divertedAirport == null || divertedAirport.Icao != flight.FlightData.divertedICAO || divertedAirport.Iata != flight.FlightData.divertedIATA)
                {
                    divertedAirport = FlightResourcesDbMan.SharedInstance.Airports.GetAirportWithCodes(flight.FlightData.divertedICAO, flight.FlightData.divertedIATA);
                    flight.DivertedAirport = divertedAirport;
                }
            }
        }

        /// <summary>
        /// The schedule epochs become the base departure and arrival dates. The four following
        /// steps then pick the best gate and runway times, and the gate steps fall back to these
        /// dates.
        /// </summary>
        void CheckDates(Flight flight)
        {
            if (flight == null || flight.FlightData == null)
            {
                return;
            }

            flight.DepartureDateUTC = Epoch.DateTimeWithEpoch(flight.FlightData.departureDateUTC);
            flight.ArrivalDateUTC = Epoch.DateTimeWithEpoch(flight.FlightData.arrivalDateUTC);

            this.CheckLatestDepGateTime(flight);
            this.CheckLatestArrGateTime(flight);
            this.CheckLatestRunDepTime(flight);
            this.CheckLatestRunArrTime(flight);
        }

        /// <summary>
        /// The actual equipment code is preferred and the scheduled one is used only when the
        /// actual is blank. With no code at all, the current equipment is set back unchanged.
        /// </summary>
        void CheckEquipment(Flight flight)
        {
            if (flight == null || flight.FlightData == null)
            {
                return;
            }

            Equipment equipment = flight.Equipment();
            string codeToUse = flight.FlightData.actualEquipmentIATA;
            if (string.IsNullOrWhiteSpace(codeToUse))
            {
                codeToUse = flight.FlightData.scheduledEquipmentIATA;
            }

            if (!string.IsNullOrWhiteSpace(codeToUse))
            {
                // A lookup happens only when the code differs from the current equipment's IATA.
                // If nothing matches, FirstOrDefault yields null and the flight's equipment is
                // cleared.
                if (equipment == null || (equipment != null && equipment.Iata != codeToUse))
                {
                    equipment = FlightResourcesDbMan.SharedInstance.Equipment.GetEquipmentsWithIATA(codeToUse).FirstOrDefault();
                }
            }

            flight.SetEquipment(equipment);
        }

        /// <summary>
        /// Picks the departure gate time from the first positive source in this order: actual,
        /// estimated, scheduled, then the schedule date from CheckDates. For example, with actual
        /// null, estimated 0 and scheduled positive, the scheduled epoch is used with type
        /// ScheduledGateDep.
        /// </summary>
        void CheckLatestDepGateTime(Flight flight)
        {
            if (flight == null || flight.FlightData == null)
            {
                return;
            }

            DateTime? gateDepTime = null;
            DepGateType gateDepType = DepGateType.Invalid;

            if (flight.FlightData.operationalTimes != null)
            {
                MFOperationalTimes operationalTimes = flight.FlightData.operationalTimes;
                if (operationalTimes.actualGateDeparture != null && operationalTimes.actualGateDeparture > 0)
                {
                    gateDepTime = Epoch.DateTimeWithEpoch(operationalTimes.actualGateDeparture.Value);
                    gateDepType = DepGateType.ActualGateDep;
                }

                if (!gateDepTime.HasValue && operationalTimes.estimatedGateDeparture != null && operationalTimes.estimatedGateDeparture > 0)
                {
                    gateDepTime = Epoch.DateTimeWithEpoch(operationalTimes.estimatedGateDeparture.Value);
                    gateDepType = DepGateType.EstimatedGateDep;
                }

                if (!gateDepTime.HasValue && operationalTimes.scheduledGateDeparture > 0)
                {
                    gateDepTime = Epoch.DateTimeWithEpoch(operationalTimes.scheduledGateDeparture);
                    gateDepType = DepGateType.ScheduledGateDep;
                }

                // When operationalTimes is present but holds no positive time, the base departure
                // date from CheckDates is used and labelled Scheduled. When operationalTimes is
                // absent, the time stays null with type Invalid.
                if (!gateDepTime.HasValue)
                {
                    gateDepTime = flight.DepartureDateUTC;
                    gateDepType = DepGateType.ScheduledGateDep;
                }
            }

            // The stored time is replaced only when the new source type compares greater than or
            // equal to the stored type, following the enum's declared order. A source of equal
            // rank refreshes the value. A lower-ranked source leaves the stored value in place.
            if (gateDepType >= flight.LatestGateDepDateType)
            {
                flight.LatestGateDepDateUTC = gateDepTime;
                flight.LatestGateDepDateType = gateDepType;
            }
        }

        /// <summary>
        /// Works like CheckLatestDepGateTime for arrival. The order is actual, estimated, scheduled
        /// gate arrival, then the schedule arrival date from CheckDates, with the same rank check
        /// before storing.
        /// </summary>
        void CheckLatestArrGateTime(Flight flight)
        {
            if (flight == null || flight.FlightData == null)
            {
                return;
            }

            DateTime? gateArrTime = null;
            ArrGateType gateArrType = ArrGateType.Invalid;

            if (flight.FlightData.operationalTimes != null)
            {
                MFOperationalTimes operationalTimes = flight.FlightData.operationalTimes;
                if (operationalTimes.actualGateArrival != null && operationalTimes.actualGateArrival > 0)
                {
                    gateArrTime = Epoch.DateTimeWithEpoch(operationalTimes.actualGateArrival.Value);
                    gateArrType = ArrGateType.ActualGateArr;
                }

                if (!gateArrTime.HasValue && operationalTimes.estimatedGateArrival != null && operationalTimes.estimatedGateArrival > 0)
                {
                    gateArrTime = Epoch.DateTimeWithEpoch(operationalTimes.estimatedGateArrival.Value);
                    gateArrType = ArrGateType.EstimatedGateArr;
                }

                if (!gateArrTime.HasValue && operationalTimes.scheduledGateArrival > 0)
                {
                    gateArrTime = Epoch.DateTimeWithEpoch(operationalTimes.scheduledGateArrival);
                    gateArrType = ArrGateType.ScheduledGateArr;
                }

                if (!gateArrTime.HasValue)
                {
                    gateArrTime = flight.ArrivalDateUTC;
                    gateArrType = ArrGateType.ScheduledGateArr;
                }
            }

            if (gateArrType >= flight.LatestGateArrDateType)
            {
                flight.LatestGateArrDateUTC = gateArrTime;
                flight.LatestGateArrDateType = gateArrType;
            }
        }

        /// <summary>
        /// Picks the runway departure from the first positive source in this order: actual,
        /// estimated, flight-plan planned. There is no schedule fallback, so with none of these the
        /// type stays NoRunDep.
        /// </summary>
        void CheckLatestRunDepTime(Flight flight)
        {
            if (flight == null || flight.FlightData == null)
            {
                return;
            }

            DateTime? runwayDepartureTime = null;
            DepRunType runwayDepartureType = DepRunType.NoRunDep;

            if (flight.FlightData.operationalTimes != null)
            {
                MFOperationalTimes operationalTimes = flight.FlightData.operationalTimes;
                if (operationalTimes.actualRunwayDeparture != null && operationalTimes.actualRunwayDeparture > 0)
                {
                    runwayDepartureTime = Epoch.DateTimeWithEpoch(operationalTimes.actualRunwayDeparture.Value);
                    runwayDepartureType = DepRunType.ActualRunDep;
                }

                if (!runwayDepartureTime.HasValue && operationalTimes.estimatedRunwayDeparture != null && operationalTimes.estimatedRunwayDeparture > 0)
                {
                    runwayDepartureTime = Epoch.DateTimeWithEpoch(operationalTimes.estimatedRunwayDeparture.Value);
                    runwayDepartureType = DepRunType.EstimatedRunDep;
                }

                if (!runwayDepartureTime.HasValue && operationalTimes.flightPlanPlannedDeparture != null && operationalTimes.flightPlanPlannedDeparture > 0)
                {
                    runwayDepartureTime = Epoch.DateTimeWithEpoch(operationalTimes.flightPlanPlannedDeparture.Value);
                    runwayDepartureType = DepRunType.FlightPlanPlannedRunDep;
                }

            }

            // Nothing is written when no runway source was found. Unlike the gate times, a missing
            // runway time never overwrites a stored one. Otherwise the same greater-or-equal rank
            // rule applies.
            if (runwayDepartureType > DepRunType.NoRunDep) {
                if (runwayDepartureType >= flight.LatestRunDepDateType)
                {
                    flight.LatestRunDepDateUTC = runwayDepartureTime;
                    flight.LatestRunDepDateType = runwayDepartureType;
                }
            }
        }

        /// <summary>
        /// Mirrors CheckLatestRunDepTime for landing. The order is actual, estimated, flight-plan
        /// planned arrival, and nothing is written when none is positive.
        /// </summary>
        void CheckLatestRunArrTime(Flight flight)
        {
            if (flight == null || flight.FlightData == null)
            {
                return;
            }

            DateTime? runwayLandingTime = null;
            ArrRunType runwayLandingType = ArrRunType.NoRunArr;

            if (flight.FlightData.operationalTimes != null)
            {
                MFOperationalTimes operationalTimes = flight.FlightData.operationalTimes;
                if (operationalTimes.actualRunwayArrival != null && operationalTimes.actualRunwayArrival > 0)
                {
                    runwayLandingTime = Epoch.DateTimeWithEpoch(operationalTimes.actualRunwayArrival.Value);
                    runwayLandingType = ArrRunType.ActualRunArr;
                }

                if (!runwayLandingTime.HasValue && operationalTimes.estimatedRunwayArrival != null && operationalTimes.estimatedRunwayArrival > 0)
                {
                    runwayLandingTime = Epoch.DateTimeWithEpoch(operationalTimes.estimatedRunwayArrival.Value);
                    runwayLandingType = ArrRunType.EstimatedRunArr;
                }

                if (!runwayLandingTime.HasValue && operationalTimes.flightPlanPlannedArrival != null && operationalTimes.flightPlanPlannedArrival > 0)
                {
                    runwayLandingTime = Epoch.DateTimeWithEpoch(operationalTimes.flightPlanPlannedArrival.Value);
                    runwayLandingType = ArrRunType.FlightPlanPlannedRunArr;
                }
            }

            if (runwayLandingType > ArrRunType.NoRunArr)
            {
                if (runwayLandingType >= flight.LatestRunArrDateType)
                {
                    flight.LatestRunArrDateUTC = runwayLandingTime;
                    flight.LatestRunArrDateType = runwayLandingType;
                }
            }
        }

        /// <summary>
        /// Blank terminal or gate values from the feed are ignored. Once known, these fields are
        /// never cleared here, only replaced by a different non-blank value.
        /// </summary>
        void CheckLatestDepartureInfo(Flight flight)
        {
            if (flight == null || flight.FlightData == null)
            {
                return;
            }

            if (flight.FlightData.airportResources != null)
            {
                MFAirportResources resources = flight.FlightData.airportResources;
                if (!string.IsNullOrWhiteSpace(resources.departureTerminal) && flight.DepartureTerminal != resources.departureTerminal)
                {
                    flight.DepartureTerminal = resources.departureTerminal;
                }
                
                if (!string.IsNullOrWhiteSpace(resources.departureGate) && flight.DepartureGate != resources.departureGate)
                {
                    flight.DepartureGate = resources.departureGate;
                }
            }
        }

        /// <summary>
        /// Uses the same rule as departure for arrival terminal, arrival gate and baggage claim.
        /// Blank feed values never clear what the flight already holds.
        /// </summary>
        void CheckLatestArrivalInfo(Flight flight)
        {
            if (flight == null || flight.FlightData == null)
            {
                return;
            }

            if (flight.FlightData.airportResources != null)
            {
                MFAirportResources resources = flight.FlightData.airportResources;
               if (!string.IsNullOrWhiteSpace(resources.arrivalTerminal) && flight.ArrivalTerminal != resources.arrivalTerminal)
               {
                    flight.ArrivalTerminal = resources.arrivalTerminal;
               }

               if (!string.IsNullOrWhiteSpace(resources.arrivalGate) && flight.ArrivalGate != resources.arrivalGate)
                {
                    flight.ArrivalGate = resources.arrivalGate;
                }

               if (!string.IsNullOrWhiteSpace(resources.baggage) && flight.BaggageClaim != resources.baggage)
                {
                    flight.BaggageClaim = resources.baggage;
                }
            }
        }

        /// <summary>
        /// Needs FlightData to be non-null, which holds because UpdateFlightWithNewStatus calls
        /// this after UpdateStatusData. The flight's code-share list is rebuilt from the merged
        /// data on every accepted update.
        /// </summary>
        void CheckCodeShares(Flight flight)
        {
            if (flight.FlightData.codeShares != null)
            {
                List<CodeShare> codeShares = new List<CodeShare>();
                foreach (MFCodeShare mfCodeShare in flight.FlightData.codeShares)
                {
                    CodeShare codeShare = CodeShare.CodeShareFromMFCodeshare(mfCodeShare);
                    // Entries that CodeShareFromMFCodeshare returns as null are dropped, so the
                    // list can be shorter than the feed's array.
                    if (codeShare != null)
                    {
                        codeShares.Add(codeShare);
                    }
                }

                flight.CodeShares = codeShares;
            }
            else
            {
                // The merge keeps old code shares when a record has none. This branch therefore
                // only clears the flight's list when its data has never carried any code shares.
                if (flight.CodeShares != null)
                {
                    flight.CodeShares = null;
                }
            }
        }
    }
}
