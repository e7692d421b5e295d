/*
 * Holds one code-share entry for a flight: the partner airline, its flight number and the
 * relationship text. CodeShareFromMFCodeshare copies the number and relationship from an
 * MFCodeShare and looks up the airline by its ICAO code through FlightResourcesDbMan.
 */
using SharedCode.Model.Mfapi;
using SharedCode.Model.SQLite;

namespace SharedCode.Model.FlightClasses
{
    public class CodeShare
    {
        public Airline Airline { get; set; }
        public string FlightNumber{ get; set; }
        public string Relationship{ get; set; }

        public static CodeShare CodeShareFromMFCodeshare(MFCodeShare codeShare)
        {
            CodeShare ret = new CodeShare()
            {
                FlightNumber = codeShare.flightNumber,
                Relationship = codeShare.relationship,
                Airline = FlightResourcesDbMan.SharedInstance.Airlines.GetAirlineWithICAO(codeShare.airlineICAO),
            };

            return ret;
        }
    }
}
