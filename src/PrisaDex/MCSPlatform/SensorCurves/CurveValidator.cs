/*
 * Validates a Curve with FluentValidation, checking each breakpoint twice: it must not be flagged
 * IsOutOfRange, and its sensor value must be zero or more unless the curve sets
 * NegativeSensorValuesAllowed.
 */
using FluentValidation;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    public class CurveValidator : AbstractValidator<Curve>
    {
        public CurveValidator()
        {
            RuleForEach(curve => curve.Breakpoints)
                .Must(breakpoint => !breakpoint.IsOutOfRange)
                .WithMessage("Breakpoint sensor and temperature values must be between 1E-6 and 999,999.");

            RuleForEach(curve => curve.Breakpoints)
                .Must((curve, breakpoint) => curve.NegativeSensorValuesAllowed || breakpoint.Sensor >= 0)
                .WithMessage(curve => $"Negative sensor values are not allowed in {curve.UnitsType} curves.");
        }
    }
}
