/*
 * Maps the five stability-detection settings of one output to and from an OUTSTABLE command or the
 * driver. Sending reads all five from the shared settings; a response or a simulator read
 * overwrites all five, in the same order the command lists them.
 */
using System.Globalization;
using PrisaDex.MLInfrastructure;
using MCSPlatform.SensorCurves.Data;
using MCSPlatformCommon.Commands;

namespace PrisaDex.Zenneria.Commands;

public class Ls346OutputStabilityCommand : Ls346ScpiCommand
{
    public Ls346OutputStabilityCommand(Ls346OutputSettings output)
    {
        Output = output;
    }

    public Ls346OutputSettings Output { get; }

    //Queries the output stability detection settings
    public string OutstableQuery => $"OUTSTABLE? {(int)Output.Output}";

    /// <inheritdoc />
    public override void SimulatorCallback(ILs346Driver driver)
    {
        var channel = Output.Output.OutputChannelName();
        Output.StabilityDetectionEnabled = driver.GetOutputStabilityDetectionEnabled(channel);
        Output.StabilitySetpointError = driver.GetOutputStabilitySetpointError(channel);
        Output.StabilitySettleTimeInSeconds = driver.GetOutputStabilitySettleTimeInSeconds(channel);
        Output.StabilityAudible = driver.GetOutputStabilityAudible(channel);
        Output.StabilityVisible = driver.GetOutputStabilityVisible(channel);
    }

    /// <inheritdoc />
    public override string ToScpi()
    {
        // Flags go out as 1 or 0, so detection enabled with error 0.5, settle time 30 s, silent
        // but visible, on output 1 gives "OUTSTABLE 1,1,0.5,30,0,1".
        return
            FormattableString.Invariant($"OUTSTABLE {(int)Output.Output},{(Output.StabilityDetectionEnabled ? 1 : 0)},{Output.StabilitySetpointError},{Output.StabilitySettleTimeInSeconds},{(Output.StabilityAudible ? 1 : 0)},{(Output.StabilityVisible ? 1 : 0)}");
    }

    /// <inheritdoc />
    public override void FromScpi(string response)
    {
        // The response carries no output number: fields 0 to 4 are enabled, setpoint error, settle
        // time, audible and visible; fewer than five fields throws IndexOutOfRangeException after
        // the earlier fields have already been stored.
        var responseCollection = response.Split(',');
        Output.StabilityDetectionEnabled = responseCollection[0] == "1";
        Output.StabilitySetpointError = double.Parse(responseCollection[1], CultureInfo.InvariantCulture);
        Output.StabilitySettleTimeInSeconds = double.Parse(responseCollection[2], CultureInfo.InvariantCulture);
        Output.StabilityAudible = responseCollection[3] == "1";
        Output.StabilityVisible = responseCollection[4] == "1";
    }

    /// <inheritdoc />
    public override void ToDriver(ILs346Driver driver)
    {
        driver.SetOutputStabilityDetection(Output.Output.OutputChannelName(),
            Output.StabilityDetectionEnabled,
            Output.StabilitySetpointError,
            Output.StabilitySettleTimeInSeconds,
            Output.StabilityAudible,
            Output.StabilityVisible);
    }
}
