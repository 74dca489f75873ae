/*
 * Converts temperature units in both directions between the Ls346InputUnits enum and the
 * TemperatureUnits enum, pairing Kelvin with Kelvin and Celsius with Celsius.
 */
namespace PrisaDex
{
    using PrisaDex.MLInfrastructure.Enums;
    using System;

    public static class Ls346InputUnitExtensions
    {
        public static TemperatureUnits ToTemperatureUnits(this Ls346InputUnits inputUnits)
        {
            switch (inputUnits)
            {
                case Ls346InputUnits.Kelvin:
                    return TemperatureUnits.Kelvin;
                case Ls346InputUnits.Celsius:
                    return TemperatureUnits.Celsius;    
                // Any other member, or an integer cast to the enum that names no member, throws
                // instead of getting a fallback unit.
                default:
                    throw new NotImplementedException("Invalid Ls346InputUnits value.");
            }
        }

        public static Ls346InputUnits ToLs346InputUnits(this TemperatureUnits temperatureUnits)
        {
            switch (temperatureUnits)
            {
                case TemperatureUnits.Kelvin:
                    return Ls346InputUnits.Kelvin;
                case TemperatureUnits.Celsius:
                    return Ls346InputUnits.Celsius;
                // A TemperatureUnits member other than Kelvin or Celsius has no Ls346 counterpart
                // here, so it throws.
                default:
                    throw new NotImplementedException("Invalid TemperatureUnits value.");
            }
        }
    }
}
