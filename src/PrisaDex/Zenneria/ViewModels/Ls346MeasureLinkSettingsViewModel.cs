/*
 * Presents an Ls346Settings object, the base Model cast to that type, as a settings tab. Each
 * property reads and writes the settings directly, and a setter skips the write and notification
 * when the value is unchanged. Browse can replace the whole settings object with one loaded from a
 * ColdSync .csdc device configuration file, after checking the driver type and asking for
 * confirmation. ClearPath restores the snapshot taken in OnNavigatedTo. Property changes raised by
 * the settings object are relayed as notifications on the matching view-model properties, so file
 * loads and restores reach the view as well.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using ColdSyncCommon.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using PrisaDex.Zenneria.Enums;
using PrisaDex.MCSPlatform.Utilities.ViewModels;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Interfaces;
using PrisaDex.MLInfrastructure.ViewModels;
using MCSPlatformCommon.Enums;
using MCSPlatformCommon.Interfaces;
using MCSPlatformCommon.Models;

namespace PrisaDex.Zenneria.ViewModels
{
    public class Ls346MeasureLinkSettingsViewModel : DeviceSettingsTabViewModelBase
    {
        /// <summary>
        /// This text is the display value for an empty path and also the sentinel that FileSelected
        /// compares against.
        /// </summary>
        public const string NoFileSelectedText = "No .csdc file selected";
        public const string ColdSyncDeviceConfigurationFilter = "ColdSync device configuration file|*.csdc";

        private readonly ICommonDialogService commonDialogService;
        private readonly IUserPreferences userPreferences;
        /// <summary>
        /// The snapshot is taken in OnNavigatedTo, and ClearPath reads it, so OnNavigatedTo must
        /// run before ClearPath.
        /// </summary>
        private Ls346Settings original346Settings;

        public Ls346MeasureLinkSettingsViewModel(IEventAggregator eventAggregator,
                                                 IGlobalExecutionService globalExecutionService,
                                                 ICommonDialogService commonDialogService,
                                                 IUserPreferences userPreferences)
            : base(eventAggregator, globalExecutionService)
        {
            this.commonDialogService = commonDialogService;
            this.userPreferences = userPreferences;
            Title = "Zenneria Settings";
            TabHeaderTracker.HeaderImage = ImageResourceLoader.LoadCallingAssemblyBitmap("Options_Icon.png");

            // The setter does nothing while Settings is null, and the getter derives its text from
            // Settings in any case.
            SelectedFilePath = NoFileSelectedText;

            BrowseCommand = new DelegateCommand(Browse);
            // Clear is enabled only while the displayed path differs from the placeholder text.
            ClearPathCommand = new DelegateCommand(ClearPath, () => FileSelected);

            PopulateAvailableHeaterRanges();
            PopulateAvailableAnalogRanges();
        }

        public DelegateCommand BrowseCommand { get; }

        public DelegateCommand ClearPathCommand { get; }

        public string SelectedFilePath
        {
            get
            {
                // A null, empty or whitespace-only path displays as the placeholder text.
                if (!string.IsNullOrWhiteSpace(Settings?.ColdSyncConfigurationFilePath))
                    return Settings?.ColdSyncConfigurationFilePath;

                return NoFileSelectedText;
            }
            // The value is stored in the settings as given. If ClearPath restores a snapshot with
            // no path, the placeholder text itself is written, and FileSelected then reports false
            // because the two strings match.
            private set
            {
                if (Settings == null)
                    return;

                Settings.ColdSyncConfigurationFilePath = value;
                RaisePropertyChanged(nameof(SelectedFilePath));
                // FileSelected depends on the path, so the Clear button's enabled state is
                // refreshed on every write.
                ClearPathCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// A slot counts as fitted when its card is anything other than None.
        /// </summary>
        public bool HasOptionCardE => Settings.OptionCardE != Ls346OptionCard.None;
        public bool HasOptionCardF => Settings.OptionCardF != Ls346OptionCard.None;
        public bool HasOptionCardG => Settings.OptionCardG != Ls346OptionCard.None;
        public bool HasOptionCardH => Settings.OptionCardH != Ls346OptionCard.None;

        /// <summary>
        /// The slot's card settings are looked up by Ls346Slot key in SelectedOptionCards.
        /// </summary>
        public OptionCards.Ls346OptionCardBase OptionCardESettings => Settings.SelectedOptionCards[Ls346Slot.E];
        public OptionCards.Ls346OptionCardBase OptionCardFSettings => Settings.SelectedOptionCards[Ls346Slot.F];
        public OptionCards.Ls346OptionCardBase OptionCardGSettings => Settings.SelectedOptionCards[Ls346Slot.G];
        public OptionCards.Ls346OptionCardBase OptionCardHSettings => Settings.SelectedOptionCards[Ls346Slot.H];

        public double DefaultSettleBandInDegrees
        {
            get => Settings.DefaultSettleBandInDegrees;
            set
            {
                // When MathHelper.AreEqual reports the values equal, the write and the
                // notification are both skipped.
                if (MathHelper.AreEqual(Settings.DefaultSettleBandInDegrees, value))
                    return;

                Settings.DefaultSettleBandInDegrees = value;
                RaisePropertyChanged(nameof(DefaultSettleBandInDegrees));
            }
        }

        public double DefaultMinimumAssertionTimeInSeconds
        {
            get => Settings.DefaultMinimumAssertionTimeInSeconds;
            set
            {
                if (MathHelper.AreEqual(Settings.DefaultMinimumAssertionTimeInSeconds, value))
                    return;

                Settings.DefaultMinimumAssertionTimeInSeconds = value;
                RaisePropertyChanged(nameof(DefaultMinimumAssertionTimeInSeconds));
            }
        }

        public double DefaultSettleTimeoutInSeconds
        {
            get => Settings.DefaultSettleTimeoutInSeconds;
            set
            {
                if (MathHelper.AreEqual(Settings.DefaultSettleTimeoutInSeconds, value))
                    return;

                Settings.DefaultSettleTimeoutInSeconds = value;
                RaisePropertyChanged(nameof(DefaultSettleTimeoutInSeconds));
            }
        }

        /// <summary>
        /// Default Heater Ranges for Output 1
        /// </summary>
        public Ls346HeaterRange DefaultOutput1HeaterRange
        {
            // Indices 0 to 7 map to outputs 1 to 8, so DefaultOutputHeaterRanges must hold at
            // least eight entries.
            get => Settings.DefaultOutputHeaterRanges[0];
            set
            {
                if (Settings.DefaultOutputHeaterRanges[0] == value)
                    return;

                // The element is replaced in place, and this property raises its own change
                // notification.
                Settings.DefaultOutputHeaterRanges[0] = value;
                RaisePropertyChanged(nameof(DefaultOutput1HeaterRange));
            }
        }

        /// <summary>
        /// Default Heater Ranges for Output 2
        /// </summary>
        public Ls346HeaterRange DefaultOutput2HeaterRange
        {
            get => Settings.DefaultOutputHeaterRanges[1];
            set
            {
                if (Settings.DefaultOutputHeaterRanges[1] == value)
                    return;

                Settings.DefaultOutputHeaterRanges[1] = value;
                RaisePropertyChanged(nameof(DefaultOutput2HeaterRange));
            }
        }

        /// <summary>
        /// Default Heater Ranges for Output 3
        /// </summary>
        public Ls346HeaterRange DefaultOutput3HeaterRange
        {
            get => Settings.DefaultOutputHeaterRanges[2];
            set
            {
                if (Settings.DefaultOutputHeaterRanges[2] == value)
                    return;

                Settings.DefaultOutputHeaterRanges[2] = value;
                RaisePropertyChanged(nameof(DefaultOutput3HeaterRange));
            }
        }

        /// <summary>
        /// Default Heater Ranges for Output 4
        /// </summary>
        public Ls346HeaterRange DefaultOutput4HeaterRange
        {
            get => Settings.DefaultOutputHeaterRanges[3];
            set
            {
                if (Settings.DefaultOutputHeaterRanges[3] == value)
                    return;

                Settings.DefaultOutputHeaterRanges[3] = value;
                RaisePropertyChanged(nameof(DefaultOutput4HeaterRange));
            }
        }

        /// <summary>
        /// Default Heater Ranges for Output 5
        /// </summary>
        public Ls346HeaterRange DefaultOutput5HeaterRange
        {
            get => Settings.DefaultOutputHeaterRanges[4];
            set
            {
                if (Settings.DefaultOutputHeaterRanges[4] == value)
                    return;

                Settings.DefaultOutputHeaterRanges[4] = value;
                RaisePropertyChanged(nameof(DefaultOutput5HeaterRange));
            }
        }

        /// <summary>
        /// Default Heater Ranges for Output 6
        /// </summary>
        public Ls346HeaterRange DefaultOutput6HeaterRange
        {
            get => Settings.DefaultOutputHeaterRanges[5];
            set
            {
                if (Settings.DefaultOutputHeaterRanges[5] == value)
                    return;

                Settings.DefaultOutputHeaterRanges[5] = value;
                RaisePropertyChanged(nameof(DefaultOutput6HeaterRange));
            }
        }

        /// <summary>
        /// Default Heater Ranges for Output 7
        /// </summary>
        public Ls346HeaterRange DefaultOutput7HeaterRange
        {
            get => Settings.DefaultOutputHeaterRanges[6];
            set
            {
                if (Settings.DefaultOutputHeaterRanges[6] == value)
                    return;

                Settings.DefaultOutputHeaterRanges[6] = value;
                RaisePropertyChanged(nameof(DefaultOutput7HeaterRange));
            }
        }

        /// <summary>
        /// Default Heater Ranges for Output 8
        /// </summary>
        public Ls346HeaterRange DefaultOutput8HeaterRange
        {
            get => Settings.DefaultOutputHeaterRanges[7];
            set
            {
                if (Settings.DefaultOutputHeaterRanges[7] == value)
                    return;

                Settings.DefaultOutputHeaterRanges[7] = value;
                RaisePropertyChanged(nameof(DefaultOutput8HeaterRange));
            }
        }

        /// <summary>
        /// Labels map to heater range enum values and are filled once in the constructor.
        /// </summary>
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableHeaterRanges { get; private set; }

        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableAnalogRanges { get; private set; }

        /// <summary>
        /// A Model of any other type makes this cast throw, and a null Model gives null.
        /// </summary>
        public Ls346Settings Settings => (Ls346Settings)Model;

        /// <summary>
        /// Compares the displayed text with the placeholder, so a real path gives true and an empty
        /// one gives false.
        /// </summary>
        private bool FileSelected => !SelectedFilePath.Equals(NoFileSelectedText);

        /// <inheritdoc />
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The snapshot and handler below use Settings as it stands after the base navigation
            // handling.
            base.OnNavigatedTo(navigationContext);

            // create a copy of base settings in case of a clear 
            original346Settings = Settings.Copy() as Ls346Settings;

            // The handler relays settings changes, including those caused by CopyFrom, to this
            // view model's properties.
            Utilities.AddWeakPropertyChangedHandler(Settings, Ls346Settings_PropertyChanged);
            RaisePropertyChanged(string.Empty);
            // The new settings may carry a different path, which changes whether Clear is
            // available.
            ClearPathCommand.RaiseCanExecuteChanged();
        }

        private void Browse()
        {
            var start = userPreferences.PreferredDocumentsFolder;
            // The dialog opens in the user's preferred documents folder and shows only .csdc
            // files. Browse returns on cancel or on a blank result.
            var success = commonDialogService.ShowOpenFileDialog(this, null, null, ColdSyncDeviceConfigurationFilter, start, out string result);
            if (!success)
                return;
            if (string.IsNullOrWhiteSpace(result))
                return;

            DeviceConfiguration config;
            try
            {
                // A file that cannot be read or deserialized produces an error dialog with the
                // exception message and leaves the settings untouched.
                config = JsonSerializer<DeviceConfiguration>.CreateFromFile(result);
            }
            catch (Exception ex)
            {
                commonDialogService.ShowErrorDialog(this, "Invalid Device Configuration", $"The selected file could not be read: {ex.Message}");
                return;
            }

            DeviceInfo device = config?.Device;
            // Browse stops here when the file has no device, no driver info or no device settings.
            if (device?.DriverInfo == null || device.DeviceSettings == null)
            {
                commonDialogService.ShowErrorDialog(this, "Invalid Device Configuration", "The selected file holds no device configuration.");
                return;
            }

            // The driver type is compared exactly, so only a configuration saved for Ls346Driver
            // is accepted.
            if (device.DriverInfo.Type == typeof(Ls346Driver))
            {
                // Any answer other than OK leaves both the path and the settings unchanged.
                if (commonDialogService.ShowMessageBox(this, "Existing settings will be overwritten.", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
                    return;
                
                // The path is set first, and then every setting is copied from the loaded
                // configuration.
                SelectedFilePath = result;
                Settings.CopyFrom(config.Device.DeviceSettings as Ls346Settings);
            }
            else
            {
                // The message names the driver type stored in the file so the user can see which
                // device it belongs to.
                var message = $"The selected Cold Sync device configuration is for a {device.DriverInfo.TypeName} driver. Please select a valid .csdc file for an PrisaDex 346.";

                commonDialogService.ShowErrorDialog(this, "Device Configuration Mismatch", message);
            }
        }

        private void ClearPath()
        {
            // An empty snapshot path becomes the placeholder text, and a real snapshot path is
            // restored as is.
            var fileName = string.IsNullOrWhiteSpace(original346Settings.ColdSyncConfigurationFilePath)
                               ? NoFileSelectedText
                               : original346Settings.ColdSyncConfigurationFilePath;

            SelectedFilePath = fileName;

            // The copy from the snapshot raises settings changes, which the handler forwards to
            // the bound properties.
            Settings.CopyFrom(original346Settings);
        }

        private void PopulateAvailableHeaterRanges()
        {
            // "Low" maps to LowOrOn.
            AvailableHeaterRanges = new List<KeyValuePair<string, Enum>>
                                    {
                                        new KeyValuePair<string, Enum>("Off", Ls346HeaterRange.Off),
                                        new KeyValuePair<string, Enum>("Low", Ls346HeaterRange.LowOrOn),
                                        new KeyValuePair<string, Enum>("High", Ls346HeaterRange.High)
                                    };
        }

        private void PopulateAvailableAnalogRanges()
        {
            // Analog outputs reuse the heater range enum with only Off and LowOrOn, shown as "On".
            AvailableAnalogRanges = new List<KeyValuePair<string, Enum>>
                                    {
                                        new KeyValuePair<string, Enum>("Off", Ls346HeaterRange.Off),
                                        new KeyValuePair<string, Enum>("On", Ls346HeaterRange.LowOrOn)
                                    };
        }

        /// <summary>
        /// Changes to any property not listed below are ignored.
        /// </summary>
        private void Ls346Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A BaseInputSettings change falls through and refreshes HasOptionCardE only.
                case nameof(Ls346Settings.BaseInputSettings):
                case nameof(Ls346Settings.OptionCardE):
                    RaisePropertyChanged(nameof(HasOptionCardE));
                    break;
                case nameof(Ls346Settings.OptionCardF):
                    RaisePropertyChanged(nameof(HasOptionCardF));
                    break;
                case nameof(Ls346Settings.OptionCardG):
                    RaisePropertyChanged(nameof(HasOptionCardG));
                    break;
                case nameof(Ls346Settings.OptionCardH):
                    RaisePropertyChanged(nameof(HasOptionCardH));
                    break;
                // One change notification for the whole range collection refreshes all eight
                // per-output properties.
                case nameof(Ls346Settings.DefaultOutputHeaterRanges):
                    RaisePropertyChanged(nameof(DefaultOutput1HeaterRange));
                    RaisePropertyChanged(nameof(DefaultOutput2HeaterRange));
                    RaisePropertyChanged(nameof(DefaultOutput3HeaterRange));
                    RaisePropertyChanged(nameof(DefaultOutput4HeaterRange));
                    RaisePropertyChanged(nameof(DefaultOutput5HeaterRange));
                    RaisePropertyChanged(nameof(DefaultOutput6HeaterRange));
                    RaisePropertyChanged(nameof(DefaultOutput7HeaterRange));
                    RaisePropertyChanged(nameof(DefaultOutput8HeaterRange));
                    break;
                case nameof(Ls346Settings.DefaultSettleBandInDegrees):
                    RaisePropertyChanged(nameof(DefaultSettleBandInDegrees));
                    break;
                case nameof(Ls346Settings.DefaultMinimumAssertionTimeInSeconds):
                    RaisePropertyChanged(nameof(DefaultMinimumAssertionTimeInSeconds));
                    break;
                case nameof(Ls346Settings.DefaultSettleTimeoutInSeconds):
                    RaisePropertyChanged(nameof(DefaultSettleTimeoutInSeconds));
                    break;
            }
        }
    }
}
