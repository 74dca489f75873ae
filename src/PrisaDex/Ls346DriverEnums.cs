/*
 * Enumerations for Ls346 reading types, PTC input ranges, output modes and sensor types, each
 * member carrying a Description attribute as its display text. The first four sit in PrisaDex and
 * the last two in PrisaDex.Zenneria.Enums, so callers need the matching namespace.
 */
using System.ComponentModel;
using PrisaDex.MLInfrastructure;

namespace PrisaDex
{
    [Scriptable]
    public enum Ls346ReadingType
    {
        /// <summary>
        /// Only Temperature is numbered explicitly, so SensorVoltage and SensorResistance follow as
        /// 1 and 2.
        /// </summary>
        [Description("Temperature")]
        [Scriptable]
        Temperature = 0,

        [Description("Sensor [Volts]")]
        [Scriptable]
        SensorVoltage,

        [Description("Sensor [Ohms]")]
        [Scriptable]
        SensorResistance
    }

    public enum Ls346PtcInputRange
    {
        /// <summary>
        /// Values run R10 = 0, R100 = 1, R1000 = 2.
        /// </summary>
        [Description("10 Ω")]
        R10 = 0,

        [Description("100 Ω")]
        R100,

        [Description("1k Ω")]
        R1000
    }

    /// <summary>
    /// Possible modes for output channel
    /// </summary>
    [Scriptable]
    public enum Ls346OutputMode
    {
        [Description("Off")]
        Off = 0,

        /// <summary>
        /// Members after Off count up from 0, so ClosedLoopPid is 1 and Mirroring is 6.
        /// </summary>
        [Description("Closed Loop (PID)")]
        ClosedLoopPid,

        [Description("Zone")]
        Zone,

        [Description("Open Loop")]
        OpenLoop,

        [Description("Monitor Out")]
        MonitorOut,

        [Description("Warmup Supply")]
        WarmupSupply,

        [Description("Mirroring")]
        Mirroring
    }

    public enum Ls346TemperatureSensorType
    {
        [Description("Disabled")]
        Disabled = 0,

        [Description("Diode")]
        Diode,

        [Description("PTC RTD")]
        PtcRtd,

        [Description("NTC RTD")]
        NtcRtd,

        [Description("Thermocouple")]
        Thermocouple
    }
}

namespace PrisaDex.Zenneria.Enums
{
    public enum Ls346UnitlessReadingType
    {
        Temperature = 0,

        Sensor
    }

    public enum Ls346Slot
    {
        E = 0,

        F,

        G,

        H
    }
}
