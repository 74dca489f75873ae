/*
 * Holds per-channel input settings for an Ls372 device as a data-contract object, where most
 * values pair with an Apply flag that marks whether that value is to be used.
 * CreateDefaultInputSettings builds one default object per channel returned by
 * Ls372OptionsHelper.GetChannelsList and keys them in a SortedList whose comparer puts channel A
 * last. Merge folds the flagged values of another object into this one, and Copy and Equals walk
 * the value and flag pairs by hand. OnDeserialized rebuilds state that loading does not restore:
 * the validator, the channel title, the stored input names and the channel A excitation mode.
 * Validation goes through a lazily created validator, and range checks go through an attached
 * RangeTable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FluentValidation.Results;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Services;
using PrisaDex.Validators;
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Settings;

namespace PrisaDex
{
    /// <summary>
    /// Only [DataMember] properties are stored. The validator, ChannelTitle and RangeTable are not
    /// stored: OnDeserialized rebuilds the first two, and RangeTable stays null until something
    /// sets it, so RangesAreValid returns false until then.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Ls372InputSettings : DeviceSettings
    {
        /// <summary>
        /// Orders channels so that A sorts after every other channel, while the rest follow the
        /// enum's own CompareTo order. It is the key comparer of the list built by
        /// CreateDefaultInputSettings. Example: None, _1, _2 and A come out in the enum order of
        /// the first three, then A.
        /// </summary>
        public class Ls372ChannelComparer : IComparer<Ls372Channel>
        {
            public int Compare(Ls372Channel x, Ls372Channel y)
            {
                // Equal channels return 0 before the A checks. Without this, comparing A with A
                // would give 1, and SortedList could not find or add key A consistently.
                if (x.Equals(y)) return 0;
                if (x == Ls372Channel.A) return 1;
                if (y == Ls372Channel.A) return -1;
                return x.CompareTo(y);
            }
        }

        /// <summary>
        /// Runs after DataContractSerializer fills the data members. That serializer does not run
        /// constructors or field initializers, so the validator field is null here and must be
        /// created.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            if (validator == null)
                validator = new Ls372InputSettingsValidator();

            // A stored name equal to "Channel A" or "All channels" is replaced with the constant
            // that BuildChannelTitle returns for A or None, so the name matches the title built
            // just below.
            if (InputName == "Channel A")
                InputName = ControlChannelName;

            if (InputName == "All channels")
                InputName = AllChannelsName;

            // calculate the channel title
            ChannelTitle = BuildChannelTitle(Input);

            // On load the control channel is forced to voltage excitation, overriding the stored
            // mode, as the constructor does.
            if (Input == Ls372Channel.A)
            {
                ExcitationMode = SourceMode.Voltage;
            }
        }

        /// <summary>
        /// The constructor and GenerateDefaultInputSetting both use this as the initial filter
        /// settle time.
        /// </summary>
        private const int DefaultSettleTimeoutInSeconds = 200;

        /// <summary>
        /// Not a data member; it is created in the constructor and recreated on demand in
        /// OnDeserialized and Validate.
        /// </summary>
        private Ls372InputSettingsValidator validator;

        /// <summary>
        /// Input must be assigned before IsControlChannel is read, because that property is derived
        /// from it. The constructor sets only a minimal set of defaults;
        /// GenerateDefaultInputSetting layers the full default set on top.
        /// </summary>
        public Ls372InputSettings(Ls372Channel channel)
        {
            Input = channel;

            if (IsControlChannel)
            {
                ExcitationMode = SourceMode.Voltage;
            }

            validator = new Ls372InputSettingsValidator();
            TemperatureLimit = Temperature.Kelvin(0.0);
            ExcitationFrequency = Ls372Frequency.F13_7Hz;
            FilterSettleTimeInSeconds = DefaultSettleTimeoutInSeconds;
        }

        /// <summary>
        /// Not serialized and not compared in Equals. Copy assigns the same table to the copy, and
        /// RangesAreValid returns false while it is null.
        /// </summary>
        public Ls372RangeTable RangeTable { get; set; }

        [DataMember]
        public bool IsControlChannel => Input == Ls372Channel.A;

        /// <summary>
        /// None is used as the all-channels entry (see BuildChannelTitle and GetChannelsList), so
        /// it is the one key that is not a real channel.
        /// </summary>
        public bool IsRealChannel => Input != Ls372Channel.None;

        #region Apply Channel State

        [DataMember]
        public bool ApplyEnableChannel { get; set; }

        [DataMember]
        public bool EnableChannel { get; set; }

        #endregion

        #region Apply Excitation Mode

        /// <summary>
        /// Set only by the constructor, Merge and deserialization. It is also the key under which
        /// CreateDefaultInputSettings stores the object.
        /// </summary>
        [DataMember]
        public Ls372Channel Input { private set; get; }

        [DataMember]
        public bool ApplyExcitationMode { get; set; }

        [DataMember]
        public SourceMode ExcitationMode { get; set; }

        #endregion

        #region Apply Frequency State

        [DataMember]
        public Ls372Frequency ExcitationFrequency { get; set; }

        [DataMember]
        public bool ApplyExcitationFrequency { get; set; }


        #endregion

        #region Apply Range Group

        [DataMember]
        public bool ApplyRangeGroup { get; set; }

        /// <summary>
        /// Still copied, merged and compared like the other pairs, and set to true in the generated
        /// defaults.
        /// </summary>
        [DataMember,Obsolete] // Use EnableChannel instead
        public bool EnableExcitation { get; set; }

        [DataMember, Obsolete]
        public bool ApplyEnableExcitation { get; set; }

        [DataMember]
        public int ExcitationRange { get; set; }

        [DataMember]
        public Ls372AutoRange AutoRange { get; set; }

        [DataMember]
        public bool ApplyAutoRange { get; set; }

        [DataMember]
        public Ls372ResistanceMeasurementRange MeasurementRange { get; set; }

        #endregion

        #region Apply Sensor Units

        [DataMember]
        public Ls372Units SensorUnits { get; set; }

        [DataMember]
        public bool ApplySensorUnits { get; set; }

        #endregion

        #region Apply Dwell Time

        [DataMember]
        public int DwellTimeInSeconds { get; set; }

        [DataMember]
        public bool ApplyDwellTimeInSeconds { get; set; }

        #endregion

        #region Apply Pause Time

        [DataMember]
        public int PauseTimeInSeconds { get; set; }

        [DataMember]
        public bool ApplyPauseTimeInSeconds { get; set; }
        #endregion

        #region Apply Filter State

        [DataMember]
        public bool EnableFilter { get; set; }

        [DataMember]
        public bool ApplyEnableFilter { get; set; }

        [DataMember]
        public int FilterSettleTimeInSeconds { get; set; }

        [DataMember]
        public bool ApplyFilterSettleTimeInSeconds { get; set; }

        [DataMember]
        public int FilterWindow { get; set; }

        [DataMember]
        public bool ApplyFilterWindow { get; set; }

        #endregion

        #region Apply Curve Number

        [DataMember]
        public int CurveNumber { get; set; }
        [DataMember]
        public bool ApplyCurveNumber { get; set; }

        #endregion

        #region Apply Temperature Limit

        [DataMember]
        public Temperature TemperatureLimit { get; set; }

        [DataMember]
        public bool ApplyTemperatureLimit { get; set; }

        #endregion

        #region Apply Input Name

        [DataMember]
        public string InputName { get; set; }

        [DataMember]
        public bool ApplyInputName { get; set; }

        #endregion

        #region Apply Temperature Coefficient

        [DataMember]
        public Ls372TemperatureCoefficient TemperatureCoefficient { get; set; }

        [DataMember]
        public bool ApplyTemperatureCoefficient { get; set; }
        #endregion

        [DataMember]
        public bool ShowOnMonitorPane { get; set; }

        /// <summary>
        /// Display title, not serialized. BuildChannelTitle builds it in OnDeserialized and in the
        /// defaults, and Copy and Equals treat it like a stored value.
        /// </summary>
        public string ChannelTitle { get; set; }

        /// <summary>
        /// OnDeserialized also writes these two strings into InputName, so changing them changes
        /// the names that loaded "Channel A" and "All channels" entries receive.
        /// </summary>
        private const string ControlChannelName = "Control channel (A)";
        private const string AllChannelsName = "All measurement channels";

        /// <summary>
        /// Builds one default settings object per channel that the option provides, including the
        /// all-channels entry None when the option has a scanner, and gives each the same range
        /// table. Example for Scanner3708: keys None, _1 to _8 and A, ten entries, with A sorted
        /// last by Ls372ChannelComparer. With Ls372Option.None only _1 and A are produced.
        /// SortedList.Add throws on a duplicate key, and GetChannelsList lists each channel once.
        /// </summary>
        public static SortedList<Ls372Channel, Ls372InputSettings> CreateDefaultInputSettings(Ls372Option option, Ls372RangeTable rangeTable)
        {
            List<Ls372Channel> channelList = Ls372OptionsHelper.GetChannelsList(option, includeAllChannel: true);
            // Capacity is preset to the channel count, so the list does not need to grow while
            // entries are added.
            SortedList<Ls372Channel, Ls372InputSettings> newInputSettings =
                new SortedList<Ls372Channel, Ls372InputSettings>(channelList.Count, new Ls372ChannelComparer());
            foreach (var channel in channelList)
            {
                string suggestedChannelName = BuildSuggestedChannelName(channel);
                Ls372InputSettings defaultInputSetting = GenerateDefaultInputSetting(channel, suggestedChannelName);
                defaultInputSetting.RangeTable = rangeTable;
                newInputSettings.Add(channel, defaultInputSetting);
            }

            return newInputSettings;
        }

        /// <summary>
        /// Overlays a value from source only where the source's Apply flag is set, and then sets
        /// this object's own flag. Flags that are already true here are never cleared, so repeated
        /// merges accumulate. Example: a source from GenerateDefaultInputSetting has every flag
        /// false, so merging it changes only Input. ShowOnMonitorPane, ChannelTitle, RangeTable and
        /// ApplyExcitationMode are left as they are.
        /// </summary>
        public void Merge(Ls372InputSettings source)
        {
            // Input is taken from source with no flag check, and ChannelTitle is not rebuilt here.
            Input = source.Input;

            #region Apply Channel State

            if (source.ApplyEnableChannel)
            {
                ApplyEnableChannel = true;
                EnableChannel = source.EnableChannel;
            }

            #endregion

            #region Apply AutoRange

            if (source.ApplyAutoRange)
            {
                ApplyAutoRange = true;
                AutoRange = source.AutoRange;
            }

            #endregion

            #region Apply Curve Number

            if (source.ApplyCurveNumber)
            {
                ApplyCurveNumber = true;
                CurveNumber = source.CurveNumber;
            }

            #endregion

            #region Apply Dwell Time

            if (source.ApplyDwellTimeInSeconds)
            {
                ApplyDwellTimeInSeconds = true;
                DwellTimeInSeconds = source.DwellTimeInSeconds;
            }

            #endregion

            #region Apply Excitation State

            if (source.ApplyEnableExcitation)
            {
                ApplyEnableExcitation = true;
                EnableExcitation = source.EnableExcitation;
            }

            #endregion

            #region Apply Frequency State

            if (source.ApplyExcitationFrequency)
            {
                ApplyExcitationFrequency = true;
                ExcitationFrequency = source.ExcitationFrequency;
            }

            #endregion

            #region Apply Range Group

            // The range group moves as one unit: excitation mode, excitation range and measurement
            // range are taken together, matching the combination that RangesAreValid checks
            // against the range table.
            if (source.ApplyRangeGroup)
            {
                ApplyRangeGroup = true;
                ExcitationMode = source.ExcitationMode;
                ExcitationRange = source.ExcitationRange;
                MeasurementRange = source.MeasurementRange;
            }

            #endregion

            #region Apply Filter State

            if (source.ApplyEnableFilter)
            {
                ApplyEnableFilter = true;
                EnableFilter = source.EnableFilter;
            }

            if (source.ApplyFilterSettleTimeInSeconds)
            {
                ApplyFilterSettleTimeInSeconds = true;
                FilterSettleTimeInSeconds = source.FilterSettleTimeInSeconds;
            }

            if (source.ApplyFilterWindow)
            {
                ApplyFilterWindow = true;
                FilterWindow = source.FilterWindow;
            }
            #endregion

            #region Apply Inputs Name

            if (source.ApplyInputName)
            {
                ApplyInputName = true;
                InputName = source.InputName;
            }

            #endregion

            #region Apply Pause Time

            if (source.ApplyPauseTimeInSeconds)
            {
                ApplyPauseTimeInSeconds = true;
                PauseTimeInSeconds = source.PauseTimeInSeconds;
            }

            #endregion

            #region Apply Sensor Units

            if (source.ApplySensorUnits)
            {
                ApplySensorUnits = true;
                SensorUnits = source.SensorUnits;
            }

            #endregion

            #region Apply Temperature Coefficient

            if (source.ApplyTemperatureCoefficient)
            {
                ApplyTemperatureCoefficient = true;
                TemperatureCoefficient = source.TemperatureCoefficient;
            }

            #endregion

            #region Apply Temperature Limit

            if (source.ApplyTemperatureLimit)
            {
                ApplyTemperatureLimit = true;
                TemperatureLimit = source.TemperatureLimit;
            }

            #endregion
        }

        /// <summary>
        /// Starts from base.Copy and then assigns each value and flag by hand, including RangeTable
        /// and ChannelTitle, which are not data members.
        /// </summary>
        public override DeviceSettings Copy()
        {
            Ls372InputSettings copy = (Ls372InputSettings)base.Copy();
            copy.RangeTable = RangeTable;
            copy.ExcitationMode = ExcitationMode;
            
            #region Apply Channel State

            copy.ApplyEnableChannel = ApplyEnableChannel;
            copy.EnableChannel = EnableChannel;

            #endregion

            #region Apply Range Group

            copy.ApplyRangeGroup = ApplyRangeGroup;
            copy.EnableExcitation = EnableExcitation;
            copy.ApplyEnableExcitation = ApplyEnableExcitation;
            #endregion

            #region Apply Frequency State

            copy.ExcitationFrequency = ExcitationFrequency;
            copy.ApplyExcitationFrequency = ApplyExcitationFrequency;

            #endregion

            #region Apply Range

            copy.ExcitationRange = ExcitationRange;
            copy.AutoRange = AutoRange;
            copy.ApplyAutoRange = ApplyAutoRange;
            copy.MeasurementRange = MeasurementRange;

            #endregion

            #region Apply Sensor Units

            copy.SensorUnits = SensorUnits;
            copy.ApplySensorUnits = ApplySensorUnits;

            #endregion

            #region Apply Dwell Time

            copy.DwellTimeInSeconds = DwellTimeInSeconds;
            copy.ApplyDwellTimeInSeconds = ApplyDwellTimeInSeconds;
            #endregion

            #region Apply Pause Time

            copy.PauseTimeInSeconds = PauseTimeInSeconds;
            copy.ApplyPauseTimeInSeconds = ApplyPauseTimeInSeconds;
            #endregion

            #region Apply Filter State

            copy.EnableFilter = EnableFilter;
            copy.ApplyEnableFilter = ApplyEnableFilter;

            copy.FilterSettleTimeInSeconds = FilterSettleTimeInSeconds;
            copy.ApplyFilterSettleTimeInSeconds = ApplyFilterSettleTimeInSeconds;

            copy.FilterWindow = FilterWindow;
            copy.ApplyFilterWindow = ApplyFilterWindow;

            #endregion

            #region Apply Curve Number

            copy.CurveNumber = CurveNumber;
            copy.ApplyCurveNumber = ApplyCurveNumber;

            #endregion

            #region Apply Temperature Limit

            copy.TemperatureLimit = TemperatureLimit;
            copy.ApplyTemperatureLimit = ApplyTemperatureLimit;

            #endregion

            #region Apply Name

            copy.InputName = InputName;
            copy.ApplyInputName = ApplyInputName;

            #endregion

            #region Apply Temperature Coefficient

            copy.TemperatureCoefficient = TemperatureCoefficient;
            copy.ApplyTemperatureCoefficient = ApplyTemperatureCoefficient;

            #endregion

            copy.ShowOnMonitorPane = ShowOnMonitorPane;
            copy.ChannelTitle = ChannelTitle;

            return copy;
        }

        /// <summary>
        /// Value equality over Input, the value and flag pairs, ShowOnMonitorPane and ChannelTitle;
        /// RangeTable is not compared. The single &amp; evaluates every comparison instead of
        /// stopping at the first mismatch, and gives the same result as &amp;&amp; would.
        /// </summary>
        public override bool Equals(object other)
        {
            var settings = other as Ls372InputSettings;
            if (settings == null) return false;
            if (settings == this) return true;

            return Input == settings.Input &
                   ApplyEnableChannel == settings.ApplyEnableChannel &
                   EnableChannel == settings.EnableChannel &
                   ExcitationMode == settings.ExcitationMode &
                   ApplyRangeGroup == settings.ApplyRangeGroup &
                   EnableExcitation == settings.EnableExcitation &
                   ApplyEnableExcitation == settings.ApplyEnableExcitation &
                   ExcitationFrequency == settings.ExcitationFrequency &
                   ApplyExcitationFrequency == settings.ApplyExcitationFrequency &
                   ExcitationRange == settings.ExcitationRange &
                   AutoRange == settings.AutoRange &
                   ApplyAutoRange == settings.ApplyAutoRange &
                   MeasurementRange == settings.MeasurementRange &
                   SensorUnits == settings.SensorUnits &
                   ApplySensorUnits == settings.ApplySensorUnits &
                   DwellTimeInSeconds == settings.DwellTimeInSeconds &
                   ApplyDwellTimeInSeconds == settings.ApplyDwellTimeInSeconds &
                   PauseTimeInSeconds == settings.PauseTimeInSeconds &
                   ApplyPauseTimeInSeconds == settings.ApplyPauseTimeInSeconds &
                   EnableFilter == settings.EnableFilter &
                   ApplyEnableFilter == settings.ApplyEnableFilter &
                   FilterSettleTimeInSeconds == settings.FilterSettleTimeInSeconds &
                   ApplyFilterSettleTimeInSeconds == settings.ApplyFilterSettleTimeInSeconds &
                   FilterWindow == settings.FilterWindow &
                   ApplyFilterWindow == settings.ApplyFilterWindow &
                   CurveNumber == settings.CurveNumber &
                   ApplyCurveNumber == settings.ApplyCurveNumber &
                   TemperatureLimit.Equals(settings.TemperatureLimit) &
                   ApplyTemperatureLimit == settings.ApplyTemperatureLimit &
                   InputName == settings.InputName &
                   ApplyInputName == settings.ApplyInputName &
                   TemperatureCoefficient == settings.TemperatureCoefficient &
                   ApplyTemperatureCoefficient == settings.ApplyTemperatureCoefficient &
                   ShowOnMonitorPane == settings.ShowOnMonitorPane &
                   ChannelTitle == settings.ChannelTitle;
        }

        /// <summary>
        /// The hash is a per-instance id taken from UniqueIdService when the object is constructed.
        /// It therefore stays the same while property values change.
        /// </summary>
        private readonly int uniqueId = UniqueIdService.GetNextId(nameof(Ls372InputSettings));
        public override int GetHashCode()
        {
            return uniqueId;
        }

        /// <summary>
        /// Passes the channel, excitation mode, excitation range and measurement range to the range
        /// table as one combination. Without a table the combination counts as invalid.
        /// </summary>
        public bool RangesAreValid()
        {
            if (RangeTable == null)
                return false;

            return RangeTable.IsValidRangeSetting(Input, ExcitationMode, ExcitationRange, MeasurementRange);
        }

        /// <summary>
        /// Builds an instance for the same channel, so the constructor's minimal defaults and the
        /// channel A voltage mode apply to it.
        /// </summary>
        protected override DeviceSettings CreateNewSettings()
        {
            return new Ls372InputSettings(Input);
        }

        /// <summary>
        /// Recreates the validator when the field is null, so validation does not depend on which
        /// construction path ran.
        /// </summary>
        protected override ValidationResult Validate()
        {
            if (validator == null)
            {
                validator = new Ls372InputSettingsValidator();
            }

            return validator.Validate(this);
        }

        /// <summary>
        /// Builds the complete default for a channel with every Apply flag false, so the defaults
        /// supply values without marking any of them to be applied. Channel A gets excitation range
        /// 11 and R2kOhm; every other channel, None included, gets range 1 and R20kOhm. Because the
        /// constructor runs first, channel A also gets voltage excitation.
        /// </summary>
        private static Ls372InputSettings GenerateDefaultInputSetting(Ls372Channel channel, string inputName)
        {
            int defaultRangeCurrent = channel == Ls372Channel.A ? 11 : 1;
            var defaultRangeResistance = channel == Ls372Channel.A ? Ls372ResistanceMeasurementRange.R2kOhm : Ls372ResistanceMeasurementRange.R20kOhm;

            return new Ls372InputSettings(channel)
            {
                ApplyEnableChannel = false,
                EnableChannel = true,
                EnableExcitation = true,
                ApplyEnableExcitation = false,
                ExcitationRange = defaultRangeCurrent,
                ApplyExcitationFrequency = false,
                ExcitationFrequency = Ls372Frequency.F13_7Hz,
                AutoRange = Ls372AutoRange.Current,
                ApplyAutoRange = false,
                MeasurementRange = defaultRangeResistance,
                SensorUnits = Ls372Units.Kelvin,
                ApplySensorUnits = false,
                DwellTimeInSeconds = 10,
                ApplyDwellTimeInSeconds = false,
                PauseTimeInSeconds = 3,
                ApplyPauseTimeInSeconds = false,
                EnableFilter = false,
                ApplyEnableFilter = false,
                FilterSettleTimeInSeconds = DefaultSettleTimeoutInSeconds,
                ApplyFilterSettleTimeInSeconds = false,
                FilterWindow = 20,
                ApplyFilterWindow = false,
                CurveNumber = 12,
                ApplyCurveNumber = false,
                TemperatureLimit = Temperature.Kelvin(0),
                ApplyTemperatureLimit = false,
                InputName = inputName,
                ApplyInputName = false,
                TemperatureCoefficient = Ls372TemperatureCoefficient.Negative,
                ApplyTemperatureCoefficient = false,
                ChannelTitle = BuildChannelTitle(channel)
            };
        }

        /// <summary>
        /// Example: A gives "Control channel (A)", None gives "All measurement channels", and any
        /// other channel gives "Channel " followed by the enum description of that channel.
        /// </summary>
        private static string BuildChannelTitle(Ls372Channel channel)
        {
            switch (channel)
            {
                case Ls372Channel.A:
                    return ControlChannelName;
                case Ls372Channel.None:
                    return AllChannelsName;
                default:
                    return $"Channel {channel.GetDescription()}";
            }
        }

        /// <summary>
        /// Same result as BuildChannelTitle except for channel A, which is suggested as "Control
        /// Channel" instead of its title. CreateDefaultInputSettings uses the result as the default
        /// InputName.
        /// </summary>
        private static string BuildSuggestedChannelName(Ls372Channel channel)
        {
            var suggestedName = BuildChannelTitle(channel);
            if (channel == Ls372Channel.A)
                suggestedName = "Control Channel";
            return suggestedName;
        }
    }
}
