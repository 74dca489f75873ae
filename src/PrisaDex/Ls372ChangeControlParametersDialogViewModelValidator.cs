/*
 * Defines the dialog's single rule: while ramping is enabled, the ramp rate must be present and at
 * least zero. With ramping off, even a null or negative rate passes; with it on, a rate of -0.5
 * fails with the message below.
 */
using FluentValidation;
using PrisaDex.MLInfrastructure;

namespace PrisaDex
{
    public class Ls372ChangeControlParametersDialogViewModelValidator : FluentValidator<Ls372ChangeControlParametersDialogViewModel>
    {
        //
        // Constructor
        //

        public Ls372ChangeControlParametersDialogViewModelValidator()
        {
            BuildRules();
        }

        
        //
        // Internal Methods
        //

        private void BuildRules()
        {
            RuleFor(vm => vm.SetpointRampRateInKPerMinute)
                .Must(rampRate => rampRate is not null && rampRate.Value >= 0)
                .When(vm => vm.SetpointRampingEnabled)
                .WithMessage("Ramp rate must be greater than or equal to zero");
        }
    }
}
