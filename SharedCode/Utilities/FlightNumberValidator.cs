using System;
using System.Text.RegularExpressions;

namespace SharedCode.Utilities
{
    /// <summary>
    /// A utility for validating flight numbers. Validation uses a reg ex to 
    /// test which rejects impossible flight numbers and accepts possible flight numbers. 
    /// </summary>
    public class FlightNumberValidator
    {
        /// <summary>
        /// Determines whether the specified flight code is valid.
        /// </summary>
        /// <returns><c>true</c> if this instance is flight code valid the specified flightCode; otherwise, <c>false</c>.</returns>
        /// <param name="flightCode">Flight code.</param>
        public bool IsFlightCodeValid(string flightCode)
        {
            if (string.IsNullOrEmpty(flightCode))
            {
                return false;
            }

            //accepts a number of up to 4 digits, or an airline code optionally followed by a number of up to 4 digits and a suffix letter
            // Each alternative is anchored at both ends, so the whole code must match.
            const string pattern = @"^(?i)[0-9]{1,4}$|^([a-z]{1,2}|[a-z][0-9]|[0-9][a-z])[a-z]?$|^([a-z][a-z]|[a-z][0-9]|[0-9][a-z])[a-z]?[0-9]{1,4}[a-z]?$";
            try
            {
                // A 250 ms timeout bounds the match time. A timeout counts as invalid.
                return Regex.IsMatch(flightCode, pattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }


        /// <summary>
        /// Airlines the code from flight code.
        /// </summary>
        /// <returns>The code from flight code.</returns>
        /// <param name="flightCode">Flight code.</param>
        public string AirlineCodeFromFlightCode(string flightCode)
        {
            if (string.IsNullOrEmpty(flightCode))
            {
                return null;
            }
            // Takes two characters, which may not both be digits, plus an optional third letter.
            // Beware that in "ABC123" the third letter is taken, giving "ABC".
            Regex rgx = new Regex(@"^(?i)([a-z][a-z]|[a-z][0-9]|[0-9][a-z])[a-z]?", RegexOptions.IgnoreCase);
            string returnValue;
            try
            {
                returnValue = rgx.Match(flightCode).Value;
            }
            catch (RegexMatchTimeoutException)
            {
                return null;
            }
            if (string.IsNullOrEmpty(returnValue))
            {
                return null;
            }
            return returnValue;
        }

        /// <summary>
        /// Flights the number from flight code.
        /// </summary>
        /// <returns>The number from flight code.</returns>
        /// <param name="flightCode">Flight code.</param>
        public string FlightNumberFromFlightCode(string flightCode)
        {
            if (string.IsNullOrEmpty(flightCode))
            {
                return null;
            }
            // Takes the trailing 1 to 4 digits with an optional suffix letter. For example,
            // "BA12345" gives "2345".
            Regex rgx = new Regex(@"(?i)[0-9]{1,4}[a-z]?$", RegexOptions.IgnoreCase);
            string returnValue;
            try
            {
                returnValue = rgx.Match(flightCode).Value;
            }
            catch (RegexMatchTimeoutException)
            {
                return null;
            }
            if (string.IsNullOrEmpty(returnValue))
            {
                return null;
            }
            return returnValue;
        }

    }
}
