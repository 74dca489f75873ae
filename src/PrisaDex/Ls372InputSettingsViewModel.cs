/*
 * Presents one LS372 input channel's settings for editing, passing each value and its Apply flag
 * through to the Ls372InputSettings model. Each setter returns early on an unchanged value;
 * otherwise it writes the model, calls ValidateModel and raises change notifications, including
 * those for derived properties. The constructor builds the choice lists for the channel. On the
 * control channel the measurement ranges depend on the chosen current excitation range, so
 * changing ExcitationMode or ExcitationRange corrects the selections again. The Apply flags also
 * feed a tri-state bulk toggle that EvaluateSettings computes per scanner option and input, and
 * writing the toggle sets the flags together.
 */
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Models;
using PrisaDex.MLInfrastructure.ViewModels;
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using static PrisaDex.MLInfrastructure.EnumExtensions;

namespace PrisaDex
{
    public class Ls372InputSettingsViewModel : ModelBaseViewModel<DeviceSettings>
    {
        /// <summary>
        /// Range lookup built from Option in the constructor. It lists the excitation and
        /// measurement ranges for an input and, for the control channel, the measurement ranges
        /// that suit a given current excitation range.
        /// </summary>
        private readonly Ls372RangeTable rangeTable;
        /// <summary>
        /// Backing field for InputNameOnTitle. The getter overwrites it from the model on every
        /// read, so a value stored by the private setter lasts only until the next read.
        /// </summary>
        private string inputNameOnTitle;

        /// <summary>
        /// The lists chosen here depend on the model's Input and IsControlChannel. Nothing in this
        /// class rebuilds them if those change later, except the control-channel measurement list,
        /// which follows ExcitationRange.
        /// </summary>
        public Ls372InputSettingsViewModel(Ls372InputSettings model, Ls372Option option)
        {
            Model = model;
            Option = option;
            // Option must be assigned before the range table is built from it, and Model before
            // BuildEnumLists, which reads IsControlChannel through the model.
            rangeTable = new Ls372RangeTable(Option);
            // Of the model's changes, only HasErrors is passed on; see Model_PropertyChanged.
            Utilities.AddWeakPropertyChangedHandler(Model, Model_PropertyChanged);

            BuildEnumLists();
            if (IsControlChannel)
            {
                // The current excitation list must exist before SetControlChannelExcitationRange,
                // which takes its first entry when the stored range is not listed.
                BuildControlChannelExcitationRangeEnumLists();
                SetControlChannelExcitationRange();

                // The measurement list is built from the excitation range as corrected above, so
                // this pair must follow the excitation pair. If that correction changed
                // ExcitationRange, its setter has already rebuilt the list once; this rebuilds it
                // from the same range.
                BuildControlChannelMeasurementRangeEnumList();
                SetControlChannelMeasurementRange();
            }
            else
            {
                // Other channels get full, uncorrected lists for voltage excitation, current
                // excitation and measurement ranges, all looked up by input.
                BuildMeasurementChannelRangeEnumLists();
            }
        }

        /// <summary>
        /// Typed view of the base Model. The cast holds because the constructor assigns an
        /// Ls372InputSettings.
        /// </summary>
        public Ls372InputSettings Ls372InputSettings { get => (Ls372InputSettings)Model; }

        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableLs372AutoRanges { get; private set; }

        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableExcitationFrequencies { get; private set; }

        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableLs372ResistanceMeasurementRanges { get; private set; }

        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableLs372TemperatureCoefficient { get; private set; }

        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableLs372Units { get; private set; }

        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableSourceModes { get; private set; }

        /// <summary>
        /// Excitation ranges are carried as int so that both voltage and current range enums can
        /// feed the single int ExcitationRange property. The control channel gets an empty list
        /// here.
        /// </summary>
        public IReadOnlyCollection<KeyValuePair<string, int>> AvailableVoltageExcitationRanges { get; private set; }

        public IReadOnlyCollection<KeyValuePair<string, int>> AvailableCurrentExcitationRanges { get; private set; }

        public Ls372Option Option { get; }
        /// <summary>
        /// Plain flag with no change notification, unlike the model-backed properties.
        /// </summary>
        public bool ShowMonitorPaneOptions { get; set; }

        /// <summary>
        /// Bulk Apply toggle: true when every counted Apply flag is set, false when none is, null
        /// when they are mixed. It is recomputed on each read, and writing it sets the flags
        /// together.
        /// </summary>
        public bool? ToggleSettingsApplyIsChecked { get => GetToggleSettingsApplyIsCheckedStatus(); set => SetToggleSettingsApplyIsCheckedStatus(value); }

        public bool IsControlChannel => Ls372InputSettings.IsControlChannel;

        public bool HasScannerOption => Option != Ls372Option.None;

        public bool HasScannerOptionAndNotControlChannel => HasScannerOption && !IsControlChannel;

        /// <summary>
        /// True for the control channel, for the All entry, or when Option is None. The bulk toggle
        /// uses it to decide whether it may turn ApplyExcitationFrequency on.
        /// </summary>
        public bool IsControlChannelOrAllOrNoScannerOption => IsControlChannel || Ls372InputSettings.Input == Ls372Channel.All || Option == Ls372Option.None;

        /// <summary>
        /// Unlike the other model-backed setters, this one does not call ValidateModel.
        /// </summary>
        public bool ShowOnMonitorPane
        {
            get => Ls372InputSettings.ShowOnMonitorPane;
            set
            {
                if (Ls372InputSettings.ShowOnMonitorPane == value)
                {
                    return;
                }

                Ls372InputSettings.ShowOnMonitorPane = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Setters below follow one pattern: return early on an unchanged value, so no validation
        /// or notification fires; otherwise write the model, validate it, then raise the change.
        /// </summary>
        public Ls372Frequency ExcitationFrequency
        {
            get => Ls372InputSettings.ExcitationFrequency;
            set
            {
                if (Ls372InputSettings.ExcitationFrequency == value)
                {
                    return;
                }

                Ls372InputSettings.ExcitationFrequency = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each Apply setter also raises ToggleSettingsApplyIsChecked, because that value is
        /// recomputed from the Apply flags on every read.
        /// </summary>
        public bool ApplyExcitationFrequency
        {
            get => Ls372InputSettings.ApplyExcitationFrequency;
            set
            {
                if (Ls372InputSettings.ApplyExcitationFrequency == value)
                {
                    return;
                }

                Ls372InputSettings.ApplyExcitationFrequency = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
            }
        }

        public SourceMode ExcitationMode
        {
            get => Ls372InputSettings.ExcitationMode;
            set
            {
                if (Ls372InputSettings.ExcitationMode == value)
                {
                    return;
                }

                Ls372InputSettings.ExcitationMode = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();

                // On the control channel, a mode change snaps ExcitationRange back into the
                // current excitation list, which is built once in the constructor and not rebuilt
                // here. If the range is already listed, only a notification is raised.
                if (IsControlChannel)
                {
                    SetControlChannelExcitationRange();
                }
            }
        }

        public bool ApplyExcitationMode
        {
            get => Ls372InputSettings.ApplyExcitationMode;
            set
            {
                if (Ls372InputSettings.ApplyExcitationMode == value)
                {
                    return;
                }

                Ls372InputSettings.ApplyExcitationMode = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
            }
        }

        public bool ApplyRangeGroup
        {
            get => Ls372InputSettings.ApplyRangeGroup;
            set
            {
                if (Ls372InputSettings.ApplyRangeGroup == value)
                {
                    return;
                }

                Ls372InputSettings.ApplyRangeGroup = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
            }
        }

        public int ExcitationRange
        {
            get => Ls372InputSettings.ExcitationRange;
            set
            {
                if (Ls372InputSettings.ExcitationRange == value)
                {
                    return;
                }

                Ls372InputSettings.ExcitationRange = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();

                // On the control channel the valid measurement ranges depend on the excitation
                // range, so the list is rebuilt and MeasurementRange moves to its first entry when
                // the old choice is no longer listed. For example, if the new range allows two
                // measurement ranges and the old selection is neither, the first of the two is
                // taken.
                if (IsControlChannel)
                {
                    BuildControlChannelMeasurementRangeEnumList();
                    SetControlChannelMeasurementRange();
                }
            }
        }

        public Ls372AutoRange AutoRange
        {
            get => Ls372InputSettings.AutoRange;
            set
            {
                if (Ls372InputSettings.AutoRange == value)
                {
                    return;
                }

                Ls372InputSettings.AutoRange = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        public bool ApplyAutoRange
        {
            get => Ls372InputSettings.ApplyAutoRange;
            set
            {
                if (Ls372InputSettings.ApplyAutoRange == value)
                {
                    return;
                }

                Ls372InputSettings.ApplyAutoRange = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
            }
        }

        public Ls372ResistanceMeasurementRange MeasurementRange
        {
            get => Ls372InputSettings.MeasurementRange;
            set
            {
                if (Ls372InputSettings.MeasurementRange == value)
                {
                    return;
                }

                Ls372InputSettings.MeasurementRange = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        public Ls372Units InputUnits
        {
            get => Ls372InputSettings.SensorUnits;
            set
            {
                if (Ls372InputSettings.SensorUnits == value)
                {
                    return;
                }

                Ls372InputSettings.SensorUnits = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        public bool ApplyInputUnits
        {
            get => Ls372InputSettings.ApplySensorUnits;
            set
            {
                if (Ls372InputSettings.ApplySensorUnits == value)
                {
                    return;
                }

                Ls372InputSettings.ApplySensorUnits = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
            }
        }

        public int DwellTimeInSeconds
        {
            get => Ls372InputSettings.DwellTimeInSeconds;
            set
            {
                if (Ls372InputSettings.DwellTimeInSeconds == value)
                {
                    return;
                }

                Ls372InputSettings.DwellTimeInSeconds = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True only while its Apply flag is set and Option is not None. Option never changes after
        /// construction, so only ApplyDwellTimeInSeconds needs to raise this name.
        /// </summary>
        public bool DwellTimeEnabled => ApplyDwellTimeInSeconds && Option != Ls372Option.None;

        public bool ApplyDwellTimeInSeconds
        {
            get => Ls372InputSettings.ApplyDwellTimeInSeconds;
            set
            {
                if (Ls372InputSettings.ApplyDwellTimeInSeconds == value)
                {
                    return;
                }

                Ls372InputSettings.ApplyDwellTimeInSeconds = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
                RaisePropertyChanged("DwellTimeEnabled");
            }
        }

        /// <summary>
        /// The dwell Apply box is offered only to non-control channels when Option is not None, the
        /// same condition the bulk toggle uses before turning ApplyDwellTimeInSeconds on.
        /// </summary>
        public bool ApplyDwellTimeEnabled => !IsControlChannel && Option != Ls372Option.None;

        public int PauseTimeInSeconds
        {
            get => Ls372InputSettings.PauseTimeInSeconds;
            set
            {
                if (Ls372InputSettings.PauseTimeInSeconds == value)
                {
                    return;
                }

                Ls372InputSettings.PauseTimeInSeconds = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        public bool PauseTimeEnabled => ApplyPauseTimeInSeconds && Option != Ls372Option.None;

        public bool ApplyPauseTimeInSeconds
        {
            get => Ls372InputSettings.ApplyPauseTimeInSeconds;
            set
            {
                if (Ls372InputSettings.ApplyPauseTimeInSeconds == value)
                {
                    return;
                }

                Ls372InputSettings.ApplyPauseTimeInSeconds = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
                RaisePropertyChanged("PauseTimeEnabled");
            }
        }

        /// <summary>
        /// Unlike dwell, pause is offered to the control channel too; only the scanner option
        /// matters.
        /// </summary>
        public bool ApplyPauseTimeEnabled => Option != Ls372Option.None;

        public bool EnableFilter
        {
            get => Ls372InputSettings.EnableFilter;
            set
            {
                if (Ls372InputSettings.EnableFilter == value)
                {
                    return;
                }

                Ls372InputSettings.EnableFilter = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        public bool ApplyEnableFilter
        {
            get => Ls372InputSettings.ApplyEnableFilter;
            set
            {
                if (Ls372InputSettings.ApplyEnableFilter == value)
                {
                    return;
                }

                Ls372InputSettings.ApplyEnableFilter = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
            }
        }

        public int FilterSettleTimeInSeconds
        {
            get => Ls372InputSettings.FilterSettleTimeInSeconds;
            set
            {
                if (Ls372InputSettings.FilterSettleTimeInSeconds == value)
                {
                    return;
                }

                Ls372InputSettings.FilterSettleTimeInSeconds = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        public bool ApplyFilterSettleTimeInSeconds
        {
            get => Ls372InputSettings.ApplyFilterSettleTimeInSeconds;
            set
            {
                if (Ls372InputSettings.ApplyFilterSettleTimeInSeconds == value)
                {
                    return;
                }

                Ls372InputSettings.ApplyFilterSettleTimeInSeconds = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
            }
        }

        public int FilterWindow
        {
            get => Ls372InputSettings.FilterWindow;
            set
            {
                if (Ls372InputSettings.FilterWindow == value)
                {
                    return;
                }

                Ls372InputSettings.FilterWindow = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        public bool ApplyFilterWindow
        {
            get => Ls372InputSettings.ApplyFilterWindow;
            set
            {
                if (Ls372InputSettings.ApplyFilterWindow == value)
                {
                    return;
                }

                Ls372InputSettings.ApplyFilterWindow = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
            }
        }

        public int CurveNumber
        {
            get => Ls372InputSettings.CurveNumber;
            set
            {
                if (Ls372InputSettings.CurveNumber == value)
                {
                    return;
                }

                Ls372InputSettings.CurveNumber = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                // EnableTemperatureCoefficient reads CurveNumber, so bindings on it are told to
                // re-read.
                RaisePropertyChanged("EnableTemperatureCoefficient");
            }
        }

        public bool ApplyCurveNumber
        {
            get => Ls372InputSettings.ApplyCurveNumber;
            set
            {
                if (Ls372InputSettings.ApplyCurveNumber == value)
                {
                    return;
                }

                Ls372InputSettings.ApplyCurveNumber = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
                RaisePropertyChanged("EnableTemperatureCoefficient");
            }
        }

        public int TemperatureLimit
        {
            // Truncates toward zero and reads a missing value as 0: a stored 4.7 reads as 4.
            get => (int)(Ls372InputSettings.TemperatureLimit.Value ?? 0.0);
            set
            {
                // Each write builds a new Kelvin Temperature from the whole number, and the guard
                // below relies on Temperature.Equals to skip an unchanged write.
                var newTempLimit = new MLInfrastructure.Temperature(value, PrisaDex.MLInfrastructure.Enums.TemperatureUnits.Kelvin);
                if (Ls372InputSettings.TemperatureLimit.Equals(newTempLimit))
                {
                    return;
                }

                Ls372InputSettings.TemperatureLimit = newTempLimit;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        public bool ApplyTemperatureLimit
        {
            get => Ls372InputSettings.ApplyTemperatureLimit;
            set
            {
                if (Ls372InputSettings.ApplyTemperatureLimit == value)
                {
                    return;
                }

                Ls372InputSettings.ApplyTemperatureLimit = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
            }
        }

        public bool EnableChannel
        {
            get => Ls372InputSettings.EnableChannel;
            set
            {
                if (Ls372InputSettings.EnableChannel == value)
                {
                    return;
                }

                Ls372InputSettings.EnableChannel = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        public bool ApplyEnableChannel
        {
            get => Ls372InputSettings.ApplyEnableChannel;
            set
            {
                if (Ls372InputSettings.ApplyEnableChannel == value)
                {
                    return;
                }

                Ls372InputSettings.ApplyEnableChannel = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
            }
        }

        public string InputName
        {
            get => Ls372InputSettings.InputName;
            set
            {
                if (Ls372InputSettings.InputName == value)
                {
                    return;
                }

                Ls372InputSettings.InputName = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                // Keeps the title text in step with the name; the private setter raises
                // InputNameOnTitle.
                InputNameOnTitle = value;
            }
        }

        public bool ApplyInputName
        {
            get => Ls372InputSettings.ApplyInputName;
            set
            {
                if (Ls372InputSettings.ApplyInputName == value)
                {
                    return;
                }

                Ls372InputSettings.ApplyInputName = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
                // The title shows the name only while ApplyInputName is set, so toggling the flag
                // changes InputNameOnTitle.
                RaisePropertyChanged("InputNameOnTitle");
            }
        }

        public Ls372TemperatureCoefficient TemperatureCoefficient
        {
            get => Ls372InputSettings.TemperatureCoefficient;
            set
            {
                if (Ls372InputSettings.TemperatureCoefficient == value)
                {
                    return;
                }

                Ls372InputSettings.TemperatureCoefficient = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        public bool ApplyTemperatureCoefficient
        {
            get => Ls372InputSettings.ApplyTemperatureCoefficient;
            set
            {
                if (Ls372InputSettings.ApplyTemperatureCoefficient == value)
                {
                    return;
                }

                Ls372InputSettings.ApplyTemperatureCoefficient = value;
                Ls372InputSettings.ValidateModel();
                RaisePropertyChanged();
                RaisePropertyChanged("ToggleSettingsApplyIsChecked");
                RaisePropertyChanged("EnableTemperatureCoefficient");
            }
        }

        /// <summary>
        /// True only when both Apply flags are set and CurveNumber is 0; with CurveNumber 3 it is
        /// false whatever the flags. The setters of CurveNumber, ApplyCurveNumber and
        /// ApplyTemperatureCoefficient raise this name.
        /// </summary>
        public bool EnableTemperatureCoefficient => ApplyTemperatureCoefficient && ApplyCurveNumber && CurveNumber == 0;

        public string ChannelTitle
        {
            get
            {
                var channelName = Ls372InputSettings.ChannelTitle;
                // A single input gets a trailing " : ", so a title X becomes "X : ", while the All
                // entry keeps its title as stored.
                if (Ls372InputSettings.Input != Ls372Channel.All)
                {
                    channelName += " : ";
                }

                return channelName;
            }
        }

        public string InputNameOnTitle
        {
            get
            {
                // The field is refreshed from the model before the Apply check. The result is
                // therefore the model's current name, or empty while ApplyInputName is false.
                inputNameOnTitle = Ls372InputSettings.InputName;

                if (!ApplyInputName)
                {
                    return string.Empty;
                }

                return inputNameOnTitle;
            }

            private set
            {
                inputNameOnTitle = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gives 6 when Option is None, even for the control channel, because that check comes
        /// first. It gives 7 for the control channel with a scanner option and 8 for any other
        /// channel.
        /// </summary>
        public int ChannelSettingsRightColumnRowSpan
        {
            get
            {
                if (Option == Ls372Option.None)
                {
                    return 6;
                }

                if (IsControlChannel)
                {
                    return 7;
                }

                return 8;
            }
        }

        public bool IsInputChannel => !IsControlChannel;
        #region BuildList
        private void BuildEnumLists()
        {
            var autoRanges = new List<KeyValuePair<string, Enum>>()
            {
                new KeyValuePair<string, Enum>(Ls372AutoRange.Off.GetDescription(), Ls372AutoRange.Off),
                new KeyValuePair<string, Enum>(Ls372AutoRange.Current.GetDescription(), Ls372AutoRange.Current),
            };

            // ROX102B auto-ranging is listed only on the control channel; other channels get Off
            // and Current.
            if (IsControlChannel)
            {
                autoRanges.Add(new KeyValuePair<string, Enum>(Ls372AutoRange.ROX102B.GetDescription(), Ls372AutoRange.ROX102B));
            }

            AvailableLs372AutoRanges = autoRanges.AsReadOnly();
            AvailableExcitationFrequencies = typeof(Ls372Frequency).ToKeyValueList();
            AvailableLs372TemperatureCoefficient = typeof(Ls372TemperatureCoefficient).ToKeyValueList();
            AvailableLs372Units = typeof(Ls372Units).ToKeyValueList();
            // The control channel passes SourceMode.Current to ToKeyValueList, while other
            // channels use the call with no argument.
            AvailableSourceModes = IsControlChannel ? typeof(SourceMode).ToKeyValueList(SourceMode.Current) : typeof(SourceMode).ToKeyValueList();
        }

        private void BuildMeasurementChannelRangeEnumLists()
        {
            // Each range becomes a description and int pair; the current ranges below use the same
            // mapping.
            var voltageExcitationRangeList = rangeTable.GetAllVoltageExcitationRanges(Ls372InputSettings.Input).Select(range => new KeyValuePair<string, int>(range.GetDescription(), (int)range)).ToList();
            AvailableVoltageExcitationRanges = voltageExcitationRangeList.AsReadOnly();

            var currentExcitationRangeList = rangeTable.GetAllCurrentExcitationRanges(Ls372InputSettings.Input).Select(range => new KeyValuePair<string, int>(range.GetDescription(), (int)range)).ToList();
            AvailableCurrentExcitationRanges = currentExcitationRangeList.AsReadOnly();

            var measurementRanges = rangeTable.GetAllMeasurementRanges(Ls372InputSettings.Input).Select(range => new KeyValuePair<string, Enum>(range.GetDescription(), range)).ToList();
            AvailableLs372ResistanceMeasurementRanges = measurementRanges.AsReadOnly();
        }

        /// <summary>
        /// The voltage list is replaced by an empty list, and the current list comes from the range
        /// table for this input. Both names are raised so bound controls re-read the lists.
        /// </summary>
        private void BuildControlChannelExcitationRangeEnumLists()
        {
            AvailableVoltageExcitationRanges = new List<KeyValuePair<string, int>>();
            RaisePropertyChanged("AvailableVoltageExcitationRanges");

            var currentExcitationRangeList = rangeTable.GetAllCurrentExcitationRanges(Ls372InputSettings.Input).Select(range => new KeyValuePair<string, int>(range.GetDescription(), (int)range)).ToList();
            AvailableCurrentExcitationRanges = currentExcitationRangeList.AsReadOnly();
            RaisePropertyChanged("AvailableCurrentExcitationRanges");
        }

        private void SetControlChannelExcitationRange()
        {
            // An ExcitationRange missing from the list is replaced by the first entry through the
            // property setter, which on the control channel also rebuilds the measurement list.
            // For example, a stored 0 with listed values 3 to 8 becomes 3. First() throws on an
            // empty list, so the range table must return at least one current range.
            if (AvailableCurrentExcitationRanges.All(r => r.Value != ExcitationRange))
            {
                ExcitationRange = AvailableCurrentExcitationRanges.First().Value;
            }

            // Raised even when nothing changed, so a binding showing a value that is no longer
            // listed re-reads it.
            RaisePropertyChanged("ExcitationRange");
        }

        private void BuildControlChannelMeasurementRangeEnumList()
        {
            // The int ExcitationRange is cast to the current excitation enum, and the valid
            // measurement ranges are looked up for this input and that range.
            var measurementRanges = rangeTable.GetValidMeasurementRanges(Ls372InputSettings.Input, (Ls372CurrentExcitationRange)ExcitationRange).Select(range => new KeyValuePair<string, Enum>(range.GetDescription(), range)).ToList();
            AvailableLs372ResistanceMeasurementRanges = measurementRanges.AsReadOnly();
            RaisePropertyChanged("AvailableLs372ResistanceMeasurementRanges");
        }

        private void SetControlChannelMeasurementRange()
        {
            // Same correction as for the excitation range: an unlisted MeasurementRange is
            // replaced by the first valid one through its setter, so the model is validated. An
            // empty list makes First() throw.
            if (AvailableLs372ResistanceMeasurementRanges.All(r => (Ls372ResistanceMeasurementRange)r.Value != MeasurementRange))
            {
                MeasurementRange = (Ls372ResistanceMeasurementRange)AvailableLs372ResistanceMeasurementRanges.First().Value;
            }

            RaisePropertyChanged("MeasurementRange");
        }
        #endregion
        #region Toggle Button

        /// <summary>
        /// Chooses which optional Apply flags count toward the bulk toggle, based on the scanner
        /// option and the input.
        /// </summary>
        private bool? GetToggleSettingsApplyIsCheckedStatus()
        {
            if (Option == Ls372Option.None)
            {
                // Without the scanner option, pause and dwell are not counted, and excitation mode
                // counts only for non-control channels.
                return EvaluateSettings(true, !IsControlChannel, true, false, false, true);
            }
            else
            {
                switch (Ls372InputSettings.Input)
                {
                    case Ls372Channel.A:
                        // Channel A with a scanner option leaves out mode and dwell.
                        return EvaluateSettings(true, false, true, true, false, true);
                    case Ls372Channel.All:
                        // The All entry leaves out name and curve, which the bulk toggle does not
                        // set for All.
                        return EvaluateSettings(false, true, false, true, true, true);
                    default:
                        // Other scanner channels leave out excitation frequency, which the bulk
                        // toggle keeps off for them unless they are the control channel.
                        return EvaluateSettings(true, true, true, true, true, false);
                }
            }
        }

        /// <summary>
        /// Each include flag decides whether one optional Apply flag takes part. An excluded flag's
        /// term is true in both checks, so it blocks neither result. Nine flags, ApplyEnableChannel
        /// through ApplyTemperatureCoefficient, always take part, so allTrue and allFalse can never
        /// both hold.
        /// </summary>
        private bool? EvaluateSettings(bool includeName, bool includeMode, bool includeCurve, bool includePause, bool includeDwell, bool includeExcitationFrequency)
        {
            bool allTrue = (!includeName || ApplyInputName) &&
                    ApplyEnableChannel &&
                    (!includeExcitationFrequency || ApplyExcitationFrequency) &&
                    ApplyInputUnits &&
                    (!includeMode || ApplyExcitationMode) &&
                    ApplyRangeGroup &&
                    ApplyAutoRange &&
                    (!includeCurve || ApplyCurveNumber) &&
                    ApplyEnableFilter &&
                    ApplyFilterSettleTimeInSeconds &&
                    ApplyFilterWindow &&
                    ApplyTemperatureLimit &&
                    ApplyTemperatureCoefficient &&
                    (!includePause || ApplyPauseTimeInSeconds) &&
                    (!includeDwell || ApplyDwellTimeInSeconds);
            bool allFalse = (!includeName || !ApplyInputName) &&
                !ApplyEnableChannel &&
                (!includeExcitationFrequency || !ApplyExcitationFrequency) &&
                !ApplyInputUnits &&
                (!includeMode || !ApplyExcitationMode) &&
                !ApplyRangeGroup &&
                !ApplyAutoRange &&
                (!includeCurve || !ApplyCurveNumber) &&
                !ApplyEnableFilter &&
                !ApplyFilterSettleTimeInSeconds &&
                !ApplyFilterWindow &&
                !ApplyTemperatureLimit &&
                !ApplyTemperatureCoefficient &&
                (!includePause || !ApplyPauseTimeInSeconds) &&
                (!includeDwell || !ApplyDwellTimeInSeconds);

            // Example: every counted flag set except ApplyFilterWindow gives allTrue false and
            // allFalse false, so the result is null, the mixed state.
            if (allTrue)
            {
                return true;
            }
            else if (allFalse)
            {
                return false;
            }
            else
            {
                return null;
            }
        }

        private void SetToggleSettingsApplyIsCheckedStatus(bool? value)
        {
            // Null, the mixed state, is written as false, so every flag is cleared.
            var boolVal = value ?? false;

            // Each assignment goes through its Apply property, so unchanged flags are skipped and
            // changed ones validate and notify on their own.
            ApplyEnableChannel = boolVal;
            // These flags are turned on only where they apply; elsewhere the toggle turns them off
            // even when boolVal is true.
            ApplyExcitationFrequency = boolVal && IsControlChannelOrAllOrNoScannerOption;
            ApplyExcitationMode = boolVal && !Ls372InputSettings.IsControlChannel;
            ApplyAutoRange = boolVal;
            ApplyRangeGroup = boolVal;
            ApplyInputUnits = boolVal;
            ApplyEnableFilter = boolVal;
            ApplyFilterSettleTimeInSeconds = boolVal;
            ApplyFilterWindow = boolVal;
            ApplyTemperatureLimit = boolVal;
            ApplyTemperatureCoefficient = boolVal;
            ApplyPauseTimeInSeconds = boolVal && HasScannerOption;
            ApplyDwellTimeInSeconds = boolVal && HasScannerOptionAndNotControlChannel;
            // Name and curve stay as they are for the All entry.
            if (Ls372InputSettings.Input != Ls372Channel.All)
            {
                ApplyInputName = boolVal;
                ApplyCurveNumber = boolVal;
            }

            // Raised even when no flag changed, so a control just set to null re-reads the
            // computed value.
            RaisePropertyChanged("ToggleSettingsApplyIsChecked");
        }
        #endregion
        #region Model Error Handling

        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only HasErrors is forwarded, under the same name, so bindings on this view model see
            // the model's error state change. Other model changes are not relayed, because this
            // class's setters raise their own notifications.
            if (e.PropertyName == "HasErrors")
            {
                RaisePropertyChanged(e.PropertyName);
            }
        }
        #endregion
    }
}
