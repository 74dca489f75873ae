using System.ComponentModel;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    /// <summary>
    /// The data format of a curve: the file's "Data Format" code and the instrument's curve header format code.
    /// The description is the units text used in the file headers.
    /// </summary>
    public enum CurveFormats
    {
        /// <summary>
        /// The integer values are written as the Data Format code. The writer treats every value
        /// from VoltsSpline upward as a spline format, so the order matters.
        /// </summary>
        [Description("mV")]
        MilliVolts = 1,
        [Description("V")]
        Volts = 2,
        [Description("Ohms")]
        Ohms = 3,
        [Description("Log Ohms")]
        LogOhms = 4,
        [Description("V")]
        VoltsSpline = 5,
        [Description("Ohms")]
        OhmsSpline = 6
    }
}
