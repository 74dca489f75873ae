using PrisaDex.Zenneria.OptionCards.Settings;
using MCSPlatformCommon.DataFeed;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Zenneria
{
    /// <summary>
    /// Per-channel view that repeats the ILs346TemperatureInputSettings fields alongside live
    /// readings, status and data channels.
    /// </summary>
    public interface ILs346Input
    {
        Ls346InputChannel Channel { get; }

        string Name { get; set; }

        ILs346TemperatureInputSettings Settings { get; }

        Ls346TemperatureSensorType TemperatureSensorType { get; set; }

        bool AutoRangeEnabled { get; set; }

        /// <summary>
        /// Range is nullable here as in the settings, so callers must handle a missing value.
        /// </summary>
        int? Range { get; set; }

        bool CompensationEnabled { get; set; }

        /// <summary>
        /// Output channel that's associated with this input. 
        /// </summary>
        ILs346Output AssociatedOutput { get; set; }

        /// <summary>
        /// AssociatedOutput and ILs346Output.Input are separate settable links between an input and
        /// an output.
        /// </summary>
        int CurveNumber { get; set; }

        Ls346ReadingType ReadingType { get; set; }

        double TemperatureLimitInKelvin { get; set; }

        /// <summary>
        /// Named ConfiguredInputUnits here, while the settings interface calls the same kind of
        /// value Units.
        /// </summary>
        Ls346InputUnits ConfiguredInputUnits { get; set; }

        /// <summary>
        /// Temperature value read from instrument.
        /// </summary>
        Temperature TemperatureReading { get; set; }

        /// <summary>
        /// Sensor (Voltage or Resistance) value read from instrument.
        /// </summary>
        double SensorReading { get; set; }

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

        Ls346InputStatus Status { get; set; }

        /// <summary>
        /// Data channels are get-only; callers can read them but cannot replace them through this
        /// interface.
        /// </summary>
        DataChannel TemperatureDataChannel { get; }

        DataChannel SensorDataChannel { get; }

        /// <summary>
        /// DataChannel for setpoint
        /// </summary>
        DataChannel SetpointDataChannel { get; }

        /// <summary>
        /// DataChannel for ramp setpoint
        /// </summary>
        DataChannel RampSetpointDataChannel { get; }

        /// <summary>
        /// DataChannel for heater range
        /// </summary>
        DataChannel HeaterRangeDataChannel { get; }

        /// <summary>
        /// DataChannel for heater power
        /// </summary>
        DataChannel HeaterPowerDataChannel { get; }
    }
}
