/*
 * A view model that wraps an Ls372OutputSettingsBase model and exposes each output setting and its
 * paired Apply flag as bindable properties. Each setter returns early when the value is unchanged.
 * Otherwise it writes through to the model, calls ValidateModel and raises PropertyChanged.
 * Setters of Apply flags also call the abstract ApplySettingPropertyChanged so derived view models
 * can react. Changing Option rebuilds the selectable input and display lists, and
 * ToggleSettingsApplyIsChecked folds four of the Apply flags into one tri-state value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.ViewModels;
using MCSPlatformCommon.Settings;

namespace PrisaDex
{
    /// <summary>
    /// Derived types must implement ApplySettingPropertyChanged. The model is kept in the base
    /// Model property and cast back on every access through Ls372OutputSettings.
    /// </summary>
    public abstract class Ls372OutputSettingsBaseViewModel : ModelBaseViewModel<DeviceSettings>
    {
        #region private fields
        /// <summary>
        /// Backing field for Option, which decides which channels appear in AvailableLs372Inputs.
        /// </summary>
        private Ls372Option option;
        #endregion
        #region ctor.

        /// <summary>
        /// Model is assigned before Option. If the passed option equals the field's current value,
        /// SetProperty reports no change and the setter skips BuildEnumLists, so the explicit call
        /// below makes sure the lists exist. When the option does differ, the lists are simply
        /// built twice.
        /// </summary>
        protected Ls372OutputSettingsBaseViewModel(Ls372OutputSettingsBase model, Ls372Option option)
        {
            Model = model;
            Option = option;
            BuildEnumLists();
        }

        public Ls372Option Option
        {
            get { return option; }
            set
            {
                // The lists are rebuilt only when SetProperty reports that the option actually
                // changed.
                if (SetProperty(ref option, value))
                {
                    BuildEnumLists();
                }
            }
        }
        #endregion
        /// <summary>
        /// Label/value pairs built from the Ls372HeaterOutputDisplay enum, for binding to a
        /// selector.
        /// </summary>
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableLs372OutputDisplays { get; private set; }
        /// <summary>
        /// This class never populates this list; its protected setter leaves that to derived types.
        /// </summary>
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableLs372OutputControlModes { get; protected set; }
        /// <summary>
        /// Channel list for the current Option, always headed by a "None" entry.
        /// </summary>
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableLs372Inputs { get; private set; }
        /// <summary>
        /// Called after PropertyChanged for every Apply flag setter that changes a value, including
        /// the ramping and delay flags.
        /// </summary>
        protected abstract void ApplySettingPropertyChanged();
        /// <summary>
        /// True when all four of ApplyHeaterOutputDisplay, ApplyControlMode, ApplyManualOutput and
        /// ApplyPowerUpEnable are set, and false when none is. For example, only ApplyControlMode
        /// set gives null, the mixed state. The ramping and delay Apply flags are not part of this
        /// value.
        /// </summary>
        public virtual bool? ToggleSettingsApplyIsChecked { 
            get
            {
                if (ApplyHeaterOutputDisplay && ApplyControlMode && ApplyManualOutput && ApplyPowerUpEnable)
                {
                    return true;
                }
                if (!ApplyHeaterOutputDisplay && !ApplyControlMode && !ApplyManualOutput && !ApplyPowerUpEnable)
                {
                    return false;
                }
                return null;
            }
            set
            {
                // A null value maps to false, so setting the indeterminate state clears all four
                // flags. Each assignment goes through its own setter, so every flag that changes
                // also validates and triggers ApplySettingPropertyChanged.
                var boolValue = value.GetValueOrDefault();
                ApplyHeaterOutputDisplay = boolValue;
                ApplyControlMode = boolValue;
                ApplyManualOutput = boolValue;
                ApplyPowerUpEnable = boolValue;
                // The individual flag setters do not notify for this aggregate, so it is raised
                // here once all four have been written.
                RaisePropertyChanged(nameof(ToggleSettingsApplyIsChecked));
            }
        }

        #region Ls372OutputSettingsBase

        /// <summary>
        /// The cast throws InvalidCastException if Model holds a DeviceSettings of another type.
        /// </summary>
        public Ls372OutputSettingsBase Ls372OutputSettings => (Ls372OutputSettingsBase)Model;

        /// <summary>
        /// Read-only pass-through with no change notification.
        /// </summary>
        public string Output => Ls372OutputSettings.Output;

        public bool ShowOnMonitorPane
        {
            get { return Ls372OutputSettings.ShowOnMonitorPane; }
            set
            {
                // Returning early on an equal value avoids a redundant write and change event.
                if (Ls372OutputSettings.ShowOnMonitorPane == value)
                {
                    return;
                }

                Ls372OutputSettings.ShowOnMonitorPane = value;

                RaisePropertyChanged(nameof(ShowOnMonitorPane));
            }
        }
        public Ls372HeaterOutputDisplay HeaterOutputDisplay
        {
            get
            {
                return Ls372OutputSettings.HeaterOutputDisplay;
            }

            set
            {
                if (Ls372OutputSettings.HeaterOutputDisplay == value)
                {
                    return;
                }

                Ls372OutputSettings.HeaterOutputDisplay = value;
                // Validation runs after the write so the model's validation state reflects the new
                // value before listeners are notified.
                Ls372OutputSettings.ValidateModel();
                RaisePropertyChanged(nameof(HeaterOutputDisplay));
            }
        }

        public bool ApplyHeaterOutputDisplay
        {
            get
            {
                return Ls372OutputSettings.ApplyHeaterOutputDisplay;
            }

            set
            {
                if (Ls372OutputSettings.ApplyHeaterOutputDisplay == value)
                {
                    return;
                }

                Ls372OutputSettings.ApplyHeaterOutputDisplay = value;
                Ls372OutputSettings.ValidateModel();
                RaisePropertyChanged(nameof(ApplyHeaterOutputDisplay));
                ApplySettingPropertyChanged();
            }
        }
        public Ls372OutputControlMode ControlMode
        {
            get
            {
                return Ls372OutputSettings.ControlMode;
            }

            set
            {
                if (Ls372OutputSettings.ControlMode == value)
                {
                    return;
                }

                Ls372OutputSettings.ControlMode = value;
                Ls372OutputSettings.ValidateModel();
                RaisePropertyChanged(nameof(ControlMode));
            }
        }

        public bool ApplyControlMode
        {
            get
            {
                return Ls372OutputSettings.ApplyControlMode;
            }

            set
            {
                if (Ls372OutputSettings.ApplyControlMode == value)
                {
                    return;
                }

                Ls372OutputSettings.ApplyControlMode = value;
                Ls372OutputSettings.ValidateModel();
                RaisePropertyChanged(nameof(ApplyControlMode));
                ApplySettingPropertyChanged();
            }
        }

        public double ManualOutput
        {
            get
            {
                return Ls372OutputSettings.ManualOutput;
            }
            set
            {
                // Doubles are compared through MathHelper.AreEqual instead of ==.
                if (MathHelper.AreEqual(Ls372OutputSettings.ManualOutput, value))
                {
                    return;
                }

                Ls372OutputSettings.ManualOutput = value;
                Ls372OutputSettings.ValidateModel();
                RaisePropertyChanged(nameof(ManualOutput));
            }
        }
        /// <summary>
        /// Unlike ManualOutput, this value has no Apply flag of its own.
        /// </summary>
        public double ManualOutputPower
        {
            get
            {
                return Ls372OutputSettings.ManualOutputPower;
            }
            set
            {
                if (MathHelper.AreEqual(Ls372OutputSettings.ManualOutputPower, value))
                {
                    return;
                }

                Ls372OutputSettings.ManualOutputPower = value;
                Ls372OutputSettings.ValidateModel();
                RaisePropertyChanged(nameof(ManualOutputPower));
            }
        }

        public bool ApplyManualOutput
        {
            get
            {
                return Ls372OutputSettings.ApplyManualOutput;
            }

            set
            {
                if (Ls372OutputSettings.ApplyManualOutput == value)
                {
                    return;
                }

                Ls372OutputSettings.ApplyManualOutput = value;
                Ls372OutputSettings.ValidateModel();

                RaisePropertyChanged(nameof(ApplyManualOutput));
                ApplySettingPropertyChanged();
            }
        }

        public bool PowerUpEnable
        {
            get
            {
                return Ls372OutputSettings.PowerUpEnable;
            }

            set
            {
                if (Ls372OutputSettings.PowerUpEnable == value)
                {
                    return;
                }

                Ls372OutputSettings.PowerUpEnable = value;
                Ls372OutputSettings.ValidateModel();

                RaisePropertyChanged(nameof(PowerUpEnable));
            }
        }

        public bool ApplyPowerUpEnable
        {
            get
            {
                return Ls372OutputSettings.ApplyPowerUpEnable;
            }

            set
            {
                if (Ls372OutputSettings.ApplyPowerUpEnable == value)
                {
                    return;
                }

                Ls372OutputSettings.ApplyPowerUpEnable = value;
                Ls372OutputSettings.ValidateModel();
                RaisePropertyChanged(nameof(ApplyPowerUpEnable));
                ApplySettingPropertyChanged();
            }
        }

        public bool EnableSetpointRamping
        {
            get { return Ls372OutputSettings.EnableSetpointRamping; }
            set
            {
                if (Ls372OutputSettings.EnableSetpointRamping == value)
                {
                    return;
                }

                Ls372OutputSettings.EnableSetpointRamping = value;
                Ls372OutputSettings.ValidateModel();

                RaisePropertyChanged(nameof(EnableSetpointRamping));
            }
        }

        public bool ApplyEnableSetpointRamping
        {
            get { return Ls372OutputSettings.ApplyEnableSetpointRamping; }
            set
            {
                if (Ls372OutputSettings.ApplyEnableSetpointRamping == value)
                {
                    return;
                }

                Ls372OutputSettings.ApplyEnableSetpointRamping = value;
                Ls372OutputSettings.ValidateModel();
                RaisePropertyChanged(nameof(ApplyEnableSetpointRamping));
                ApplySettingPropertyChanged();
            }
        }

        public double SetpointRampRateInKelvinPerMin
        {
            get
            {
                // The model's temperature value is nullable. A null value reads as 0, so a model
                // holding no ramp rate shows 0 here.
                return Ls372OutputSettings.SetpointRampRateInKelvinPerMin.Value ?? 0;
            }
            set
            {
                // The incoming double is wrapped as Temperature.Kelvin and compared with Equals
                // against the stored temperature object. The same wrapping is used when storing
                // it.
                if (Ls372OutputSettings.SetpointRampRateInKelvinPerMin.Equals(Temperature.Kelvin(value)))
                {
                    return;
                }

                Ls372OutputSettings.SetpointRampRateInKelvinPerMin = Temperature.Kelvin(value);
                Ls372OutputSettings.ValidateModel();

                RaisePropertyChanged(nameof(SetpointRampRateInKelvinPerMin));
            }
        }

        public bool ApplySetpointRampRateInKelvinPerMin
        {
            get { return Ls372OutputSettings.ApplySetpointRampRateInKelvinPerMin; }
            set
            {
                if (Ls372OutputSettings.ApplySetpointRampRateInKelvinPerMin == value)
                {
                    return;
                }

                Ls372OutputSettings.ApplySetpointRampRateInKelvinPerMin = value;
                Ls372OutputSettings.ValidateModel();
                RaisePropertyChanged(nameof(ApplySetpointRampRateInKelvinPerMin));
                ApplySettingPropertyChanged();
            }
        }

        public int SetpointChangeDelayInSeconds
        {
            get { return Ls372OutputSettings.SetpointChangeDelayInSeconds; }
            set
            {
                if (Ls372OutputSettings.SetpointChangeDelayInSeconds == value)
                {
                    return;
                }

                Ls372OutputSettings.SetpointChangeDelayInSeconds = value;
                Ls372OutputSettings.ValidateModel();

                RaisePropertyChanged(nameof(SetpointChangeDelayInSeconds));
            }
        }

        public bool ApplySetpointChangeDelayInSeconds
        {
            get { return Ls372OutputSettings.ApplySetpointChangeDelayInSeconds; }
            set
            {
                if (Ls372OutputSettings.ApplySetpointChangeDelayInSeconds == value)
                {
                    return;
                }

                Ls372OutputSettings.ApplySetpointChangeDelayInSeconds = value;
                Ls372OutputSettings.ValidateModel();
                RaisePropertyChanged(nameof(ApplySetpointChangeDelayInSeconds));
                ApplySettingPropertyChanged();
            }
        }

        #endregion

        #region private methods
        /// <summary>
        /// Rebuilds both lists from scratch. The inputs list depends on Option, while the displays
        /// list depends only on the enum type.
        /// </summary>
        private void BuildEnumLists()
        {
            AvailableLs372OutputDisplays = typeof(Ls372HeaterOutputDisplay).ToKeyValueList();

            // Each channel becomes a pair whose key is the channel's GetDescription text and whose
            // value is the channel itself.
            var inputsList = Ls372OptionsHelper.GetChannelsList(Option, false, true).Select(item => new KeyValuePair<string, Enum>(item.GetDescription(), item)).ToList();
            // "None" is inserted at index 0 so it heads the list and can be selected even though
            // the helper's list does not include it here.
            inputsList.Insert(0, new KeyValuePair<string, Enum>("None", Ls372Channel.None));
            AvailableLs372Inputs = inputsList;
            // The property has a private auto-setter that does not notify, so the change is raised
            // explicitly.
            RaisePropertyChanged(nameof(AvailableLs372Inputs));
        }
        #endregion
    }
}
