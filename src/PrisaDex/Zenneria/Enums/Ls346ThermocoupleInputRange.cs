namespace PrisaDex.Zenneria.Enums;

/// <summary>
/// The only member, R50mV, has value 0.
/// </summary>
public enum Ls346ThermocoupleInputRange
{
    /// <summary>
    ///     ±50.000 mV
    /// </summary>
    R50mV,
}
