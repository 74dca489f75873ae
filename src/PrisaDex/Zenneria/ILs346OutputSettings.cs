/*
 * Configuration record for one output that names channels by enum value instead of by object
 * reference. Some members are named differently from those in ILs346Output: Proportional
 * corresponds to Gain, and Range to HeaterRange.
 */
using PrisaDex.Zenneria.Enums;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Zenneria
{
    public interface ILs346OutputSettings
    {
        Ls346OutputChannel Output { get; set; }

        Ls346OutputMode OutputMode { get; set; }

        Ls346InputChannel Input { get; set; }

        /// <summary>
        /// A second output channel, typed like Output.
        /// </summary>
        Ls346OutputChannel MirrorOutput { get; set; }

        bool PowerUpEnabled { get; set; }

        bool WarmupEnabled { get; set; }

        double HeaterResistance { get; set; }

        double MaxOutput { get; set; }

        Ls346OutputUnits OutputUnits { get; set; }

        /// <summary>
        /// Held as a plain double next to TemperatureSetpoint; nothing in this contract ties the
        /// two together.
        /// </summary>
        double Setpoint { get; set; }

        Temperature TemperatureSetpoint { get; set; }

        bool SetpointRampingEnabled { get; set; }

        double SetpointRampRate { get; set; }

        Ls346HeaterRange Range { get; set; }

        double ManualOutput { get; set; }

        double Proportional { get; set; }

        double Integral { get; set; }

        double Derivative { get; set; }

        bool ShortOpenProtectionEnabled { get; set; }

        double ShortResistanceLimit { get; set; }

        double OpenResistanceLimit { get; set; }

        double MonitorOutHighValue { get; set; }

        double MonitorOutLowValue { get; set; }
    }
}
