/*
 * Exposes an Ls372WarmupHeaterSettings model as bindable properties that read and write the model
 * directly instead of keeping their own copies. Each setter changes the model only when the new
 * value differs, then validates the model and raises a change notification for that property.
 * Every Apply flag setter also makes the master ToggleSettingsApplyIsChecked property re-evaluate,
 * either directly or through the ApplySettingPropertyChanged override. That property in turn
 * derives a tri-state from the flags, or writes all of them at once. The constructor fills the
 * enum option lists once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Models;

namespace PrisaDex;

public class Ls372WarmUpHeaterSettingsViewModel : Ls372OutputSettingsBaseViewModel
{
    /// <summary>
    /// BuildEnumLists runs only here; the option lists have private setters and are not rebuilt
    /// afterwards.
    /// </summary>
    public Ls372WarmUpHeaterSettingsViewModel(Ls372WarmupHeaterSettings model, Ls372Option option)
        : base(model, option)
    {
        BuildEnumLists();
    }

    /// <summary>
    /// Settings and base.Model are the same object, so setters that call Settings.ValidateModel and
    /// those that call base.Model.ValidateModel validate the same model. The cast throws
    /// InvalidCastException if base.Model is not an Ls372WarmupHeaterSettings.
    /// </summary>
    public Ls372WarmupHeaterSettings Settings => (Ls372WarmupHeaterSettings)base.Model;

    public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableLs372WarmUpHeaterResistances { get; private set; }

    public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableLs372WarmUpHeaterMaxCurrents { get; private set; }

    public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableLs372WarmUpControls { get; private set; }

    /// <summary>
    /// Combines the base value with eleven Apply flags into a tri-state rather than storing one.
    /// </summary>
    public override bool? ToggleSettingsApplyIsChecked
    {
        get
        {
            if (!base.ToggleSettingsApplyIsChecked.HasValue)
            {
                return null;
            }
            // True only when the base value is true and all eleven flags are set; false only when
            // the base value is false and all are clear. Any mix gives null, for example a true
            // base value with ApplyWarmupMode false.
            if (base.ToggleSettingsApplyIsChecked == true && ApplyEnableSetpointRamping && ApplySetpointRampRateInKelvinPerMin && ApplySetpointChangeDelayInSeconds && ApplyHeaterResistance && ApplyMaxCurrent && ApplyUserMaxCurrent && ApplyWarmupMode && ApplyEnableHeater && ApplyInputToControlFrom && ApplyControlLoopPid && ApplyWarmupPercentage)
            {
                return true;
            }
            if (base.ToggleSettingsApplyIsChecked == false && !ApplyEnableSetpointRamping && !ApplySetpointRampRateInKelvinPerMin && !ApplySetpointChangeDelayInSeconds && !ApplyHeaterResistance && !ApplyMaxCurrent && !ApplyUserMaxCurrent && !ApplyWarmupMode && !ApplyEnableHeater && !ApplyInputToControlFrom && !ApplyControlLoopPid && !ApplyWarmupPercentage)
            {
                return false;
            }
            return null;
        }
        set
        {
            // A null assignment is treated as false, so setting the master value to null clears
            // every flag. The final notification is raised even when no flag changed value.
            bool valueOrDefault = value.GetValueOrDefault();
            base.ToggleSettingsApplyIsChecked = valueOrDefault;
            ApplyEnableSetpointRamping = valueOrDefault;
            ApplySetpointRampRateInKelvinPerMin = valueOrDefault;
            ApplySetpointChangeDelayInSeconds = valueOrDefault;
            ApplyHeaterResistance = valueOrDefault;
            ApplyMaxCurrent = valueOrDefault;
            ApplyUserMaxCurrent = valueOrDefault;
            ApplyWarmupMode = valueOrDefault;
            ApplyEnableHeater = valueOrDefault;
            ApplyWarmupPercentage = valueOrDefault;
            ApplyInputToControlFrom = valueOrDefault;
            ApplyControlLoopPid = valueOrDefault;
            RaisePropertyChanged("ToggleSettingsApplyIsChecked");
        }
    }

    public Ls372WarmupHeaterResistance HeaterResistance
    {
        get
        {
            return Settings.HeaterResistance;
        }
        set
        {
            // The equality check avoids repeated validation and notification when the current
            // value is written again.
            if (Settings.HeaterResistance != value)
            {
                Settings.HeaterResistance = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("HeaterResistance");
            }
        }
    }

    public bool EnableHeater
    {
        get
        {
            return Settings.EnableHeater;
        }
        set
        {
            // Here the notification is raised before validation, which is the reverse of most
            // setters in this class.
            if (Settings.EnableHeater != value)
            {
                Settings.EnableHeater = value;
                RaisePropertyChanged("EnableHeater");
                Settings.ValidateModel();
            }
        }
    }

    public bool ApplyEnableHeater
    {
        get
        {
            return Settings.ApplyEnableHeater;
        }
        set
        {
            if (Settings.ApplyEnableHeater != value)
            {
                Settings.ApplyEnableHeater = value;
                RaisePropertyChanged("ApplyEnableHeater");
                // ApplySettingPropertyChanged raises ToggleSettingsApplyIsChecked, so the master
                // value re-evaluates after this flag changes.
                ApplySettingPropertyChanged();
                Settings.ValidateModel();
            }
        }
    }

    public bool ApplyHeaterResistance
    {
        get
        {
            return Settings.ApplyHeaterResistance;
        }
        set
        {
            if (Settings.ApplyHeaterResistance != value)
            {
                Settings.ApplyHeaterResistance = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("ApplyHeaterResistance");
                // This raises the master notification directly instead of calling
                // ApplySettingPropertyChanged; in this class both produce the same notification.
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
            }
        }
    }

    public Ls372WarmupHeaterMaxCurrent MaxCurrent
    {
        get
        {
            return Settings.MaxCurrent;
        }
        set
        {
            if (Settings.MaxCurrent != value)
            {
                Settings.MaxCurrent = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("MaxCurrent");
                // CanApplyUserMaxCurrent depends on MaxCurrent, so bindings to it must also be
                // notified.
                RaisePropertyChanged("CanApplyUserMaxCurrent");
            }
        }
    }

    public bool ApplyMaxCurrent
    {
        get
        {
            return Settings.ApplyMaxCurrent;
        }
        set
        {
            if (Settings.ApplyMaxCurrent != value)
            {
                Settings.ApplyMaxCurrent = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("ApplyMaxCurrent");
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
            }
        }
    }

    public double UserMaxCurrent
    {
        get
        {
            return Settings.UserMaxCurrent;
        }
        set
        {
            // Uses MathHelper.AreEqual instead of !=, so the model is written and validated only
            // when that helper reports that the two doubles differ.
            if (!MathHelper.AreEqual(value, Settings.UserMaxCurrent))
            {
                Settings.UserMaxCurrent = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("UserMaxCurrent");
            }
        }
    }

    public bool ApplyUserMaxCurrent
    {
        get
        {
            return Settings.ApplyUserMaxCurrent;
        }
        set
        {
            if (Settings.ApplyUserMaxCurrent != value)
            {
                Settings.ApplyUserMaxCurrent = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("ApplyUserMaxCurrent");
                // Also refreshes CanApplyUserMaxCurrent, which depends on this flag. The master
                // toggle is reached through ApplySettingPropertyChanged, not by raising it
                // directly.
                RaisePropertyChanged("CanApplyUserMaxCurrent");
                ApplySettingPropertyChanged();
            }
        }
    }

    /// <summary>
    /// True only when MaxCurrent is UserSpecified and ApplyUserMaxCurrent is set; for example,
    /// UserSpecified with the flag clear gives false. Only the MaxCurrent and ApplyUserMaxCurrent
    /// setters raise its change notification.
    /// </summary>
    public bool CanApplyUserMaxCurrent => MaxCurrent == Ls372WarmupHeaterMaxCurrent.UserSpecified && ApplyUserMaxCurrent;

    public Ls372WarmupMode WarmupMode
    {
        get
        {
            return Settings.WarmupMode;
        }
        set
        {
            if (Settings.WarmupMode != value)
            {
                Settings.WarmupMode = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("WarmupMode");
            }
        }
    }

    public bool ApplyWarmupMode
    {
        get
        {
            return Settings.ApplyWarmupMode;
        }
        set
        {
            if (Settings.ApplyWarmupMode != value)
            {
                Settings.ApplyWarmupMode = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("ApplyWarmupMode");
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
            }
        }
    }

    public double WarmupPercentage
    {
        get
        {
            return Settings.WarmupPercentage;
        }
        set
        {
            // Uses the same MathHelper.AreEqual guard as UserMaxCurrent, with the arguments in the
            // opposite order.
            if (!MathHelper.AreEqual(Settings.WarmupPercentage, value))
            {
                Settings.WarmupPercentage = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("WarmupPercentage");
            }
        }
    }

    public bool ApplyWarmupPercentage
    {
        get
        {
            return Settings.ApplyWarmupPercentage;
        }
        set
        {
            if (Settings.ApplyWarmupPercentage != value)
            {
                Settings.ApplyWarmupPercentage = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("ApplyWarmupPercentage");
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
            }
        }
    }

    public Ls372Channel InputToControlFrom
    {
        get
        {
            return Settings.InputToControlFrom;
        }
        set
        {
            if (Settings.InputToControlFrom != value)
            {
                Settings.InputToControlFrom = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("InputToControlFrom");
            }
        }
    }

    public bool ApplyInputToControlFrom
    {
        get
        {
            return Settings.ApplyInputToControlFrom;
        }
        set
        {
            if (Settings.ApplyInputToControlFrom != value)
            {
                Settings.ApplyInputToControlFrom = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("ApplyInputToControlFrom");
                // This setter reaches the master toggle through the override, in the same way as
                // ApplyEnableHeater and ApplyControlLoopPid.
                ApplySettingPropertyChanged();
            }
        }
    }

    /// <summary>
    /// The ApplyControlLoopPid flag covers this value; none of the three control loop value setters
    /// notifies the master toggle.
    /// </summary>
    public double ControlLoopProportionalValue
    {
        get
        {
            return Settings.ControlLoopProportionalValue;
        }
        set
        {
            if (!MathHelper.AreEqual(value, Settings.ControlLoopProportionalValue))
            {
                Settings.ControlLoopProportionalValue = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("ControlLoopProportionalValue");
            }
        }
    }

    public bool ApplyControlLoopPid
    {
        get
        {
            return Settings.ApplyControlLoopPid;
        }
        set
        {
            if (Settings.ApplyControlLoopPid != value)
            {
                Settings.ApplyControlLoopPid = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("ApplyControlLoopPid");
                ApplySettingPropertyChanged();
            }
        }
    }

    public int ControlLoopIntegralInSeconds
    {
        get
        {
            return Settings.ControlLoopIntegralInSeconds;
        }
        set
        {
            // Integer values are compared with plain != instead of MathHelper.AreEqual.
            if (value != Settings.ControlLoopIntegralInSeconds)
            {
                Settings.ControlLoopIntegralInSeconds = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("ControlLoopIntegralInSeconds");
            }
        }
    }

    public int ControlLoopDerivativeInSeconds
    {
        get
        {
            return Settings.ControlLoopDerivativeInSeconds;
        }
        set
        {
            if (value != Settings.ControlLoopDerivativeInSeconds)
            {
                Settings.ControlLoopDerivativeInSeconds = value;
                base.Model.ValidateModel();
                RaisePropertyChanged("ControlLoopDerivativeInSeconds");
            }
        }
    }

    /// <summary>
    /// Overrides the base hook so that flag setters which call it refresh the derived
    /// ToggleSettingsApplyIsChecked value.
    /// </summary>
    protected override void ApplySettingPropertyChanged()
    {
        RaisePropertyChanged("ToggleSettingsApplyIsChecked");
    }

    /// <summary>
    /// Fills each option list from its enum type through ToKeyValueList; the first three calls pass
    /// an empty array of extra values.
    /// </summary>
    private void BuildEnumLists()
    {
        AvailableLs372WarmUpHeaterResistances = typeof(Ls372WarmupHeaterResistance).ToKeyValueList(Array.Empty<Enum>());
        AvailableLs372WarmUpHeaterMaxCurrents = typeof(Ls372WarmupHeaterMaxCurrent).ToKeyValueList(Array.Empty<Enum>());
        AvailableLs372WarmUpControls = typeof(Ls372WarmupMode).ToKeyValueList(Array.Empty<Enum>());
        // This list is not declared in this class; it is the only one built with extra arguments,
        // MonitorOut and Still.
        AvailableLs372OutputControlModes = typeof(Ls372OutputControlMode).ToKeyValueList(Ls372OutputControlMode.MonitorOut, Ls372OutputControlMode.Still);
    }
}
