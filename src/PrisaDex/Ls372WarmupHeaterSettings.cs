/*
 * Holds the settings for output "1" of the Ls372 device, adding heater resistance, current limits,
 * warm-up mode and percentage, the heater switch, the input channel to control from and PID loop
 * values to the shared output settings. Most of these values are paired with an Apply flag. Plain
 * members are auto-properties, while the three PID values and their single Apply flag keep backing
 * fields and are set through SetProperty with their property names. As in the still-output
 * settings, CreateDefaultSettings builds a starting instance, Copy and Equals extend the base
 * member by member, and Validate uses a validator built on first use. A new DataMember needs
 * matching lines in Copy and Equals.
 */
namespace PrisaDex;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using FluentValidation.Results;
using global::PrisaDex.MLInfrastructure;
using global::PrisaDex.Validators;
using MCSPlatformCommon.Settings;

[DataContract(Namespace = "")]
public class Ls372WarmupHeaterSettings : Ls372OutputSettingsBase
{
  /// <summary>
  /// Built on the first call of Validate and reused after that.
  /// </summary>
  private Ls372WarmupHeaterSettingsValidator validator;
  /// <summary>
  /// Backing fields for the four members that go through SetProperty; the other DataMember values
  /// are auto-properties without such fields.
  /// </summary>
  private bool applyControlLoopPid;
  private double controlLoopProportionalValue;
  private int controlLoopIntegralInSeconds;
  private int controlLoopDerivativeInSeconds;

  public override string                             Output => "1";
  [DataMember] public   Ls372WarmupHeaterResistance HeaterResistance { get; set; }
  [DataMember] public   bool                         ApplyHeaterResistance { get; set; }
  [DataMember] public   Ls372WarmupHeaterMaxCurrent MaxCurrent { get; set; }
  [DataMember] public   bool                         ApplyMaxCurrent { get; set; }
  [DataMember] public   double                       UserMaxCurrent { get; set; }
  [DataMember] public   bool                         ApplyUserMaxCurrent { get; set; }
  [DataMember] public   Ls372WarmupMode              WarmupMode { get; set; }
  [DataMember] public   bool                         ApplyWarmupMode { get; set; }
  [DataMember] public   double                       WarmupPercentage { get; set; }
  [DataMember] public   bool                         ApplyWarmupPercentage { get; set; }
  [DataMember] public   bool                         EnableHeater { get; set; }
  [DataMember] public   bool                         ApplyEnableHeater { get; set; }
  [DataMember] public   Ls372Channel                 InputToControlFrom { get; set; }
  [DataMember] public   bool                         ApplyInputToControlFrom { get; set; }

  /// <summary>
  /// Unlike the auto-properties above, setting this value goes through SetProperty with the field
  /// passed by reference and the property name given explicitly.
  /// </summary>
  [DataMember]
  public double ControlLoopProportionalValue
  {
    get => controlLoopProportionalValue;
    set => SetProperty(ref controlLoopProportionalValue, value, nameof(ControlLoopProportionalValue));
  }

  /// <summary>
  /// This one flag covers the proportional, integral and derivative values together; there is no
  /// separate Apply flag for each.
  /// </summary>
  [DataMember]
  public bool ApplyControlLoopPid
  {
    get => applyControlLoopPid;
    set => SetProperty(ref applyControlLoopPid, value, nameof(ApplyControlLoopPid));
  }

  [DataMember]
  public int ControlLoopIntegralInSeconds
  {
    get => controlLoopIntegralInSeconds;
    set => SetProperty(ref controlLoopIntegralInSeconds, value, nameof(ControlLoopIntegralInSeconds));
  }

  [DataMember]
  public int ControlLoopDerivativeInSeconds
  {
    get => controlLoopDerivativeInSeconds;
    set => SetProperty(ref controlLoopDerivativeInSeconds, value, nameof(ControlLoopDerivativeInSeconds));
  }

  /// <summary>
  /// Every Apply flag set here is false. The PID loop starts at proportional 10, integral 20 s and
  /// derivative 0 s, and the input channel starts at None. The resistance starts at R25Ohms and the
  /// maximum current choice at I0_63A, with a user maximum of 0.63. Warm-up mode starts as
  /// Continuous at 0 percent.
  /// </summary>
  public static Ls372WarmupHeaterSettings CreateDefaultSettings()
  {
    return new Ls372WarmupHeaterSettings
    {
      HeaterOutputDisplay = Ls372HeaterOutputDisplay.Current,
      ApplyHeaterOutputDisplay = false,
      ControlMode = Ls372OutputControlMode.Off,
      ApplyControlMode = false,
      PowerUpEnable = false,
      ApplyPowerUpEnable = false,
      EnableHeater = false,
      ApplyEnableHeater = false,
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
      HeaterResistance = Ls372WarmupHeaterResistance.R25Ohms,
      ApplyHeaterResistance = false,
      MaxCurrent = Ls372WarmupHeaterMaxCurrent.I0_63A,
      ApplyMaxCurrent = false,
      UserMaxCurrent = 0.63,
      ApplyUserMaxCurrent = false,
      WarmupMode = Ls372WarmupMode.Continuous,
      ApplyWarmupMode = false,
      WarmupPercentage = 0,
      ApplyWarmupPercentage = false,
      ManualOutput = 0,
      ApplyManualOutput = false,
    };
  }

  public override DeviceSettings Copy()
  {
    // The cast holds only when base.Copy returns this class, which CreateNewSettings below
    // supplies. The following lines copy all eighteen members this class declares, Apply flags
    // included.
    var newSettings = (Ls372WarmupHeaterSettings)base.Copy();
    newSettings.HeaterResistance = HeaterResistance;
    newSettings.ApplyHeaterResistance = ApplyHeaterResistance;
    newSettings.MaxCurrent = MaxCurrent;
    newSettings.ApplyMaxCurrent = ApplyMaxCurrent;
    newSettings.UserMaxCurrent = UserMaxCurrent;
    newSettings.ApplyUserMaxCurrent = ApplyUserMaxCurrent;
    newSettings.WarmupMode = WarmupMode;
    newSettings.ApplyWarmupMode = ApplyWarmupMode;
    newSettings.WarmupPercentage = WarmupPercentage;
    newSettings.EnableHeater = EnableHeater;
    newSettings.ApplyEnableHeater = ApplyEnableHeater;
    newSettings.ApplyWarmupPercentage = ApplyWarmupPercentage;
    newSettings.InputToControlFrom = InputToControlFrom;
    newSettings.ApplyInputToControlFrom = ApplyInputToControlFrom;
    // These four assignments go through SetProperty on the new instance rather than plain
    // auto-property setters.
    newSettings.ControlLoopProportionalValue = ControlLoopProportionalValue;
    newSettings.ApplyControlLoopPid = ApplyControlLoopPid;
    newSettings.ControlLoopIntegralInSeconds = ControlLoopIntegralInSeconds;
    newSettings.ControlLoopDerivativeInSeconds = ControlLoopDerivativeInSeconds;

    return newSettings;
  }

  public override bool Equals(object other)
  {
    // Null or any other type, including the still-output settings, compares unequal, so settings
    // for the two outputs never match even when their shared values agree.
    if (other is not Ls372WarmupHeaterSettings source)
    {
      return false;
    }

    // The doubles (user maximum current, warm-up percentage and proportional value) go through
    // MathHelper.AreEqual. The integral and derivative seconds are ints and compare exactly, as do
    // the enums and flags.
    return base.Equals(source)
           && HeaterResistance == source.HeaterResistance
           && ApplyHeaterResistance == source.ApplyHeaterResistance
           && MaxCurrent == source.MaxCurrent
           && ApplyMaxCurrent == source.ApplyMaxCurrent
           && MathHelper.AreEqual(UserMaxCurrent, source.UserMaxCurrent)
           && ApplyUserMaxCurrent == source.ApplyUserMaxCurrent
           && WarmupMode == source.WarmupMode
           && ApplyWarmupMode == source.ApplyWarmupMode
           && MathHelper.AreEqual(WarmupPercentage, source.WarmupPercentage)
           && ApplyWarmupPercentage == source.ApplyWarmupPercentage
           && EnableHeater == source.EnableHeater
           && ApplyEnableHeater == source.ApplyEnableHeater
           && InputToControlFrom == source.InputToControlFrom
           && ApplyInputToControlFrom == source.ApplyInputToControlFrom
           && MathHelper.AreEqual(ControlLoopProportionalValue, source.ControlLoopProportionalValue)
           && ApplyControlLoopPid == source.ApplyControlLoopPid
           && ControlLoopIntegralInSeconds == source.ControlLoopIntegralInSeconds
           && ControlLoopDerivativeInSeconds == source.ControlLoopDerivativeInSeconds;
  }

  public override int GetHashCode()
  {
    // Only base state feeds the hash. Equal instances still hash alike because Equals requires
    // base.Equals, while a change in any member declared here leaves the hash unchanged.
    return base.GetHashCode();
  }

  protected override DeviceSettings CreateNewSettings()
  {
    // Returns a bare instance of this class, which the cast in Copy depends on.
    return new Ls372WarmupHeaterSettings();
  }

  protected override ValidationResult Validate()
  {
    // The same validator serves every later call on this instance.
    validator ??= new();
    return validator.Validate(this);
  }
}
