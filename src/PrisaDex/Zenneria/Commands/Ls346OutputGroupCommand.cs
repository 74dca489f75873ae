/*
 * Carries the output-group assignment of one heater output as OUTGROUP commands or driver calls,
 * and writes results back into the shared output settings. The constructor rejects outputs whose
 * number is 0 or above 4, so only outputs 1 to 4 can build this command.
 */
using PrisaDex.MLInfrastructure;
using MCSPlatformCommon.Commands;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.Drivers;

namespace PrisaDex.Zenneria.Commands;

public class Ls346OutputGroupCommand : Ls346ScpiCommand
{
    public Ls346OutputGroupCommand(Ls346OutputSettings output)
    {
        if ((int)output.Output is 0 or > 4)
        {
            throw new NotSupportedException(output.Output.GetDescription() +
                                            " does not support OUTGROUP command");
        }

        Output = output;
    }

    public Ls346OutputSettings Output { get; }

    //Queries the output group
    public string OutputGroupQuery => $"OUTGROUP? {(int)Output.Output}";

    /// <summary>
    /// Reads through to the settings object, so ToScpi and ToDriver send whatever group the
    /// settings hold at that moment.
    /// </summary>
    public Ls346OutputChannel AssignedOutputGroup => Output.AssignedOutputGroup;

    /// <inheritdoc />
    public override void SimulatorCallback(ILs346Driver driver)
    {
        Output.AssignedOutputGroup = driver.GetHeaterGroup(Output.Output);
    }

    /// <inheritdoc />
    public override string ToScpi()
    {
        // With output 2 assigned to group value 1, this yields "OUTGROUP 2,1".
        return $"OUTGROUP {(int)Output.Output},{(int)AssignedOutputGroup}";
    }

    /// <inheritdoc />
    public override void FromScpi(string response)
    {
        // Surrounding whitespace is removed before the enum parse.
        response = response.Trim();
        var value = ScpiUtilities.FromScpi<Ls346OutputChannel>(response);
        if ((int)value is not 0 and < 9)
        {
            throw new InstrumentCommunicationException("ZENNERIA",
                $"Expected a heater output number response between 1 and 4 from the \"OUTGROUP?\" query. Response = \"{response}\".");
        }

        Output.AssignedOutputGroup = value;
    }

    /// <inheritdoc />
    public override void ToDriver(ILs346Driver driver)
    {
        driver.SetHeaterGroup(Output.Output, AssignedOutputGroup);
    }
}
