// Stand-in for IVI VISA.NET (Ivi.Visa), which is not served here: the serial-port enums this repo's callers and the host's serial settings use.
namespace Ivi.Visa
{
    /// <summary>
    /// Ivi.Visa also defines Even, Mark and Space parity, more stop-bit modes and more flow-control
    /// flags, none of which are here.
    /// </summary>
    public enum SerialParity
    {
        None = 0,
        Odd = 1
    }

    public enum SerialStopBitsMode
    {
        One = 10
    }

    [Flags]
    public enum SerialFlowControlModes
    {
        None = 0
    }
}
