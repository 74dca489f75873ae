/*
 * Recalibrates a sensor curve's breakpoint temperatures against measured (Sensor, Temperature)
 * adjustment pairs. AdjustCurve sorts breakpoints by temperature, builds a control-point table
 * anchored at (273, 273), then remaps breakpoints below 273 and above 323 by piecewise-linear
 * interpolation, leaving those from 273 to 323 inclusive unchanged. Afterwards leading negative
 * temperatures are dropped along with their sensor values, the rest are rounded to two decimals,
 * and a copy of the input curve receives the new breakpoints. The temperature and sensor arrays
 * stay index-aligned throughout, and only temperatures are changed.
 */
using PrisaDex.MLInfrastructure;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    public static class CurveAdjuster
    {
        /// <summary>
        /// Appended to every control-point table as the (273, 273) anchor, and the exclusive upper
        /// bound of breakpoints remapped by AdjustLowTemperatures.
        /// </summary>
        private const double RoomTemperatureKelvin = 273.0;
        /// <summary>
        /// Only breakpoints strictly above this value are remapped by AdjustHighTemperatures.
        /// </summary>
        private const double HighTemperatureThresholdKelvin = 323.0;

        public static Curve AdjustCurve(Curve curve, IReadOnlyCollection<(double Sensor, double Temperature)> adjustmentTemperatures)
        {
            ValidateCurve(curve);

            // Ascending order is required: AdjustLowTemperatures stops at the first temperature
            // not below 273, and RemoveLeadingNegativeTemperatures trims only from the front.
            var breakPoints = curve.Breakpoints.OrderBy(breakpoint => breakpoint.Temperature).ToList();
            var controlPoints = PrepareControlPoints(adjustmentTemperatures);
            var temperatures = breakPoints.Select(breakpoint => breakpoint.Temperature).ToArray();
            var sensorUnits = breakPoints.Select(breakpoint => breakpoint.Sensor).ToArray();

            AdjustLowTemperatures(temperatures, controlPoints);
            AdjustHighTemperatures(temperatures, controlPoints);

            // Passed by ref because trimming replaces both arrays with shorter ones.
            RemoveLeadingNegativeTemperatures(ref temperatures, ref sensorUnits);
            RoundTemperatures(temperatures);
            return CreateAdjustedCurve(curve, temperatures, sensorUnits);
        }

        /// <summary>
        /// Rejecting an empty breakpoint list here means later steps always have at least one
        /// breakpoint to work on.
        /// </summary>
        public static void ValidateCurve(Curve curve)
        {
            ArgumentNullException.ThrowIfNull(curve, nameof(curve));

            if (curve.Breakpoints.Count == 0)
            {
                throw new InvalidOperationException("Open a curve before making an adjustment.");
            }
        }

        public static Curve CreateAdjustedCurve(Curve curve, double[] temperatures, double[] sensorUnits)
        {
            var adjustedCurve = curve.Copy();
            adjustedCurve.Breakpoints.Clear();

            // Breakpoints are rebuilt by index, so sensorUnits must be at least as long as
            // temperatures.
            for (var index = 0; index < temperatures.Length; index++)
            {
                adjustedCurve.Breakpoints.Add(new Breakpoint(sensorUnits[index], temperatures[index]));
            }

            return adjustedCurve;
        }

        public static List<(double Sensor, double Temperature)> PrepareControlPoints(
            IReadOnlyCollection<(double Sensor, double Temperature)> adjustmentTemperatures
        )
        {
            ArgumentNullException.ThrowIfNull(adjustmentTemperatures, nameof(adjustmentTemperatures));

            // Drops points with a zero sensor or temperature, or with either value equal to 273 by
            // MathHelper.AreEqual, then adds the anchor and sorts by sensor. Example: [(250, 245),
            // (0, 5), (350, 348)] becomes [(250, 245), (273, 273), (350, 348)].
            var controlPoints = adjustmentTemperatures
                .Where(point =>
                    point.Sensor != 0 && point.Temperature != 0 && !MathHelper.AreEqual(point.Sensor, RoomTemperatureKelvin) && !MathHelper.AreEqual(point.Temperature, RoomTemperatureKelvin)
                )
                .Append((Sensor: RoomTemperatureKelvin, Temperature: RoomTemperatureKelvin))
                .OrderBy(point => point.Sensor)
                .ToList();

            // A single entry is only the anchor, meaning no usable adjustment point survived
            // filtering.
            if (controlPoints.Count == 1)
            {
                throw new InvalidOperationException("At least one adjustment point is required to apply a correction.");
            }

            // Distinct sensor values also keep Interpolate from dividing by a zero span.
            if (controlPoints.Select(point => point.Sensor).Distinct().Count() != controlPoints.Count)
            {
                throw new ArgumentException("Measured adjustment temperatures must be unique.", nameof(adjustmentTemperatures));
            }

            return controlPoints;
        }

        public static void AdjustLowTemperatures(double[] temperatures, IReadOnlyList<(double Sensor, double Temperature)> controlPoints)
        {
            // The list is sorted by sensor, so a first point at or above 273 means no control
            // point lies below the anchor.
            if (controlPoints[0].Sensor >= RoomTemperatureKelvin)
            {
                return;
            }

            // Stops at the first temperature of 273 or more, relying on the ascending order set in
            // AdjustCurve.
            for (var index = 0; index < temperatures.Length && temperatures[index] < RoomTemperatureKelvin; index++)
            {
                temperatures[index] = MapTemperature(temperatures[index], controlPoints);
            }
        }

        public static void AdjustHighTemperatures(double[] temperatures, IReadOnlyList<(double Sensor, double Temperature)> controlPoints)
        {
            // A last point at or below 273 means no control point lies above the anchor, so high
            // temperatures stay as they are.
            if (controlPoints[^1].Sensor <= RoomTemperatureKelvin)
            {
                return;
            }

            for (var index = 0; index < temperatures.Length; index++)
            {
                if (temperatures[index] > HighTemperatureThresholdKelvin)
                {
                    temperatures[index] = MapTemperature(temperatures[index], controlPoints);
                }
            }
        }

        /// <summary>
        /// Needs at least two control points, which PrepareControlPoints guarantees.
        /// </summary>
        public static double MapTemperature(double temperature, IReadOnlyList<(double Sensor, double Temperature)> controlPoints)
        {
            // Below the first sensor value the outermost segment is extrapolated: with [(250,
            // 245), (273, 273)], 200 maps to about 184.13.
            if (temperature <= controlPoints[0].Sensor)
            {
                return Interpolate(temperature, controlPoints[0], controlPoints[1]);
            }

            for (var index = 0; index < controlPoints.Count - 1; index++)
            {
                var lowerPoint = controlPoints[index];
                var upperPoint = controlPoints[index + 1];

                // The first segment whose upper sensor value reaches the temperature is used;
                // anything past the last sensor value falls through to extrapolation.
                if (temperature <= upperPoint.Sensor)
                {
                    return Interpolate(temperature, lowerPoint, upperPoint);
                }
            }

            return Interpolate(temperature, controlPoints[^2], controlPoints[^1]);
        }

        public static double Interpolate(double temperature, (double Sensor, double Temperature) lowerPoint, (double Sensor, double Temperature) upperPoint)
        {
            var sensorSpan = upperPoint.Sensor - lowerPoint.Sensor;
            // The fraction falls outside 0 to 1 when extrapolating. Example: 260 between (250,
            // 245) and (273, 273) gives 10/23, and 245 + 10/23 × 28 ≈ 257.17.
            var fraction = (temperature - lowerPoint.Sensor) / sensorSpan;

            return lowerPoint.Temperature + fraction * (upperPoint.Temperature - lowerPoint.Temperature);
        }

        public static void RemoveLeadingNegativeTemperatures(ref double[] temperatures, ref double[] sensorUnits)
        {
            var negativeTemperatureCount = 0;

            // Counts only the leading run; negatives after a non-negative value are kept.
            while (negativeTemperatureCount < temperatures.Length && temperatures[negativeTemperatureCount] < 0)
            {
                negativeTemperatureCount++;
            }

            if (negativeTemperatureCount == temperatures.Length)
            {
                throw new InvalidOperationException("The adjustment produced no non-negative temperatures.");
            }

            if (negativeTemperatureCount > 0)
            {
                // The same count is skipped from both arrays so each sensor value stays paired
                // with its temperature.
                temperatures = temperatures.Skip(negativeTemperatureCount).ToArray();
                sensorUnits = sensorUnits.Skip(negativeTemperatureCount).ToArray();
            }
        }

        public static void RoundTemperatures(double[] temperatures)
        {
            for (var index = 0; index < temperatures.Length; index++)
            {
                // Ties go to the even digit, so 257.125 becomes 257.12.
                temperatures[index] = Math.Round(temperatures[index], 2, MidpointRounding.ToEven);
            }
        }
    }
}
