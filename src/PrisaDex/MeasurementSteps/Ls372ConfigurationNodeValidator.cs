/*
 * Checks an Ls372 configuration node in two steps: device metadata must be present, and a selected
 * instrument must not be flagged invalid.
 */
namespace PrisaDex.MeasurementSteps {

    using FluentValidation;

    using global::PrisaDex.MCSPlatform.Resources;

    public class Ls372ConfigurationNodeValidator: AbstractValidator<Ls372ConfigurationNode> {

        public Ls372ConfigurationNodeValidator() {
            BuildRules();
        }

        private void BuildRules() {
            RuleFor(n => n.DeviceMetadata.Count)
                .Must(count => count > 0)
                .WithMessage(McsPlatformResources.Instrument_NotSelected);

            // Skipped when nothing is selected or metadata is empty, so an empty list reports only
            // the first message.
            RuleFor(n => n.SelectedInstrument)
                .Must(selected => !selected.Invalid)
                .When(n => n.SelectedInstrument != null && n.DeviceMetadata.Count > 0)
                .WithMessage(McsPlatformResources.Instrument_NotPresent);
        }
    }
}
