/*
 * Validates a zone's control settings only when the zone is active, so an inactive zone passes
 * whatever values it holds. The parameterless constructor builds the rules, and the second
 * constructor adds cascade modes on top.
 */
using FluentValidation;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Zenneria.Validators
{
    public class Ls346ZoneValidator : FluentValidator<Ls346Zone>
    {
        public Ls346ZoneValidator()
        {
            BuildZoneRules();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the rules already exist when the two
        /// cascade modes are assigned from the arguments.
        /// </summary>
        public Ls346ZoneValidator(CascadeMode classLevelCascadeMode, CascadeMode ruleLevelCascadeMode) : this()
        {
            ClassLevelCascadeMode = classLevelCascadeMode;
            RuleLevelCascadeMode = ruleLevelCascadeMode;
        }

        private void BuildZoneRules()
        {
            When(z => z.IsActive, () =>
            {
                RuleFor(z => z.ManualOutput).InclusiveBetween(0.0, 100.0)
                    .WithMessage("Manual output must be between 0% and 100%.");
                RuleFor(z => z.OutputLimitInPercent).InclusiveBetween(0.0, 100.0)
                    .WithMessage("Output limit must be between 0% and 100%.");

                // A gain of 0 skips the range, so 0 passes and 0.05 fails. The integral rule
                // repeats this.
                Unless(z => z.Proportional == 0, () => RuleFor(z => z.Proportional).InclusiveBetween(0.1, 100000)
                    .WithMessage("Proportional gain (when non-zero) must be between 0.1 and 100,000."));
                Unless(z => z.Integral == 0, () => RuleFor(z => z.Integral).InclusiveBetween(0.1, 100000)
                    .WithMessage("Integral gain (when non-zero) must be between 0.1 and 100,000."));
                RuleFor(z => z.Derivative)
                    .InclusiveBetween(0, 20000).WithMessage("Derivative gain must be between 0 and 20,000.");
                RuleFor(z => z.RampRate)
                    .InclusiveBetween(0, 100).WithMessage("The ramp rate must be between 0 degrees and 100 degrees per minute. 0 degrees indicates setpoint ramping disabled.");
            });
        }
    }
}
