/*
 * Checks sample heater settings before they are used. Each value is range-checked only when its
 * matching Apply flag is true, so a value whose flag is clear passes whatever it holds. Bounds are
 * inclusive, and each rule has its own message naming the field and its limits.
 */
using FluentValidation;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Validators
{
    internal class Ls372SampleHeaterSettingsValidator : FluentValidator<Ls372SampleHeaterSettings>
    {
        public Ls372SampleHeaterSettingsValidator()
        {
            // The three PID terms share one flag. With ApplyControlLoopPid false none of them is
            // checked; with it true each is tested inclusively, so P = 1000 passes and P = 1000.5
            // fails.
            RuleFor(s => s.ControlLoopProportionalValue)
                .InclusiveBetween(0, 1000)
                .When(s => s.ApplyControlLoopPid)
                .WithMessage("The sample P value must be in the range of 0 to 1000");

            RuleFor(s => s.ControlLoopIntegralInSeconds)
                .InclusiveBetween(0, 10000)
                .When(s => s.ApplyControlLoopPid)
                .WithMessage("The sample I value must be in the range of 0 to 10000 seconds");

            RuleFor(s => s.ControlLoopDerivativeInSeconds)
                .InclusiveBetween(0, 2500)
                .When(s => s.ApplyControlLoopPid)
                .WithMessage("The sample D value must be in the range of 0 to 2500 seconds");

            // Zero is accepted here, unlike the still output rule, which needs at least 0.001
            // K/min.
            RuleFor(s => s.SetpointRampRateInKelvinPerMin)
                .Must(s => s.Value >= 0 && s.Value <= 100)
                .When(s => s.ApplySetpointRampRateInKelvinPerMin)
                .WithMessage("The sample heater ramp rate must be between 0 and 100 K/min");

            RuleFor(s => s.SetpointChangeDelayInSeconds)
                .InclusiveBetween(1, 255)
                .When(s => s.ApplySetpointChangeDelayInSeconds)
                .WithMessage("The sample heater setpoint change delay must be between 1 and 255 seconds");

            RuleFor(s => s.HeaterResistance)
                .InclusiveBetween(1, 2000)
                .When(s => s.ApplyHeaterResistance)
                .WithMessage("The sample heater resistance must be between 1 and 2000 Ω");

            // HeaterOutputDisplay decides which manual output rule runs: Current checks
            // ManualOutput against 0 to 100, Power checks ManualOutputPower, and any other display
            // value checks neither.
            RuleFor(s => s.ManualOutput)
                .InclusiveBetween(0, 100)
                .When(s => s.ApplyManualOutput && s.HeaterOutputDisplay == Ls372HeaterOutputDisplay.Current)
                .WithMessage("The sample heater manual output must be between 0 and 100 percent");

            // Only a lower bound of zero is enforced for power.
            RuleFor(s => s.ManualOutputPower)
                .GreaterThanOrEqualTo(0)
                .When(s => s.ApplyManualOutput && s.HeaterOutputDisplay == Ls372HeaterOutputDisplay.Power)
                .WithMessage("The sample heater manual output must be between 0 and full scale power");
        }
    }
}
