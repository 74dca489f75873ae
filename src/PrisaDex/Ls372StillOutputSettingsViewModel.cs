/*
 * Exposes Ls372StillOutputSettings to the view: each property reads from and writes to the wrapped
 * model, raises change notification and revalidates the model. A tri-state toggle summarizes six
 * Apply flags, three from the base view model and three declared here, and switches them all
 * together. The constructor fills the choice lists for units and control modes once, after the
 * base constructor has run.
 */
namespace PrisaDex;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using global::PrisaDex.MLInfrastructure;

public class Ls372StillOutputSettingsViewModel : Ls372OutputSettingsBaseViewModel
{
  public Ls372StillOutputSettingsViewModel(Ls372StillOutputSettings model, Ls372Option option)
    : base(model, option)
  {
    BuildEnumLists();
  }

  /// <summary>
  /// The cast relies on Model being the Ls372StillOutputSettings handed to the constructor.
  /// </summary>
  public Ls372StillOutputSettings Settings => (Ls372StillOutputSettings)Model;

  public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableLs372Units { get; private set; }

  public override bool? ToggleSettingsApplyIsChecked
  {
    get
    {
      // Six flags decide the state: all on gives true, all off gives false, and any mix, such as
      // only ApplyControlMode on, gives null, which a three-state check box shows as
      // indeterminate.
      var allApplyOn = ApplyControlMode && ApplyManualOutput && ApplyPowerUpEnable
                     && ApplyStillOutputPercentage && ApplyEnableHeater && ApplyMonitorUnits;
      var allApplyOff = !ApplyControlMode && !ApplyManualOutput && !ApplyPowerUpEnable
                      && !ApplyStillOutputPercentage && !ApplyEnableHeater && !ApplyMonitorUnits;

      if (allApplyOn)
      {
        return true;
      }

      if (allApplyOff)
      {
        return false;
      }

      return null;
    }

    set
    {
      // Null is treated as false, so setting the toggle from the mixed state clears all six flags.
      // The toggle notification is raised once more after all of them are set.
      var checkState = value ?? false;
      ApplyControlMode = checkState;
      ApplyManualOutput = checkState;
      ApplyPowerUpEnable = checkState;
      ApplyStillOutputPercentage = checkState;
      ApplyEnableHeater = checkState;
      ApplyMonitorUnits = checkState;
      RaisePropertyChanged(nameof(ToggleSettingsApplyIsChecked));
    }
  }

  public double StillOutputPercentage
  {
    get => Settings.StillOutputPercentage;
    set
    {
      // A tolerance comparison keeps near-equal values from counting as a change; an unchanged
      // value raises no notification and skips validation.
      if (MathHelper.AreEqual(Settings.StillOutputPercentage, value))
      {
        return;
      }

      Settings.StillOutputPercentage = value;
      RaisePropertyChanged();
      Settings.ValidateModel();
    }
  }

  public bool ApplyStillOutputPercentage
  {
    get => Settings.ApplyStillOutputPercentage;
    set
    {
      if (Settings.ApplyStillOutputPercentage == value)
      {
        return;
      }

      Settings.ApplyStillOutputPercentage = value;
      RaisePropertyChanged();
      // The toggle's state depends on this flag, so the toggle is notified as well.
      RaisePropertyChanged(nameof(ToggleSettingsApplyIsChecked));
      Settings.ValidateModel();
    }
  }

  public bool EnableHeater
  {
    get => Settings.EnableHeater;
    set
    {
      if (Settings.EnableHeater == value)
      {
        return;
      }

      Settings.EnableHeater = value;
      RaisePropertyChanged();
      Settings.ValidateModel();
    }
  }

  public bool ApplyEnableHeater
  {
    get => Settings.ApplyEnableHeater;
    set
    {
      if (Settings.ApplyEnableHeater == value)
      {
        return;
      }

      Settings.ApplyEnableHeater = value;
      RaisePropertyChanged();
      // Reaches the toggle notification through ApplySettingPropertyChanged, which this class
      // overrides to raise it.
      ApplySettingPropertyChanged();
      Settings.ValidateModel();
    }
  }

  public Ls372Units MonitorUnits
  {
    get => Settings.MonitorUnits;
    set
    {
      if (Settings.MonitorUnits == value)
      {
        return;
      }

      Settings.MonitorUnits = value;
      RaisePropertyChanged();
      Settings.ValidateModel();
    }
  }

  public bool ApplyMonitorUnits
  {
    get => Settings.ApplyMonitorUnits;
    set
    {
      if (Settings.ApplyMonitorUnits == value)
      {
        return;
      }

      Settings.ApplyMonitorUnits = value;
      RaisePropertyChanged();
      RaisePropertyChanged(nameof(ToggleSettingsApplyIsChecked));
      Settings.ValidateModel();
    }
  }

  /// <summary>
  /// Override of the base hook that refreshes the toggle, so flag changes made through it show in
  /// the toggle's state.
  /// </summary>
  protected override void ApplySettingPropertyChanged()
  {
    RaisePropertyChanged(nameof(ToggleSettingsApplyIsChecked));
  }

  private void BuildEnumLists()
  {
    // The units list covers the whole Ls372Units enum, while the control-mode list passes WarmUp,
    // ClosedLoop and Zone to ToKeyValueList as a second argument that shapes what this output
    // offers.
    AvailableLs372Units = EnumExtensions.ToKeyValueList(typeof(Ls372Units));
    AvailableLs372OutputControlModes = EnumExtensions.ToKeyValueList(
      typeof(Ls372OutputControlMode),
      new Enum[]
      {
        Ls372OutputControlMode.WarmUp,
        Ls372OutputControlMode.ClosedLoop,
        Ls372OutputControlMode.Zone,
      });
  }
}
