using System.Globalization;
using PrisaDex.MLInfrastructure;
using SciChart.Core.Extensions;

namespace PrisaDex.Zenneria.ViewModels
{
    /// <summary>
    /// Provides some helper methods with respect to temperature formatting and
    /// helpers.
    /// </summary>
    public static class TemperatureReadingHelper
    {
        #region Fields...

        /// <summary>
        /// Gets the constant denoting the "--" value.
        /// </summary>
        public const string NotAvailableValue = "--";

        /// <summary>
        /// Gets the constant denoting the "Disabled" value.
        /// </summary>
        public const string DisabledValue = "DISABLED";

        #endregion

        #region Member Methods...

        /// <summary>
        /// Generates a temperature value as string.
        /// </summary>
        /// <param name="temperature">The <see cref="Temperature"/> instance to generate the string from.</param>
        /// <param name="readingStatus">The associated <see cref="Ls346InputStatus"/> value.</param>
        /// <param name="sigDigits">The number of significant digits to display.</param>
        /// <returns>The temperature value as string.</returns>
        public static string GenerateTemperatureValueText(Temperature temperature, Ls346InputStatus readingStatus, int sigDigits)
        {
            // A non-OK status takes priority over the value: its description is shown even when a
            // temperature is present.
            if (readingStatus != Ls346InputStatus.OK)
            {
                return readingStatus.GetDescription();
            }

            // A null temperature or a null Value gives "--".
            if (temperature?.Value == null)
            {
                return NotAvailableValue;
            }

            // NaN is written with CurrentUICulture's NaN symbol rather than through the "G" format
            // below.
            if (temperature.Value.Value.IsNaN())
            {
                return temperature.Value.Value.ToString(CultureInfo.CurrentUICulture);
            }

            // "G" uses the current culture. With sigDigits 3, 77.3456 gives "77.3" and 12345.6
            // gives "1.23E+04". A sigDigits of 0 falls back to the default precision, and a
            // negative value throws FormatException.
            return temperature.Value.Value.ToString($"G{sigDigits}");
        }

        /// <summary>
        /// Generates a temperature value, including units, as string.
        /// </summary>
        /// <param name="temperature">The <see cref="Temperature"/> instance to generate the string from.</param>
        /// <param name="readingStatus">The associated <see cref="Ls346InputStatus"/> value.</param>
        /// <param name="sigDigits">The number of significant digits to display.</param>
        /// <returns>The temperature value, including units, as string.</returns>
        public static string GenerateTemperatureTextWithUnits(Temperature temperature, Ls346InputStatus readingStatus, int sigDigits)
        {
            // These checks are repeated so that units are never appended to a status description
            // or to "--".
            if (readingStatus != Ls346InputStatus.OK)
            {
                return readingStatus.GetDescription();
            }

            if (temperature?.Value == null)
            {
                return NotAvailableValue;
            }

            var temperatureString = GenerateTemperatureValueText(temperature, readingStatus, sigDigits);
            // The result is the number and the units' description, separated by one space.
            var temperatureUnitString = temperature.Units.GetDescription();

            return temperatureString + " " + temperatureUnitString;
        }

        /// <summary>
        /// Generates a sensor value, including units, as string.
        /// </summary>
        /// <param name="sensorValue">The sensor value to generate the string from.</param>
        /// <param name="readingStatus">The associated <see cref="Ls346InputStatus"/> value.</param>
        /// <param name="sigDigits">The number of significant digits to display.</param>
        /// <param name="unitsPrefix">The generated units prefix.</param>
        /// <returns>The sensor value as string.</returns>
        public static string GenerateTemperatureSensorReadingText(double? sensorValue, Ls346InputStatus readingStatus, int sigDigits, out string unitsPrefix)
        {
            // unitsPrefix stays empty on every early return, so callers get a prefix only with a
            // number.
            unitsPrefix = string.Empty;

            if (readingStatus != Ls346InputStatus.OK)
            {
                return readingStatus.GetDescription();
            }

            // Unlike the temperature methods, NaN gives "--" here, not the NaN symbol.
            if (sensorValue == null || sensorValue.Value.IsNaN())
            {
                return NotAvailableValue;
            }

            // The value and the prefix come from the same result, so the prefix always matches the
            // number shown.
            var sensorString = EngineeringNotationWithUnitPrefix.ToEngineeringNotationWithUnitPrefixWithoutTrailingZeroes(sensorValue.Value, sigDigits);
            unitsPrefix = sensorString.UnitPrefix;
            return sensorString.Value;
        }
        #endregion
    }
}
