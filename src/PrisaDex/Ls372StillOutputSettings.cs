/*
 * Holds the settings for output "2" of the Ls372 device, adding still-output, heater, monitor-unit
 * and polarity values to the shared output settings, each paired with an Apply flag. The class is
 * serialized as a data contract with an empty namespace, so only members marked DataMember are
 * stored. CreateDefaultSettings gives a starting instance, Copy and Equals extend the base
 * versions member by member, and Validate runs a validator built on first use. Any new member
 * needs matching lines in Copy and Equals, or copies will drop it and comparisons will ignore it.
 */
namespace PrisaDex;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using FluentValidation.Results;
using global::PrisaDex.MLInfrastructure;
using global::PrisaDex.Validators;
using MCSPlatformCommon.Settings;

[DataContract(Namespace = "")]
public class Ls372StillOutputSettings : Ls372OutputSettingsBase
{
  /// <summary>
  /// Created lazily by Validate and then reused for every later validation of this instance.
  /// </summary>
  private Ls372StillOutputSettingsValidator validator;

  public override string Output => "2";

  [DataMember]
  public double StillOutputPercentage { get; set; }

  [DataMember]
  public bool ApplyStillOutputPercentage { get; set; }

  [DataMember]
  public bool EnableHeater { get; set; }

  [DataMember]
  public bool ApplyEnableHeater { get; set; }

  [DataMember]
  public Ls372Units MonitorUnits { get; set; }

  [DataMember]
  public bool ApplyMonitorUnits { get; set; }

  [DataMember]
  public Ls372Polarity OutputPolarity { get; set; }

  [DataMember]
  public bool ApplyOutputPolarity { get; set; }

  public static Ls372StillOutputSettings CreateDefaultSettings()
  {
    // Every Apply flag set here is false, and the values shown, such as Unipolar polarity, a
    // change delay of 25 and Kelvin units, are the starting choices.
    return new Ls372StillOutputSettings
    {
      HeaterOutputDisplay = Ls372HeaterOutputDisplay.Current,
      ApplyHeaterOutputDisplay = false,
      ControlMode = Ls372OutputControlMode.Off,
      ApplyControlMode = false,
      PowerUpEnable = false,
      ApplyPowerUpEnable = false,
      OutputPolarity = Ls372Polarity.Unipolar,
      ApplyOutputPolarity = false,
      EnableSetpointRamping = false,
      ApplyEnableSetpointRamping = false,
      SetpointRampRateInKelvinPerMin = Temperature.Kelvin(0),
      ApplySetpointRampRateInKelvinPerMin = false,
      SetpointChangeDelayInSeconds = 25,
      ApplySetpointChangeDelayInSeconds = false,
      ShowOnMonitorPane = false,
      StillOutputPercentage = 0,
      ApplyStillOutputPercentage = false,
      EnableHeater = false,
      ApplyEnableHeater = false,
      MonitorUnits = Ls372Units.Kelvin,
      ApplyMonitorUnits = false,
      ManualOutput = 0,
      ApplyManualOutput = false,
    };
  }

  public override DeviceSettings Copy()
  {
    // The cast holds only when base.Copy returns this class, which CreateNewSettings below
    // supplies; the lines after it copy the eight members this class declares.
    var newSettings = (Ls372StillOutputSettings)base.Copy();
    newSettings.StillOutputPercentage = StillOutputPercentage;
    newSettings.ApplyStillOutputPercentage = ApplyStillOutputPercentage;
    newSettings.EnableHeater = EnableHeater;
    newSettings.ApplyEnableHeater = ApplyEnableHeater;
    newSettings.MonitorUnits = MonitorUnits;
    newSettings.ApplyMonitorUnits = ApplyMonitorUnits;
    newSettings.OutputPolarity = OutputPolarity;
    newSettings.ApplyOutputPolarity = ApplyOutputPolarity;

    return newSettings;
  }

  public override bool Equals(object other)
  {
    // Null or any other type, including the warm-up heater settings that share the base class,
    // compares unequal.
    if (other is not Ls372StillOutputSettings source)
    {
      return false;
    }

    // The percentage is a double and goes through MathHelper.AreEqual instead of ==; enums and
    // flags compare exactly.
    return base.Equals(source)
           && MathHelper.AreEqual(StillOutputPercentage, source.StillOutputPercentage)
           && ApplyStillOutputPercentage == source.ApplyStillOutputPercentage
           && EnableHeater == source.EnableHeater
           && ApplyEnableHeater == source.ApplyEnableHeater
           && MonitorUnits == source.MonitorUnits
           && ApplyMonitorUnits == source.ApplyMonitorUnits
           && OutputPolarity == source.OutputPolarity
           && ApplyOutputPolarity == source.ApplyOutputPolarity;
  }

  public override int GetHashCode()
  {
    // Only base state feeds the hash. Because Equals also requires base.Equals, equal instances
    // still hash alike, and instances that differ only in members declared here simply share a
    // hash.
    return base.GetHashCode();
  }

  protected override DeviceSettings CreateNewSettings()
  {
    return new Ls372StillOutputSettings();
  }

  protected override ValidationResult Validate()
  {
    validator ??= new();
    return validator.Validate(this);
  }
}
