using PrisaDex.MLInfrastructure;
using System.ComponentModel;

namespace PrisaDex;

/// <summary>
/// Members take implicit values 0, 1 and 2, so reordering them changes the numbers.
/// </summary>
[Scriptable]
public enum Ls346HeaterStatus
{
    /// <summary>
    /// The heater is okay.
    /// </summary>
    OK,

    /// <summary>
    /// Either the heater is open or no heater is present
    /// </summary>
    [Description("Heater open")]
    HeaterOpen,

    /// <summary>
    /// Heater is shorted.
    /// </summary>
    [Description("Heater short")]
    HeaterShort,
}
