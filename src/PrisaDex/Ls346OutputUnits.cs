using PrisaDex.MLInfrastructure;
using System.ComponentModel;

namespace PrisaDex;

/// <summary>
/// Power is 0 and Current is 1; Description supplies display text.
/// </summary>
[Scriptable]
public enum Ls346OutputUnits
{
    /// <summary>
    ///     Watts
    /// </summary>
    [Scriptable] [Description("Power")] Power, //Watts

    /// <summary>
    ///     Amps
    /// </summary>
    [Scriptable] [Description("Current")] Current, //Amps
}
