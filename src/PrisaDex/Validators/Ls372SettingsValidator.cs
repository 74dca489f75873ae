/*
 * Validates the top-level device settings. The shared device rules are merged in first, then the
 * primary and active channels are each checked against the selected scanner option. With no option
 * only A or _1 is allowed. With Scanner3708 the channel's numeric enum value must be below 9. With
 * any other option no channel rule applies.
 */
using FluentValidation;
using MCSPlatformCommon.Settings;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Validators
{
    internal class Ls372SettingsValidator : FluentValidator<Ls372Settings>
    {
        public Ls372SettingsValidator()
        {
            Include(new DeviceSettingsValidator());

            RuleFor(s => s.PrimaryChannel)
                .Must(ch => ch == Ls372Channel.A || ch == Ls372Channel._1)
                .When(s => s.Option == Ls372Option.None)
                .WithMessage("The primary temperature channel must be sample sensor '1' or 'A' when no scanner option is selected");

            // This compares the underlying integer of Ls372Channel, so which members pass depends
            // on that enum's numbering rather than on their names.
            RuleFor(s => s.PrimaryChannel)
                .Must(ch => (int)ch < 9)
                .When(s => s.Option == Ls372Option.Scanner3708)
                .WithMessage("The primary temperature channel must be sample sensor 'A' or channel 1 to 8 when an 8 channel scanner option is selected");

            RuleFor(s => s.ActiveChannel)
                .Must(ch => ch == Ls372Channel.A || ch == Ls372Channel._1)
                .When(s => s.Option == Ls372Option.None)
                .WithMessage("The active temperature channel must be sample sensor '1' or 'A' when no scanner option is selected");

            RuleFor(s => s.ActiveChannel)
                .Must(ch => (int)ch < 9)
                .When(s => s.Option == Ls372Option.Scanner3708)
                .WithMessage("The active temperature channel must be sample sensor 'A' or channel 1 to 8 when an 8 channel scanner option is selected");
        }
    }
}
