/*
 * Reads a driver's curve cache, by driver name, from an assembly.
 */
using System.Reflection;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    public interface ICurveCacheReader
    {
        CurveDictionary ReadCurveCache(Assembly targetAssembly, string driverName);
    }
}
