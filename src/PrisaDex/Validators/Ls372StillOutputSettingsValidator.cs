/*
 * Checks still output settings, range-testing each value only when its Apply flag is set. The ramp
 * rate minimum is 0.001 K/min, so a rate of 0 fails here, while the heater validators accept it.
 * Delays run inclusively from 1 to 255 seconds, so 0 fails.
 */
using FluentValidation;
using MCSPlatformCommon.Settings;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Validators
{
    public class Ls372StillOutputSettingsValidator : FluentValidator<Ls372StillOutputSettings>
    {
        public Ls372StillOutputSettingsValidator()
        {
            RuleFor(s => s.StillOutputPercentage)
                .InclusiveBetween(0, 100)
                .When(s => s.ApplyStillOutputPercentage)
                .WithMessage("The still output percentage must be between 0 and 100 percent");

            RuleFor(s => s.SetpointChangeDelayInSeconds)
                .InclusiveBetween(1, 255)
                .When(s => s.ApplySetpointChangeDelayInSeconds)
                .WithMessage("The setpoint change delay for still output must be between 1 and 255 seconds");

            RuleFor(s => s.SetpointRampRateInKelvinPerMin)
                .Must(s => s.Value >= 0.001 && s.Value <= 100)
                .When(s => s.ApplySetpointRampRateInKelvinPerMin)
                .WithMessage("The setpoint ramp rate for still output must be between 0.001 and 100 Kelvin per minute");
        }
    }
}
