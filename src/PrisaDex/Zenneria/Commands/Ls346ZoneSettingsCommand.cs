/*
 * Moves the full settings of one control zone of one output between a ZONE command, its query
 * response and the driver. The zone is picked from the output's zone list at construction, and
 * every method works on that same object. Temperatures travel in kelvin: the upper boundary is
 * converted to kelvin when sent and converted back to the input's units when read, so the optional
 * input settings matter only for reading.
 */
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.Zenneria.OptionCards.Settings;
using MCSPlatform.SensorCurves.Data;
using MCSPlatformCommon.Commands;
using MCSPlatformCommon.Drivers;

namespace PrisaDex.Zenneria.Commands;

public class Ls346ZoneSettingsCommand : Ls346ScpiCommand
{
    /// <summary>
    /// Optional; when null, boundaries read from a response stay in kelvin.
    /// </summary>
    private readonly Ls346TemperatureInputSettings? input;

    public Ls346ZoneSettingsCommand(Ls346TemperatureInputSettings? input, Ls346OutputSettings output, int zoneNumber)
    {
        this.input = input;
        Output = output;
        // First throws InvalidOperationException if the output has no zone with this number.
        ZoneSettings = Output.Zones.First(z => z.ZoneNumber == zoneNumber);
    }

    public Ls346OutputSettings Output { get; set; }
    public Ls346Zone ZoneSettings { get; set; }

    //Query zone setup
    public string ZoneQuery => $"ZONE? {(int)Output.Output},{ZoneSettings.ZoneNumber}";

    /// <inheritdoc />
    public override void SimulatorCallback(ILs346Driver driver)
    {
        var output = Output.Output.OutputChannelName();
        var zoneNumber = ZoneSettings.ZoneNumber;
        ZoneSettings.UpperBoundary = driver.GetZoneUpperBoundary(output, zoneNumber);
        ZoneSettings.Proportional = driver.GetZoneProportionalParameter(output, zoneNumber);
        ZoneSettings.Integral = driver.GetZoneIntegralParameter(output, zoneNumber);
        ZoneSettings.Derivative = driver.GetZoneDerivativeParameter(output, zoneNumber);
        ZoneSettings.ManualOutput = driver.GetZoneManualOutput(output, zoneNumber);
        ZoneSettings.OutputLimitInPercent = driver.GetZoneOutputLimit(output, zoneNumber);
        ZoneSettings.Range = driver.GetZoneRange(output, zoneNumber);
        ZoneSettings.InputChannel = driver.GetZoneInputChannel(output, zoneNumber);
        ZoneSettings.RampRate = driver.GetZoneRampRate(output, zoneNumber);
    }

    /// <inheritdoc />
    public override string ToScpi()
    {
        // Boundaries are sent in kelvin whatever unit they are stored in.
        var upperTemperature = ZoneSettings.UpperBoundary.ConvertTo(TemperatureUnits.Kelvin);
        // Field order after the output and zone numbers is boundary, P, I, D, manual output,
        // limit, range number, input channel name and ramp rate; the response carries the same
        // nine fields without those two numbers.
        return
            FormattableString.Invariant($"ZONE {(int)Output.Output},{ZoneSettings.ZoneNumber},{upperTemperature.Value},{ZoneSettings.Proportional},{ZoneSettings.Integral},{ZoneSettings.Derivative},{ZoneSettings.ManualOutput},{ZoneSettings.OutputLimitInPercent},{(int)ZoneSettings.Range},{ZoneSettings.InputChannel.ToString()},{ZoneSettings.RampRate}");
    }

    /// <inheritdoc />
    public override void FromScpi(string response)
    {
        var scpiCollection = response.Split(',');
        // The reply is read as kelvin and converted to the input's units, so 300 K becomes 26.85
        // when those units map to Celsius.
        ZoneSettings.UpperBoundary = Temperature.Kelvin(ScpiUtilities.ScpiConvert<double>(scpiCollection[0]))
            .ConvertTo(input?
                           .Units.ToTemperatureUnits() ??
                       TemperatureUnits.Kelvin);
        ZoneSettings.Proportional = ScpiUtilities.ScpiConvert<double>(scpiCollection[1]);
        ZoneSettings.Integral = ScpiUtilities.ScpiConvert<double>(scpiCollection[2]);
        ZoneSettings.Derivative = ScpiUtilities.ScpiConvert<double>(scpiCollection[3]);
        ZoneSettings.ManualOutput = ScpiUtilities.ScpiConvert<double>(scpiCollection[4]);
        ZoneSettings.OutputLimitInPercent = ScpiUtilities.ScpiConvert<double>(scpiCollection[5]);
        // The range arrives as its number and is cast straight to the enum.
        ZoneSettings.Range = (Ls346HeaterRange)ScpiUtilities.ScpiConvert<int>(scpiCollection[6]);
        ZoneSettings.InputChannel = ScpiUtilities.FromScpi<Ls346InputChannel>(scpiCollection[7]);
        ZoneSettings.RampRate = ScpiUtilities.ScpiConvert<double>(scpiCollection[8]);
    }

    /// <inheritdoc />
    public override void ToDriver(ILs346Driver driver)
    {
        driver.SetZoneSettings(ZoneSettings.Output.OutputChannelName(),
            ZoneSettings.ZoneNumber,
            ZoneSettings.UpperBoundary,
            ZoneSettings.Proportional,
            ZoneSettings.Integral,
            ZoneSettings.Derivative,
            ZoneSettings.ManualOutput,
            ZoneSettings.OutputLimitInPercent,
            ZoneSettings.Range,
            ZoneSettings.InputChannel,
            ZoneSettings.RampRate);
    }
}
