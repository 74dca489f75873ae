/*
 * Holds the heater output settings shared by Ls372 output types as a data-contract object, pairing
 * each value with an Apply flag that marks whether the value is used. Copy extends base.Copy by
 * assigning every value and flag. Equals compares them field by field, and GetHashCode returns a
 * per-instance id. The Output identifier is get-only and virtual, so only an override can supply
 * it; Equals compares it, but Copy does not assign it.
 */
using System.Runtime.Serialization;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Services;
using MCSPlatformCommon.Settings;

namespace PrisaDex
{
    /// <summary>
    /// Abstract, so only derived output settings are created. DataContractSerializer does not run
    /// this constructor on load, so after loading SetpointRampRateInKelvinPerMin holds only what
    /// was stored.
    /// </summary>
    [DataContract(Namespace = "")]
    public abstract class Ls372OutputSettingsBase : DeviceSettings
    {
        public Ls372OutputSettingsBase()
        {
            // The ramp rate starts at 0 K so that Equals, which calls Equals on it, works on a
            // freshly built object.
            SetpointRampRateInKelvinPerMin = Temperature.Kelvin(0);
        }

        #region Apply Heater Output Display

        /// <summary>
        /// Get-only here, so Copy does not assign it; the value comes from an override, and Equals
        /// compares it first.
        /// </summary>
        [DataMember]
        public virtual string Output { get; }

        [DataMember]
        public Ls372HeaterOutputDisplay HeaterOutputDisplay { get; set; }

        [DataMember]
        public bool ApplyHeaterOutputDisplay { get; set; }

        #endregion

        #region Apply Control Mode

        [DataMember]
        public Ls372OutputControlMode ControlMode { get; set; }

        [DataMember]
        public bool ApplyControlMode { get; set; }

        #endregion

        #region Apply Manual Output

        /// <summary>
        /// ManualOutput and ManualOutputPower are both governed by this one flag and are copied and
        /// compared together with it.
        /// </summary>
        [DataMember]
        public bool ApplyManualOutput { get; set; }

        [DataMember]
        public double ManualOutput { get; set; }

        [DataMember]
        public double ManualOutputPower { get; set; }

        #endregion

        #region Apply Power Up Enable

        [DataMember]
        public bool PowerUpEnable { get; set; }

        [DataMember]
        public bool ApplyPowerUpEnable { get; set; }

        #endregion

        #region Apply Setpoint Ramping

        [DataMember]
        public bool EnableSetpointRamping { get; set; }

        [DataMember]
        public bool ApplyEnableSetpointRamping { get; set; }

        /// <summary>
        /// Held as a Temperature, and the constructor sets it to 0 K.
        /// </summary>
        [DataMember]
        public Temperature SetpointRampRateInKelvinPerMin { get; set; }

        [DataMember]
        public bool ApplySetpointRampRateInKelvinPerMin { get; set; }

        [DataMember]
        public int SetpointChangeDelayInSeconds { get; set; }

        [DataMember]
        public bool ApplySetpointChangeDelayInSeconds { get; set; }

        #endregion

        [DataMember]
        public bool ShowOnMonitorPane { get; set; }

        /// <summary>
        /// Relies on base.Copy for the new instance, then assigns each value and flag; Output is
        /// skipped because it has no setter.
        /// </summary>
        public override DeviceSettings Copy()
        {
            Ls372OutputSettingsBase copy = (Ls372OutputSettingsBase)base.Copy();
            
            #region Apply Heater Output Display

            copy.HeaterOutputDisplay = HeaterOutputDisplay;
            copy.ApplyHeaterOutputDisplay = ApplyHeaterOutputDisplay;

            #endregion

            #region Apply Control Mode

            copy.ControlMode = ControlMode;
            copy.ApplyControlMode = ApplyControlMode;

            #endregion

            #region Apply Manual Output

            copy.ManualOutput = ManualOutput;
            copy.ManualOutputPower = ManualOutputPower;
            copy.ApplyManualOutput = ApplyManualOutput;

            #endregion

            #region Apply Power Up Enable

            copy.PowerUpEnable = PowerUpEnable;
            copy.ApplyPowerUpEnable = ApplyPowerUpEnable;

            #endregion

            #region Apply Enable Setpoint Ramping

            copy.EnableSetpointRamping = EnableSetpointRamping;
            copy.ApplyEnableSetpointRamping = ApplyEnableSetpointRamping;

            copy.SetpointRampRateInKelvinPerMin = SetpointRampRateInKelvinPerMin;
            copy.ApplySetpointRampRateInKelvinPerMin = ApplySetpointRampRateInKelvinPerMin;

            copy.SetpointChangeDelayInSeconds = SetpointChangeDelayInSeconds;
            copy.ApplySetpointChangeDelayInSeconds = ApplySetpointChangeDelayInSeconds;

            #endregion

            copy.ShowOnMonitorPane = ShowOnMonitorPane;

            return copy;
        }

        /// <summary>
        /// Identical references return true early. The &amp;&amp; chain stops at the first
        /// mismatch; the two doubles are compared through MathHelper.AreEqual rather than ==, and
        /// the ramp rate through Temperature.Equals.
        /// </summary>
        public override bool Equals(object other)
        {
            var settings = other as Ls372OutputSettingsBase;
            if (settings == null) return false;
            if (ReferenceEquals(this, settings)) return true;

            return Output == settings.Output &&
                   HeaterOutputDisplay == settings.HeaterOutputDisplay &&
                   ApplyHeaterOutputDisplay == settings.ApplyHeaterOutputDisplay &&
                   ControlMode == settings.ControlMode &&
                   ApplyControlMode == settings.ApplyControlMode &&
                   MathHelper.AreEqual( ManualOutput, settings.ManualOutput) &&
                   MathHelper.AreEqual(ManualOutputPower, settings.ManualOutputPower) &&
                   ApplyManualOutput == settings.ApplyManualOutput &&
                   PowerUpEnable == settings.PowerUpEnable &&
                   ApplyPowerUpEnable == settings.ApplyPowerUpEnable &&
                   EnableSetpointRamping == settings.EnableSetpointRamping &&
                   ApplyEnableSetpointRamping == settings.ApplyEnableSetpointRamping &&
                   SetpointRampRateInKelvinPerMin.Equals(settings.SetpointRampRateInKelvinPerMin) &&
                   ApplySetpointRampRateInKelvinPerMin == settings.ApplySetpointRampRateInKelvinPerMin &&
                   SetpointChangeDelayInSeconds == settings.SetpointChangeDelayInSeconds &&
                   ApplySetpointChangeDelayInSeconds == settings.ApplySetpointChangeDelayInSeconds &&
                   ShowOnMonitorPane == settings.ShowOnMonitorPane;
        }

        /// <summary>
        /// Per-instance id from UniqueIdService, taken when the object is constructed, so the hash
        /// stays fixed while property values change.
        /// </summary>
        private readonly int uniqueId = UniqueIdService.GetNextId(nameof(Ls372OutputSettingsBase));
        public override int GetHashCode()
        {
            return uniqueId;
        }
    }
}
