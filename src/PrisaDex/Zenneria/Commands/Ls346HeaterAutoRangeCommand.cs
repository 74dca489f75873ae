/*
 * Reads and writes one heater output's auto-range flag, either as HTRAUTO text for the instrument
 * or through driver calls for simulation; the shared settings object is read when sending and
 * overwritten when a response or driver value arrives.
 */
using PrisaDex.MLInfrastructure;
using MCSPlatform.SensorCurves.Data;
using MCSPlatformCommon.Commands;

namespace PrisaDex.Zenneria.Commands;

public class Ls346HeaterAutoRangeCommand : Ls346ScpiCommand
{
    public Ls346HeaterAutoRangeCommand(Ls346OutputSettings output)
    {
        Output = output;
    }

    public Ls346OutputSettings Output { get; }

    //Queries the heater auto range setting
    public string HeaterAutoRangeQuery => $"HTRAUTO? {(int)Output.Output}";

    /// <inheritdoc />
    public override void SimulatorCallback(ILs346Driver driver)
    {
        Output.AutoRangeEnabled = driver.GetHeaterAutoRangeEnabled(Output.Output.OutputChannelName());
    }

    /// <inheritdoc />
    public override string ToScpi()
    {
        return $"HTRAUTO {(int)Output.Output},{(Output.AutoRangeEnabled ? 1 : 0)}";
    }

    /// <inheritdoc />
    public override void FromScpi(string response)
    {
        // Only the exact text "1" enables auto range; anything else, including text with
        // surrounding whitespace, reads as disabled.
        Output.AutoRangeEnabled = response == "1";
    }

    /// <inheritdoc />
    public override void ToDriver(ILs346Driver driver)
    {
        driver.SetHeaterAutoRangeEnabled(Output.Output.OutputChannelName(), Output.AutoRangeEnabled);
    }
}
