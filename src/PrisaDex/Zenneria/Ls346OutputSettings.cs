using System;
using System.Runtime.Serialization;
using FluentValidation.Results;
using PrisaDex.Zenneria.Enums;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Models;
using PrisaDex.MLInfrastructure.Services;
using MCSPlatformCommon.Drivers;

namespace PrisaDex.Zenneria
{
    /// <summary>
    /// Class that represents the settings of a LS 346 output.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Ls346OutputSettings : ModelBase, ISynchronousSettings, ILs346OutputSettings
    {
        #region Fields

        /// <summary>
        /// Only [DataMember] properties take part in data-contract serialization.
        /// SynchronousSettingsEnabled, IsDriverConnected, MonitorService and ValidateModelDelegate
        /// are runtime state, and they are neither serialized nor carried over by Copy.
        /// </summary>
        private Ls346OutputChannel output;
        private Ls346OutputMode outputMode;
        private Ls346InputChannel input;
        private Ls346OutputChannel mirrorOutput;
        private bool powerUpEnabled;
        private bool warmupEnabled;
        private double heaterResistance; 
        private double maxOutput; 
        private Ls346OutputUnits outputUnits;
        private double setpoint; 
        private Temperature temperatureSetpoint;
        private bool setpointRampingEnabled; 
        private double setpointRampRate; 
        private Ls346HeaterRange range;
        private double manualOutput; 
        private double proportional;
        private double integral; 
        private double derivative; 
        private bool shortOpenProtectionEnabled;
        private double shortResistanceLimit; 
        private double openResistanceLimit; 
        private double monitorOutHighValue;
        private double monitorOutLowValue; 

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Ls346OutputSettings"/> class.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public Ls346OutputSettings(Ls346OutputChannel channel)
        {
            // Output must be set before InitializeDefaultSettings, because its switch picks the
            // default input from it.
            Output = channel;
            InitializeDefaultSettings();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Initializes a value that determines whether current target temperature is using ISynchronousSettings approach where all the settings are changes from the prodgram are automatically synchronized to driver.
        /// </summary>
        public bool SynchronousSettingsEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is driver connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is driver connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsDriverConnected { get; set; }

        /// <summary>
        /// Gets or sets the monitor service.
        /// </summary>
        /// <value>
        /// The monitor service.
        /// </value>
        public Ls346MonitorService MonitorService { get; set; }

        /// <summary>
        /// Gets or sets the output.
        /// </summary>
        /// <value>
        /// The output channel.
        /// </value>
        [DataMember]
        public Ls346OutputChannel Output
        {
            get => output;
            set => SetProperty(ref output, value);
        }

        /// <summary>
        /// Gets or sets the output mode.
        /// </summary>
        /// <value>
        /// The output mode.
        /// </value>
        [DataMember]
        public Ls346OutputMode OutputMode
        {
            get => outputMode;
            set
            {
                SetProperty(ref outputMode, value);
            }
        }

        /// <summary>
        /// Gets or sets the input.
        /// </summary>
        /// <value>
        /// The input for the output channel.
        /// </value>
        [DataMember]
        public Ls346InputChannel Input
        {
            get => input;
            set
            {
                // Validation runs only when the channel actually changes. During construction
                // ValidateModelDelegate is still null, so the default input validates to an empty
                // result.
                if (SetProperty(ref input, value))
                {
                    ValidateModel();
                }
            }
        }

        /// <summary>
        /// Gets or sets the (mirror) output.
        /// </summary>
        /// <value>
        /// The mirror output for the output channel.
        /// </value>
        [DataMember]
        public Ls346OutputChannel MirrorOutput
        {
            get => mirrorOutput;
            set => SetProperty(ref mirrorOutput, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether heater should resume outputting
        /// when instrument is power-cycled.
        /// </summary>
        /// <value>
        /// True if output power should resume after power-cycling the instrument,
        /// otherwise, False.
        /// </value>
        [DataMember]
        public bool PowerUpEnabled
        {
            get => powerUpEnabled;
            set => SetProperty(ref powerUpEnabled, value);
        }

        /// <summary>
        ///     Gets or sets a value indicating whether warm up support for output is enabled.
        ///     True if the warm up support for output is enabled.
        ///     False if the warm up support for output is disabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if warm up support is enabled; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool WarmupEnabled
        {
            get => warmupEnabled;
            set => SetProperty(ref warmupEnabled, value);
        }

        /// <summary>
        /// Gets or sets the heater resistance in ohms.
        /// </summary>
        /// <value>
        /// The heater resistance. The heater resistance in Ohms.<c>0</c> to 10000.
        /// </value>
        [DataMember]
        public double HeaterResistance
        {
            get => heaterResistance;
            set => SetProperty(ref heaterResistance, value);
        }

        /// <summary>
        /// Gets or sets the maximum output of the heater.
        /// </summary>
        /// <value>
        /// The maximum heater output value.
        /// </value>
        [DataMember]
        public double MaxOutput
        {
            get => maxOutput;
            set => SetProperty(ref maxOutput, value);
        }
        
        /// <summary>
        ///     Gets or sets the output units.
        /// </summary>
        /// <value>
        ///     The units.
        /// </value>
        [DataMember]
        public Ls346OutputUnits OutputUnits
        {
            get => outputUnits;
            set => SetProperty(ref outputUnits, value);
        }

        /// <summary>
        /// Gets or sets the setpoint of the heater.
        /// </summary>
        /// <value>
        /// The heater setpoint value.
        /// </value>
        [DataMember]
        public double Setpoint
        {
            get => setpoint;
            set => SetProperty(ref setpoint, value);
        }
        
        /// <summary>
        ///     Gets or sets the target temperature
        /// </summary>
        /// <value>
        ///     The temperature setpoint.
        /// </value>
        [DataMember]
        public Temperature TemperatureSetpoint
        {
            get => temperatureSetpoint;
            set => SetProperty(ref temperatureSetpoint, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [setpoint ramping enabled].
        /// Enables or disables setpoint Ramping by using SetPointRampRate.
        /// </summary>
        /// <value>
        /// <c>true</c> if [setpoint ramping enabled]; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool SetpointRampingEnabled
        {
            get => setpointRampingEnabled;
            set => SetProperty(ref setpointRampingEnabled, value);
        }

        /// <summary>
        /// Gets or sets the setpoint ramp rate.
        /// </summary>
        /// <value>
        /// The ramp rate between setpoints. Given in units of K (or °C) per min.
        /// </value>
        [DataMember]
        public double SetpointRampRate
        {
            get => setpointRampRate;
            set => SetProperty(ref setpointRampRate, value);
        }

        /// <summary>
        /// Gets or sets the PWM range of heater output.
        /// Used only in "Open Loop", "Zone" and "Off" modes.
        /// </summary>
        /// <value>
        /// The heater range. Uses <see cref="Ls346HeaterRange"/>.
        /// </value>
        [DataMember]
        public Ls346HeaterRange Range
        {
            get => range;
            set => SetProperty(ref range, value);
        }

        /// <summary>
        /// Gets or sets the manual output value.
        /// </summary>
        /// <value>
        /// The manual output value.
        /// </value>
        [DataMember]
        public double ManualOutput
        {
            get => manualOutput;
            set => SetProperty(ref manualOutput, value);
        }

        /// <summary>
        /// Gets or sets the proportional value.
        /// </summary>
        /// <value>
        /// The proportional value.
        /// The gain (Proportional) parameter for the PID control in percent. <c>0.1</c> to <c>1000</c>
        /// </value>
        [DataMember]
        public double Proportional
        {
            get => proportional;
            set => SetProperty(ref proportional, value);
        }

        /// <summary>
        /// Gets or sets the integral value.
        /// </summary>
        /// <value>
        /// The integral value.
        /// </value>
        [DataMember]
        public double Integral
        {
            get => integral;
            set => SetProperty(ref integral, value);
        }

        /// <summary>
        /// Gets or sets the derivative value.
        /// </summary>
        /// <value>
        /// The derivative value.
        /// </value>
        [DataMember]
        public double Derivative
        {
            get => derivative;
            set => SetProperty(ref derivative, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [short open protection enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [short open protection enabled]; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool ShortOpenProtectionEnabled
        {
            get => shortOpenProtectionEnabled;
            set => SetProperty(ref shortOpenProtectionEnabled, value);
        }

        /// <summary>
        /// Gets or sets the short resistance limit value.
        /// </summary>
        /// <value>
        /// The short resistance limit value.
        /// </value>
        [DataMember]
        public double ShortResistanceLimit
        {
            get => shortResistanceLimit;
            set => SetProperty(ref shortResistanceLimit, value);
        }

        /// <summary>
        /// Gets or sets the open resistance limit value.
        /// </summary>
        /// <value>
        /// The open resistance limit value.
        /// </value>
        [DataMember]
        public double OpenResistanceLimit
        {
            get => openResistanceLimit;
            set => SetProperty(ref openResistanceLimit, value);
        }

        /// <summary>
        /// Gets or sets the monitor out high value.
        /// </summary>
        /// <value>
        /// The monitor out high value. The temperature associated with the <c>100</c>% output voltage setting. <c>-4.0E6</c> to <c>+4.0E6</c>
        /// </value>
        [DataMember]
        public double MonitorOutHighValue
        {
            get => monitorOutHighValue;
            set => SetProperty(ref monitorOutHighValue, value);
        }

        /// <summary>
        /// Gets or sets the monitor out low value.
        /// </summary>
        /// <value>
        /// The monitor out low value. The temperature associated with the <c>0</c>% output voltage setting. <c>-4.0E6</c> to <c>+4.0E6</c>
        /// </value>
        [DataMember]
        public double MonitorOutLowValue
        {
            get => monitorOutLowValue;
            set => SetProperty(ref monitorOutLowValue, value);
        }

        /// <summary>
        /// Gets or sets the validate model deletegate.
        /// </summary>
        /// <value>
        /// The validate model deletegate.
        /// </value>
        public Func<ValidationResult> ValidateModelDelegate { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies this instance, which gets a new unique id. This is useful to get a base for adding a new configuration but keeping most of the settings.
        /// </summary>
        /// <returns></returns>
        public Ls346OutputSettings Copy()
        {
            // The constructor applies the defaults for Output first, and the initializer then
            // overwrites them. Input triggers validation in the copy only if it differs from the
            // channel's default. The copy starts with no ValidateModelDelegate, so that validation
            // has no errors.
            return new Ls346OutputSettings(Output)
            {
                OutputMode = OutputMode,
                Input = Input,
                MirrorOutput = MirrorOutput,
                PowerUpEnabled = PowerUpEnabled,
                HeaterResistance = HeaterResistance,
                MaxOutput = MaxOutput,
                OutputUnits = OutputUnits,
                TemperatureSetpoint = TemperatureSetpoint,
                SetpointRampingEnabled = SetpointRampingEnabled,
                SetpointRampRate = SetpointRampRate,
                Range = Range,
                ManualOutput = ManualOutput,
                Proportional = Proportional,
                Integral = Integral,
                Derivative = Derivative,
                ShortOpenProtectionEnabled = ShortOpenProtectionEnabled,
                ShortResistanceLimit = ShortResistanceLimit,
                OpenResistanceLimit = OpenResistanceLimit,
                MonitorOutHighValue = MonitorOutHighValue,
                MonitorOutLowValue = MonitorOutLowValue,
                WarmupEnabled = WarmupEnabled
        };
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object other)
        {
            // Any other type, including null, is unequal.
            if (!(other is Ls346OutputSettings otherSettings))
            {
                return false;
            }

            if (ReferenceEquals(otherSettings, this))
            {
                return true;
            }

            // Output always takes part. The remaining fields are compared only outside the
            // connected synchronous case.
            var areEqual = Output == otherSettings.Output;
            // Either side having the flag is enough, so the result is the same whichever instance
            // Equals is called on.
            var synchronousSettingsEnabled = SynchronousSettingsEnabled || otherSettings.SynchronousSettingsEnabled;
            var isDriverConnected = IsDriverConnected || otherSettings.IsDriverConnected;

            // if SynchronousSettingsEnabled is true, we want to skip the comparisons if driver is connected. 
            // the reason for skipping this is because values are not synchronized instantaneously (e.x. ramp setpoint temperature) and we have to avoid raising settings updated events and processing.
            if (synchronousSettingsEnabled && isDriverConnected)
            {
                return areEqual;
            }

            // The local function must run before the return, since it narrows the captured
            // areEqual in place.
            CompareSynchronousSettings();
            return areEqual;

            // Every comparison is ANDed, so one differing field makes the result false. Doubles
            // use AreEqual; enums and flags use ==. A field added to this class needs a line here
            // to count toward equality.
            void CompareSynchronousSettings()
            {
                areEqual &= OutputMode == otherSettings.OutputMode;
                areEqual &= Input == otherSettings.Input;
                areEqual &= MirrorOutput == otherSettings.MirrorOutput;
                areEqual &= PowerUpEnabled == otherSettings.PowerUpEnabled;
                areEqual &= HeaterResistance.AreEqual(otherSettings.HeaterResistance);
                areEqual &= MaxOutput.AreEqual(otherSettings.MaxOutput);
                areEqual &= OutputUnits == otherSettings.OutputUnits;
                areEqual &= TemperatureSetpoint.Equals(otherSettings.TemperatureSetpoint);
                areEqual &= SetpointRampingEnabled == otherSettings.SetpointRampingEnabled;
                areEqual &= SetpointRampRate.AreEqual(otherSettings.SetpointRampRate);
                areEqual &= Range == otherSettings.Range;
                areEqual &= ManualOutput.AreEqual(otherSettings.ManualOutput);
                areEqual &= Proportional.AreEqual(otherSettings.Proportional);
                areEqual &= Integral.AreEqual(otherSettings.Integral);
                areEqual &= Derivative.AreEqual(otherSettings.Derivative);
                areEqual &= ShortOpenProtectionEnabled == otherSettings.ShortOpenProtectionEnabled;
                areEqual &= ShortResistanceLimit.AreEqual(otherSettings.ShortResistanceLimit);
                areEqual &= OpenResistanceLimit.AreEqual(otherSettings.OpenResistanceLimit);
                // The backing fields are read directly here. They hold the same values the
                // MonitorOut properties return.
                areEqual &= monitorOutHighValue.AreEqual(otherSettings.monitorOutHighValue);
                areEqual &= monitorOutLowValue.AreEqual(otherSettings.monitorOutLowValue);
                areEqual &= WarmupEnabled == otherSettings.WarmupEnabled;
            }
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // Only Output is hashed because Equals can reduce to comparing Output alone. Hashing
            // any other field would let equal instances hash differently.
            return Output.GetHashCode();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <returns></returns>
        protected override ValidationResult Validate()
        {
            // Without a delegate, a new FluentValidation ValidationResult carries no errors and so
            // counts as valid.
            return ValidateModelDelegate != null ? ValidateModelDelegate.Invoke() : new ValidationResult();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the default settings.
        /// </summary>
        private void InitializeDefaultSettings()
        {
            // Each default goes through its property setter, so SetProperty runs for every one.
            // Only Input, assigned last in the switch, triggers validation.
            OutputMode = Ls346OutputMode.ClosedLoopPid;
            PowerUpEnabled = false;
            Range = Ls346HeaterRange.Off;
            // The heater resistance is in ohms; 25 lies inside the 0 to 10000 range stated on
            // HeaterResistance.
            HeaterResistance = 25;
            MaxOutput = 0;
            OutputUnits = Ls346OutputUnits.Power;
            ManualOutput = 0;

            // PID defaults are gain 20 percent and integral 10. A derivative of 0 makes the rate
            // term contribute nothing.
            Proportional = 20;
            Integral = 10;
            Derivative = 0;
            ShortOpenProtectionEnabled = true;
            // The short limit of 15 sits below the open limit of 500, so the two resistance limits
            // stay ordered.
            ShortResistanceLimit = 15;
            OpenResistanceLimit = 500;

            // The setpoint defaults to 300 K with ramping off. The rate is preset to 10 K per
            // minute for when ramping is enabled.
            TemperatureSetpoint = Temperature.Kelvin(300);
            SetpointRampingEnabled = false;
            SetpointRampRate = 10;

            // Both monitor bounds start at 0, so the high and low temperatures coincide until they
            // are configured.
            MonitorOutHighValue = 0;
            MonitorOutLowValue = 0;
            WarmupEnabled = false;

            // Input is assigned after every other default, so validation triggered by it sees the
            // rest already in place. Heater1 to Heater4 pair with A, B, C1 and D1 in that order.
            switch (Output)
            {
                case Ls346OutputChannel.Heater1:
                    Input = Ls346InputChannel.A;
                    break;
                case Ls346OutputChannel.Heater2:
                    Input = Ls346InputChannel.B;
                    break;
                case Ls346OutputChannel.Heater3:
                    Input = Ls346InputChannel.C1;
                    break;
                case Ls346OutputChannel.Heater4:
                    Input = Ls346InputChannel.D1;
                    break;
                // Channels without a pairing get None rather than keeping any earlier input.
                default:
                    Input = Ls346InputChannel.None;
                    break;
            }
        }

        #endregion
    }
}
