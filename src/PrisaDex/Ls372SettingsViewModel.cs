/*
 * Binds an Ls372Settings model to a settings view. Each property getter reads the model, and each
 * setter writes only when the value changes, then calls Settings.ValidateModel and raises change
 * notifications for the property and any flags derived from it. Initialize builds three things:
 * the input child view models, the output child view models and the enum lists for the combo
 * boxes. It must run before Option is changed, because the Option setter writes to the output
 * child view models, and these are null until Initialize has built them. Property changes inside a
 * child view model are passed on as a change of the whole child property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using PrisaDex.MCSPlatform.Utilities.ViewModels;
using Prism.Events;
using MCSPlatformCommon;
using PrisaDex.Enums;
using PrisaDex.MCSPlatform.Utilities.Models;
using System.Windows;
using Prism.Regions;
using MCSPlatformCommon.Interfaces;
using PrisaDex.MLInfrastructure;
using PrisaDex.MCSPlatform.Utilities.Commands;
using PrisaDex.MLInfrastructure.Interfaces;
using Prism.Ioc;

namespace PrisaDex
{
    public class Ls372SettingsViewModel : DeviceSettingsTabViewModelBase
    {
        #region Member Variables
        /// <summary>
        /// Backing field for SettingsEnabled. The constructor sets it to true.
        /// </summary>
        private bool settingsEnabled;
        #endregion

        #region Constructor
        public Ls372SettingsViewModel(IEventAggregator eventAggregator, IUserPreferences userPreferences, 
            IGlobalExecutionService globalExecutionService) :
            base(eventAggregator, globalExecutionService)
        {
            // watch for global user preference changes
            Utilities.AddWeakPropertyChangedHandler(userPreferences, UserPreferences_PropertyChanged);

            // The collection instance is created once here. BuildInputsViewModels clears and
            // refills this same instance, so bindings to InputSettings keep seeing one collection.
            InputSettings = new ObservableCollection<Ls372InputSettingsViewModel>();

            //! initialize the workspace elements
            Title = "PrisaDex Model 372 Settings";

            // Written to the field directly, so no change notification is raised during
            // construction.
            this.settingsEnabled = true;
            IsOnDriverSettingsWorkspace = true;
        }
        #endregion

        public bool SettingsEnabled
        {
            get { return settingsEnabled; }
            set { SetProperty(ref settingsEnabled, value); }
        }

        public Boolean IsOnDriverSettingsWorkspace { get; set; }
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableScanners { get; private set; }
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableScanModes { get; private set; }
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableChannels { get; private set; }
        public IReadOnlyCollection<KeyValuePair<string, Enum>> ActiveChannels { get; private set; }

        /// <summary>
        /// Tri-state value for an "apply all" checkbox. With a scanner option it is true when all
        /// three Apply flags are set, false when none are set, and null when they are mixed. For
        /// example, ApplyScanMode true with the other two false gives null. Without a scanner, only
        /// ApplyEnableCommonModeReduction counts, so the value is never null.
        /// </summary>
        public bool? ToggleSettingsApplyIsChecked
        {
            get
            {
                if (HasScannerOption)
                {
                    if (ApplyScanMode && ApplyActiveChannel && ApplyEnableCommonModeReduction)
                        return true;
                    if (!ApplyScanMode && !ApplyActiveChannel && !ApplyEnableCommonModeReduction)
                        return false;
                }
                else
                {
                    return ApplyEnableCommonModeReduction;
                }

                return null;
            }
            set
            {
                // A null value, from an indeterminate checkbox click, is treated as false and
                // clears the flags.
                var newValue = value ?? false;

                // The scan-mode and active-channel Apply flags change only when a scanner option
                // is present. Without one, they keep their current values.
                if (HasScannerOption)
                {
                    ApplyScanMode = ApplyActiveChannel = newValue;
                }

                ApplyEnableCommonModeReduction = newValue;
                // Each Apply setter already raises this notification when its flag actually
                // changes. This call also covers the case where no flag changed.
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Casts the base class Model. An InvalidCastException is thrown if Model is not an
        /// Ls372Settings.
        /// </summary>
        public Ls372Settings Settings => (Ls372Settings)Model;

        #region Ls372 Option
        public Ls372Option Option
        {
            get => Settings.Option;
            set
            {
                if (Settings.Option != value)
                {
                    // Switching to Ls372Option.None first forces the active channel back to _1. It
                    // goes through the ActiveChannel setter, so the model is validated and the
                    // view is notified before the option itself is stored.
                    if (value == Ls372Option.None && ActiveChannel != Ls372Channel._1)
                    {
                        ActiveChannel = Ls372Channel._1;
                    }

                    // The option is stored before the rebuild, because BuildInputsViewModels and
                    // BuildEnumLists both read Option and must see the new value.
                    Settings.Option = value;
                    RaisePropertyChanged();

                    // Reset input buffers etc...
                    BuildInputsViewModels();

                    // re-validate the option dependant stuff in our sub-view model also
                    SampleHeaterSettings.Option = value;
                    // These assignments assume Initialize has already created the output view
                    // models.
                    StillOutputSettings.Option = value;
                    WarmUpHeaterSettings.Option = value;

                    BuildEnumLists();

                    // Validation runs again after all option-dependent state has been rebuilt, so
                    // the result reflects the new option.
                    Settings.ValidateModel();

                    // These derived flags depend on Option, so their bindings must re-read them.
                    RaisePropertyChanged(nameof(ScanModeEnabled));
                    RaisePropertyChanged(nameof(ActiveChannelEnabled));
                    RaisePropertyChanged(nameof(HasScannerOption));
                }
            }
        }
        #endregion

        #region Primary Channel
        public Ls372Channel PrimaryChannel
        {
            get => Settings.PrimaryChannel;
            set
            {
                // Same pattern as the other model-backed setters: when the value is unchanged,
                // validation and notification are skipped.
                if (Settings.PrimaryChannel != value)
                {
                    Settings.PrimaryChannel = value;
                    Settings.ValidateModel();
                    RaisePropertyChanged();
                }
            }
        }
        #endregion

        #region Scan Mode
        public Ls372ScanMode ScanMode
        {
            get => Settings.ScanMode;
            set
            {
                if (Settings.ScanMode != value)
                {
                    Settings.ScanMode = value;
                    Settings.ValidateModel();
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// True for any scanner option. ScanModeEnabled and ActiveChannelEnabled both depend on it.
        /// </summary>
        public bool HasScannerOption => Option != Ls372Option.None;

        /// <summary>
        /// True only when a scanner is present and scan mode is marked to be applied. Both the
        /// Option setter and the ApplyScanMode setter raise this notification.
        /// </summary>
        public bool ScanModeEnabled => HasScannerOption && ApplyScanMode;

        public bool ApplyScanMode
        {
            get => Settings.ApplyScanMode;
            set
            {
                if (Settings.ApplyScanMode != value)
                {
                    Settings.ApplyScanMode = value;
                    Settings.ValidateModel();
                    RaisePropertyChanged();

                    // The tri-state "apply all" value is derived from this flag, so its binding
                    // must refresh.
                    RaisePropertyChanged(nameof(ToggleSettingsApplyIsChecked));
                    RaisePropertyChanged(nameof(ScanModeEnabled));
                }
            }
        }
        #endregion Scan Mode

        #region Active Channel
        public Ls372Channel ActiveChannel
        {
            get => Settings.ActiveChannel;
            set
            {
                if (Settings.ActiveChannel != value)
                {
                    Settings.ActiveChannel = value;
                    Settings.ValidateModel();
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Mirrors ScanModeEnabled for the active-channel control.
        /// </summary>
        public bool ActiveChannelEnabled => HasScannerOption && ApplyActiveChannel;

        public bool ApplyActiveChannel
        {
            get => Settings.ApplyActiveChannel;
            set
            {
                if (Settings.ApplyActiveChannel != value)
                {
                    Settings.ApplyActiveChannel = value;
                    Settings.ValidateModel();
                    RaisePropertyChanged();

                    RaisePropertyChanged(nameof(ToggleSettingsApplyIsChecked));
                    RaisePropertyChanged(nameof(ActiveChannelEnabled));
                }
            }
        }
        #endregion Active Channel

        #region Common Mode Reduction
        public bool EnableCommonModeReduction
        {
            get => Settings.EnableCommonModeReduction;
            set
            {
                if (Settings.EnableCommonModeReduction != value)
                {
                    Settings.EnableCommonModeReduction = value;
                    Settings.ValidateModel();
                    RaisePropertyChanged();
                }
            }
        }

        public bool ApplyEnableCommonModeReduction
        {
            get => Settings.ApplyEnableCommonModeReduction;
            set
            {
                if (Settings.ApplyEnableCommonModeReduction != value)
                {
                    Settings.ApplyEnableCommonModeReduction = value;
                    Settings.ValidateModel();
                    RaisePropertyChanged();

                    // Only the tri-state value depends on this flag. There is no separate
                    // "enabled" property for common-mode reduction.
                    RaisePropertyChanged(nameof(ToggleSettingsApplyIsChecked));
                }
            }
        }
        #endregion Common Mode Reduction

        #region Inputs
        public ObservableCollection<Ls372InputSettingsViewModel> InputSettings { get; private set; }
        public Ls372SampleHeaterSettingsViewModel SampleHeaterSettings { get; private set; }
        public Ls372StillOutputSettingsViewModel StillOutputSettings { get; private set; }
        public Ls372WarmUpHeaterSettingsViewModel WarmUpHeaterSettings { get; private set; }
        #endregion Inputs

        /// <summary>
        /// Set by Initialize and read by BuildInputsViewModels when each input view model is
        /// created.
        /// </summary>
        public bool ShowMonitorPaneOptions { get; private set; }

        #region GoToWarmup/Stability
        public bool ApplyGoToTemperatureAtFinish
        {
            get => Settings.ApplyGoToTemperatureAtFinish;
            set
            {
                if (Settings.ApplyGoToTemperatureAtFinish != value)
                {
                    Settings.ApplyGoToTemperatureAtFinish = value;
                    Settings.ValidateModel();
                    RaisePropertyChanged();
                }
            }
        }

        public bool TurnOffHeatersAtFinish
        {
            get => Settings.TurnOffHeatersAtFinish;
            set
            {
                if (Settings.TurnOffHeatersAtFinish != value)
                {
                    Settings.TurnOffHeatersAtFinish = value;
                    Settings.ValidateModel();
                    RaisePropertyChanged();
                }
            }
        }

        public Temperature TargetTemperatureAtFinish
        {
            get => Settings.TargetTemperatureAtFinish;
            set
            {
                // Compared with Equals rather than !=, so the result depends on how Temperature
                // defines equality.
                if (!Settings.TargetTemperatureAtFinish.Equals(value))
                {
                    Settings.TargetTemperatureAtFinish = value;
                    Settings.ValidateModel();
                    RaisePropertyChanged();
                }
            }
        }
        #endregion GoToWarmup/Stability

        #region Utility Methods
        /// <summary>
        /// Order matters here. ShowMonitorPaneOptions is set first because BuildInputsViewModels
        /// reads it. The empty property name in the final call follows the INotifyPropertyChanged
        /// convention for "all properties changed", so every binding refreshes at once.
        /// </summary>
        public void Initialize(bool showMonitorOptions)
        {
            ShowMonitorPaneOptions = showMonitorOptions;

            BuildInputsViewModels();
            BuildOutputsViewModels();
            BuildEnumLists();
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Only re-notifies the view. It does not rebuild the input view models or the enum lists
        /// the way the Option setter does.
        /// </summary>
        public void UpdateOptionDisplay()
        {
            RaisePropertyChanged(nameof(Option));
            RaisePropertyChanged(nameof(HasScannerOption));
        }

        public void UpdatePrimaryChannelDisplay()
        {
            RaisePropertyChanged(nameof(PrimaryChannel));
        }
        #endregion Utility Methods

        /// <summary>
        /// Every navigation calls Initialize(true). This rebuilds all child view models and shows
        /// the monitor pane options on channels other than Ls372Channel.None.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            var logger = ContainerLocator.Container.Resolve<ILoggerFacade>();
            logger.Log("Ls372SettingsViewModel.OnNavigatedTo()", MLInfrastructure.Enums.Category.Info);
            base.OnNavigatedTo(navigationContext);

            Initialize(true);

            logger.Log("Finished navigating to Ls372SettingsViewModel", MLInfrastructure.Enums.Category.Info);
        }

        private void BuildInputsViewModels()
        {
            // Clearing drops the old input view models before the new ones are built from the
            // model's current input settings.
            InputSettings.Clear();
            foreach (var inputSettingsKvp in Settings.AvailableInputSettings)
            {
                var inputViewModel = new Ls372InputSettingsViewModel(inputSettingsKvp.Value, Option);
                Utilities.AddWeakPropertyChangedHandler(inputViewModel, InputSettingsViewModel_PropertyChanged);
                // An input shows the monitor pane options only when they are enabled for this view
                // and its key is not Ls372Channel.None.
                inputViewModel.ShowMonitorPaneOptions = ShowMonitorPaneOptions && inputSettingsKvp.Key != Ls372Channel.None;

                InputSettings.Add(inputViewModel);
            }
        }

        private void BuildOutputsViewModels()
        {
            // Each call creates new output view models that replace the previous ones. Change
            // handlers are attached only to the new instances.
            SampleHeaterSettings = new Ls372SampleHeaterSettingsViewModel(Settings.SampleHeaterSettings, Settings.Option);
            Utilities.AddWeakPropertyChangedHandler(SampleHeaterSettings, SampleHeaterSettingsViewModel_PropertyChanged);

            StillOutputSettings = new Ls372StillOutputSettingsViewModel(Settings.StillOutputSettings, Settings.Option);
            Utilities.AddWeakPropertyChangedHandler(StillOutputSettings, StillOutputSettingsViewModel_PropertyChanged);
                
            WarmUpHeaterSettings = new Ls372WarmUpHeaterSettingsViewModel(Settings.WarmupHeaterSettings, Settings.Option);
            Utilities.AddWeakPropertyChangedHandler(WarmUpHeaterSettings, WarmUpHeaterSettingsViewModel_PropertyChanged);

            RaisePropertyChanged(nameof(SampleHeaterSettings));
            RaisePropertyChanged(nameof(StillOutputSettings));
            RaisePropertyChanged(nameof(WarmUpHeaterSettings));
        }

        void BuildEnumLists()
        {
            // Scanners and scan modes list every value of their enum. The two channel lists are
            // filtered for the current Option through Ls372OptionsHelper, with different third
            // arguments.
            AvailableScanners = typeof(Ls372Option).ToKeyValueList();
            AvailableScanModes = typeof(Ls372ScanMode).ToKeyValueList();

            AvailableChannels = Ls372OptionsHelper.GetChannelsList(Option, false, true).Select(item => new KeyValuePair<string, Enum>(item.GetDescription(), item)).ToList();
            RaisePropertyChanged(nameof(AvailableChannels));

            ActiveChannels = Ls372OptionsHelper.GetChannelsList(Option, false, false).Select(item => new KeyValuePair<string, Enum>(item.GetDescription(), item)).ToList();
            RaisePropertyChanged(nameof(ActiveChannels));
        }

        /// <summary>
        /// Any property change inside an input view model is raised as a change of InputSettings,
        /// so bindings on the collection property re-evaluate.
        /// </summary>
        private void InputSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(InputSettings));
        }

        /// <summary>
        /// The same forwarding applies to each output view model.
        /// </summary>
        private void SampleHeaterSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(SampleHeaterSettings));
        }

        private void StillOutputSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(StillOutputSettings));
        }

        private void WarmUpHeaterSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(WarmUpHeaterSettings));
        }

        private void UserPreferences_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
