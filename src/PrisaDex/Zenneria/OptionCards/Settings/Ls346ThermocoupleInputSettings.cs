/*
 * Specialises temperature input settings for thermocouple inputs: the range is fixed to the single
 * ±50 mV value, auto range is pinned off, and the input reports itself as thermocouple-only. Copy
 * builds a fresh instance for the same channel and carries every listed setting across.
 */
using PrisaDex.Zenneria.Enums;

namespace PrisaDex.Zenneria.OptionCards.Settings;

/// <summary>
///     Holds the settings of the thermocouple input card.
/// </summary>
public class Ls346ThermocoupleInputSettings : Ls346TemperatureInputSettings
{
    /// <summary>
    ///     Creates an instance of <see cref="Ls346ThermocoupleInputSettings" /> with its <see cref="Ls346InputChannel" />.
    /// </summary>
    /// <param name="channel">The <see cref="Ls346InputChannel" /> these settings belong to.</param>
    public Ls346ThermocoupleInputSettings(Ls346InputChannel channel) : base(channel)
    {
        // R50mV is the only value of the thermocouple range enum, so every instance starts with
        // it.
        Range = (int)Ls346ThermocoupleInputRange.R50mV;
    }

    public override Ls346TemperatureSensorType TemperatureSensorType
    {
        get => base.TemperatureSensorType;
        set => base.TemperatureSensorType = value;
    }

    /// <inheritdoc />
    public override bool AutoRangeEnabled
    {
        // Always reports false and ignores writes, so assigning it in Copy or elsewhere has no
        // effect.
        get => false;
        set { }
    }

    /// <inheritdoc />
    public override bool ThermocoupleOnlyInput => true;

    /// <inheritdoc />
    public override Ls346InputSettingsBase Copy()
    {
        // The constructor sets Range first; the initializer then overwrites it with this
        // instance's Range.
        return new Ls346ThermocoupleInputSettings(Input)
        {
            Name = Name,
            TemperatureSensorType = TemperatureSensorType,
            CurveNumber = CurveNumber,
            AutoRangeEnabled = AutoRangeEnabled,
            Range = Range,
            CompensationEnabled = CompensationEnabled,
            Units = Units,
            ShowOnMonitorPane = ShowOnMonitorPane,
            TemperatureLimitInKelvin = TemperatureLimitInKelvin,
            FilterEnabled = FilterEnabled,
            FilterPoints = FilterPoints,
            FilterWindowSize = FilterWindowSize,
            AlarmEnabled = AlarmEnabled,
            AlarmHighLimit = AlarmHighLimit,
            AlarmLowLimit = AlarmLowLimit,
            AlarmDeadband = AlarmDeadband,
            AlarmLatchEnabled = AlarmLatchEnabled,
            AlarmAudible = AlarmAudible,
            AlarmVisible = AlarmVisible,
            IsDriverConnected = IsDriverConnected
        };
    }
}
