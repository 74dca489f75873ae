using PrisaDex.MLInfrastructure;

namespace PrisaDex;

/// <summary>
/// Each flag is a single bit, so states combine with bitwise OR: SetpointRamping 2, Stabilizing 16,
/// Stable 32, WarmupMode 64, Warm 128; None is 0.
/// </summary>
[Scriptable]
[Flags]
public enum Ls346OutputOperationStatus
{
    /// <summary>
    /// The output is performing no actions.
    /// </summary>
    None = 0x0,

    /// <summary>
    /// The output is ramping towards the setpoint.
    /// </summary>
    SetpointRamping = 1 << 0x1,

    /// <summary>
    /// The output is stabilizing has reached the setpoint, but the device has not determined that the heater is actually stable.
    /// </summary>
    Stabilizing = 1 << 0x4,

    /// <summary>
    /// The output is stable.
    /// </summary>
    Stable = 1 << 0x5,

    /// <summary>
    /// The output is waiting to warm heater line (<see cref="Ls346OutputChannel.OutputCurrent"/> specific.
    /// </summary>
    WarmupMode = 1 << 0x6,

    /// <summary>
    /// The output is warm (<see cref="Ls346OutputChannel.OutputCurrent"/> specific.
    /// </summary>
    Warm = 1 << 0x7,
}
