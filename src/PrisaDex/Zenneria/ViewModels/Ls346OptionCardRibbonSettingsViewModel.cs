/*
 * Supplies the device settings and the option-card choices for a ribbon settings view. The
 * settings object arrives as the "DeviceSettings" navigation parameter and becomes the model.
 */
namespace PrisaDex.Zenneria.ViewModels
{
	using System.Collections.Generic;

	using MLInfrastructure;

	using MCSPlatform.Utilities.ViewModels;

	using Prism.Events;
	using Prism.Regions;

	public class Ls346OptionCardRibbonSettingsViewModel : SettingViewModelBase<Ls346Settings>
    {
        public Ls346OptionCardRibbonSettingsViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            SetupComboBoxChoices();
        }

        public Ls346SimulatorSettings SimulatorSettings => Settings.Ls346SimulatorSettings;

        public IReadOnlyCollection<KeyValuePair<string, System.Enum>> AvailableOptionCards { get; private set; }

        private Ls346Settings Settings => Model;

        public override void OnNavigatedTo(NavigationContext context)
        {
            base.OnNavigatedTo(context);
            
            // The model is replaced only when the parameter is an Ls346Settings. SimulatorSettings
            // is derived from the model, so its notification is raised by hand.
            if (context.Parameters["DeviceSettings"] is Ls346Settings settings)
            {
                Model = settings;
                RaisePropertyChanged(nameof(SimulatorSettings));
            }
        }

        private void SetupComboBoxChoices()
        {
            var list = typeof(Ls346OptionCard).ToKeyValueList();
            // Calling RemoveAt(2) twice drops the third and fourth entries of the original list,
            // so the enum must produce at least four entries.
            list.RemoveAt(2);
            list.RemoveAt(2);
            AvailableOptionCards = list;
        }
    }
}
