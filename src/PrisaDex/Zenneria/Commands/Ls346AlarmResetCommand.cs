using MCSPlatformCommon.Commands;

namespace PrisaDex.Zenneria.Commands;

/// <summary>
/// Takes no parameters; the SCPI text is a fixed keyword.
/// </summary>
public class Ls346AlarmResetCommand : Ls346ScpiCommand
{
    //Sends a Reset Alarm Status command
    /// <inheritdoc />
    public override string ToScpi()
    {
        return "ALMRST";
    }

    /// <inheritdoc />
    public override void ToDriver(ILs346Driver driver)
    {
        driver.AlarmReset();
    }
}
