using System;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    /// <summary>
    /// An instrument that stores sensor curves: standard curves in the instrument locations, user curves in the user locations.
    /// </summary>
    public interface ISensorCurveInstrument
    {
        int FirstInstrumentCurveLocation { get; }

        int LastInstrumentCurveLocation { get; }

        int FirstUserCurveLocation { get; }

        int LastUserCurveLocation { get; }

        /// <summary>
        /// Location arguments are expected to lie within the instrument or user ranges given by the
        /// First and Last properties.
        /// </summary>
        int PointsInCurve(int location);

        bool HasCurveInLocation(int location);

        Curve ReadCurve(int location);

        void WriteCurve(int location, Curve curve);

        /// <summary>
        /// Same as the plain WriteCurve, but reports progress through the callback as a double.
        /// </summary>
        void WriteCurve(int location, Curve curve, Action<double> progressCallback);

        void DeleteCurve(int location);

        CurveDictionary GetAllUserCurves();

        CurveDictionary GetAllInstrumentCurves();
    }
}
