/*
 * Validates one Ls372 input's settings with FluentValidation. Each rule runs only when its
 * matching Apply flag is set, so values that are not applied are never checked. Numeric ranges are
 * inclusive at both ends, and most messages start with the input name. Range-group rules require
 * current excitation on control channels and leave the excitation and measurement range pairing to
 * the settings' own RangesAreValid.
 */
namespace PrisaDex.Validators {

    using FluentValidation;
    using global::PrisaDex.MLInfrastructure;
    using MCSPlatformCommon.Drivers;

    internal class Ls372InputSettingsValidator: FluentValidator<Ls372InputSettings> {
        public Ls372InputSettingsValidator() {
            BuildRules();
        }

        private void BuildRules() {
            // For example, CurveNumber 60 fails when ApplyCurveNumber is true but passes when it
            // is false, because the rule is then skipped.
            RuleFor(inputSettings => inputSettings.CurveNumber)
                .InclusiveBetween(0, 59)
                .WithMessage(settings => $"{settings.InputName}: The curve number must be between 0 and 59")
                .When(inputSettings => inputSettings.ApplyCurveNumber);

            RuleFor(inputSettings => inputSettings.DwellTimeInSeconds)
                .InclusiveBetween(1, 200)
                .WithMessage(settings => $"{settings.InputName}: The dwell time must be between 1 and 200 seconds")
                .When(inputSettings => inputSettings.ApplyDwellTimeInSeconds);

            RuleFor(inputSettings => inputSettings.FilterSettleTimeInSeconds)
                .InclusiveBetween(0, 200)
                .WithMessage(settings => $"{settings.InputName}: The filter settle time must be between 0 and 200 seconds")
                .When(inputSettings => inputSettings.ApplyFilterSettleTimeInSeconds);

            RuleFor(inputSettings => inputSettings.FilterWindow)
                .InclusiveBetween(1, 80)
                .WithMessage(settings => $"{settings.InputName}: The filter window must be between 1 and 80 percent")
                .When(inputSettings => inputSettings.ApplyFilterWindow);

            RuleFor(inputSettings => inputSettings.InputName)
                .Must(name => !string.IsNullOrWhiteSpace(name) ? (name.Length >= 1 && name.Length <= 15) : false)
                .WithMessage(settings => $"{settings.InputName}: The input name must be between 1 and 15 characters long, and not be blank or whitespace")
                .When(inputSettings => inputSettings.ApplyInputName);

            RuleFor(inputSettings => inputSettings.PauseTimeInSeconds)
                .InclusiveBetween(3, 200)
                .WithMessage(settings => $"{settings.InputName}: The pause time must be between 3 and 200 seconds")
                .When(inputSettings => inputSettings.ApplyPauseTimeInSeconds);

            RuleFor(inputSettings => inputSettings.TemperatureLimit)
                .Must(limit => {
                    // An unset limit fails rather than being skipped, so applying a temperature
                    // limit requires a value between 0 and 2999.
                    var value = limit.Value;
                    if(!value.HasValue)
                        return false;

                    return (value.Value >= 0 && value.Value <= 2999);
                })
                .WithMessage(settings => $"{settings.InputName}: The temperature limit must be between 0 and 2999 K")
                .When(inputSettings => inputSettings.ApplyTemperatureLimit);

            // Unlike the other rules, this message carries no input-name prefix.
            RuleFor(inputSettings => inputSettings.ExcitationMode)
                .Must(mode => mode == SourceMode.Current)
                .WithMessage(settings => $"Control input channels must use current excitation.")
                .When(settings => settings.ApplyRangeGroup && settings.IsControlChannel);

            // The rule targets the whole settings object because the check spans two ranges;
            // RangesAreValid alone decides which combinations are allowed.
            RuleFor(inputSettings => inputSettings)
                .Must(settings => settings.RangesAreValid())
                .WithMessage(settings => $"{settings.InputName}: The selected excitation range and measurement range combination is not valid.")
                .When(settings => settings.ApplyRangeGroup);
        }
    }
}
