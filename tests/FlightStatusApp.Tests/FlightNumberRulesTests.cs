/*
 * Checks flight-code parsing in FlightNumberValidator and the error reporting of
 * FlightNumberSelectViewVM against fixed cases. The theories pin down the accepted format only by
 * example: a bare 117 passes, but 12345, a '#' anywhere and BA12345 fail. The view-model test sets
 * FlightNumber twice, so its second half also shows that an error reported once is cleared again.
 */
using System.Linq;
using SharedCode.Utilities;
using SharedCode.Views.FlightSearch;
using Xunit;

namespace FlightStatusApp.Tests
{
    public class FlightNumberRulesTests
    {
        [Theory]
        [InlineData("BA117", true)]
        [InlineData("117", true)]
        [InlineData("U2", true)]
        [InlineData("EZY8123A", true)]
        [InlineData("12345", false)]
        [InlineData("B#117", false)]
        [InlineData("#BA117", false)]
        [InlineData("BA12345", false)]
        [InlineData("", false)]
        public void FlightCodesAreCheckedAgainstTheFormat(string code, bool valid)
        {
            Assert.Equal(valid, new FlightNumberValidator().IsFlightCodeValid(code));
        }

        [Theory]
        [InlineData("BA117", "BA", "117")]
        [InlineData("EZY8123A", "EZY", "8123A")]
        [InlineData("U2123", "U2", "2123")]
        [InlineData("117", null, "117")]
        public void AFlightCodeSplitsIntoAirlineCodeAndNumber(string code, string airline, string number)
        {
            var validator = new FlightNumberValidator();
            Assert.Equal(airline, validator.AirlineCodeFromFlightCode(code));
            Assert.Equal(number, validator.FlightNumberFromFlightCode(code));
        }

        [Fact]
        public void TheViewModelReportsTheFormatErrorUntilTheNumberIsValid()
        {
            var viewModel = new FlightNumberSelectViewVM();

            viewModel.FlightNumber = "BA11#";
            Assert.True(viewModel.HasErrors);
            // The error is reported under the property name as the key "FlightNumberFormatError",
            // not as display text.
            Assert.Equal(new[] { "FlightNumberFormatError" }, viewModel.GetErrors("FlightNumber").Cast<string>());

            viewModel.FlightNumber = "BA117";
            Assert.False(viewModel.HasErrors);
            Assert.Empty(viewModel.GetErrors("FlightNumber").Cast<string>());
        }
    }
}
