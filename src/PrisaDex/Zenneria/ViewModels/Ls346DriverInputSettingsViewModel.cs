/*
 * Backs the Inputs tab of the device settings. On navigation it takes an Ls346Settings object from
 * the navigation parameters. It wraps the base input settings, and the input settings of each
 * option-card slot, in child view models, and it builds the lists of selectable input channels. It
 * subscribes to the settings object and to every child view model. A change of option card then
 * rebuilds the affected slot's collection or the channel lists, and raises change notifications
 * for the bindable properties that depend on them. Most properties dereference the settings object
 * with the null-forgiving operator, so they are only valid after OnNavigatedTo has assigned it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using PrisaDex.Zenneria.Enums;
using PrisaDex.Zenneria.OptionCards;
using PrisaDex.Zenneria.OptionCards.ViewModels;
using PrisaDex.Zenneria.ViewModels;
using PrisaDex.MLInfrastructure;
using PrisaDex.MCSPlatform.Utilities.ViewModels;
using MCSPlatformCommon.Interfaces;
using Prism.Events;
using Prism.Regions;
using SciChart.Core.Extensions;

namespace PrisaDex.Zenneria.ViewModels
{
    public class Ls346DriverInputSettingsViewModel : DeviceSettingsTabViewModelBase
    {
        /// <summary>
        /// Assigned only in OnNavigatedTo. Until then it is null, and the properties that
        /// dereference it with ! would throw a NullReferenceException.
        /// </summary>
        private Ls346Settings? ls346Settings;


        /// <summary>
        /// The collections are created empty here and are later cleared and refilled in place, so
        /// bindings keep the same instances for the life of the view model.
        /// </summary>
        public Ls346DriverInputSettingsViewModel(IEventAggregator eventAggregator, IGlobalExecutionService globalExecutionService) : base(eventAggregator, globalExecutionService)
        {
            Title = "Inputs";

            BaseInputViewModels = [];
            OptionEInputViewModels = [];
            OptionFInputViewModels = [];
            OptionGInputViewModels = [];
            OptionHInputViewModels = [];

            // Initialize Nav Tab Image Collection
            TabHeaderTracker.HeaderImage = ImageResourceLoader.LoadCallingAssemblyBitmap("Input_Icon.png");

        }

        public Ls346Settings? Settings => ls346Settings;


        // Bindable Properties

        public string? DefaultInputChannel
        {
            get => Settings!.DefaultInputChannel;
            set
            {
                // Returns early on an equal value so that a no-op assignment raises no
                // notification. Otherwise the value is written straight into the settings model.
                if (Equals(Settings!.DefaultInputChannel, value))
                {
                    return;
                }

                Settings.DefaultInputChannel = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// The AB, C and D lists are new lists built from BaseInputViewModels on every read,
        /// filtered by the model's input channel. An input whose channel is outside A, B, C1–C4 and
        /// D1–D4 appears in none of them.
        /// </summary>
        public List<Ls346TemperatureInputSettingsViewModel>? ABViewModels => BaseInputViewModels?.Where(vm => vm.Model.Input is Ls346InputChannel.A or Ls346InputChannel.B).ToList();

        public List<Ls346TemperatureInputSettingsViewModel>? CViewModels => BaseInputViewModels?.Where(vm => vm.Model.Input is Ls346InputChannel.C1 or Ls346InputChannel.C2 or Ls346InputChannel.C3 or Ls346InputChannel.C4).ToList();

        public List<Ls346TemperatureInputSettingsViewModel>? DViewModels => BaseInputViewModels?.Where(vm => vm.Model.Input is Ls346InputChannel.D1 or Ls346InputChannel.D2 or Ls346InputChannel.D3 or Ls346InputChannel.D4).ToList();

        /// <summary>
        /// A plain Collection, so it raises no collection-changed events of its own. Changes are
        /// announced only through property notifications for BaseInputViewModels.
        /// </summary>
        public Collection<Ls346TemperatureInputSettingsViewModel> BaseInputViewModels { get; }

        /// <summary>
        /// There is one collection per option-card slot, holding the input view models supplied by
        /// the card in that slot. It is empty when the slot has no card or the card supplies no
        /// inputs.
        /// </summary>
        public ObservableCollection<Ls346InputSettingsViewModelBase> OptionEInputViewModels { get; }

        public ObservableCollection<Ls346InputSettingsViewModelBase> OptionFInputViewModels { get; }

        public ObservableCollection<Ls346InputSettingsViewModelBase> OptionGInputViewModels { get; }

        public ObservableCollection<Ls346InputSettingsViewModelBase> OptionHInputViewModels { get; }

        /// <summary>
        /// HasOptionCard is true for any card other than None. The matching SupportsOptionCard
        /// property is false only for LevelSense and MotorControl cards, so it is true for None.
        /// </summary>
        public bool HasOptionCardE => ls346Settings!.OptionCardE != Ls346OptionCard.None;

        public bool HasOptionCardF => ls346Settings!.OptionCardF != Ls346OptionCard.None;

        public bool HasOptionCardG => ls346Settings!.OptionCardG != Ls346OptionCard.None;

        public bool HasOptionCardH => ls346Settings!.OptionCardH != Ls346OptionCard.None;

        public bool SupportsOptionCardE => ls346Settings!.OptionCardE != Ls346OptionCard.LevelSense && ls346Settings!.OptionCardE != Ls346OptionCard.MotorControl;

        public bool SupportsOptionCardF => ls346Settings!.OptionCardF != Ls346OptionCard.LevelSense && ls346Settings!.OptionCardF != Ls346OptionCard.MotorControl;

        public bool SupportsOptionCardG => ls346Settings!.OptionCardG != Ls346OptionCard.LevelSense && ls346Settings!.OptionCardG != Ls346OptionCard.MotorControl;

        public bool SupportsOptionCardH => ls346Settings!.OptionCardH != Ls346OptionCard.LevelSense && ls346Settings!.OptionCardH != Ls346OptionCard.MotorControl;

        /// <summary>
        /// The card names use the enum description. Unlike the other card properties they use ?. on
        /// the settings, so they return null instead of throwing before settings are assigned.
        /// </summary>
        public string? OptionCardEName => ls346Settings?.OptionCardE.GetDescription();

        public string? OptionCardFName => ls346Settings?.OptionCardF.GetDescription();

        public string? OptionCardGName => ls346Settings?.OptionCardG.GetDescription();

        public string? OptionCardHName => ls346Settings?.OptionCardH.GetDescription();

        /// <summary>
        /// Both lists are replaced with new instances by BuildAvailableInputChannels. Bindings
        /// therefore learn of changes through property notifications for these properties, not
        /// through collection events.
        /// </summary>
        public ObservableCollection<string>? InputChannelChoices { get; private set; }

        public ObservableCollection<string>? DefaultInputChannelChoices { get; private set; }

        /// <summary>
        /// The settings must be assigned before the builders below run, because they all read
        /// Settings. The explicit cast throws if the parameter holds another type. The final
        /// notification with an empty name tells bindings that every property may have changed.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Get Module DeviceSettings & Attach To Device Settings Tab View Model
            ls346Settings = (Ls346Settings?) navigationContext.Parameters["DeviceSettings"];
            Utilities.AddWeakPropertyChangedHandler(ls346Settings!, Ls346Settings_PropertyChanged);

            base.OnNavigatedTo(navigationContext);

            BuildBaseInputViewModels();

            BuildInputViewModels(Ls346Slot.E, OptionEInputViewModels);
            BuildInputViewModels(Ls346Slot.F, OptionFInputViewModels);
            BuildInputViewModels(Ls346Slot.G, OptionGInputViewModels);
            BuildInputViewModels(Ls346Slot.H, OptionHInputViewModels);

            BuildAvailableInputChannels();
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Clears first so that a repeated navigation does not duplicate entries. Each base input
        /// setting builds its own view model, which is cast to the temperature type. Any other kind
        /// of view model would throw an InvalidCastException here.
        /// </summary>
        private void BuildBaseInputViewModels()
        {
            BaseInputViewModels.Clear();

            if (Settings == null || Settings.BaseInputSettings.IsNullOrEmpty())
            {
                return;
            }

            foreach (Ls346TemperatureInputSettingsViewModel vm in Settings.BaseInputSettings.Select(inputSettings => (Ls346TemperatureInputSettingsViewModel) inputSettings.BuildSettingsViewModel()))
            {
                // Any property change in a child view model is forwarded as a change of
                // BaseInputViewModels.
                Utilities.AddWeakPropertyChangedHandler(vm, InputSettingsViewModel_PropertyChanged);
                BaseInputViewModels.Add(vm);
            }
        }

        /// <summary>
        /// Looks up the card in the given slot through SelectedOptionCards and appends the input
        /// view models that card returns. The list is left empty when there are no settings, no
        /// selected cards, no card in the slot, or no view models from the card.
        /// </summary>
        private void BuildInputViewModels(Ls346Slot slot, ICollection<Ls346InputSettingsViewModelBase> vmList)
        {
            vmList.Clear();

            if (Settings == null || Settings.SelectedOptionCards.IsNullOrEmpty())
            {
                return;
            }

            Ls346OptionCardBase? optionCard = Settings.SelectedOptionCards[slot];

            if (optionCard == null)
            {
                return;
            }


            IReadOnlyCollection<Ls346InputSettingsViewModelBase>? viewModels = optionCard.GetInputSettingsViewModels();

            if (viewModels != null && viewModels.Any())
            {
                foreach (Ls346InputSettingsViewModelBase vm in viewModels)
                {
                    Utilities.AddWeakPropertyChangedHandler(vm, InputSettingsViewModel_PropertyChanged);
                    vmList.Add(vm);
                }
            }
        }

        /// <summary>
        /// Handles the changing/removing of option cards
        /// </summary>
        /// <param name="slot">The option card slot being changed.</param>
        /// <param name="vmList">The list of input view models to change for the specific option card.</param>
        private void BuildOptionCardInputViewModels(Ls346Slot slot, ICollection<Ls346InputSettingsViewModelBase> vmList)
        {
            // Detaches from the old view models before BuildInputViewModels clears and refills the
            // list, so replaced children no longer forward their changes here.
            foreach (Ls346InputSettingsViewModelBase vm in vmList)
            {
                Utilities.RemoveWeakPropertyChangedHandler(vm, InputSettingsViewModel_PropertyChanged);
            }
            
            BuildInputViewModels(slot, vmList);
        }


        /// <summary>
        /// Builds the list of availability input channels based on the option cards assigned.
        /// </summary>
        private void BuildAvailableInputChannels()
        {

            // Starts from the fixed list of None, A, B, C1–C4 and D1–D4, then adds four channels
            // for each slot whose card is a Scanner. For example, Scanners in slots E and G only
            // give 11 + 8 = 19 choices.
            InputChannelChoices =
            [
                Ls346InputChannel.None.GetDescription(),
                Ls346InputChannel.A.GetDescription(),
                Ls346InputChannel.B.GetDescription(),
                Ls346InputChannel.C1.GetDescription(),
                Ls346InputChannel.C2.GetDescription(),
                Ls346InputChannel.C3.GetDescription(),
                Ls346InputChannel.C4.GetDescription(),
                Ls346InputChannel.D1.GetDescription(),
                Ls346InputChannel.D2.GetDescription(),
                Ls346InputChannel.D3.GetDescription(),
                Ls346InputChannel.D4.GetDescription()
            ];

            if (Settings!.OptionCardE == Ls346OptionCard.Scanner)
            {
                InputChannelChoices.Add(Ls346InputChannel.E1.GetDescription());
                InputChannelChoices.Add(Ls346InputChannel.E2.GetDescription());
                InputChannelChoices.Add(Ls346InputChannel.E3.GetDescription());
                InputChannelChoices.Add(Ls346InputChannel.E4.GetDescription());
            }

            if (Settings.OptionCardF == Ls346OptionCard.Scanner)
            {
                InputChannelChoices.Add(Ls346InputChannel.F1.GetDescription());
                InputChannelChoices.Add(Ls346InputChannel.F2.GetDescription());
                InputChannelChoices.Add(Ls346InputChannel.F3.GetDescription());
                InputChannelChoices.Add(Ls346InputChannel.F4.GetDescription());
            }

            if (Settings.OptionCardG == Ls346OptionCard.Scanner)
            {
                InputChannelChoices.Add(Ls346InputChannel.G1.GetDescription());
                InputChannelChoices.Add(Ls346InputChannel.G2.GetDescription());
                InputChannelChoices.Add(Ls346InputChannel.G3.GetDescription());
                InputChannelChoices.Add(Ls346InputChannel.G4.GetDescription());
            }

            if (Settings.OptionCardH == Ls346OptionCard.Scanner)
            {
                InputChannelChoices.Add(Ls346InputChannel.H1.GetDescription());
                InputChannelChoices.Add(Ls346InputChannel.H2.GetDescription());
                InputChannelChoices.Add(Ls346InputChannel.H3.GetDescription());
                InputChannelChoices.Add(Ls346InputChannel.H4.GetDescription());
            }

            // The default list copies the full list and drops index 0, which always holds None
            // because None is added first. A default channel therefore can never be None; in the
            // 19-choice example the default list holds 18.
            DefaultInputChannelChoices = new ObservableCollection<string>(InputChannelChoices);
            DefaultInputChannelChoices.RemoveAt(0); // Removes the None Option
        }

        /// <summary>
        /// Every child change is reported as a BaseInputViewModels change, whichever slot the child
        /// belongs to.
        /// </summary>
        private void InputSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(BaseInputViewModels));
        }

        /// <summary>
        /// A change of a single card property rebuilds only that slot's input view models and
        /// refreshes its three dependent properties. A SelectedOptionCards change instead rebuilds
        /// both channel lists and refreshes the properties of all four slots.
        /// </summary>
        private void Ls346Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ls346Settings.OptionCardE):
                    BuildOptionCardInputViewModels(Ls346Slot.E, OptionEInputViewModels); // Refresh the Input View Models
                    RaisePropertyChanged(nameof(HasOptionCardE));
                    RaisePropertyChanged(nameof(OptionCardEName));
                    RaisePropertyChanged(nameof(SupportsOptionCardE));
                    break;
                case nameof(ls346Settings.OptionCardF):
                    BuildOptionCardInputViewModels(Ls346Slot.F, OptionFInputViewModels); // Refresh the Input View Models
                    RaisePropertyChanged(nameof(HasOptionCardF));
                    RaisePropertyChanged(nameof(OptionCardFName));
                    RaisePropertyChanged(nameof(SupportsOptionCardF));
                    break;
                case nameof(ls346Settings.OptionCardG):
                    BuildOptionCardInputViewModels(Ls346Slot.G, OptionGInputViewModels); // Refresh the Input View Models
                    RaisePropertyChanged(nameof(HasOptionCardG));
                    RaisePropertyChanged(nameof(OptionCardGName));
                    RaisePropertyChanged(nameof(SupportsOptionCardG));
                    break;
                case nameof(ls346Settings.OptionCardH):
                    BuildOptionCardInputViewModels(Ls346Slot.H, OptionHInputViewModels); // Refresh the Input View Models
                    RaisePropertyChanged(nameof(HasOptionCardH));
                    RaisePropertyChanged(nameof(OptionCardHName));
                    RaisePropertyChanged(nameof(SupportsOptionCardH));
                    break;
            }

            if (e.PropertyName == nameof(ls346Settings.SelectedOptionCards))
            {
                // Refresh the available input channels
                BuildAvailableInputChannels();
                // New list instances were created, so their properties must be notified for
                // bindings to pick them up.
                RaisePropertyChanged(nameof(InputChannelChoices));
                RaisePropertyChanged(nameof(DefaultInputChannelChoices));

                RaisePropertyChanged(nameof(HasOptionCardE));
                RaisePropertyChanged(nameof(OptionCardEName));
                RaisePropertyChanged(nameof(SupportsOptionCardE));
                RaisePropertyChanged(nameof(HasOptionCardF));
                RaisePropertyChanged(nameof(OptionCardFName));
                RaisePropertyChanged(nameof(SupportsOptionCardF));
                RaisePropertyChanged(nameof(HasOptionCardG));
                RaisePropertyChanged(nameof(OptionCardGName));
                RaisePropertyChanged(nameof(SupportsOptionCardG));
                RaisePropertyChanged(nameof(HasOptionCardH));
                RaisePropertyChanged(nameof(OptionCardHName));
                RaisePropertyChanged(nameof(SupportsOptionCardH));

                // Only an unset default is filled in, with the first entry of the default list.
                // Given the fixed order, that entry is A. Assigning through the property writes
                // the value to the settings and raises its change notification.
                if (DefaultInputChannel.IsNullOrEmpty()) // We want to select a default input as soon as an option card has been installed.  This input will be assigned to the outputs that don't have a input selected.
                {
                    DefaultInputChannel = DefaultInputChannelChoices!.FirstOrDefault();
                }
            }
        }
    }
}
