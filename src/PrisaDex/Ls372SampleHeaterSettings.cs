/*
 * Serializable settings for the sample heater, reporting output "0". They extend
 * Ls372OutputSettingsBase with heater range, resistance, filtering, polarity, control input and
 * PID values, each paired with an Apply flag. CreateDefaultSettings supplies a starting
 * configuration, and Copy and Equals extend the base versions with these extra fields. Validate
 * creates its validator on first use and reuses it.
 */
using System;
using System.Runtime.Serialization;
using FluentValidation.Results;
using PrisaDex.MLInfrastructure;
using PrisaDex.Validators;
using MCSPlatformCommon.Settings;

namespace PrisaDex
{
    /// <summary>
    /// Settings for the sample heater
    /// </summary>
    [DataContract(Namespace = "")]
    public class Ls372SampleHeaterSettings : Ls372OutputSettingsBase
    {
        #region private fields

        /// <summary>
        /// Not a DataMember, so it is not serialized. DataContract deserialization does not run
        /// constructors or field initializers, which is why Validate creates the validator lazily
        /// rather than relying on a field initializer.
        /// </summary>
        private PrisaDex.Validators.Ls372SampleHeaterSettingsValidator validator;
        /// <summary>
        /// Backing fields for the four PID properties, which go through SetProperty and so raise
        /// change notifications. The other properties in this class are plain auto-properties that
        /// do not notify.
        /// </summary>
        private bool applyControlLoopPid;
        private double controlLoopProportionalValue;
        private int controlLoopIntegralInSeconds;
        private int controlLoopDerivativeInSeconds;
        #endregion

        #region public properties

        /// <summary>
        /// Fixed identifier for this output, exposed by the base view model's read-only Output
        /// property.
        /// </summary>
        public override string Output => "0";

        [DataMember]
        public double HeaterResistance { get; set; }

        [DataMember]
        public bool ApplyHeaterResistance { get; set; }

        [DataMember]
        public Ls372SampleHeaterRange HeaterRange { get; set; }

        [DataMember]
        public bool ApplyHeaterRange { get; set; }

        [DataMember]
        public bool ControlOnFiltered { get; set; }

        [DataMember]
        public bool ApplyControlFilter { get; set; }

        [DataMember]
        public Ls372Polarity OutputPolarity { get; set; }

        [DataMember]
        public bool ApplyOutputPolarity { get; set; }

        [DataMember]
        public Ls372Channel InputToControlFrom { get; set; }

        [DataMember]
        public bool ApplyInputToControlFrom { get; set; }

        [DataMember]
        public double ControlLoopProportionalValue
        {
            get { return controlLoopProportionalValue; }
            set { SetProperty(ref controlLoopProportionalValue, value); }
        }

        [DataMember]
        public bool ApplyControlLoopPid
        {
            get { return applyControlLoopPid; }
            set { SetProperty(ref applyControlLoopPid, value); }
        }

        [DataMember]
        public int ControlLoopIntegralInSeconds
        {
            get { return controlLoopIntegralInSeconds; }
            set { SetProperty(ref controlLoopIntegralInSeconds, value); }
        }

        [DataMember]
        public int ControlLoopDerivativeInSeconds
        {
            get { return controlLoopDerivativeInSeconds; }
            set { SetProperty(ref controlLoopDerivativeInSeconds, value); }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Every Apply flag starts false, so nothing is sent until the user opts in. Starting
        /// values include P = 10, I = 20 s, D = 0 s, a 25 s setpoint change delay, a 100 heater
        /// resistance, heater range Off and a ramp rate of Kelvin(0).
        /// </summary>
        public static Ls372SampleHeaterSettings CreateDefaultSettings()
        {
            return new Ls372SampleHeaterSettings
            {
                HeaterOutputDisplay = Ls372HeaterOutputDisplay.Current,
                ApplyHeaterOutputDisplay = false,
                ControlMode = Ls372OutputControlMode.Off,
                ApplyControlMode = false,
                PowerUpEnable = false,
                ApplyPowerUpEnable = false,
                OutputPolarity = Ls372Polarity.Unipolar,
                ApplyOutputPolarity = false,
                InputToControlFrom = Ls372Channel.None,
                ApplyInputToControlFrom = false,
                ControlLoopProportionalValue = 10,
                ApplyControlLoopPid = false,
                ControlLoopIntegralInSeconds = 20,
                ControlLoopDerivativeInSeconds = 0,
                EnableSetpointRamping = false,
                ApplyEnableSetpointRamping = false,
                SetpointRampRateInKelvinPerMin = Temperature.Kelvin(0),
                ApplySetpointRampRateInKelvinPerMin = false,
                SetpointChangeDelayInSeconds = 25,
                ApplySetpointChangeDelayInSeconds = false,
                ShowOnMonitorPane = false,
                HeaterResistance = 100,
                ApplyHeaterResistance = false,
                HeaterRange = Ls372SampleHeaterRange.Off,
                ApplyHeaterRange = false,
                ControlOnFiltered = false,
                ApplyControlFilter = false,
                ManualOutput = 0,
                ApplyManualOutput = false,
            };
        }

        /// <summary>
        /// The cast needs base.Copy to return an Ls372SampleHeaterSettings, and the base copies its
        /// own fields. Only the fields declared here are added, so any new property must be added
        /// both here and in Equals.
        /// </summary>
        public override DeviceSettings Copy()
        {
            var copyObject = ((Ls372SampleHeaterSettings)base.Copy());
            copyObject.HeaterRange = HeaterRange;
            copyObject.ApplyHeaterRange = ApplyHeaterRange;
            copyObject.HeaterResistance = HeaterResistance;
            copyObject.ApplyHeaterResistance = ApplyHeaterResistance;
            copyObject.ControlOnFiltered = ControlOnFiltered;
            copyObject.ApplyControlFilter = ApplyControlFilter;
            copyObject.OutputPolarity = OutputPolarity;
            copyObject.ApplyOutputPolarity = ApplyOutputPolarity;
            copyObject.InputToControlFrom = InputToControlFrom;
            copyObject.ApplyInputToControlFrom = ApplyInputToControlFrom;
            copyObject.ControlLoopProportionalValue = ControlLoopProportionalValue;
            copyObject.ApplyControlLoopPid = ApplyControlLoopPid;
            copyObject.ControlLoopIntegralInSeconds = ControlLoopIntegralInSeconds;
            copyObject.ControlLoopDerivativeInSeconds = ControlLoopDerivativeInSeconds;
            return copyObject;
        }

        /// <summary>
        /// Returns false for null or any other type. Doubles are compared with MathHelper.AreEqual
        /// and all other fields with ==.
        /// </summary>
        public override bool Equals(object other)
        {
            var otherSampleHeaterSettings = other as Ls372SampleHeaterSettings;
            if (otherSampleHeaterSettings == null)
            {
                return false;
            }
            return base.Equals(otherSampleHeaterSettings) &&
                   HeaterRange == otherSampleHeaterSettings.HeaterRange &&
                   MathHelper.AreEqual(HeaterResistance, otherSampleHeaterSettings.HeaterResistance) &&
                   ApplyHeaterRange == otherSampleHeaterSettings.ApplyHeaterRange &&
                   ApplyHeaterResistance == otherSampleHeaterSettings.ApplyHeaterResistance &&
                   ControlOnFiltered == otherSampleHeaterSettings.ControlOnFiltered &&
                   ApplyControlFilter == otherSampleHeaterSettings.ApplyControlFilter &&
                   OutputPolarity == otherSampleHeaterSettings.OutputPolarity &&
                   ApplyOutputPolarity == otherSampleHeaterSettings.ApplyOutputPolarity &&
                   InputToControlFrom == otherSampleHeaterSettings.InputToControlFrom &&
                   ApplyInputToControlFrom == otherSampleHeaterSettings.ApplyInputToControlFrom &&
                   MathHelper.AreEqual(ControlLoopProportionalValue, otherSampleHeaterSettings.ControlLoopProportionalValue) &&
                   ApplyControlLoopPid == otherSampleHeaterSettings.ApplyControlLoopPid &&
                   ControlLoopIntegralInSeconds == otherSampleHeaterSettings.ControlLoopIntegralInSeconds &&
                   ControlLoopDerivativeInSeconds == otherSampleHeaterSettings.ControlLoopDerivativeInSeconds;
        }


        /// <summary>
        /// Uses only the base hash. Objects equal here are also equal under base.Equals, so they
        /// still share a hash code as long as the base keeps its own Equals and GetHashCode
        /// consistent.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        /// <summary>
        /// Returns a blank instance of this subtype, not a base settings object.
        /// </summary>
        protected override DeviceSettings CreateNewSettings()
        {
            return new Ls372SampleHeaterSettings();
        }

        protected override ValidationResult Validate()
        {
            // The validator is built on first call and then reused for later validations.
            if (validator == null)
            {
                validator = new Ls372SampleHeaterSettingsValidator();
            }
            return validator.Validate(this);
        }
    }
}
