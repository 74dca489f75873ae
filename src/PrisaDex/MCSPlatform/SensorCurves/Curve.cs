/*
 * Models a sensor calibration curve: header fields (format, name, serial number, limit) plus an
 * observable list of Breakpoint objects, with values derived from them for display and file
 * output. The constructor hooks the collection through a weak handler, and each added breakpoint
 * gets a weak PropertyChanged handler in turn. Editing the list or any breakpoint therefore
 * re-raises the breakpoint-derived notifications and runs ValidateModel. Changing Limit, Name or
 * SerialNumber also revalidates against CurveValidator.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using FluentValidation.Results;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Models;
using PrisaDex.MLInfrastructure.Types;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    [DataContract(Namespace = "")]
    public class Curve : ModelBase
    {
        private CurveFormats format;
        private string limit;
        private string name;
        private string serialNumber;

        private readonly CurveValidator validator;

        /// <summary>
        /// Get-only, so callers edit the contents rather than swap the collection, which keeps the
        /// constructor's change handler attached.
        /// </summary>
        [DataMember]
        public ObservableCollection<Breakpoint> Breakpoints { get; } = new ObservableCollection<Breakpoint>();

        /// <summary>
        /// Default constructor. Initializes properties with default values.
        /// </summary>
        public Curve()
        {
            // Fields are set directly rather than through the properties, so construction raises
            // no notifications and runs no validation; these are the values IsDefault checks for.
            format = CurveFormats.MilliVolts;
            limit = string.Empty;
            name = string.Empty;
            serialNumber = string.Empty;

            validator = new CurveValidator();

            MLInfrastructure.Utilities.AddWeakCollectionChangedHandler(Breakpoints, Breakpoints_CollectionChanged);
        }

        /// <summary>
        /// The curve's Breakpoints, sorted by Sensor value.
        /// </summary>
        public System.Collections.Generic.List<Breakpoint> SortedBreakpoints => Breakpoints.OrderBy(bp => bp.Sensor).ToList();

        /// <summary>
        /// The coefficient to use in the curve header, "1" for negative TC, and "2" for positive TC.
        /// </summary>
        public string Coefficient => TemperatureCoefficient == TemperatureCoefficients.Negative ? "1" : "2";

        /// <summary>
        /// Indicates whether the state of the object is the default configuration.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                // True only for the state the constructor leaves: no breakpoints, MilliVolts, and
                // null or empty Limit, Name and SerialNumber.
                return Breakpoints.Count == 0
                       && Format == CurveFormats.MilliVolts
                       && string.IsNullOrEmpty(Limit)
                       && string.IsNullOrEmpty(Name)
                       && string.IsNullOrEmpty(SerialNumber);
            }
        }

        #region public properties
        [DataMember]
        public CurveFormats Format
        {
            get => format;
            set
            {
                // SetProperty returns true only on a real change; the four properties raised here
                // are computed from Format and would otherwise show stale values.
                if (SetProperty(ref format, value))
                {
                    RaisePropertyChanged(nameof(IsSpline));
                    RaisePropertyChanged(nameof(NegativeSensorValuesAllowed));
                    RaisePropertyChanged(nameof(DataType));
                    RaisePropertyChanged(nameof(UnitsType));
                }
            }
        }

        public DataType DataType
        {
            get
            {
                // Groups the six known formats by measured quantity; any other value, such as an
                // int cast to CurveFormats that matches no member, throws NotSupportedException.
                switch (Format)
                {
                    case CurveFormats.MilliVolts:
                    case CurveFormats.Volts:
                    case CurveFormats.VoltsSpline:
                        return DataType.Voltage;
                    case CurveFormats.Ohms:
                    case CurveFormats.LogOhms:
                    case CurveFormats.OhmsSpline:
                        return DataType.Resistance;
                    default:
                        throw new NotSupportedException("Unrecognized Unit Type");
                }
            }
        }

        [DataMember]
        public string Limit
        {
            get => limit;
            set
            {
                if (SetProperty(ref limit, value))
                {
                    ValidateModel();
                }
            }
        }

        [DataMember]
        public string Name
        {
            get => name;
            set
            {
                if (SetProperty(ref name, value))
                {
                    ValidateModel();
                }
            }
        }

        [DataMember]
        public string SerialNumber
        {
            get => serialNumber;
            set
            {
                if (SetProperty(ref serialNumber, value))
                {
                    ValidateModel();
                }
            }
        }

        /// <summary>
        /// Reads the field directly; the writer emits a Curvature column only when this is true.
        /// </summary>
        public bool IsSpline => format == CurveFormats.OhmsSpline || format == CurveFormats.VoltsSpline;

        public bool NegativeSensorValuesAllowed => format == CurveFormats.MilliVolts;
        #endregion

        #region private properties
        private enum TemperatureCoefficients
        {
            [Description("Negative")]
            Negative = 0,
            [Description("Positive")]
            Positive = 1
        };

        private TemperatureCoefficients TemperatureCoefficient
        {
            get
            {
                // With fewer than two breakpoints there is no slope to judge, so the curve reports
                // Negative, header coefficient "1".
                if (Breakpoints.Count < 2)
                {
                    return TemperatureCoefficients.Negative;
                }

                // Looks only at the two lowest sensor values. Example: (0.1, 300 K) then (0.2, 310
                // K) gives Positive and Coefficient "2"; (0.1, 310 K) then (0.2, 300 K) gives
                // Negative, as do equal temperatures.
                var points = Breakpoints.OrderBy(bp => bp.Sensor).Take(2).ToList();
                return points[0].Temperature < points[1].Temperature ? TemperatureCoefficients.Positive : TemperatureCoefficients.Negative;
            }
        }

        public string CoefficientType => TemperatureCoefficient.GetDescription();

        public string UnitsType => Format.GetDescription();
        #endregion

        #region public functions
        /// <summary>
        /// Compares by value: same breakpoint count and header strings, then breakpoints paired
        /// after sorting by Sensor, so the same points in a different order still match. Each pair
        /// uses Breakpoint.Equals with its 1e-50 tolerance, and ties in Sensor keep collection
        /// order because OrderBy is stable.
        /// </summary>
        public bool Equals(Curve curve)
        {
            if (ReferenceEquals(this, curve))
            {
                return true;
            }

            if (curve == null)
            {
                return false;
            }

            // Checked before the loop, which indexes the other curve's sorted list using this
            // curve's count.
            if (Breakpoints.Count != curve.Breakpoints.Count)
            {
                return false;
            }

            if (Format != curve.Format || Limit != curve.Limit || Name != curve.Name || SerialNumber != curve.SerialNumber)
            {
                return false;
            }

            for (var i = 0; i < SortedBreakpoints.Count; ++i)
            {
                if (!SortedBreakpoints[i].Equals(curve.SortedBreakpoints[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public Curve Copy()
        {
            // The initializer goes through the setters, so the copy validates its string fields as
            // they are assigned.
            var curve = new Curve
            {
                Format = this.Format,
                Limit = this.Limit,
                Name = this.Name,
                SerialNumber = this.SerialNumber
            };

            // Breakpoint.Copy gives the copy its own points, so editing them leaves this curve
            // untouched; each Add fires the copy's collection handler.
            foreach (var bp in this.Breakpoints)
            {
                curve.Breakpoints.Add(bp.Copy());
            }

            return curve;
        }
        #endregion

        #region private functions
        protected override ValidationResult Validate()
        {
            return validator.Validate(this);
        }

        private void Breakpoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add and Replace attach the weak per-breakpoint handler to incoming items so later
            // edits to their values are noticed.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (Breakpoint bp in e.NewItems)
                {
                    MLInfrastructure.Utilities.AddWeakPropertyChangedHandler(bp, Breakpoint_PropertyChanged);
                }
            }

            // Remove and Replace detach it from outgoing items. Other actions, such as Move or
            // Reset, skip both loops and only raise notifications and revalidate.
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (Breakpoint bp in e.OldItems)
                {
                    MLInfrastructure.Utilities.RemoveWeakPropertyChangedHandler(bp, Breakpoint_PropertyChanged);
                }
            }

            // Any collection change can alter the coefficient, so the derived properties are
            // re-raised and the curve revalidated.
            RaiseBreakpointPropertiesChanged();
            ValidateModel();
        }

        private void Breakpoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseBreakpointPropertiesChanged();
            ValidateModel();
        }

        /// <summary>
        /// TemperatureCoefficient is private, but its name is still raised alongside the public
        /// CoefficientType that reads it.
        /// </summary>
        private void RaiseBreakpointPropertiesChanged()
        {
            RaisePropertyChanged(nameof(Breakpoints));
            RaisePropertyChanged(nameof(TemperatureCoefficient));
            RaisePropertyChanged(nameof(CoefficientType));
        }
        #endregion
    }
}
