/*
 * Presents an LS-372 sample heater settings model to a view. Each value property reads and writes
 * the wrapped model through Settings and raises a change notification. Each Apply flag shown here
 * does the same and also refreshes ToggleSettingsApplyIsChecked. That master property folds the
 * base toggle and nine per-setting Apply flags into one tri-state value, and when it is set it
 * pushes a single value into all of them. The constructor runs the base constructor first and then
 * fills the enum lists the view offers.
 */
using System;
using System.Collections.Generic;
using PrisaDex.Enums;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Models;

namespace PrisaDex
{
    public class Ls372SampleHeaterSettingsViewModel : Ls372OutputSettingsBaseViewModel
    {
        public Ls372SampleHeaterSettingsViewModel(Ls372SampleHeaterSettings model, Ls372Option option)
            : base(model, option)
        {
            // Fills the option lists once; nothing here rebuilds them later.
            BuildEnumLists();
        }

        /// <summary>
        /// Typed access to the base Model; the cast holds as long as Model is the sample heater
        /// object handed to the constructor.
        /// </summary>
        public Ls372SampleHeaterSettings Settings => (Ls372SampleHeaterSettings)Model;

        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableLs372SampleHeaterRanges { get; private set; }

        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableLs372Polarity { get; private set; }

        /// <summary>
        /// Tri-state summary of the whole Apply group. Example: base toggle true and all nine flags
        /// true gives true; all of them false gives false; base true with only ApplyHeaterRange
        /// false gives null.
        /// </summary>
        public override bool? ToggleSettingsApplyIsChecked
        {
            get
            {
                // A null base state is passed through as indeterminate without looking at the
                // flags below.
                if (base.ToggleSettingsApplyIsChecked == null)
                {
                    return null;
                }

                if ((bool)base.ToggleSettingsApplyIsChecked &&
                       ApplyEnableSetpointRamping && ApplySetpointRampRateInKelvinPerMin && ApplySetpointChangeDelayInSeconds &&
                       ApplyHeaterResistance && ApplyHeaterRange &&
                       ApplyControlOnFiltered && ApplyInputToControlFrom &&
                       ApplyControlLoopPid && ApplyOutputPolarity)
                {
                    return true;
                }

                if (!(bool)base.ToggleSettingsApplyIsChecked &&
                    !ApplyEnableSetpointRamping && !ApplySetpointRampRateInKelvinPerMin && !ApplySetpointChangeDelayInSeconds &&
                    !ApplyHeaterResistance && !ApplyHeaterRange &&
                    !ApplyControlOnFiltered && !ApplyInputToControlFrom &&
                    !ApplyControlLoopPid && !ApplyOutputPolarity)
                {
                    return false;
                }

                // Any mix of checked and unchecked flags lands here, and a tri-state check box
                // shows it as indeterminate.
                return null;
            }

            set
            {
                // Only true checks everything; both false and null clear every flag, so clicking
                // an indeterminate box unchecks the whole group.
                var newValue = value == true;
                ApplyEnableSetpointRamping = newValue;
                ApplySetpointRampRateInKelvinPerMin = newValue;
                ApplySetpointChangeDelayInSeconds = newValue;
                base.ToggleSettingsApplyIsChecked = newValue;
                ApplyHeaterResistance = newValue;
                ApplyHeaterRange = newValue;
                ApplyControlOnFiltered = newValue;
                ApplyOutputPolarity = newValue;
                ApplyInputToControlFrom = newValue;
                ApplyControlLoopPid = newValue;

                // The flag setters above may have raised this notification while the group was
                // half written; this final one makes the view read the combined state once all
                // flags are set.
                RaisePropertyChanged();
            }
        }

        public double HeaterResistance
        {
            get => Settings.HeaterResistance;

            set
            {
                // Skips the write and the notification when MathHelper.AreEqual reports the new
                // value equal to the stored one.
                if (MathHelper.AreEqual(value, Settings.HeaterResistance))
                {
                    return;
                }

                Settings.HeaterResistance = value;
                // Revalidates the model right after the write, so validation results follow the
                // new resistance.
                Settings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        public bool ApplyHeaterResistance
        {
            get => Settings.ApplyHeaterResistance;

            set
            {
                if (Settings.ApplyHeaterResistance == value)
                {
                    return;
                }

                Settings.ApplyHeaterResistance = value;
                RaisePropertyChanged();
                // The master toggle has no storage of its own and is computed from these flags, so
                // every Apply flag change must announce it as well.
                RaisePropertyChanged(nameof(ToggleSettingsApplyIsChecked));
            }
        }

        public Ls372SampleHeaterRange HeaterRange
        {
            get => Settings.HeaterRange;
            
            set
            {
                if (Settings.HeaterRange == value)
                {
                    return;
                }

                Settings.HeaterRange = value;
                
                RaisePropertyChanged();
            }
        }

        public bool ApplyHeaterRange
        {
            get => Settings.ApplyHeaterRange;

            set
            {
                if (Settings.ApplyHeaterRange == value)
                {
                    return;
                }

                Settings.ApplyHeaterRange = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(ToggleSettingsApplyIsChecked));
            }
        }

        public bool ControlOnFiltered
        {
            get => Settings.ControlOnFiltered;
            
            set
            {
                if (Settings.ControlOnFiltered == value)
                {
                    return;
                }

                Settings.ControlOnFiltered = value;
                
                RaisePropertyChanged();
            }
        }

        public bool ApplyControlOnFiltered
        {
            // This view model property is backed by the model member ApplyControlFilter; the names
            // differ.
            get => Settings.ApplyControlFilter;
            
            set
            {
                if (Settings.ApplyControlFilter == value)
                {
                    return;
                }

                Settings.ApplyControlFilter = value;
                
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(ToggleSettingsApplyIsChecked));
            }
        }

        public Ls372Polarity OutputPolarity
        {
            get => Settings.OutputPolarity;
            
            set
            {
                if (Settings.OutputPolarity == value)
                {
                    return;
                }

                Settings.OutputPolarity = value;
                
                RaisePropertyChanged();
            }
        }

        public bool ApplyOutputPolarity
        {
            get => Settings.ApplyOutputPolarity;
            
            set
            {
                if (Settings.ApplyOutputPolarity == value)
                {
                    return;
                }

                Settings.ApplyOutputPolarity = value;
                
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(ToggleSettingsApplyIsChecked));
            }
        }

        public Ls372Channel InputToControlFrom
        {
            get => Settings.InputToControlFrom;

            set
            {
                if (Settings.InputToControlFrom == value)
                {
                    return;
                }

                Settings.InputToControlFrom = value;

                RaisePropertyChanged();
            }
        }

        public bool ApplyInputToControlFrom
        {
            get => Settings.ApplyInputToControlFrom;

            set
            {
                if (Settings.ApplyInputToControlFrom == value)
                {
                    return;
                }

                Settings.ApplyInputToControlFrom = value;

                RaisePropertyChanged();
                // Raises the same ToggleSettingsApplyIsChecked notification through the override
                // below.
                ApplySettingPropertyChanged();
            }
        }

        public double ControlLoopProportionalValue
        {
            get => Settings.ControlLoopProportionalValue;

            set
            {
                if (MathHelper.AreEqual(value, Settings.ControlLoopProportionalValue))
                {
                    return;
                }

                Settings.ControlLoopProportionalValue = value;

                RaisePropertyChanged();
            }
        }

        public bool ApplyControlLoopPid
        {
            get => Settings.ApplyControlLoopPid;

            set
            {
                if (Settings.ApplyControlLoopPid == value)
                {
                    return;
                }

                Settings.ApplyControlLoopPid = value;

                RaisePropertyChanged();
                ApplySettingPropertyChanged();
            }
        }

        public int ControlLoopIntegralInSeconds
        {
            get => Settings.ControlLoopIntegralInSeconds;

            set
            {
                // Integer values compare exactly; the double properties use MathHelper.AreEqual
                // instead.
                if (value == Settings.ControlLoopIntegralInSeconds)
                {
                    return;
                }

                Settings.ControlLoopIntegralInSeconds = value;

                RaisePropertyChanged();
            }
        }

        public int ControlLoopDerivativeInSeconds
        {
            get => Settings.ControlLoopDerivativeInSeconds;

            set
            {
                if (value == Settings.ControlLoopDerivativeInSeconds)
                {
                    return;
                }

                Settings.ControlLoopDerivativeInSeconds = value;

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Override and add sample heater-specific code.
        /// </summary>
        protected override void ApplySettingPropertyChanged() => RaisePropertyChanged(nameof(ToggleSettingsApplyIsChecked));

        /// <summary>
        /// Turns each enum type into display-name/value pairs through ToKeyValueList; for the
        /// control-mode list, three specific Ls372OutputControlMode values are passed as extra
        /// arguments that shape the list this output offers.
        /// </summary>
        private void BuildEnumLists()
        {
            AvailableLs372SampleHeaterRanges = typeof(Ls372SampleHeaterRange).ToKeyValueList();
            AvailableLs372Polarity = typeof(Ls372Polarity).ToKeyValueList();
            AvailableLs372OutputControlModes = typeof(Ls372OutputControlMode).ToKeyValueList(Ls372OutputControlMode.MonitorOut,
                                                                                             Ls372OutputControlMode.Still,
                                                                                             Ls372OutputControlMode.WarmUp);
        }
    }
}
