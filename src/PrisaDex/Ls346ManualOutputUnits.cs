using PrisaDex.MLInfrastructure;

namespace PrisaDex;

/// <summary>
/// Percentage is 0 and Watts is 1, from declaration order.
/// </summary>
[Scriptable]
public enum Ls346ManualOutputUnits
{
    /// <summary>
    /// Percent
    /// </summary>
    [Scriptable]
    Percentage, //Percent

    /// <summary>
    /// Watts
    /// </summary>
    [Scriptable]
    Watts,
}
