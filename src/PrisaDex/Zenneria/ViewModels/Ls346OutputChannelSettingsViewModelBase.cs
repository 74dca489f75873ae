/*
 * Abstract base for output-channel settings view models, which requires a selectable input and an
 * output name.
 */
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Zenneria.ViewModels
{
    public abstract class Ls346OutputChannelSettingsViewModelBase : LiveSettingsViewModelBase<Ls346OutputSettings>
    {
        public abstract Ls346InputChannel Input { get; set; }
        public abstract string OutputName { get; }
    }
}
