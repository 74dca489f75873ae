/*
 * Builds a Curve either from a named file or from a stream.
 */
using System.IO;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    public interface ICurveReader
    {
        Curve ReadFile(string filename);

        Curve ReadDotCurve(Stream curveStream);
    }
}
