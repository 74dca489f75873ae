/*
 * Checks Ls346Settings with FluentValidation and fails when two or more active outputs in
 * AvailableOutputSettings are assigned the same input channel.
 */
using System.Collections.Generic;
using System.Linq;
using FluentValidation;

namespace PrisaDex.Zenneria.Validators
{
    public class Ls346SettingsValidator : AbstractValidator<Ls346Settings>
    {
        public Ls346SettingsValidator()
        {
            RuleFor(s => s.AvailableOutputSettings).Must(InputsAreDistinct).WithMessage("Multiple outputs cannot be assigned the same Input.");
        }

        /// <summary>
        /// A null or empty collection passes. Null entries, outputs in Off mode and outputs on
        /// input None are skipped, both as candidates and in the count. For example, two non-Off
        /// outputs on input A give a count of 2 and the rule fails, while one Off output and one
        /// active output on A pass.
        /// </summary>
        private bool InputsAreDistinct(IReadOnlyCollection<Ls346OutputSettings> outputSettingsCollection)
        {
            if (outputSettingsCollection == null || outputSettingsCollection.Count == 0)
            {
                return true;
            }

            foreach (Ls346OutputSettings settings in outputSettingsCollection)
            {
                if (settings == null || settings.OutputMode == Ls346OutputMode.Off)
                {
                    continue;
                }

                Ls346InputChannel input = settings.Input;

                if (input == Ls346InputChannel.None)
                {
                    continue;
                }

                int count = outputSettingsCollection.Count(s => s != null && s.OutputMode != Ls346OutputMode.Off && s.Input == input);

                if (count > 1)
                {
                    return false;
                }
            }

            return true;
        }

    }
}
