// Stand-in for the host SDK (PrisaDex.MLInfrastructure: Temperature, TemperatureBase; .Enums: TemperatureUnits): a temperature
// value with its units and real unit conversion, written from this repo's callers.
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using PrisaDex.MLInfrastructure.Enums;

namespace PrisaDex.MLInfrastructure.Enums
{
    public enum TemperatureUnits
    {
        [Description("K")]
        Kelvin,

        [Description("°C")]
        Celsius,

        [Description("°F")]
        Fahrenheit,
    }
}

namespace PrisaDex.MLInfrastructure
{
    [DataContract(Namespace = "")]
    public abstract class TemperatureBase
    {
        protected TemperatureBase(double? value, TemperatureUnits units)
        {
            Value = value;
            Units = units;
        }

        /// <summary>The value in <see cref="Units"/>; null when there is no reading.</summary>
        [DataMember]
        public double? Value { get; private set; }

        [DataMember]
        public TemperatureUnits Units { get; private set; }

        protected static double ToKelvin(double value, TemperatureUnits units)
        {
            switch (units)
            {
                case TemperatureUnits.Kelvin:
                    return value;
                case TemperatureUnits.Celsius:
                    return value + 273.15;
                case TemperatureUnits.Fahrenheit:
                    return (value + 459.67) * 5.0 / 9.0;
                default:
                    throw new ArgumentOutOfRangeException(nameof(units), units, null);
            }
        }

        protected static double FromKelvin(double kelvin, TemperatureUnits units)
        {
            switch (units)
            {
                case TemperatureUnits.Kelvin:
                    return kelvin;
                case TemperatureUnits.Celsius:
                    return kelvin - 273.15;
                case TemperatureUnits.Fahrenheit:
                    return kelvin * 9.0 / 5.0 - 459.67;
                default:
                    throw new ArgumentOutOfRangeException(nameof(units), units, null);
            }
        }
    }

    [DataContract(Namespace = "")]
    public class Temperature : TemperatureBase
    {
        [JsonConstructor]
        public Temperature(double? value, TemperatureUnits units)
            : base(value, units)
        {
        }

        public static Temperature Kelvin(double value)
        {
            return new Temperature(value, TemperatureUnits.Kelvin);
        }

        /// <summary>The same temperature in other units (a missing value stays missing).</summary>
        public Temperature ConvertTo(TemperatureUnits units)
        {
            if (!Value.HasValue || units == Units)
            {
                return new Temperature(Value, units);
            }

            return new Temperature(FromKelvin(ToKelvin(Value.Value, Units), units), units);
        }

        /// <summary>Equal when both have no value, or both values are the same temperature (compared in this one's units).</summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Temperature other))
            {
                return false;
            }

            if (!Value.HasValue || !other.Value.HasValue)
            {
                return !Value.HasValue && !other.Value.HasValue;
            }

            return MathHelper.AreEqual(Value.Value, other.ConvertTo(Units).Value.Value);
        }

        public override int GetHashCode()
        {
            return Value.HasValue ? Math.Round(ToKelvin(Value.Value, Units), 6).GetHashCode() : 0;
        }

        public override string ToString()
        {
            return Value.HasValue
                ? $"{Value.Value.ToString(CultureInfo.CurrentCulture)} {Units.GetDescription()}"
                : $"-- {Units.GetDescription()}";
        }
    }
}
