/*
 * Backs the Ls372 configuration step's editor by wrapping the node's settings in a settings view
 * model and keeping the two in step. SetModel must run before any settings change is handled,
 * since it assigns Node and subscribes to the settings' property changes. A change of option
 * rebuilds the node's range table and available input settings, then reloads the settings view
 * model. A change of primary channel refreshes its display. Enabling or disabling the step is
 * forwarded to the settings view model.
 */
namespace PrisaDex.MeasurementSteps.ViewModels {
    using System;
    using System.ComponentModel;

    using global::PrisaDex.MCSPlatform.Interfaces;
    using global::PrisaDex.MCSPlatform.Models;
    using global::PrisaDex.MCSPlatform.Sequence.ViewModels;

    using global::PrisaDex.MLInfrastructure;
    using global::PrisaDex.MLInfrastructure.PrismExtensions;
    using global::PrisaDex.MLInfrastructure.ViewModels;

    using Prism.Events;

    using MCSPlatformCommon.Interfaces;
    using MCSPlatformCommon.Models;

    public class Ls372ConfigurationNodeViewModel: ProfileNodeViewModelBase<Ls372ConfigurationNode> {
        public Ls372ConfigurationNodeViewModel(IHelpService helpService, IEventAggregator eventAggregator, IUserPreferences userPreferences, IGlobalExecutionService globalExecutionService)
            : base(helpService, null) {
            IsEnabled = true;
            SettingsViewModel = new Ls372SettingsViewModel(eventAggregator, userPreferences, globalExecutionService) {
                IsOnDriverSettingsWorkspace = false,
            };
            PropertyChanged += OnPropertyChanged;
        }

        public Ls372ConfigurationNode Node {
            get; private set;
        }

        public Ls372SettingsViewModel SettingsViewModel { get; }

        public Type DeviceFilterType {
            get {
                return typeof(Ls372Driver);
            }
        }

        public override string HelpTarget {
            get {
                return Ls372Driver.HelpTarget;
            }
        }
        public override string HelpContext {
            get {
                return Ls372Settings.Ls372HelpContext;
            }
        }

        public override void SetModel(Node node) {
            base.SetModel(node);
            // The cast throws InvalidCastException if a node of another type is passed.
            Node = (Ls372ConfigurationNode)node;
            RaisePropertyChanged(nameof(Node));
            SettingsViewModel.Model = Node.Settings;
            SettingsViewModel.Initialize(false);
            // The handler is registered through the weak-handler helper after Initialize, so it
            // only sees changes made after the initial load.
            Utilities.AddWeakPropertyChangedHandler(SettingsViewModel.Settings, OnSettingsViewModelPropertyChanged);
        }

        protected override void SetNavigationReturnValue(NavigationReturnParameter navigationReturn) {
            // The navigation caller receives this view model itself as the return value.
            navigationReturn.ReturnValue = this;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(e.PropertyName == nameof(IsEnabled)) {
                // IsEnabled is set to true in the constructor before this handler is attached, so
                // that first value is not forwarded here.
                SettingsViewModel.SettingsEnabled = IsEnabled;
            }
        }

        private void OnSettingsViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(e.PropertyName == nameof(SettingsViewModel.Option)) {
                // If the option was changed the range table needs to be changed as well.
                Node.Settings.RangeTable = new Ls372RangeTable(SettingsViewModel.Option);
                // Node.Settings needs to be changed loaded before we update the available settings.
                Node.Settings.UpdateAvailableInputSettings();
                // The range table and available inputs must be rebuilt first, because the display
                // and the reload below read from Node.Settings.
                SettingsViewModel.UpdateOptionDisplay();
                // Reassigning Model and calling Initialize again makes the settings view model
                // reload from the rebuilt settings rather than the old ones.
                SettingsViewModel.Model = Node.Settings;
                SettingsViewModel.Initialize(false);
            }

            if(e.PropertyName == nameof(SettingsViewModel.PrimaryChannel)) {
                SettingsViewModel.UpdatePrimaryChannelDisplay();
            }
        }
    }
}
