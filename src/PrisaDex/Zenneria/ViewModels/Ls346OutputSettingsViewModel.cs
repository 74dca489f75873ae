using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PrisaDex.MCSPlatform.Utilities.ViewModels;
using MCSPlatformCommon.Interfaces;
using Prism.Events;
using Prism.Regions;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Models;

namespace PrisaDex.Zenneria.ViewModels
{
    /// <summary>
    /// A view model representing the <see cref="Ls346Settings"/> for outputs.
    /// </summary>
    public class Ls346OutputSettingsViewModel : DeviceSettingsTabViewModelBase
    {
        #region Fields...

        /// <summary>
        /// Assigned only in OnNavigatedTo; null before the first navigation.
        /// </summary>
        private Ls346Settings ls346Settings;

        #endregion

        #region Construction...

        /// <summary>
        /// Initializes a new instance of the <see cref="Ls346OutputSettingsViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">An <see cref="IEventAggregator"/>.</param>
        /// <param name="globalExecutionService">The <see cref="IGlobalExecutionService"/> used to help drive UI.</param>
        public Ls346OutputSettingsViewModel(IEventAggregator eventAggregator, IGlobalExecutionService globalExecutionService)
            : base(eventAggregator, globalExecutionService)
        {
            Title = "Outputs";
            OutputSettings = new ObservableCollection<Ls346HeaterOutputViewModel>();
            TabHeaderTracker.HeaderImage = ImageResourceLoader.LoadCallingAssemblyBitmap("Output_Icon.png");
        }

        #endregion

        #region Properties...

        /// <summary>
        /// Gets the <see cref="Ls346Settings"/> instance being managed by the view model.
        /// </summary>
        public Ls346Settings Settings
        {
            get
            {
                return ls346Settings;
            }
        }

        /// <summary>
        /// Gets a collection of <see cref="Ls346HeaterOutputViewModel"/> each
        /// responsible for managing the associated <see cref="Ls346OutputSettings"/> instance.
        /// </summary>
        public ObservableCollection<Ls346HeaterOutputViewModel> OutputSettings { get; }

        /// <summary>
        /// Gets a collection of <see cref="Ls346HeaterOutputViewModel"/> each responsible for managing
        /// the appropriate <see cref="Ls346OutputSettings"/> belonging to the bottom row in the visual
        /// display.
        /// </summary>
        /// <remarks>
        /// This contains outputs 1, 2, 3, and 4.
        /// </remarks>
        public ObservableCollection<Ls346HeaterOutputViewModel> FirstFourOutputSettings
        {
            get
            {
                // Each get returns a new snapshot collection, not a live view. Bindings refresh
                // only when this property's change is raised, as BuildOutputsViewModels does.
                // Holds fewer than four items if there are fewer outputs.
                return new ObservableCollection<Ls346HeaterOutputViewModel>(OutputSettings.Take(4));
            }
        }

        /// <summary>
        /// Gets a collection of <see cref="Ls346HeaterOutputViewModel"/> each responsible for managing
        /// the appropriate <see cref="Ls346OutputSettings"/> belonging to the top row in the visual
        /// display.
        /// </summary>
        /// <remarks>
        /// This contains outputs 5, 6, 7, and 8.
        /// </remarks>
        public ObservableCollection<Ls346HeaterOutputViewModel> SecondFourOutputSettings
        {
            get
            {
                // Items 5 to 8. Empty when there are four outputs or fewer.
                return new ObservableCollection<Ls346HeaterOutputViewModel>(OutputSettings.Skip(4).Take(4));
            }
        }

        /// <summary>
        /// Gets a collection of <see cref="Ls346HeaterOutputViewModel"/> each responsible for managing
        /// the appropriate <see cref="Ls346OutputSettings"/> belonging to the right hand edge.
        /// </summary>
        /// <remarks>
        /// This contains virtual outputs 1 and 2.
        /// </remarks>
        public ObservableCollection<Ls346HeaterOutputViewModel> VirtualOutputSettings
        {
            get
            {
                // Items 9 and 10, the virtual outputs. Empty when there are eight outputs or
                // fewer.
                return new ObservableCollection<Ls346HeaterOutputViewModel>(OutputSettings.Skip(8).Take(2));
            }
        }

        #endregion

        #region Framework Member Overrides...

        /// <summary>
        /// The <see cref="OnNavigatedTo"/> method is called by the prism framework
        /// when a region management navigation occurs.
        /// </summary>
        /// <param name="navigationContext">The <see cref="NavigationContext"/> instance provided by the prism framework.</param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Need to capture this before calling base
            ls346Settings = (Ls346Settings)navigationContext.Parameters["DeviceSettings"];

            // This has to be here to pair with the OnNavigatedFrom.
            Settings.AddWeakPropertyChangedHandler(Settings_PropertyChanged);

            // Settings and its handler are already in place when base runs.
            base.OnNavigatedTo(navigationContext);

            // Outputs are rebuilt on every navigation.
            BuildOutputsViewModels();
        }

        #endregion

        #region Implementation...

        private void BuildOutputsViewModels()
        {
            // One list shared by every output view model. It is filled only after they are
            // created, and they all see the same instance.
            List<Ls346InputSelectionViewModel> availableInputs = new List<Ls346InputSelectionViewModel>();

            // Local function to build inputs
            void BuildAvailableInputs()
            {
                // Build the standard ones
                InputAdder(Ls346InputChannel.None, Ls346InputChannel.D4);

                // Scan options depend on slot card types...
                if (Settings.OptionCardE == Ls346OptionCard.Scanner)
                {
                    // Each scanner card adds its four channels.
                    InputAdder(Ls346InputChannel.E1, Ls346InputChannel.E4);
                }

                if (Settings.OptionCardF == Ls346OptionCard.Scanner)
                {
                    InputAdder(Ls346InputChannel.F1, Ls346InputChannel.F4);
                }

                if (Settings.OptionCardG == Ls346OptionCard.Scanner)
                {
                    InputAdder(Ls346InputChannel.G1, Ls346InputChannel.G4);
                }

                if (Settings.OptionCardH == Ls346OptionCard.Scanner)
                {
                    InputAdder(Ls346InputChannel.H1, Ls346InputChannel.H4);
                }

                // Make sure existing output inputs are in the collection...
                foreach (var outputSetting in OutputSettings)
                {
                    // First throws if an output's input is not in the list. For example, this
                    // happens when an output still uses a scanner channel whose slot is no longer
                    // a Scanner.
                    availableInputs.First(m => m.Input == outputSetting.Input).Use();
                }
            }

            // Local function to add inputs
            void InputAdder(Ls346InputChannel start, Ls346InputChannel end)
            {
                // Walks every enum member from start to end inclusive, so the channels of each
                // range must be declared contiguously. None to D4 adds every member declared
                // between them.
                for (var input = start; input <= end; input++)
                {
                    availableInputs.Add(new Ls346InputSelectionViewModel(input));
                }
            }

            // Old view models are discarded and new ones are built against the current settings.
            OutputSettings.Clear();

            foreach (Ls346OutputSettings outputSetting in Settings.AvailableOutputSettings)
            {
                var vm = new Ls346HeaterOutputViewModel(outputSetting, Settings, availableInputs);
                vm.AddWeakPropertyChangedHandler(OutputSettingsViewModel_PropertyChanged);
                OutputSettings.Add(vm);
            }

            // Bindings may need updating after executing this method.
            RaisePropertyChanged(nameof(OutputSettings));
            RaisePropertyChanged(nameof(FirstFourOutputSettings));
            RaisePropertyChanged(nameof(SecondFourOutputSettings));
            RaisePropertyChanged(nameof(VirtualOutputSettings));

            // Runs after the outputs exist, so the loop marking inputs in use sees the new
            // OutputSettings.
            BuildAvailableInputs();
        }

        private void OutputSettingsViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of Input triggers validation of the whole model.
            if (e.PropertyName.Equals(nameof(Ls346OutputSettings.Input)))
            {
                // This kicks the validation to run
                ((ModelBase)Model).ValidateModel();
            }
        }

        private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Scanner channels depend on each slot's card type, so any card change rebuilds the
            // outputs and their available inputs.
            if (e.PropertyName == nameof(Settings.OptionCardE) ||
                e.PropertyName == nameof(Settings.OptionCardF) ||
                e.PropertyName == nameof(Settings.OptionCardG) ||
                e.PropertyName == nameof(Settings.OptionCardH))
            {
                BuildOutputsViewModels();
            }
        }

        #endregion
    }
}
