using System;
using Newtonsoft.Json;
using Prism.Mvvm;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    /// <summary>
    /// Every setter goes through SetProperty, which updates the field and raises PropertyChanged
    /// only when the new value differs, so bound views refresh on real edits.
    /// </summary>
    public class Breakpoint : BindableBase
    {
        private double sensor;
        private double temperature;
        private double curvature;
        /// <summary>
        /// Tolerance used by IsZero and Equals. At 1e-50 it is far below double spacing for
        /// ordinary values, so 1.0 and 1.0000000000000002 compare unequal; it only absorbs
        /// differences between values already near zero.
        /// </summary>
        private const double ConsideredToBeZero = 1e-50;

        /// <summary>
        /// Default constructor to support serialization/deserialization; properties will default to their default value.
        /// </summary>
        public Breakpoint()
        { }

        /// <summary>
        /// Creates a new Breakpoint from the provided values.
        /// </summary>
        /// <param name="sensor">The breakpoint sensor value.</param>
        /// <param name="temperature">The breakpoint supplied temperature.</param>
        public Breakpoint(double sensor, double temperature)
        {
            // PropertyChanged is raised here too, but no handler can be subscribed before the
            // constructor returns. Curvature keeps its default of 0.
            Sensor = sensor;
            Temperature = temperature;
        }

        /// <summary>
        /// Creates a new Breakpoint from the provided values.
        /// </summary>
        /// <param name="sensor">The breakpoint sensor value.</param>
        /// <param name="temperature">The breakpoint supplied temperature.</param>
        /// <param name="curvature">The breakpoint supplied curvature.</param>
        public Breakpoint(double sensor, double temperature, double curvature)
        {
            Sensor = sensor;
            Temperature = temperature;
            Curvature = curvature;
        }

        /// <summary>
        /// Returns True if the absolute value of the Sensor &lt; 1E-6 or &gt; 999,999 V/Ω,
        /// or the absolute value of the Temperature &lt; 1E-6 or &gt; 999,999 K
        /// </summary>
        public bool IsOutOfRange => System.Math.Abs(Sensor) > 999999d
            || System.Math.Abs(Temperature) > 999999d
            || System.Math.Abs(Sensor) < 1E-6
            || System.Math.Abs(Temperature) < 1E-6;

        /// <summary>
        /// Returns True if the absolute value of both the Sensor AND Temperature are less than 1E-50.
        /// </summary>
        public bool IsZero => System.Math.Abs(Sensor) < ConsideredToBeZero && System.Math.Abs(Temperature) < ConsideredToBeZero;

        /// <summary>
        /// The sensor value of the breakpoint.
        /// The unit of the value should be determined by the format of the curve it belongs to.
        /// </summary>
        public double Sensor
        {
            get => sensor;
            set => SetProperty(ref sensor, value);
        }

        /// <summary>
        /// The temperature value of the breakpoint, represented as Kelvin.
        /// </summary>
        public double Temperature
        {
            get => temperature;
            set => SetProperty(ref temperature, value);
        }

        /// <summary>
        /// The curvature of the breakpoint.
        /// Only valid if being used as a spline curve; this value will be ignored otherwise.
        /// </summary>
        public double Curvature
        {
            get => curvature;
            set => SetProperty(ref curvature, value);
        }

        /// <summary>
        /// Determines if two sensor curve breakpoints are equal by comparing approximate values.
        /// </summary>
        /// <param name="other">The other Breakpoint to compare to.</param>
        /// <returns>True if this breakpoint is approximately equal to the other breakpoint, false otherwise.</returns>
        public bool Equals(Breakpoint other)
        {
            // All three fields must match, so breakpoints differing only in Curvature are unequal
            // even on curves that ignore it.
            return (System.Math.Abs(Sensor - other.Sensor) < ConsideredToBeZero)
                   && (System.Math.Abs(Temperature - other.Temperature) < ConsideredToBeZero)
                   && (System.Math.Abs(Curvature - other.Curvature) < ConsideredToBeZero);
        }

        /// <summary>
        /// Create a copy of this object to create a deep copy
        /// </summary>
        /// <returns></returns>
        public Breakpoint Copy()
        {
            // The three-argument constructor carries Curvature over; the copy shares no change
            // subscribers with this instance.
            return new Breakpoint(Sensor, Temperature, Curvature);
        }
    }
}
