/*
 * Serializable model of one control zone for an output channel: an upper temperature boundary, PID
 * gains, manual output, output limit, heater range, input channel and ramp rate. The boundary
 * setter and the numeric setters act only on a real change, then call ValidateModel and raise
 * ErrorMessage so bound views show the validator's current messages. IsActive is derived from the
 * boundary being above zero kelvin, and several read-only formatted strings serve display.
 * Equality covers the output and the settings but not ZoneNumber, and the hash uses only Output.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using FluentValidation.Results;
using PrisaDex.Zenneria.Validators;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.Models;
using PrisaDex.MLInfrastructure.Services;
using SciChart.Core.Extensions;

namespace PrisaDex.Zenneria
{
    [DataContract(Namespace = "")]
    public class Ls346Zone : ModelBase
    {
        #region Fields

        /// <summary>
        /// Each zone holds its own validator, which Validate runs against this instance.
        /// </summary>
        private readonly Ls346ZoneValidator zoneValidator = new Ls346ZoneValidator();
        private int zoneNumber;
        /// <summary>
        /// Starting at zero kelvin keeps a new zone inactive until a boundary is set.
        /// </summary>
        private Temperature upperBoundary = Temperature.Kelvin(0);
        private double proportional = 0.1;
        private double integral = 0.1;
        private double derivative;
        private double manualOutput;
        private Ls346ManualOutputUnits manualOutputUnits;
        private double outputLimitInPercent;
        private Ls346HeaterRange range;
        private Ls346InputChannel inputChannel;
        private double rampRate;
        private Ls346OutputChannel output;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Output has a private setter and no notification, so the field is assigned directly;
        /// ZoneNumber goes through its notifying property.
        /// </summary>
        public Ls346Zone(Ls346OutputChannel outputChannel, int zoneNumber)
        {
            output = outputChannel;
            ZoneNumber = zoneNumber;
        }

        [JsonConstructor]
        private Ls346Zone()
        {
        }

        #endregion

        #region Public Properties

        [DataMember]
        public Ls346OutputChannel Output
        {
            get => output;
            private set => output = value;
        }

        /// <summary>
        /// The boundary is converted to kelvin so any unit compares against zero: 20 °C is 293.15 K
        /// and active, while 0 K or a null boundary counts as 0 and inactive.
        /// </summary>
        public bool IsActive => (UpperBoundary?.ConvertTo(TemperatureUnits.Kelvin).Value ?? 0) > 0;

        #endregion

        [DataMember]
        public int ZoneNumber
        {
            get => zoneNumber;
            set => SetProperty(ref zoneNumber, value);
        }

        [DataMember]
        public Temperature UpperBoundary
        {
            get => upperBoundary;
            set
            {
                // Returns early only when units and value both match, so the same temperature
                // restated in another unit is still stored, notified and validated.
                if (upperBoundary.Units == value.Units && upperBoundary.Equals(value))
                {
                    return;
                }

                // Read before the assignment so IsActive is announced only when the new boundary
                // moves the zone across zero kelvin.
                var wasActive = IsActive;
                upperBoundary = value;
                this.RaisePropertyChanged();
                // Validation runs before ErrorMessage is raised, so the message read by views
                // reflects the new value.
                ValidateModel();

                if (IsActive != wasActive)
                {
                    this.RaisePropertyChanged(nameof(IsActive));
                }

                RaisePropertyChanged(nameof(ErrorMessage));
                RaisePropertyChanged(nameof(FormattedUpperBoundary));
            }
        }

        [DataMember]
        public double Proportional
        {
            get => proportional;
            set
            {
                // SetProperty reports false for an unchanged value, which skips validation and the
                // ErrorMessage notification; the other numeric setters follow the same pattern.
                if (!SetProperty(ref proportional, value))
                {
                    return;
                }

                ValidateModel();
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        [DataMember]
        public double Integral
        {
            get => integral;
            set
            {
                if (!SetProperty(ref integral, value))
                {
                    return;
                }

                ValidateModel();
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        [DataMember]
        public double Derivative
        {
            get => derivative;
            set
            {
                if (!SetProperty(ref derivative, value))
                {
                    return;
                }

                ValidateModel();
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        [DataMember]
        public double ManualOutput
        {
            get => manualOutput;
            set
            {
                if (!SetProperty(ref manualOutput, value))
                {
                    return;
                }

                ValidateModel();
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        [DataMember]
        public Ls346ManualOutputUnits ManualOutputUnits
        {
            get => manualOutputUnits;
            set => SetProperty(ref manualOutputUnits, value);
        }

        /// <summary>
        /// Percentage units show "%" and any other unit shows "W", so 50 in percent reads "50 %".
        /// </summary>
        public string FormattedManualOutput => $"{ManualOutput} {(ManualOutputUnits == Ls346ManualOutputUnits.Percentage ? "%" : "W")}";

        [DataMember]
        public double OutputLimitInPercent
        {
            get => outputLimitInPercent;
            set
            {
                if (!SetProperty(ref outputLimitInPercent, value))
                {
                    return;
                }

                ValidateModel();
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        public string FormattedOutputLimit => $"{OutputLimitInPercent}%";

        [DataMember]
        public Ls346HeaterRange Range
        {
            get => range;
            set => SetProperty(ref range, value);
        }

        public string RangeDisplayValue
        {
            get
            {
                // Three heater ranges get short labels; any other value falls back to its enum
                // name.
                switch (Range)
                {
                    case Ls346HeaterRange.Off:
                        return "Off";
                    case Ls346HeaterRange.LowOrOn:
                        return "Low";
                    case Ls346HeaterRange.High:
                        return "High";
                    default:
                        return Range.ToString();
                }
            }
        }

        [DataMember]
        public Ls346InputChannel InputChannel
        {
            get => inputChannel;
            set => SetProperty(ref inputChannel, value);
        }

        [DataMember]
        public double RampRate
        {
            get => rampRate;
            set
            {
                if (!SetProperty(ref rampRate, value))
                {
                    return;
                }

                ValidateModel();
                RaisePropertyChanged(nameof(ErrorMessage));
                // RampRateDisplayValue is derived from RampRate, so it is raised here to keep the
                // shown text current.
                RaisePropertyChanged(nameof(RampRateDisplayValue));
            }
        }

        public string RampRateDisplayValue => $"{RampRate} °/min";

        /// <summary>
        /// Empty when the boundary or its number is missing or NaN; otherwise the number is
        /// formatted by UnitUserControlHelper with the shown arguments and followed by the unit's
        /// description.
        /// </summary>
        public string FormattedUpperBoundary => UpperBoundary?.Value == null || UpperBoundary.Value.Value.IsNaN()
            ? string.Empty
            : $"{UnitUserControlHelper.GetTextValueHelper(UpperBoundary.Value.Value, 5, value => value, "pmnkuµfazyrqMGT")}{UpperBoundary.Units.GetDescription()}";

        public string ErrorMessage
        {
            get
            {
                // With no display errors the message is empty; otherwise every message ends in a
                // CR LF pair, so errors "A" and "B" give "A\r\nB\r\n".
                if (DisplayErrors.Count <= 0)
                {
                    return string.Empty;
                }

                return string.Join("", from e in DisplayErrors
                                       select e.ErrorMessage + "\r\n");
            }
        }

        public Ls346Zone Copy()
        {
            // The copy starts from the same output and zone number, then each initializer runs the
            // notifying setter, so the copy's boundary and numbers are validated as they are set.
            return new Ls346Zone(Output, ZoneNumber)
            {
                UpperBoundary = UpperBoundary,
                Proportional = Proportional,
                Integral = Integral,
                Derivative = Derivative,
                ManualOutput = ManualOutput,
                ManualOutputUnits = ManualOutputUnits,
                OutputLimitInPercent = OutputLimitInPercent,
                Range = Range,
                InputChannel = InputChannel,
                RampRate = RampRate,
            };
        }

        #region Equality

        public override bool Equals(object other)
        {
            if (!(other is Ls346Zone otherZone))
            {
                return false;
            }

            if (ReferenceEquals(otherZone, this))
            {
                return true;
            }

            // ZoneNumber is left out, so two zones that differ only in number compare equal;
            // doubles are compared with AreEqual rather than ==.
            return Output == otherZone.Output
                && Equals(UpperBoundary, otherZone.UpperBoundary)
                && Proportional.AreEqual(otherZone.Proportional)
                && Integral.AreEqual(otherZone.Integral)
                && Derivative.AreEqual(otherZone.Derivative)
                && ManualOutput.AreEqual(otherZone.ManualOutput)
                && ManualOutputUnits == otherZone.ManualOutputUnits
                && OutputLimitInPercent.AreEqual(otherZone.OutputLimitInPercent)
                && Range == otherZone.Range
                && InputChannel == otherZone.InputChannel
                && RampRate.AreEqual(otherZone.RampRate);
        }

        public override int GetHashCode()
        {
            // Only Output feeds the hash, which equal zones always share because Equals compares
            // it.
            return Output.GetHashCode();
        }

        #endregion

        #region Methods

        protected override ValidationResult Validate()
        {
            return zoneValidator.Validate(this);
        }

        #endregion
    }
}
