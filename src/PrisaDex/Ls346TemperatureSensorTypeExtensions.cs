/*
 * Maps each temperature sensor type to the unit its raw reading is expressed in, voltage or
 * resistance; an unlisted value throws NotSupportedException.
 */
namespace PrisaDex
{
    using System;

    using PrisaDex.Zenneria;
    using PrisaDex.Zenneria.Enums;

    public static class Ls346TemperatureSensorTypeExtensions
    {
        public static Ls346SensorUnits GetSensorUnits(this Ls346TemperatureSensorType sensorType)
        {
            switch (sensorType)
            {
                // Disabled is grouped with the diode and thermocouple types, so it reports voltage
                // rather than throwing.
                case Ls346TemperatureSensorType.Disabled:
                case Ls346TemperatureSensorType.Diode:
                case Ls346TemperatureSensorType.Thermocouple:
                    return Ls346SensorUnits.Voltage;
                case Ls346TemperatureSensorType.PtcRtd:
                case Ls346TemperatureSensorType.NtcRtd:
                    return Ls346SensorUnits.Resistance;
                default:
                    throw new NotSupportedException("Invalid Ls346TemperatureSensorType value.");
            }
        }
    }
}
