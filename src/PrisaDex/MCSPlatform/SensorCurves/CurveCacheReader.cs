/*
 * Builds a CurveDictionary from embedded .curve resources of an assembly whose names contain the
 * driver name. Each resource is parsed by the injected ICurveReader and keyed by the number in its
 * file name.
 */
using System.IO;
using System.Reflection;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    /// <summary>
    /// Creates a curve dictionary from .curve files locacted in the assembly resources.
    /// This should not include output curves or custom input curves.
    /// </summary>
    public class CurveCacheReader : ICurveCacheReader
    {
        private readonly ICurveReader curveReader;

        public CurveCacheReader(ICurveReader curveReader)
        {
            this.curveReader = curveReader;
        }

        public CurveDictionary ReadCurveCache(Assembly targetAssembly, string driverName)
        {
            string GetCurveName(string resourceName)
            {
                var parts = resourceName.Split('.');
                if (parts.Length < 2)
                {
                    return null;
                }

                // Keeps the last two dot-separated parts, e.g. "Ns.Curves.Curve 21 A.curve" gives
                // "Curve 21 A.curve"; names not starting with CURVE in any case are skipped.
                var name = parts[parts.Length - 2] + "." + parts[parts.Length - 1];
                return !name.ToUpper().StartsWith("CURVE") ? null : name;
            }

            int GetCurveKey(string curveName)
            {
                var words = curveName.Split(' ');
                // The second space-separated word must be a bare integer: "Curve 21 A.curve" gives
                // 21, while a missing word or one like "21.curve" throws.
                return int.Parse(words[1]);
            }

            var curveDictionary = new CurveDictionary();

            var resources = targetAssembly.GetManifestResourceNames();

            foreach (var resource in resources)
            {
                if (resource.Contains(driverName))
                {
                    var curveName = GetCurveName(resource);
                    if (curveName != null)
                    {
                        using (Stream stream = targetAssembly.GetManifestResourceStream(resource))
                        {
                            var curve = curveReader.ReadDotCurve(stream);
                            // Dictionary.Add throws if two resources yield the same curve number.
                            curveDictionary.Add(GetCurveKey(curveName), curve);
                        }
                    }
                }
            }

            return curveDictionary;
        }
    }
}
