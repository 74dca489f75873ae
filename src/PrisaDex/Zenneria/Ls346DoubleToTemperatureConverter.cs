using System;
using System.Globalization;
using System.Windows.Data;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Zenneria
{
    /// <summary>
    /// Converts a <see cref="double"/> that represents a temperature value and 
    /// a <see cref="Ls346InputUnits"/> value that informs of the range input current type and
    /// gets a <see cref="Temperature"/> as its return value.
    /// </summary>
    public class Ls346DoubleToTemperatureConverter : IMultiValueConverter 
    {
        #region Implementation of IMultiValueConverter

        /// <summary>
        /// Converts a <see cref="Double"/> value to a <see cref="Temperature"/>.
        /// </summary>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="values">
        ///  The value produced by the binding source.
        /// </param>
        /// <param name="targetType">
        /// The type of the binding target property.
        /// </param>
        /// <param name="parameter">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything in values[0] other than a boxed double, including an int or a binding
            // placeholder, yields null rather than an exception. Fewer than two values throws
            // IndexOutOfRangeException.
            double temperature;
            var temperatureAsObject = values[0];
            if (temperatureAsObject is double)
            {
                temperature = (double) temperatureAsObject;
            }
            else
            {
                return null;
            }

            Ls346InputUnits inputUnits;
            var inputUnitAsObject = values[1];
            // The units only label the number and no conversion happens, so 20 with Celsius
            // becomes 20 °C.
            if (inputUnitAsObject is Ls346InputUnits)
            {
                inputUnits = (Ls346InputUnits) inputUnitAsObject;
            }
            else
            {
                return null;
            }

            return new Temperature(temperature, inputUnits.ToTemperatureUnits());
        }

        /// <summary>
        /// Converts a <see cref="Temperature"/> back to its <see cref="double"/> value.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only the number is handed back. The units source receives nothing, so the units
            // binding is never updated from the target.
            var temperature = value as Temperature;

            if (temperature is null)
            {
                throw new ArgumentException();
            }

            // A Temperature with no value throws instead of returning an empty result.
            if (!temperature.Value.HasValue)
            {
                throw new ArgumentException();
            }

            return new object[] {temperature.Value.Value};
        }

        #endregion Implementation of IMultiValueConverter
    }
}
