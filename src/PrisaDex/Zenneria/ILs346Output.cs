/*
 * Live state of one Ls346 output channel: mode, heater configuration, setpoint and ramping, PID
 * terms, monitor-out limits and heater status. It links to its input as an ILs346Input object,
 * while ILs346OutputSettings stores the same link as an Ls346InputChannel value.
 */
using PrisaDex.Zenneria.Enums;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Zenneria
{
    public interface ILs346Output
    {
        ILs346OutputSettings Settings { get; }

        Ls346OutputChannel Channel { get; }

        Ls346OutputMode OutputMode { get; set; }

        /// <summary>
        /// The reverse link is ILs346Input.AssociatedOutput, and each side can be set separately
        /// through these interfaces.
        /// </summary>
        ILs346Input Input { get; set; }

        bool PowerUpEnabled { get; set; }

        bool WarmupEnabled { get; set; }

        double HeaterResistance { get; set; }

        double MaxOutput { get; set; }

        Ls346OutputUnits OutputUnits { get; set; }

        double ManualOutput { get; set; }

        Ls346InputUnits ConfiguredInputUnits { get; set; }

        Temperature TemperatureSetpoint { get; set; }

        Temperature TemperatureRampSetpoint { get; set; }

        bool SetpointRampingEnabled { get; set; }

        double SetpointRampRate { get; set; }

        Ls346HeaterRange HeaterRange { get; set; }

        /// <summary>
        /// Gain also called setting "P".
        /// </summary>
        double Gain { get; set; }

        /// <summary>
        /// Integral and Derivative pair with Gain, which the settings interface calls Proportional.
        /// </summary>
        double Integral { get; set; }

        double Derivative { get; set; }

        bool ShortOpenProtectionEnabled { get; set; }

        double ShortResistanceLimit { get; set; }

        double OpenResistanceLimit { get; set; }

        bool IsRamping { get; set; }

        double PercentOutput { get; set; }

        double MonitorOutHighValue { get; set; }

        double MonitorOutLowValue { get; set; }

        Ls346HeaterStatus HeaterStatus { get; set; }
    }
}
