/*
 * Configuration for one temperature input: name, sensor type and range, reading type and units,
 * curve, temperature limit, filter and alarm settings. ILs346Input carries matching members, where
 * Units appears as ConfiguredInputUnits and Input as Channel.
 */
namespace PrisaDex.Zenneria.OptionCards.Settings
{
    public interface ILs346TemperatureInputSettings
    {
        string Name { get; set; }

        bool CompensationEnabled { get; set; }

        Ls346TemperatureSensorType TemperatureSensorType { get; set; }

        /// <summary>
        /// Voltage range, current source (if applicable), or resistance maximum.
        /// </summary>
        int? Range { get; set; }

        Ls346ReadingType ReadingType { get; set; }

        /// <summary>
        /// Voltage or Resistance
        /// </summary>
        Ls346InputUnits Units { get; set; }

        /// <summary>
        /// Kept separate from Range, which is nullable and so can hold no value at all.
        /// </summary>
        bool AutoRangeEnabled { get; set; }

        int CurveNumber { get; set; }

        Ls346InputChannel Input { get; set; }

        double TemperatureLimitInKelvin { get; set; }

        bool FilterEnabled { get; set; }

        int FilterPoints { get; set; }

        int FilterWindowSize { get; set; }

        bool AlarmEnabled { get; set; }

        double AlarmHighLimit { get; set; }

        double AlarmLowLimit { get; set; }

        double AlarmDeadband { get; set; }

        bool AlarmLatchEnabled { get; set; }

        bool AlarmAudible { get; set; }

        bool AlarmVisible { get; set; }
    }
}
