// Stand-in for IVI VISA.NET (Ivi.Visa), which is not served here: the serial-port enums this repo's callers and the host's serial settings use.
namespace Ivi.Visa
{
    public enum SerialParity
    {
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4
    }

    public enum SerialStopBitsMode
    {
        One = 10,
        OneAndOneHalf = 15,
        Two = 20
    }

    [Flags]
    public enum SerialFlowControlModes
    {
        None = 0,
        XOnXOff = 1,
        RtsCts = 2,
        DtrDsr = 4
    }
}
