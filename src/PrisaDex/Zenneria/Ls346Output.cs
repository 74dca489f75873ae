using System;
using PrisaDex.Zenneria.Enums;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Zenneria
{
    /// <summary>
    /// Class that represents a LS 346 output. It corresponds to a heater.
    /// </summary>
    public class Ls346Output : ILs346Output
    {
        /// <summary>
        /// Most properties pass straight through to Settings. Only the input link, the configured
        /// units, the two setpoint temperatures and the three status values at the end are held on
        /// this object, so those last ones never reach Settings.
        /// </summary>
        private Temperature temperatureSetpoint;
        private Temperature temperatureRampSetpoint;
        private ILs346Input input;
        private Ls346InputUnits configuredInputUnits;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Ls346Output"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public Ls346Output(ILs346OutputSettings settings)
        {
            // Channel is read once here. A later change to Settings.Output does not move this
            // object to another channel.
            Settings = settings;
            Channel = settings.Output;
            ConfiguredInputUnits = Ls346InputUnits.Kelvin;
        }

        #endregion


        #region Properties

        /// <summary>
        ///     Gets the settings of the temperature controller.
        ///     It belongs to a single channel.
        /// </summary>
        /// <value>
        ///     The settings.
        /// </value>
        public ILs346OutputSettings Settings { get; }

        /// <summary>
        ///     Gets the output channel associated with this output.
        /// </summary>
        /// <value>
        ///     The channel.
        /// </value>
        public Ls346OutputChannel Channel { get; }

        /// <summary>
        ///     Gets or sets the type of heater control used to maintain setpoint for this output.
        /// </summary>
        /// <value>
        ///     The output mode.
        /// </value>
        public Ls346OutputMode OutputMode
        {
            // Pass-through properties keep no state of their own, so reading one always reflects
            // Settings, including changes made directly on the settings object.
            get => Settings.OutputMode;
            set
            {
                // An unchanged value is not written back, so Settings sees no assignment when a
                // caller repeats the current value.
                if (Settings.OutputMode == value)
                {
                    return;
                }

                Settings.OutputMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the input associated with this output.
        /// </summary>
        /// <value>
        /// The input.
        /// </value>
        public ILs346Input Input
        {
            get => input;
            set
            {
                // Returning on the same instance also ends the round trip if assigning
                // AssociatedOutput below sets this Input again.
                if (input == value)
                {
                    return;
                }

                // The field is set before ConfiguredInputUnits is assigned below, because that
                // setter drops values while Input is null.
                input = value;

                // Detaching maps to channel None in Settings. ConfiguredInputUnits keeps its last
                // value, and the previous input's AssociatedOutput is left as it was.
                if (value is null)
                {
                    Settings.Input = Ls346InputChannel.None;
                    return;
                }

                Settings.Input = value.Channel;
                // Units are taken from the new input. Input already reports the same units, so the
                // setter does not write them back to it.
                ConfiguredInputUnits = value.ConfiguredInputUnits;

                // ReferenceEquals checks identity regardless of any equality overload on the input
                // type, and the link is only assigned when it points elsewhere.
                if (!ReferenceEquals(input.AssociatedOutput, this))
                {
                    input.AssociatedOutput = this;
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether heater should resume outputting
        ///     when instrument is power-cycled.
        ///     True if output power should resume after power-cycling the instrument,
        ///     otherwise, false.
        /// </summary>
        /// <value>
        /// <c>true</c> if power up is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool PowerUpEnabled
        {
            get => Settings.PowerUpEnabled;
            set
            {
                if (Settings.PowerUpEnabled == value)
                {
                    return;
                }

                Settings.PowerUpEnabled = value;
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether warm up support for output is enabled.
        ///     True if the warm up support for output is enabled.
        ///     False if the warm up support for output is disabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if warm up support is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool WarmupEnabled
        {
            get => Settings.WarmupEnabled;
            set
            {
                if (Settings.WarmupEnabled == value)
                {
                    return;
                }

                Settings.WarmupEnabled = value;
            }
        }

        /// <summary>
        ///     Gets or sets the heater resistance.
        ///     The heater resistance in Ohms. 0 to 10000.
        /// </summary>
        /// <value>
        ///     The heater resistance.
        /// </value>
        public double HeaterResistance
        {
            get => Settings.HeaterResistance;
            set
            {
                // Doubles are compared with AreEqual instead of ==, as in the other numeric
                // setters below.
                if (value.AreEqual(Settings.HeaterResistance))
                {
                    return;
                }

                Settings.HeaterResistance = value;
            }
        }

        /// <summary>
        ///     Gets or sets the maximum output.
        ///     The maximum current in ampere or the maximum user-defined heater output in percent. 0.0 to 200.0
        /// </summary>
        /// <value>
        ///     The maximum output.
        /// </value>
        public double MaxOutput
        {
            get => Settings.MaxOutput;
            set
            {
                if (value.AreEqual(Settings.MaxOutput))
                {
                    return;
                }

                Settings.MaxOutput = value;
            }
        }

        /// <summary>
        ///     Gets or sets the output units.
        /// </summary>
        /// <value>
        ///     The units.
        /// </value>
        public Ls346OutputUnits OutputUnits
        {
            get => Settings.OutputUnits;
            set
            {
                if (Settings.OutputUnits == value)
                {
                    return;
                }

                Settings.OutputUnits = value;
            }
        }

        /// <summary>
        ///     Gets or sets the manual output.
        ///     Heater output current in ampere or heater output in percent.
        /// </summary>
        /// <value>
        ///     The manual output.
        /// </value>
        public double ManualOutput
        {
            get => Settings.ManualOutput;
            set
            {
                if (value.AreEqual(Settings.ManualOutput))
                {
                    return;
                }

                Settings.ManualOutput = value;
            }
        }

        /// <summary>
        /// Gets or sets the configured input units for the associated input.
        /// This input unit property is required for sending control commands, to avoid changing the input parameters when the input is associated with an output.
        /// </summary>
        /// <value>
        /// The configured input units.
        /// </value>
        public Ls346InputUnits ConfiguredInputUnits
        {
            get => configuredInputUnits;
            set
            {
                if (configuredInputUnits == value)
                {
                    return;
                }

                // With no input attached the value is dropped, not stored, so the getter keeps
                // returning the previous units.
                if (Input == null)
                {
                    return;
                }

                // The value is stored first, then mirrored to the input so both report the same
                // units. The inequality check avoids writing an unchanged value to the input.
                configuredInputUnits = value;

                if (Input.ConfiguredInputUnits != value)
                {
                    Input.ConfiguredInputUnits = value;
                }
            }
        }

        /// <summary>
        ///     Gets or sets the target setpoint temperature.
        ///     The temperature setpoint for the PID control in Kelvin. (User specific scaling)
        /// </summary>
        /// <value>
        ///     The temperature setpoint.
        /// </value>
        public Temperature TemperatureSetpoint
        {
            get => temperatureSetpoint;
            set
            {
                // The field is assigned before any check, so the getter returns the last value
                // given even when it was not forwarded to Settings or the data channel.
                temperatureSetpoint = value;
                // A temperature without a value, or a missing input, stops here. Neither Settings
                // nor the data channel changes in that case.
                if (!temperatureSetpoint.Value.HasValue)
                {
                    return;
                }

                if (Input == null)
                {
                    return;
                }

                // Settings.TemperatureSetpoint can be null, so it is checked before Equals. An
                // equal setpoint skips both writes.
                if (Settings.TemperatureSetpoint != null && Settings.TemperatureSetpoint.Equals(value))
                {
                    return;
                }

                Settings.TemperatureSetpoint = temperatureSetpoint;
                // The data channel only receives the value when the input sits on a real channel.
                // Settings is updated either way.
                if (Input.Channel != Ls346InputChannel.None)
                {
                    Input?.SetpointDataChannel.UpdateCurrentValue(value);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the Ramp setpoint for current output.
        /// </summary>
        /// <value>
        ///     The temperature ramp setpoint.
        /// </value>
        public Temperature TemperatureRampSetpoint
        {
            get => temperatureRampSetpoint;
            set
            {
                // Unlike TemperatureSetpoint, the ramp setpoint is never written to Settings. It
                // lives only in this field and the input's ramp data channel.
                temperatureRampSetpoint = value;
                if (!temperatureRampSetpoint.Value.HasValue)
                {
                    return;
                }

                if (Input == null)
                {
                    return;
                }
                
                // As with the setpoint, the ramp value reaches the data channel only when the
                // input has a real channel.
                if (Input.Channel != Ls346InputChannel.None)
                {
                    Input?.RampSetpointDataChannel.UpdateCurrentValue(value);
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [setpoint ramping enabled].
        ///     Enables or disables setpoint Ramping by using SetPointRampRate.
        /// </summary>
        /// <value>
        /// <c>true</c> if [setpoint ramping enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool SetpointRampingEnabled
        {
            get => Settings.SetpointRampingEnabled;
            set
            {
                if (Settings.SetpointRampingEnabled == value)
                {
                    return;
                }

                Settings.SetpointRampingEnabled = value;
            }
        }

        /// <summary>
        ///     Gets or sets the setpoint ramp rate.
        ///     The temperature setpoint ramp rate in Kelvin (or Celsius) per minute.
        /// </summary>
        /// <value>
        ///     The temperature ramp rate in Kelvin per minute.
        /// </value>
        public double SetpointRampRate
        {
            get => Settings.SetpointRampRate;
            set
            {
                if (value.AreEqual(Settings.SetpointRampRate))
                {
                    return;
                }

                Settings.SetpointRampRate = value;
            }
        }

        /// <summary>
        ///     Gets or sets the heater range.
        /// </summary>
        /// <value>
        ///     The heater range.
        /// </value>
        public Ls346HeaterRange HeaterRange
        {
            get => Settings.Range;
            set
            {
                if (Settings.Range == value)
                {
                    return;
                }

                // Settings changes even with no input attached. The data channel, when present,
                // takes the range as its integer enum value.
                Settings.Range = value;
                Input?.HeaterRangeDataChannel.UpdateCurrentValue((int) value);
            }
        }

        /// <summary>
        ///     Gets or sets the proportional.
        ///     The gain (Proportional) parameter for the PID control in percent.
        /// </summary>
        /// <value>
        ///     The proportional.
        /// </value>
        public double Gain
        {
            // Gain is the PID proportional term and is stored as Settings.Proportional.
            get => Settings.Proportional;
            set
            {
                if (value.AreEqual(Settings.Proportional))
                {
                    return;
                }

                Settings.Proportional = value;
            }
        }

        /// <summary>
        ///     Gets or sets the integral.
        ///     The reset (Integral) parameter for the PID control in percent.
        /// </summary>
        /// <value>
        ///     The integral.
        /// </value>
        public double Integral
        {
            get => Settings.Integral;
            set
            {
                if (value.AreEqual(Settings.Integral))
                {
                    return;
                }

                Settings.Integral = value;
            }
        }

        /// <summary>
        ///     Gets or sets the derivative.
        ///     The rate (Derivative) parameter for the PID control in percent.
        /// </summary>
        /// <value>
        ///     The derivative.
        /// </value>
        public double Derivative
        {
            get => Settings.Derivative;
            set
            {
                if (value.AreEqual(Settings.Derivative))
                {
                    return;
                }

                Settings.Derivative = value;
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [short open protection enabled].
        ///     Enables or disables short open detection for the output
        /// </summary>
        /// <value>
        /// <c>true</c> if [short open protection enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool ShortOpenProtectionEnabled
        {
            get => Settings.ShortOpenProtectionEnabled;
            set
            {
                if (Settings.ShortOpenProtectionEnabled == value)
                {
                    return;
                }

                Settings.ShortOpenProtectionEnabled = value;
            }
        }
        
        /// <summary>
        ///     Gets or sets the short resistance limit.
        ///     The shorted heater resistance limit for the output
        ///     Resistance reading that is considered a shorted heater.
        /// </summary>
        /// <value>
        ///     The short resistance limit.
        /// </value>
        public double ShortResistanceLimit
        {
            get => Settings.ShortResistanceLimit;
            set
            {
                if (value.AreEqual(Settings.ShortResistanceLimit))
                {
                    return;
                }

                Settings.ShortResistanceLimit = value;
            }
        }

        /// <summary>
        ///     Gets or sets the open resistance limit.
        ///     The open heater resistance for the output
        ///     Resistance reading that is considered an open heater.
        /// </summary>
        /// <value>
        ///     The open resistance limit.
        /// </value>
        public double OpenResistanceLimit
        {
            get => Settings.OpenResistanceLimit;
            set
            {
                if (value.AreEqual(Settings.OpenResistanceLimit))
                {
                    return;
                }

                Settings.OpenResistanceLimit = value;
            }
        }

        /// <summary>
        /// Gets or sets the monitor out high value.
        /// The temperature associated with the 100% output voltage setting (user specific scaling). -4.0E6 to +4.0E6
        /// </summary>
        /// <value>
        /// The monitor out high value.
        /// </value>
        public double MonitorOutHighValue
        {
            get => Settings.MonitorOutHighValue;
            set
            {
                if (value.AreEqual(Settings.MonitorOutHighValue))
                {
                    return;
                }

                Settings.MonitorOutHighValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the monitor out low value.
        /// The temperature associated with the 0% output voltage setting (user specific scaling). -4.0E6 to +4.0E6
        /// </summary>
        /// <value>
        /// The monitor out low value.
        /// </value>
        public double MonitorOutLowValue
        {
            get => Settings.MonitorOutLowValue;
            set
            {
                if (value.AreEqual(Settings.MonitorOutLowValue))
                {
                    return;
                }

                Settings.MonitorOutLowValue = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is ramping.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is ramping; otherwise, <c>false</c>.
        /// </value>
        public bool IsRamping { get; set; }

        /// <summary>
        /// Gets or sets the percent output.
        /// </summary>
        /// <value>
        /// The percent output.
        /// </value>
        public double PercentOutput { get; set; }

        /// <summary>
        /// Gets or sets the heater status.
        /// </summary>
        /// <value>
        /// The heater status.
        /// </value>
        public Ls346HeaterStatus HeaterStatus { get; set; }

        #endregion
    }
}
