/*
 * Holds the serializable configuration for an LS-372 bridge and temperature controller:
 * communication interfaces, scan and channel choices, per-channel input settings, three output
 * blocks and end-of-run actions. InputSettings keeps a table covering the Scanner3726 channel set,
 * while Option selects which of those entries appear in AvailableInputSettings and ChildModels.
 * Changing Option rebuilds the range table and that selection. Copy produces a deep copy. Equals
 * compares the available channels plus the scalar settings. OnDeserialized restores state that is
 * not serialized and upgrades short input tables before rebuilding the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FluentValidation.Results;
using PrisaDex.Enums;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Interfaces;
using PrisaDex.MLInfrastructure.PrismExtensions;
using PrisaDex.Validators;
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Settings;
using Prism.Ioc;
using Prism.Regions;

namespace PrisaDex
{
    [DataContract(Namespace = "")]
    public sealed class Ls372Settings : DeviceSettings
    {
        public const String Ls372HelpContext = "Ls372Settings.html";

        /// <summary>
        /// Starting value for PrimaryChannel and ActiveChannel; OnDeserialized also falls back to
        /// it when ActiveChannel is out of range.
        /// </summary>
        private const Ls372Channel DefaultChannel = Ls372Channel._1;

        /// <summary>
        /// Created on the first Validate call and reused afterwards; it is not a data member, so it
        /// is recreated lazily after deserialization.
        /// </summary>
        private Ls372SettingsValidator validator;

        private Ls372Option option;

        private Ls372Channel primaryChannel;
        private Ls372Channel activeChannel;

        /// <summary>
        /// Created on first access through AvailableInputSettings; holds only the channels valid
        /// for the current Option and is not serialized.
        /// </summary>
        private SortedList<Ls372Channel, Ls372InputSettings> availableInputSettings;

        public Ls372Settings()
        {
            
            // Note that these will get reset during deserialization.
            option = Ls372Option.None;
            // The range table must exist before the input defaults because
            // CreateDefaultInputSettings takes it. The defaults cover every Scanner3726 channel
            // even though option is None, so whatever Option is chosen later finds its entries.
            RangeTable = new Ls372RangeTable(option);
            InputSettings = Ls372InputSettings.CreateDefaultInputSettings(Ls372Option.Scanner3726, RangeTable);
            SampleHeaterSettings = Ls372SampleHeaterSettings.CreateDefaultSettings();
            WarmupHeaterSettings = Ls372WarmupHeaterSettings.CreateDefaultSettings();
            StillOutputSettings = Ls372StillOutputSettings.CreateDefaultSettings();
            // Runs after the three output blocks are created, since it adds them to ChildModels.
            UpdateAvailableInputSettings();

            // note that we should define a unique name for each instance of the settings.  For example, we could create the name programmatically if there were multiple parametric amplifiers by doing Name = "Ls372 " + deviceNumber.ToString();
            Name = "Ls372";

            // The name of the communication logger defined in the application.config file.
            CommunicationLoggerName = "Ls372CommunicationLogger";

            // specific instrument signature
            InstrumentSignature = "GALLEVEL,MODEL372";

            #region Valid Interfaces

            const int defaultSocketPort = 7777;

            var tcpipSocketSettings = new TcpipSocketSettings
                {
                    Port = defaultSocketPort,
                    CommunicationLoggerName = CommunicationLoggerName,

                    // Termination is disabled.
                    DisableTerminationSettingsChanges = true,
                    TimeoutInMilliseconds = 5000
                };

            var serialSettings = new SerialSettings
                {
                    Port = "ASRL3",
                    BaudRate = 57600,
                    DataBits = 7,
                    Parity = Ivi.Visa.SerialParity.Odd,
                    FlowControl = Ivi.Visa.SerialFlowControlModes.None,
                    TimeoutInMilliseconds = 5000,
                    CommunicationLoggerName = CommunicationLoggerName,
                    DisableSerialSettingsChanges = true,
                    RecoveryTimeInMilliseconds = 75
                };

            const ushort defaultGpibBoard = 0;
            const ushort defaultGpibAddress = 12;

            var gpibSettings = new GpibSettings
                {
                    Board = defaultGpibBoard,
                    Address = defaultGpibAddress,
                    TimeoutInMilliseconds = 5000,
                    // Termination is disabled.
                    DisableTerminationSettingsChanges = true,
                    CommunicationLoggerName = CommunicationLoggerName
                };

            var nativeSerialSettings = new NativeSerialSettings(serialSettings);
            var nativeTcpipSocketSettings = new NativeTcpipSocketSettings(tcpipSocketSettings);
            
            // The order of these adds affects which entry SupportedInterfaces.First() returns
            // below.
            SupportedInterfaces.Add(nativeSerialSettings);
            SupportedInterfaces.Add(nativeTcpipSocketSettings);
            SupportedInterfaces.Add(gpibSettings);
            SupportedInterfaces.Add(serialSettings);
            SupportedInterfaces.Add(tcpipSocketSettings);

            // Simulator & Mock already added.
            #endregion

            // Setup our default instrument interface.  This should be the most used interface or the default instruments interface.
            CurrentInterface = SupportedInterfaces.First().Name;
            
            // Forces the no-change flags on every entry in SupportedInterfaces, including any
            // entries not created in this constructor.
            UpdateInterfaceSettingsPermissions();

            ScanMode = Ls372ScanMode.AutoScan;

            // Setup our default values.
            PrimaryChannel = DefaultChannel;
            // Both are assigned through their properties, so each one triggers ValidateModel when
            // the value changes.
            ActiveChannel = DefaultChannel;

            ApplyGoToTemperatureAtFinish = false;
            // Default finish target of 273 kelvin; the go-to-temperature step itself starts
            // disabled.
            TargetTemperatureAtFinish = Temperature.Kelvin(273);

            // Relies on Interfaces[0] being a SimulatorSettings entry, or the cast inside throws.
            SetupSimulator();
        }

        public override DriverCategory DriverCategory => DriverCategory.LockIn;

        public Ls372RangeTable RangeTable { get; set; }

        public override string HelpTarget => Ls372Driver.HelpTarget;

        public override string HelpContext => Ls372HelpContext;

        [DataMember]
        public Ls372ScanMode ScanMode { get; set; }

        [DataMember]
        public bool ApplyScanMode { get; set; }

        [DataMember]
        public Ls372Channel ActiveChannel
        {
            get => activeChannel;
            
            set
            {
                // Validation runs only when SetProperty reports that the stored value actually
                // changed.
                if (SetProperty(ref activeChannel, value))
                {
                    ValidateModel();
                }
            }
        }

        [DataMember]
        public bool ApplyActiveChannel { get; set; }

        [DataMember]
        public Ls372Option Option
        {
            get => option;
            set 
            {
                // A new option changes both the range table and the channel set. The table is
                // rebuilt first, so UpdateAvailableInputSettings can hand the new table to every
                // available input before validation runs.
                if (SetProperty(ref option, value))
                {
                    RangeTable = new Ls372RangeTable(option);
                    UpdateAvailableInputSettings();
                    ValidateModel();
                }
            }
        }

        public SortedList<Ls372Channel, Ls372InputSettings> AvailableInputSettings
        {
            get
            {
                // The first access creates the list and fills it through a nested
                // UpdateAvailableInputSettings call. When that call is itself the caller, it then
                // clears and refills the list, so the end result is the same.
                if (availableInputSettings == null)
                {
                    availableInputSettings = new SortedList<Ls372Channel, Ls372InputSettings>(new Ls372InputSettings.Ls372ChannelComparer());
                    UpdateAvailableInputSettings();
                }
                return availableInputSettings;
            }
        }

        [DataMember]
        public Ls372SampleHeaterSettings SampleHeaterSettings { get; private set; }

        [DataMember]
        public Ls372WarmupHeaterSettings WarmupHeaterSettings { get; private set; }

        [DataMember]
        public Ls372StillOutputSettings StillOutputSettings { get; private set; }

        [DataMember]
        public bool EnableCommonModeReduction { get; set; }

        /// <summary>
        /// Specifies channel should be enabled and auto-ranged so that the measurement can be made.
        /// </summary>
        [DataMember]
        public Ls372Channel PrimaryChannel
        {
            get => primaryChannel;
            set
            {
                if (SetProperty(ref primaryChannel, value))
                {
                    ValidateModel();
                }
            }
        }

        /// <summary>
        /// The input settings of the primary channel.
        /// </summary>
        public Ls372InputSettings PrimaryChannelSettings => AvailableInputSettings?[PrimaryChannel];

        [DataMember]
        public bool ApplyEnableCommonModeReduction { get; set; }

        [DataMember]
        public bool ApplyGoToTemperatureAtFinish { get; set; }

        [DataMember]
        public bool TurnOffHeatersAtFinish { get; set; }

        [DataMember]
        public Temperature TargetTemperatureAtFinish { get; set; }

        /// <summary>
        /// Note that the data member must be private to work with the data contract.
        /// </summary>
        [DataMember]
        private SortedList<Ls372Channel, Ls372InputSettings> InputSettings { get; set; }

        /// <summary>
        /// Merges the input settings for this driver instance for the channels available with the installed option.
        /// </summary>
        /// <returns>The merged list of input settings</returns>
        public IEnumerable<Ls372InputSettings> MergeInputSettings()
        {
            // The capacity only pre-sizes the list; the actual count comes from
            // AvailableInputSettings.
            var mergedList = new List<Ls372InputSettings>(Option == Ls372Option.None ? 2 :
                                                          Option == Ls372Option.Scanner3708 ? 9 : 17);

            // If we don't have a scanner we only have one temperature monitor input.
            if (Option == Ls372Option.None)
            {
                // Without a scanner, AvailableInputSettings must contain channel 1, and the stored
                // object is added itself rather than a copy.
                mergedList.Add(AvailableInputSettings[Ls372Channel._1]);
            }
            else
            {
                //  Start with the none channel.
                var baseInputSettings = AvailableInputSettings[Ls372Channel.None];

                foreach (var settings in AvailableInputSettings)
                {
                    if (settings.Key == Ls372Channel.None ||
                        settings.Key == Ls372Channel.A)
                    {
                        // Skip the none and heater channels.
                        continue;
                    }

                    //Copy the base input settings.
                    var mergedInputSettings = (Ls372InputSettings)baseInputSettings.Copy();

                    //Merge in our specific channel.
                    mergedInputSettings.Merge(settings.Value);

                    // Entries follow the SortedList comparer order. For example, with a scanner
                    // the list holds one merged copy per numbered channel, and A is appended last
                    // below.
                    mergedList.Add(mergedInputSettings);
                }
            }

            // Always add the heater channel settings.
            mergedList.Add(AvailableInputSettings[Ls372Channel.A]);
            
            return mergedList;
        }

        /// <summary>
        /// Update the input settings lists necessary for MCS.
        /// </summary>
        public void UpdateAvailableInputSettings()
        {
            // clear our child model and rebuild it with only our available input settings.
            AvailableInputSettings.Clear();
            
            // Whatever channels this returns must all be keys of InputSettings, or the indexer
            // below throws; this is why the full Scanner3726 table is kept.
            var availableChannels = Ls372OptionsHelper.GetChannelsList(Option, true, true);

            foreach (var inputChannel in availableChannels)
            {
                // The same objects are shared between InputSettings and AvailableInputSettings, so
                // edits through either list reach both.
                var settingsForInputChannel = InputSettings[inputChannel];

                // Set the range table for input channels.
                settingsForInputChannel.RangeTable = RangeTable;

                AvailableInputSettings.Add(inputChannel, settingsForInputChannel);
            }

            // ChildModels is rebuilt in step with the selection, so it holds exactly the available
            // inputs followed by the three output blocks.
            ChildModels.Clear();
            ChildModels.AddRange(AvailableInputSettings.Values);
            ChildModels.Add(SampleHeaterSettings);
            ChildModels.Add(WarmupHeaterSettings);
            ChildModels.Add(StillOutputSettings);
        }
        
        public override DeviceSettings Copy()
        {
            var copiedSettings = (Ls372Settings)base.Copy();

            // Replace default copies of the input settings.
            copiedSettings.InputSettings.Clear();

            foreach (var inputSetting in this.InputSettings)
            {
                // Each channel entry is copied individually, so the copy shares no input settings
                // objects with this instance.
                copiedSettings.InputSettings.Add(inputSetting.Key, (Ls372InputSettings)inputSetting.Value.Copy());
            }

            copiedSettings.SampleHeaterSettings = (Ls372SampleHeaterSettings) SampleHeaterSettings.Copy();
            copiedSettings.WarmupHeaterSettings = (Ls372WarmupHeaterSettings)WarmupHeaterSettings.Copy();
            copiedSettings.StillOutputSettings = (Ls372StillOutputSettings)StillOutputSettings.Copy();

            copiedSettings.ScanMode = ScanMode;
            copiedSettings.ApplyScanMode = ApplyScanMode;
            copiedSettings.ActiveChannel = ActiveChannel;
            copiedSettings.ApplyActiveChannel = ApplyActiveChannel;
            // If the copied Option differs from the one the copy already had, its setter rebuilds
            // the range table and the selection from the copied inputs.
            copiedSettings.Option = Option;
            copiedSettings.ApplyEnableCommonModeReduction = ApplyEnableCommonModeReduction;
            copiedSettings.EnableCommonModeReduction = EnableCommonModeReduction;
            copiedSettings.PrimaryChannel = PrimaryChannel;
            copiedSettings.ApplyGoToTemperatureAtFinish = ApplyGoToTemperatureAtFinish;
            copiedSettings.TargetTemperatureAtFinish = TargetTemperatureAtFinish;
            copiedSettings.TurnOffHeatersAtFinish = TurnOffHeatersAtFinish;

            // Make sure the available settings list is up to date.
            copiedSettings.UpdateAvailableInputSettings();

            // When Option was unchanged, the setter above did nothing. In that case the explicit
            // rebuild is what points AvailableInputSettings and ChildModels at the copied entries
            // instead of the cleared defaults.
            return copiedSettings;
        }

        public override bool Equals(object other)
        {
            var converted = other as Ls372Settings;

            if (converted == null)
            {
                return false;
            }

            // Only the channels available under each instance's Option are compared; InputSettings
            // entries outside that set do not affect equality.
            if (AvailableInputSettings.Count != converted.AvailableInputSettings.Count)
            {
                return false;
            }

            foreach (var channelInputSettings in AvailableInputSettings)
            {
                var channel = channelInputSettings.Key;
                var settings = channelInputSettings.Value;
                // With equal counts, this lookup expects the other instance to expose the same
                // channel keys.
                var otherSettings = converted.AvailableInputSettings[channel];
                if (!settings.Equals(otherSettings))
                {
                    return false;
                }
            }

            // Don't compare the primary channel settings!

            return base.Equals(other) &&
                   SampleHeaterSettings.Equals(converted.SampleHeaterSettings) &&
                   WarmupHeaterSettings.Equals(converted.WarmupHeaterSettings) &&
                   StillOutputSettings.Equals(converted.StillOutputSettings) &&
                   ScanMode == converted.ScanMode &&
                   Option == converted.Option &&
                   ApplyScanMode == converted.ApplyScanMode &&
                   ApplyEnableCommonModeReduction == converted.ApplyEnableCommonModeReduction &&
                   EnableCommonModeReduction == converted.EnableCommonModeReduction &&
                   PrimaryChannel == converted.PrimaryChannel &&
                   ActiveChannel == converted.ActiveChannel &&
                   ApplyActiveChannel == converted.ApplyActiveChannel &&
                   ApplyGoToTemperatureAtFinish == converted.ApplyGoToTemperatureAtFinish &&
                   TargetTemperatureAtFinish.Equals(converted.TargetTemperatureAtFinish) &&
                   TurnOffHeatersAtFinish == converted.TurnOffHeatersAtFinish;
        }

        public override int GetHashCode()
        {
            // Returns the base hash unchanged.
            return base.GetHashCode();
        }

        public override void ShowProperties(IRegionManager regionManager, DeviceSettings deviceSettings)
        {
            // Resolves the logger from the Prism container at call time rather than keeping a
            // reference.
            var logger = ContainerLocator.Container.Resolve<ILoggerFacade>();
            logger.Log("Show settings for LS-372 AC Bridge & Temperature Controller", MLInfrastructure.Enums.Category.Debug);

            var navParams = new NavigationParameters
            {
                { "DeviceSettings", deviceSettings }
            };
            // The settings object travels to Ls372SettingsView under the "DeviceSettings"
            // navigation key.
            regionManager.RequestNavigate("DeviceSettingsTabRegion", "Ls372SettingsView", NavigationUtility.Callback, navParams);
        }

        protected override DeviceSettings CreateNewSettings()
        {
            return new Ls372Settings();
        }

        protected override ValidationResult Validate()
        {
            // Creates the validator once, on first use, and reuses it afterwards.
            validator = validator ?? new Ls372SettingsValidator();

            return validator.Validate(this);
        }

        /// <summary>
        /// Installs the simulated command table on the first interface, which is cast to
        /// SimulatorSettings.
        /// </summary>
        private void SetupSimulator()
        {
            ((SimulatorSettings) Interfaces[0]).SimulatedCommands = BuildSimulatedCommands();
        }

        private Dictionary<string, string> BuildSimulatedCommands()
        {
            // The standard "*IDN?" identification query is answered with the instrument signature
            // followed by a newline.
            return new Dictionary<string, string>
            {
                {"*IDN?", InstrumentSignature + "\n"}
            };
        }

        private void VerifySimulatedCommands()
        {
            // Adds only the commands whose keys are missing, so a deserialized table keeps any
            // existing responses and gains the new ones.
            var sim = (SimulatorSettings)Interfaces[0];

            foreach (var cmd in BuildSimulatedCommands())
            {
                if (!sim.SimulatedCommands.ContainsKey(cmd.Key))
                {
                    sim.SimulatedCommands.Add(cmd.Key, cmd.Value);
                }
            }
        }

        private void UpdateInterfaceSettingsPermissions()
        {
            // Applied in the constructor and again after deserialization, so stored permission
            // flags are always forced back to disabled.
            foreach (var supportedInterface in SupportedInterfaces)
            {
                // We don't allow termination changes.
                var realInterface = supportedInterface as RealInterfaceSettings;

                if (realInterface != null )
                {
                    realInterface.DisableTerminationSettingsChanges = true;
                }

                // Serial settings are not modifiable
                var serialSettings = supportedInterface as SerialSettings;

                if (serialSettings != null)
                {
                    serialSettings.DisableSerialSettingsChanges = true;
                }

                // NativeSerialSettings is checked separately from SerialSettings, so the lock
                // applies to both kinds of serial interface.
                var nativeSerialSettings = supportedInterface as NativeSerialSettings;

                if (nativeSerialSettings != null)
                {
                    nativeSerialSettings.DisableSerialSettingsChanges = true;
                }
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            // RangeTable is not serialized, so it is rebuilt from the restored Option. This must
            // happen before FullyPopulateInputSettings, which passes it to the defaults.
            RangeTable = new Ls372RangeTable(Option);

            if (CurrentInterface == null)
            {
                // A stored file without a current interface falls back to the interface named
                // "Simulator".
                CurrentInterface = "Simulator";
            }

            if (InputSettings == null)
            {
                // An empty list has a count below the full table, so the check below replaces it
                // with defaults.
                InputSettings = new SortedList<Ls372Channel, Ls372InputSettings>();
            }

            // if we have deserialized a smaller hash table than the fully populated default, then we need to import the new settings into the default one to upgrade our settings.
            if (InputSettings.Count < Ls372OptionsHelper.GetChannelsList(Ls372Option.Scanner3726, true).Count) // The "all channels" (zero) entry and channel A are included.
            {
                // Example: a file holding only the "all channels" entry, A and channels 1 to 8 is
                // expanded to the full default table, keeping those ten stored entries.
                FullyPopulateInputSettings();
            }
            
            // If our active channel is invalid after deserialization, reset to the default value, which is always valid.
            if (ActiveChannel < Ls372Channel._1 || ActiveChannel > Ls372Channel._16)
            {
                // Any value outside the numbered range, including None and A, resets to channel 1
                // through the validating setter.
                ActiveChannel = DefaultChannel;
            }

            // This runs after the input table is complete, so every channel the current Option
            // needs can be found.
            UpdateAvailableInputSettings();
            UpdateInterfaceSettingsPermissions();
            VerifySimulatedCommands();

            void FullyPopulateInputSettings()
            {
                // Starts from fresh defaults for every Scanner3726 channel, then overwrites each
                // default with the stored entry for the same key. Stored keys that are absent from
                // the defaults are dropped.
                var importedSettings = InputSettings;
                InputSettings =
                    Ls372InputSettings.CreateDefaultInputSettings(Ls372Option.Scanner3726, RangeTable);

                var deserializedSettings =
                    importedSettings.Where(inputPair => InputSettings.ContainsKey(inputPair.Key));
                foreach (var settings in deserializedSettings)
                {
                    InputSettings[settings.Key] = settings.Value;
                }
            }
        }
    }
}
