/*
 * Maps each curve format to the unit symbol of its sensor reading: mV, V or Ω.
 */
using System.ComponentModel;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    public static class CurveFormatsExtensions
    {
        public static string GetSensorUnit(this CurveFormats format)
        {
            switch (format)
            {
                case CurveFormats.MilliVolts:
                    return "mV";
                case CurveFormats.Volts:
                case CurveFormats.VoltsSpline:
                    return "V";
                case CurveFormats.Ohms:
                case CurveFormats.LogOhms:
                case CurveFormats.OhmsSpline:
                    return "Ω";
                default:
                    // Any value outside the six named formats throws InvalidEnumArgumentException.
                    throw new InvalidEnumArgumentException(nameof(format), (int)format, typeof(CurveFormats));
            }
        }
    }
}
