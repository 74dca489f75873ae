/*
 * Validates one temperature input's settings with FluentValidation. When auto range is off, it
 * limits the range by sensor type; when the filter is on, it limits the filter values; and when
 * alarms are on, it requires non-negative alarm values. It always requires a defined sensor type
 * and a non-negative temperature limit. Rules on the same property run independently, so one bad
 * value can produce several errors.
 */
using FluentValidation;
using PrisaDex.Zenneria.OptionCards.Settings;

namespace PrisaDex.Zenneria.Validators
{
    public class Ls346TemperatureInputSettingsValidator : AbstractValidator<Ls346TemperatureInputSettings>
    {
        public Ls346TemperatureInputSettingsValidator()
        {
            // Both When conditions must hold for this rule to run; with auto range on, no Range
            // rule applies.
            RuleFor(s => s.Range)
                .Equal(0)
                .WithMessage("Diode senors must use a range of 2.5 V")
                .When(x => !x.AutoRangeEnabled)
                .When(s => s.TemperatureSensorType == Ls346TemperatureSensorType.Diode);

            RuleFor(s => s.Range)
                .InclusiveBetween(0, 2)
                .WithMessage("PTC RTD sensors must use a range of 10, 100, or 1k Ohm")
                .When(x => !x.AutoRangeEnabled)
                .When(s => s.TemperatureSensorType == Ls346TemperatureSensorType.PtcRtd);
            // For example, an NTC sensor with range 7 fails only this rule, while range 101 also
            // fails the general 0 to 100 rule, giving two errors.
            RuleFor(s => s.Range)
                .InclusiveBetween(0, 6)
                .When(x => !x.AutoRangeEnabled)
                .WithMessage("NTC RTD sensors must use a range of 100, 300, 1k, 3k, 10k, 30k or 100k Ohm")
                .When(s => s.TemperatureSensorType == Ls346TemperatureSensorType.NtcRtd);
            // Filter points and window size are not checked while the filter is off.
            RuleFor(s => s.FilterPoints)
                .InclusiveBetween(2, 64)
                .When(s => s.FilterEnabled)
                .WithMessage("The number of filter points must be between 2 and 64.");
            RuleFor(s => s.FilterWindowSize)
                .InclusiveBetween(1, 10)
                .When(s => s.FilterEnabled)
                .WithMessage("The filter window size must be between 1 and 10 %");
            // Only non-negativity is checked; the high limit is not compared with the low limit.
            RuleFor(s => s.AlarmHighLimit)
                .GreaterThanOrEqualTo(0)
                .When(s => s.AlarmEnabled)
                .WithMessage("Alarm high limit must be 0 or non-negative.");

            RuleFor(s => s.AlarmLowLimit)
                .GreaterThanOrEqualTo(0)
                .When(s => s.AlarmEnabled)
                .WithMessage("Alarm low limit must be 0 or non-negative.");

            RuleFor(s => s.AlarmDeadband)
                .GreaterThanOrEqualTo(0)
                .When(s => s.AlarmEnabled)
                .WithMessage("Alarm deadband must be 0 or non-negative.");

            RuleFor(x => x.TemperatureSensorType).IsInEnum()
                .WithMessage("Invalid temperature sensor type.");
            
            RuleFor(x => x.Range)
                .InclusiveBetween(0, 100)
                .When(x => !x.AutoRangeEnabled)
                .WithMessage("Range must be between 0 and 100 when auto range is disabled.");
            // This rule is checked regardless of any enable flag.
            RuleFor(x => x.TemperatureLimitInKelvin)
                .GreaterThanOrEqualTo(0)
                .WithMessage("Temperature limit must be 0 or non-negative.");
        }
    }
}
