/*
 * Builds the FluentValidation rules for one output's settings, all of them once in the
 * constructor. Heater resistance is checked only for heater channels, ramp rate only while ramping
 * is on, the resistance limits only while short/open protection is on, and the monitor-out values
 * only in MonitorOut mode. The remaining rules apply to every output.
 */
using FluentValidation;
using PrisaDex.Zenneria.Models;
using Prism.Mvvm;

namespace PrisaDex.Zenneria.Validators
{
    public class Ls346OutputSettingsValidator : AbstractValidator<Ls346OutputSettings>
    {
        public Ls346OutputSettingsValidator()
        {
            BuildHeaterRules();
        }

        private void BuildHeaterRules()
        {
            // The range test compares enum values, so any channel whose value lies between Heater1
            // and Heater4 inclusive gets the resistance rule. Other outputs skip it, whatever
            // their resistance.
            When(os => os.Output >= Ls346OutputChannel.Heater1 && os.Output <= Ls346OutputChannel.Heater4, () =>
            {
                RuleFor(os => os.HeaterResistance).InclusiveBetween(10, 100).WithMessage("Heater resistance must be between 10 Ω to 100 Ω.");
            });

            // Heater settings that apply to all outputs
            RuleFor(os => os.MaxOutput).GreaterThanOrEqualTo(0).WithMessage("Max output must be greater than or equal to 0.");
            When(os => os.SetpointRampingEnabled, () =>
            {
                RuleFor(os => os.SetpointRampRate).InclusiveBetween(0, 100).WithMessage("The setpoint ramp rate must be between 0 K and 100 K per minute. 0 K will disable ramping.");
            });
            RuleFor(os => os.ManualOutput).InclusiveBetween(0,100).WithMessage("Manual output must be between 0% and 100%.");
            RuleFor(os => os.OutputPercentageLimit).InclusiveBetween(0, 100).WithMessage("Output percentage limit must be between 0% and 100%.");
            // Zero is exempt from the range, so 0 and 0.1 pass while 0.05 fails. The integral rule
            // below works the same way.
            Unless(os => os.Proportional == 0, () => RuleFor(os => os.Proportional).InclusiveBetween(0.1, 100000).WithMessage("Proportional gain (when non-zero) must be between 0.1 and 100,000."));
            Unless(os => os.Integral == 0, () => RuleFor(os => os.Integral).InclusiveBetween(0.1, 100000).WithMessage("Integral gain (when non-zero) must be between 0.1 and 100,000."));
            RuleFor(os => os.Derivative)
                .InclusiveBetween(0, 20000).WithMessage("Derivative gain must be between 0 and 20,000.");
            When(os => os.ShortOpenProtectionEnabled, () =>
            {
                // This compares against the other property on the same object, so equal limits
                // fail. Short 20 with open 20 is rejected even though both are inside 0 to 500.
                RuleFor(os => os.OpenResistanceLimit)
                    .GreaterThan(os => os.ShortResistanceLimit).WithMessage("Open resistance limit must be greater than short resistance limit when short/open protection is enabled.");
                RuleFor(os => os.ShortResistanceLimit)
                    .InclusiveBetween(0, 500).WithMessage("Short resistance limit must be between 0 and 500 Ω.");
                RuleFor(os => os.OpenResistanceLimit)
                    .InclusiveBetween(0, 500).WithMessage("Open resistance limit must be between 0 and 500 Ω.");
            });

            When(os => os.OutputMode == Ls346OutputMode.MonitorOut, () =>
            {
                // High may equal low, so with both at 0 all three rules pass.
                RuleFor(os => os.MonitorOutHighValue).GreaterThanOrEqualTo(os => os.MonitorOutLowValue).WithMessage("Monitor out high value must be greater than or equal to the low value.");
                RuleFor(os => os.MonitorOutLowValue).GreaterThanOrEqualTo(0).WithMessage("Monitor out low value must be greater than or equal to zero.");
                RuleFor(os => os.MonitorOutHighValue).GreaterThanOrEqualTo(0).WithMessage("Monitor out high value must be greater than or equal to zero.");
            });
        }
    }
}
