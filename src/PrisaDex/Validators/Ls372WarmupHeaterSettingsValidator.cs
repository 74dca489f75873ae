/*
 * Checks warmup heater settings with the same flag-gated pattern as the sample heater: each value
 * is tested only when its Apply flag is true, bounds are inclusive, and messages name the warmup
 * heater. It has a WarmupPercentage rule of 0 to 100 percent where the sample heater has a
 * resistance check.
 */
using FluentValidation;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Validators
{
    internal class Ls372WarmupHeaterSettingsValidator : FluentValidator<Ls372WarmupHeaterSettings>
    {
        public Ls372WarmupHeaterSettingsValidator()
        {
            RuleFor(s => s.ControlLoopProportionalValue)
                .InclusiveBetween(0, 1000)
                .When(s => s.ApplyControlLoopPid)
                .WithMessage("The warmup P value must be in the range of 0 to 1000");

            RuleFor(s => s.ControlLoopIntegralInSeconds)
                .InclusiveBetween(0, 10000)
                .When(s => s.ApplyControlLoopPid)
                .WithMessage("The warmup I value must be in the range of 0 to 10000 seconds");

            RuleFor(s => s.ControlLoopDerivativeInSeconds)
                .InclusiveBetween(0, 2500)
                .When(s => s.ApplyControlLoopPid)
                .WithMessage("The warmup D value must be in the range of 0 to 2500 seconds");

            RuleFor(s => s.WarmupPercentage)
                .InclusiveBetween(0, 100)
                .When(s => s.ApplyWarmupPercentage)
                .WithMessage("The warmup percentage must be between 0 and 100 percent");

            RuleFor(s => s.SetpointRampRateInKelvinPerMin)
                .Must(s => s.Value >= 0 && s.Value <= 100)
                .When(s => s.ApplySetpointRampRateInKelvinPerMin)
                .WithMessage("The warmup heater ramp rate must be between 0 and 100 K/min");

            // The delay floor is 1, so 0 s is rejected even though the ramp rate above may be 0.
            RuleFor(s => s.SetpointChangeDelayInSeconds)
                .InclusiveBetween(1, 255)
                .When(s => s.ApplySetpointChangeDelayInSeconds)
                .WithMessage("The warmup heater setpoint change delay must be between 1 and 255 seconds");

            // HeaterOutputDisplay picks the rule: Current tests ManualOutput as a percentage,
            // Power tests only that ManualOutputPower is not negative, and other display values
            // skip both.
            RuleFor(s => s.ManualOutput)
                .InclusiveBetween(0, 100)
                .When(s => s.ApplyManualOutput && s.HeaterOutputDisplay == Ls372HeaterOutputDisplay.Current)
                .WithMessage("The warmup heater manual output must be between 0 and 100 percent");

            RuleFor(s => s.ManualOutputPower)
                .GreaterThanOrEqualTo(0)
                .When(s => s.ApplyManualOutput && s.HeaterOutputDisplay == Ls372HeaterOutputDisplay.Power)
                .WithMessage("The warmup heater manual output must be between 0 and full scale power");
        }
    }
}
