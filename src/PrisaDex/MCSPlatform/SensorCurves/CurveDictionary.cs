/*
 * Dictionary of curves keyed by curve number, with a deep Copy and a value-based Equals that pairs
 * curves by key and compares them with Curve.Equals.
 */
using System;
using System.Collections.Generic;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    public class CurveDictionary : Dictionary<int, Curve>
    {
        public CurveDictionary Copy()
        {
            var curveDictionary = new CurveDictionary();
            foreach (KeyValuePair<int, Curve> curvePair in this)
            {
                // Curve.Copy duplicates each curve and its breakpoints, so the result shares no
                // Curve objects with this one.
                curveDictionary.Add(curvePair.Key, curvePair.Value.Copy());
            }

            return curveDictionary;
        }

        public override bool Equals(object obj)
        {
            CurveDictionary other = obj as CurveDictionary;

            if (other == null)
            {
                return false;
            }

            if (Count != other.Count)
            {
                return false;
            }

            foreach (var curvePair in this)
            {
                Curve otherValue;
                if (!other.TryGetValue(curvePair.Key, out otherValue))
                {
                    return false;
                }

                if (!curvePair.Value.Equals(otherValue))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Calling this throws, so instances cannot serve as keys in hash-based collections.
            throw new NotImplementedException($"{nameof(CurveDictionary)} does not implement GetHashCode.");
        }
    }
}
