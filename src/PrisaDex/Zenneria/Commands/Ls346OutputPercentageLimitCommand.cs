/*
 * Transfers one output's percentage limit between the shared settings and either OUTLIMIT text or
 * the driver, depending on which method the caller invokes.
 */
using System.Globalization;
using PrisaDex.MLInfrastructure;
using MCSPlatform.SensorCurves.Data;
using MCSPlatformCommon.Commands;

namespace PrisaDex.Zenneria.Commands;

public class Ls346OutputPercentageLimitCommand : Ls346ScpiCommand
{
    public Ls346OutputPercentageLimitCommand(Ls346OutputSettings output)
    {
        Output = output;
    }

    public Ls346OutputSettings Output { get; }

    //Queries the output percentage limit
    public string OutputLimitQuery => $"OUTLIMIT? {(int)Output.Output}";

    /// <inheritdoc />
    public override void SimulatorCallback(ILs346Driver driver)
    {
        Output.OutputPercentageLimit = driver.GetOutputPercentageLimit(Output.Output.OutputChannelName());
    }

    /// <inheritdoc />
    public override string ToScpi()
    {
        // Invariant formatting keeps a dot as the decimal separator whatever the local culture, so
        // a limit of 75.5 on output 1 becomes "OUTLIMIT 1,75.5".
        return FormattableString.Invariant($"OUTLIMIT {(int)Output.Output},{Output.OutputPercentageLimit}");
    }

    /// <inheritdoc />
    public override void FromScpi(string response)
    {
        // A non-numeric response makes double.Parse throw FormatException and leaves the previous
        // limit in place.
        Output.OutputPercentageLimit = double.Parse(response, CultureInfo.InvariantCulture);
    }

    /// <inheritdoc />
    public override void ToDriver(ILs346Driver driver)
    {
        driver.SetOutputPercentageLimit(Output.Output.OutputChannelName(), Output.OutputPercentageLimit);
    }
}
