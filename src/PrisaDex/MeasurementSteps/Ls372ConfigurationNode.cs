/*
 * Holds the configuration for one Ls372 instrument as a sequence node and turns it into VB-style
 * script text. DeviceMetadata is used as a single slot for the selected instrument, and an
 * Ls372Settings object holds every value plus an Apply flag for each. When a settings property
 * whose name contains "Error" changes, the node revalidates. BuildScript writes a call at the
 * node's position and a matching subroutine. BuildScriptApplySettings fills that subroutine with
 * instrument, input and output lines in that order, and each line is written only when its Apply
 * flag is set. Every line is prefixed with the selected instrument's name, or "Ls372" when none is
 * selected.
 */
using FluentValidation.Results;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Media;
using PrisaDex.MLInfrastructure;
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Models;
using PrisaDex.MCSPlatform.Models;
using PrisaDex.MCSPlatform.Sequence.Interfaces;
using PrisaDex.MCSPlatform.Sequence.ScriptGenerator;
using Prism.Mvvm;
using PrisaDex.Enums;
using PrisaDex.MLInfrastructure.Enums;
using MCSPlatform.Sequence;
using System.Runtime.Serialization;

namespace PrisaDex.MeasurementSteps
{
    /// <summary>
    /// Uses an empty data-contract namespace. Of the members declared in this class, only Settings
    /// is marked as a data member, so the validator and the selected instrument are not serialized
    /// through this class.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Ls372ConfigurationNode : Node
    {
        #region Private Fields

        /// <summary>
        /// Created in the constructor, but Validate also recreates it when null.
        /// DataContractSerializer does not run constructors, so this field can be null after
        /// deserialization.
        /// </summary>
        private Ls372ConfigurationNodeValidator validator;
        /// <summary>
        /// Backing field for Settings. The node subscribes to this object's PropertyChanged while
        /// it is assigned.
        /// </summary>
        private Ls372Settings settings;

        #endregion

        #region Constructors

        /// <summary>
        /// Used as the initial Name, which Title falls back to when no instrument is selected.
        /// </summary>
        public const string TitleText = "PrisaDex 372 AC Resistance Bridge Configuration";

        /// <summary>
        /// A new node starts with a freshly constructed Ls372Settings, which is the same object
        /// IsDefault compares against.
        /// </summary>
        public Ls372ConfigurationNode()
        {
            validator = new Ls372ConfigurationNodeValidator();
            IsBranchNode = false;
            // Loads the icon image as a resource from the MCSPlatform.Sequence assembly.
            Icon = (ImageSource)ImageResourceLoader.LoadBitmapFromAssembly("MCSPlatform.Sequence", "ConfigurationNode.png");
            Settings = new Ls372Settings();
            Name = TitleText;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// For example, with an instrument named Bridge1 the title is "'Bridge1' Configuration";
        /// with no instrument it is Name, which starts as TitleText.
        /// </summary>
        public override string Title => DeviceMetadata.Any() ? "'" + DeviceMetadata.First().Name + "' Configuration" : Name;

        /// <summary>
        /// The setter clears DeviceMetadata before adding, so the collection holds at most the one
        /// instrument set here. Assigning null leaves it empty and keeps the current Settings
        /// unchanged.
        /// </summary>
        public DeviceInfo SelectedInstrument
        {
            // There will only ever be one instrument in this collection
            get => DeviceMetadata.FirstOrDefault();
            set
            {
                DeviceMetadata.Clear();
                if (value != null)
                {
                    DeviceMetadata.Add(value);
                    // Only Option and PrimaryChannel are taken from the instrument, and the other
                    // settings the user entered are kept. The instrument's DeviceSettings must be
                    // an Ls372Settings or this cast throws. Option matters later because autoscan,
                    // active channel, dwell and pause lines are skipped when it is None.
                    Settings.Option = ((Ls372Settings)value.DeviceSettings).Option;
                    Settings.PrimaryChannel = ((Ls372Settings)value.DeviceSettings).PrimaryChannel;
                }
                
                // Revalidates because the selected instrument can change the result. Title is also
                // raised because it is computed from DeviceMetadata.
                ValidateModel();
                RaisePropertyChanged(nameof(SelectedInstrument));
                RaisePropertyChanged(nameof(Title)); // piggy backing to update the title when an instrument changes
            }
        }

        [DataMember]
        public Ls372Settings Settings
        {
            get => settings;
            set
            {
                // Detaches from the old settings object so that its later changes no longer
                // trigger validation on this node.
                if (settings != null)
                    settings.PropertyChanged -= OnSettingsPropertyChanged;
                settings = value;
                RaisePropertyChanged();
                // The new value is dereferenced here, so Settings must not be assigned null.
                settings.PropertyChanged += OnSettingsPropertyChanged;
            }
        }

        /// <summary>
        /// True when the current settings equal a freshly constructed Ls372Settings under
        /// Ls372Settings.Equals.
        /// </summary>
        public bool IsDefault => Settings.Equals(new Ls372Settings());
        /// <summary>
        /// Serves both as the script object name when no instrument is selected and as part of the
        /// generated subroutine name.
        /// </summary>
        public string DefaultInstrumentName => "Ls372";

        /// <summary>
        /// Errors from either the settings object or the node's own validation make the node report
        /// errors.
        /// </summary>
        public override bool HasErrors => Settings.HasErrors || base.HasErrors;

        /// <summary>
        /// Prefix for every generated script line. For example, with no instrument selected the
        /// autoscan line starts with "Ls372.AutoscanEnabled = ".
        /// </summary>
        protected string InstrumentName => SelectedInstrument?.Name ?? DefaultInstrumentName;

        #endregion

        #region Public Methods

        /// <summary>
        /// The copy keeps the same Id and gets its own copy of Settings, which replaces the default
        /// settings its constructor created. DeviceMetadata is added directly rather than through
        /// SelectedInstrument, so the copied settings are not overwritten with the instrument's
        /// Option and PrimaryChannel. Validate is then run on the copy.
        /// </summary>
        public Ls372ConfigurationNode Copy()
        {
            var copy = new Ls372ConfigurationNode() { Id = Id, Name = Name, Settings = (Ls372Settings)Settings.Copy() };
            copy.DeviceMetadata.AddRange(DeviceMetadata.Copy());
            copy.Validate();
            return copy;
        }

        /// <summary>
        /// Exposes the typed Copy through the Node copy signature.
        /// </summary>
        public override Node CopyNode()
        {
            return Copy();
        }

        /// <summary>
        /// The base comparison runs first. The cast then succeeds only when model is an
        /// Ls372ConfigurationNode, and only Settings is compared beyond what the base checks.
        /// </summary>
        public override bool Equals(Node model)
        {
            if (!base.Equals(model)) return false;
            var other = (Ls372ConfigurationNode)model;
            return this.Settings.Equals(other.Settings);
        }

        /// <summary>
        /// Casting to Node selects the override above instead of calling this overload again.
        /// </summary>
        public bool Equals(Ls372ConfigurationNode other)
        {
            return Equals((Node)other);
        }
        
        /// <summary>
        /// For example, if ScriptFriendlyAddress is "1_2", subName is "ConfigureLs372_1_2()". The
        /// same text is used in both the Call line and the Sub header. The fixed
        /// DefaultInstrumentName is used here, not the selected instrument's name.
        /// </summary>
        public override void BuildScript(IScriptBuilder scriptBuilder)
        {
            var subName = $"Configure{DefaultInstrumentName}_{ScriptFriendlyAddress}()";
            scriptBuilder.NodeCode.Append(ScriptHelpers.Indent($"Script.SetRunningStep(\"{CurrentAddress}\")", scriptBuilder.CurrentIndent));
            scriptBuilder.NodeCode.AppendLine($"Call {subName}");
            var subRoutines = scriptBuilder.Subroutines;
            subRoutines.AppendLine();
            subRoutines.AppendLine($"Sub {subName}");
            // Raises the builder's indent for the subroutine body only. UnIndent restores it so
            // that code written for later nodes is not shifted.
            scriptBuilder.Indent();
            BuildScriptApplySettings(subRoutines, scriptBuilder.CurrentIndent);
            scriptBuilder.UnIndent();
            subRoutines.AppendLine("End Sub");
        }

        /// <summary>
        /// The recorded length marks the end of the last group written. The status bar line is
        /// appended after the mark, so the first AppendLineIfNeeded call always adds a blank line.
        /// Later calls add one only if the group just built wrote something.
        /// </summary>
        public void BuildScriptApplySettings(StringBuilder subRoutines, ushort currentIndent)
        {
            // This method makes adding new lines of code a bit simpler and global to the device
            var subRoutinesOriginalLength = subRoutines.Length;

            // Compares the current length with the last mark, then moves the mark past the blank
            // line it added. For example, if the input group writes nothing, no second blank line
            // is added after it.
            void AppendLineIfNeeded()
            {
                if (subRoutines.Length == subRoutinesOriginalLength) return;
                subRoutines.AppendLine();
                subRoutinesOriginalLength = subRoutines.Length;
            }

            subRoutines.Append(ScriptHelpers.Indent($"Script.UpdateStatusBar(\"{CurrentAddress}: Configuring Ls372\")", currentIndent));

            BuildScriptApplyInstrumentSettings(subRoutines, currentIndent);
            AppendLineIfNeeded();
            BuildScriptApplyInputSettings(subRoutines, currentIndent);
            AppendLineIfNeeded();
            BuildScriptApplyOutputSettings(subRoutines, currentIndent);
            AppendLineIfNeeded();

        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Recreates the validator when the constructor did not run, as happens after
        /// deserialization.
        /// </summary>
        protected override ValidationResult Validate()
        {
            validator ??= new Ls372ConfigurationNodeValidator();
            return validator.Validate(this);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only property names containing "Error" trigger a revalidation, for example "HasErrors".
        /// Other setting changes are ignored here. The match is case-sensitive.
        /// </summary>
        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Contains("Error")) return;
            ValidateModel();
            RaisePropertyChanged(nameof(HasErrors));
        }

        /// <summary>
        /// Autoscan and active-channel lines require Option to be other than None. Common mode
        /// reduction depends only on its own Apply flag.
        /// </summary>
        private void BuildScriptApplyInstrumentSettings(StringBuilder sb, ushort currentIndent)
        {

            // Autoscan
            if (Settings.ApplyScanMode && Settings.Option != Ls372Option.None)
            {
                // Only the AutoScan mode maps to true, and every other ScanMode value disables
                // autoscan.
                var autoscan = Settings.ScanMode == Ls372ScanMode.AutoScan;
                var line = InstrumentName + ".AutoscanEnabled = " + autoscan.ToVb();
                sb.Append(ScriptHelpers.Indent(line, currentIndent));
            }

            // ActiveChannel
            if (Settings.ApplyActiveChannel && Settings.Option != Ls372Option.None)
            {
                // For example, if ActiveChannel is A, this produces "Ls372.ActiveChannel =
                // Ls372Channel.A" when no instrument is selected.
                var line = $"{InstrumentName}.{nameof(Ls372Settings.ActiveChannel)} = {nameof(Ls372Channel)}.{Settings.ActiveChannel}";
                sb.Append(ScriptHelpers.Indent(line, currentIndent));
            }


            // Common mode reduction
            if (Settings.ApplyEnableCommonModeReduction)
            {
                var line = InstrumentName + ".CommonModeReduction = " + Settings.EnableCommonModeReduction.ToVb();
                sb.Append(ScriptHelpers.Indent(line, currentIndent));
            }

            //Nothing currently maps to the remote interface parameter
        }

        /// <summary>
        /// Each merged input setting emits its lines in a fixed order. Lines for one channel are
        /// always grouped together, with the enable call written last.
        /// </summary>
        private void BuildScriptApplyInputSettings(StringBuilder sb, ushort currentIndent)
        {
            void ApplyInputSetting(Ls372InputSettings setting)
            {
                string line;
                // Passes the channel, the excitation mode, the excitation range and the
                // measurement range in one SetupInputRange call.
                if (setting.ApplyRangeGroup)
                {
                    line = InstrumentName + ".SetupInputRange" +
                           $"({ChannelScriptName(setting.Input)}, SourceMode.{setting.ExcitationMode}, {setting.ExcitationRange}, {nameof(Ls372ResistanceMeasurementRange)}.{setting.MeasurementRange})";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }

                // The shunt flag is the inverse of EnableChannel. Enabling a channel therefore
                // passes the ToVb form of false as the shunt argument.
                if (setting.ApplyEnableChannel)
                {
                    // 'Source shunt' settings is the reverse of using a channel
                    line = InstrumentName + ".SetInputCurrentSourceShunt(" +
                           ChannelScriptName(setting.Input) + ", " + (!setting.EnableChannel).ToVb() + ")";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }

                if (setting.ApplyExcitationFrequency)
                {
                    line = InstrumentName + ".SetInputExcitationFrequency" +
                           $"({ChannelScriptName(setting.Input)}, {nameof(Ls372Frequency)}.{setting.ExcitationFrequency})";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }

                if (setting.ApplyAutoRange)
                {
                    line = InstrumentName + ".SetInputAutorange" + $"({ChannelScriptName(setting.Input)}, {nameof(Ls372AutoRange)}.{setting.AutoRange})";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }

                if (setting.ApplySensorUnits)
                {
                    line = InstrumentName + ".SetInputUnits" + $"({ChannelScriptName(setting.Input)}, {nameof(Ls372Units)}.{setting.SensorUnits})";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }


                if (setting.Input != Ls372Channel.A) // if autoscan, Input A dwell time is always 10 seconds.
                {
                    // The dwell line also needs Option to be other than None. It is written only
                    // for channels other than A.
                    if (Settings.Option != Ls372Option.None && setting.ApplyDwellTimeInSeconds)
                    {
                        line = InstrumentName + "." + nameof(Ls372Driver.SetInputAutoscanDwell) +
                               $"({ChannelScriptName(setting.Input)}, {setting.DwellTimeInSeconds})";
                        sb.Append(ScriptHelpers.Indent(line, currentIndent));
                    }
                }

                // Unlike dwell, the pause line is written for every channel, including A, provided
                // Option is other than None.
                if (Settings.Option != Ls372Option.None && setting.ApplyPauseTimeInSeconds)
                {
                    line = InstrumentName + "." + nameof(Ls372Driver.SetInputChangePause) +
                           $"({ChannelScriptName(setting.Input)}, {setting.PauseTimeInSeconds})";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }

                if (setting.ApplyEnableFilter)
                {
                    line = InstrumentName + ".SetInputFilterEnabled" + $"({ChannelScriptName(setting.Input)}, {setting.EnableFilter.ToVb()})";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }

                if (setting.ApplyFilterSettleTimeInSeconds)
                {
                    line = InstrumentName + ".SetInputFilterSettleTimeInSeconds" + $"({ChannelScriptName(setting.Input)}, {setting.FilterSettleTimeInSeconds})";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }

                if (setting.ApplyFilterWindow)
                {
                    line = InstrumentName + ".SetInputFilterWindowInPercent" + $"({ChannelScriptName(setting.Input)}, {setting.FilterWindow})";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }

                if (setting.ApplyCurveNumber)
                {
                    line = InstrumentName + ".SetInputCurveNumber" + $"({ChannelScriptName(setting.Input)}, {setting.CurveNumber})";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }

                if (setting.ApplyTemperatureLimit)
                {
                    // The limit is converted to Kelvin and formatted invariantly, so the decimal
                    // separator is always a point. For example, 300.5 K becomes
                    // "Temperature.Kelvin(300.5)".
                    line = InstrumentName + ".SetInputTemperatureLimit(" +
                           ChannelScriptName(setting.Input) +
                           ", " +
                           FormattableString.Invariant($"{nameof(Temperature)}.{nameof(Temperature.Kelvin)}({setting.TemperatureLimit.ConvertTo(TemperatureUnits.Kelvin).Value}))");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }

                if (setting.ApplyInputName)
                {
                    // Doubles embedded quotes to escape them inside the VB string. For example,
                    // the name Top "A" becomes "Top ""A""". A null InputName produces an empty
                    // string literal.
                    line = InstrumentName + ".SetInputName" + $"({ChannelScriptName(setting.Input)}, \"{setting.InputName?.Replace("\"", "\"\"")}\")";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }

                if (setting.ApplyTemperatureCoefficient)
                {
                    line = InstrumentName + ".SetInputTemperatureCoefficient" + $"({ChannelScriptName(setting.Input)}, {nameof(Ls372TemperatureCoefficient)}.{setting.TemperatureCoefficient})";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }

                // This check is like the others in this method. After finishing setting the input, 
                // enable it last as some configuration settings do not apply if the input is disabled.
                if (setting.ApplyEnableChannel)
                {
                    // The same ApplyEnableChannel flag also wrote the shunt line near the start. A
                    // channel with this flag set therefore gets two lines, one before its settings
                    // and one after them.
                    line = InstrumentName + ".SetInputEnabled" + $"({ChannelScriptName(setting.Input)}, {setting.EnableChannel})";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
            }

            // This collection contains all the input settings/changes in one array
            var inputSettings = Settings.MergeInputSettings();

            // An empty merged list writes nothing, and then AppendLineIfNeeded adds no separator
            // for this group.
            foreach (var s in inputSettings)
            {
                ApplyInputSetting(s);
            }
        }

        /// <summary>
        /// The sample, warmup and still outputs are each built by a local function. Inside each
        /// one, the local variable `settings` shadows the node's field and refers to that output's
        /// own settings object.
        /// </summary>
        private void BuildScriptApplyOutputSettings(StringBuilder sb, ushort currentIndent)
        {
            void BuildScriptApplySampleHeaterSettings()
            {
                // Sample heater lines are written in a fixed order, each gated by its own Apply
                // flag.
                var settings = Settings.SampleHeaterSettings;
                string line;
                if (settings.ApplyHeaterOutputDisplay)
                {
                    // Enum values are written as qualified names, such as the type name followed
                    // by a dot and the member, so the script can refer to them directly.
                    line = InstrumentName + ".SampleHeaterDisplay = " +
                           FormattableString.Invariant($"{nameof(Ls372HeaterOutputDisplay)}.{settings.HeaterOutputDisplay}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyControlMode)
                {
                    line = InstrumentName + ".SampleHeaterControlMode" +
                           " = " +
                           FormattableString.Invariant($"{nameof(Ls372OutputControlMode)}.{settings.ControlMode}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyPowerUpEnable)
                {
                    line = InstrumentName + ".SampleHeaterPowerupEnable" + " = " + settings.PowerUpEnable.ToVb();
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyEnableSetpointRamping)
                {
                    line = InstrumentName + ".SampleSetpointRampingEnabled" + " = " + settings.EnableSetpointRamping.ToVb();
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplySetpointRampRateInKelvinPerMin)
                {
                    line = InstrumentName + ".SampleSetpointRampRateInKPerMinute" +
                           " = " + FormattableString.Invariant($"{settings.SetpointRampRateInKelvinPerMin.ConvertTo(TemperatureUnits.Kelvin).Value}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplySetpointChangeDelayInSeconds)
                {
                    line = InstrumentName + ".SampleHeaterSetpointChangeDelay" +
                           " = " +
                           $"{settings.SetpointChangeDelayInSeconds}";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyHeaterResistance)
                {
                    // The resistance is written as an invariant-formatted number here, whereas the
                    // warmup heater writes an enum name.
                    line = InstrumentName + ".SampleHeaterResistance" + " = " +
                           FormattableString.Invariant($"{settings.HeaterResistance}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyHeaterRange)
                {
                    line = InstrumentName + ".SampleHeaterRange" +
                           " = " + FormattableString.Invariant($"{nameof(Ls372SampleHeaterRange)}.{settings.HeaterRange}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyControlFilter)
                {
                    line = InstrumentName + ".SampleHeaterControlOnFiltered" + " = " +
                           settings.ControlOnFiltered.ToVb();
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyOutputPolarity)
                {
                    line = InstrumentName + ".SampleHeaterControlPolarity" +
                           " = " + FormattableString.Invariant($"{nameof(Ls372Polarity)}.{settings.OutputPolarity}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyInputToControlFrom)
                {
                    line = InstrumentName + ".SampleHeaterControlInput" +
                           " = " +
                           FormattableString.Invariant($"{nameof(Ls372Channel)}.{settings.InputToControlFrom}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyControlLoopPid)
                {
                    // For example, with P 50, I 20 and D 0 this produces
                    // "Ls372.SetPid(Ls372Heater.Sample, 50, 20, 0)".
                    line = InstrumentName + ".SetPid" +
                           $"({nameof(Ls372Heater)}.{Ls372Heater.Sample}, " + FormattableString.Invariant($"{settings.ControlLoopProportionalValue}, {settings.ControlLoopIntegralInSeconds}, {settings.ControlLoopDerivativeInSeconds})");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyManualOutput)
                {
                    // The value written depends on the display mode. When the display is Current,
                    // ManualOutput is used; otherwise ManualOutputPower is used. For example, a
                    // Current display with ManualOutput 40 writes "= 40".
                    line = InstrumentName + ".SampleHeaterManualOutput = ";
                    line += settings.HeaterOutputDisplay == Ls372HeaterOutputDisplay.Current
                            ? FormattableString.Invariant($"{settings.ManualOutput}")
                            : FormattableString.Invariant($"{settings.ManualOutputPower}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
            }

            // Warmup heater lines cover the same kinds of settings as the sample heater and add
            // max current, user max current, enable, warmup mode and warmup percentage.
            void BuildScriptApplyWarmupHeaterSettings()
            {
                var settings = Settings.WarmupHeaterSettings;
                string line;
                if (settings.ApplyHeaterOutputDisplay)
                {
                    line = InstrumentName + ".WarmupHeaterDisplay = " +
                           FormattableString.Invariant($"{nameof(Ls372HeaterOutputDisplay)}.{settings.HeaterOutputDisplay}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyControlMode)
                {
                    line = InstrumentName + ".WarmupHeaterControlMode" + " = " +
                           FormattableString.Invariant($"{nameof(Ls372OutputControlMode)}.{settings.ControlMode}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyPowerUpEnable)
                {
                    line = InstrumentName + ".WarmupHeaterPowerupEnable" + " = " + settings.PowerUpEnable.ToVb();
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyEnableSetpointRamping)
                {
                    line = InstrumentName + ".WarmupSetpointRampingEnabled" + " = " +
                           settings.EnableSetpointRamping.ToVb();
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplySetpointRampRateInKelvinPerMin)
                {
                    line = InstrumentName + ".WarmupSetpointRampRateInKPerMinute" +
                           " = " + FormattableString.Invariant($"{settings.SetpointRampRateInKelvinPerMin.ConvertTo(TemperatureUnits.Kelvin).Value}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplySetpointChangeDelayInSeconds)
                {
                    line = InstrumentName + ".WarmupHeaterSetpointChangeDelay" + " = " +
                           $"{settings.SetpointChangeDelayInSeconds}";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyHeaterResistance)
                {
                    line = InstrumentName + ".WarmupHeaterResistance" + " = " +
                           FormattableString.Invariant($"{nameof(Ls372WarmupHeaterResistance)}.{settings.HeaterResistance}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyMaxCurrent)
                {
                    line = InstrumentName + ".WarmupHeaterMaxCurrent" + " = " +
                           FormattableString.Invariant($"{nameof(Ls372WarmupHeaterMaxCurrent)}.{settings.MaxCurrent}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyUserMaxCurrent)
                {
                    line = InstrumentName + ".WarmupHeaterMaxUserCurrentInAmps" +
                           " = " + FormattableString.Invariant($"{settings.UserMaxCurrent}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyEnableHeater)
                {
                    line = InstrumentName + ".WarmupHeaterEnabled" + " = " + settings.EnableHeater.ToVb();
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyManualOutput)
                {
                    // Chooses between ManualOutput and ManualOutputPower by display mode, in the
                    // same way as the sample heater.
                    line = InstrumentName + ".WarmupHeaterManualOutput = ";
                    line += settings.HeaterOutputDisplay == Ls372HeaterOutputDisplay.Current
                            ? FormattableString.Invariant($"{settings.ManualOutput}")
                            : FormattableString.Invariant($"{settings.ManualOutputPower}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyWarmupMode)
                {
                    line = InstrumentName + ".WarmupMode" +
                           " = " +
                           FormattableString.Invariant($"{nameof(Ls372WarmupMode)}.{settings.WarmupMode}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyWarmupPercentage)
                {
                    line = InstrumentName + ".WarmupHeaterPercentage" + " = " +
                           $"{settings.WarmupPercentage}";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyInputToControlFrom)
                {
                    line = InstrumentName + ".WarmupHeaterControlInput" +
                           " = " +
                           FormattableString.Invariant($"{nameof(Ls372Channel)}.{settings.InputToControlFrom}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyControlLoopPid)
                {
                    // Same PID format as the sample heater, but it targets Ls372Heater.Warmup.
                    line = InstrumentName + ".SetPid" + $"({nameof(Ls372Heater)}.{Ls372Heater.Warmup}, " +
                           FormattableString.Invariant($"{settings.ControlLoopProportionalValue}, {settings.ControlLoopIntegralInSeconds}, {settings.ControlLoopDerivativeInSeconds})");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
            }

            // The still output has no display setting. Its manual output is always written from
            // ManualOutput.
            void BuildScriptApplyStillHeaterSettings()
            {
                var settings = Settings.StillOutputSettings; 
                string line;
                if (settings.ApplyControlMode)
                {
                    line = InstrumentName + ".StillHeaterControlMode" + " = " +
                           FormattableString.Invariant($"{nameof(Ls372OutputControlMode)}.{settings.ControlMode}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyPowerUpEnable)
                {
                    line = InstrumentName + ".StillHeaterPowerupEnable" + " = " +
                           settings.PowerUpEnable.ToVb();
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyStillOutputPercentage)
                {
                    line = InstrumentName + ".StillOutputPercentage" + " = " +
                           $"{settings.StillOutputPercentage}";
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyEnableHeater)
                {
                    line = InstrumentName + ".StillHeaterEnabled" + " = " +
                           settings.EnableHeater.ToVb();
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyMonitorUnits)
                {
                    // MonitorUnits is written as a member of Ls372Units.
                    line = InstrumentName + ".MonitorUnits" +
                           " = " +
                           FormattableString.Invariant($"{nameof(Ls372Units)}.{settings.MonitorUnits}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
                if (settings.ApplyManualOutput)
                {
                    line = InstrumentName + ".StillHeaterManualOutput" + " = " +
                           FormattableString.Invariant($"{settings.ManualOutput}");
                    sb.Append(ScriptHelpers.Indent(line, currentIndent));
                }
            }

            // All three outputs write into one group. AppendLineIfNeeded runs only after this
            // method returns, so there are no blank lines between sample, warmup and still lines.
            BuildScriptApplySampleHeaterSettings();
            BuildScriptApplyWarmupHeaterSettings();
            BuildScriptApplyStillHeaterSettings();
        }

        /// <summary>
        /// Produces the qualified enum name used in script calls. For example, channel A becomes
        /// "Ls372Channel.A".
        /// </summary>
        private string ChannelScriptName(Ls372Channel channel)
        {
            return $"{nameof(Ls372Channel)}.{channel}";
        }
        #endregion
    }
}
