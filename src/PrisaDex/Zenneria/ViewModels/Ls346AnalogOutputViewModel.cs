/*
 * Presents one analog/heater output channel's settings for binding, where almost every property
 * reads or writes the wrapped Ls346OutputSettings and then raises change notifications for itself
 * and for the text shown beside it. Changes made to the model from elsewhere come back through
 * Model_PropertyChanged, which re-raises the matching view-model names. The input channel that
 * feeds the output is resolved to an entry of settings.BaseInputSettings and watched. That entry
 * supplies the setpoint's units and the monitor-out units, and a change in those units rewrites
 * the stored setpoint number. Editing works on a second view model built over Model.Copy() and
 * shown in a modal dialog. Only on OK are its values written back through this instance's setters,
 * and input channel ownership is moved between outputs. The monitor service is paused for the
 * whole edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using PrisaDex.Zenneria.OptionCards.Settings;
using PrisaDex.Zenneria.Views;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Interfaces;
using PrisaDex.MLInfrastructure.ViewModels;
using MCSPlatformCommon.Interfaces;
using Prism.Commands;

namespace PrisaDex.Zenneria.ViewModels
{
    /// <summary>
    /// View model for one output channel, taking its name and channel handling from
    /// Ls346OutputChannelSettingsViewModelBase and exposing a raw value plus a display string for
    /// most settings.
    /// </summary>
    public class Ls346AnalogOutputViewModel : Ls346OutputChannelSettingsViewModelBase
    {
        /// <summary>
        /// Whole-instrument settings, read for the input list (BaseInputSettings) and the output
        /// list (AvailableOutputSettings), and watched for option-card changes.
        /// </summary>
        private readonly Ls346Settings settings;
        private readonly ICommonDialogService dialogService;
        private readonly IUserPreferences userPreferences;
        /// <summary>
        /// Description of the sensor units of the associated input. MonitorOutUnits uses it when
        /// that input's CurveNumber is 0.
        /// </summary>
        private string inputSensorUnits;
        /// <summary>
        /// Entry of settings.BaseInputSettings whose Input equals Model.Input, or null when none
        /// matches. StoreAssociatedInputSettings sets it and keeps one weak handler attached to
        /// whichever entry is current.
        /// </summary>
        private Ls346TemperatureInputSettings associatedInputSettings;
        /// <summary>
        /// Units last copied from the associated input. It keeps its old value while no input is
        /// associated, and that old value becomes the "previous" units when the setpoint is
        /// converted.
        /// </summary>
        private Ls346InputUnits inputTemperatureUnits;
        /// <summary>
        /// Counts edit dialogs opened. Each edit records its own number so that its delayed resume
        /// of the monitor service only acts if no later edit has started since.
        /// </summary>
        private int editCount;

        /// <summary>
        /// Model must be assigned before the input lookup, because Input reads Model.Input. The
        /// units are refreshed with false so that building the view model never converts the stored
        /// setpoint.
        /// </summary>
        public Ls346AnalogOutputViewModel(Ls346OutputSettings model, Ls346Settings settings, IReadOnlyCollection<Ls346InputSelectionViewModel> availableInputs, ICommonDialogService dialogService, IUserPreferences userPreferences)
        {
            Model = model;
            Utilities.AddWeakPropertyChangedHandler(Model, Model_PropertyChanged);

            this.settings = settings;
            Utilities.AddWeakPropertyChangedHandler(this.settings, Settings_PropertyChanged);

            AvailableInputs = availableInputs;
            this.dialogService = dialogService;
            this.userPreferences = userPreferences;

            // With no input, associatedInputSettings stays null, so TemperatureSetpoint reports
            // kelvin and MonitorOutUnits is empty.
            if (Model.Input != Ls346InputChannel.None)
            {
                StoreAssociatedInputSettings();
                UpdateAssociatedInputValues(false);
            }

            PopulateAvailableInputChannelChoices();
            PopulateAvailableRangeChoices();
            PopulateAvailableOutputModeChoices();

            // The edit command has no CanExecute predicate, so it is always available, including
            // while the output is off.
            EditCommand = new DelegateCommand(ShowEditOutputSettingsDialog);
        }

        public DelegateCommand EditCommand { get; }

        public BitmapImage EditImage
        {
            // Each read of this property calls the loader again for the same resource name.
            get { return ImageResourceLoader.LoadCallingAssemblyBitmap("EditSmall.png"); }
        }

        public virtual bool SupportedByColdSync => true;

        public bool IsEnabled => OutputMode != Ls346OutputMode.Off;

        /// <summary>
        /// The numeric value of the Output enum as text; an output whose enum value is 3 is named
        /// "3".
        /// </summary>
        public override string OutputName => ((int)Model.Output).ToString();

        public int OutputChannelNumber => (int)Model.Output;

        /// <summary>
        /// With input set, the header is the output name, six spaces, then the input enum's name in
        /// brackets; with Input None it is just the output name.
        /// </summary>
        public string ExpanderHeader => Input != Ls346InputChannel.None ? $"{OutputName}      [Input {Input}]" : OutputName;

        /// <summary>
        /// The setter raises only the mode flags listed here. The display strings and the message
        /// panel are refreshed by Model_PropertyChanged when the model reports its OutputMode
        /// change.
        /// </summary>
        public Ls346OutputMode OutputMode
        {
            get
            {
                return Model.OutputMode;
            }
            set
            {
                if (Model.OutputMode == value) return;

                Model.OutputMode = value;

                RaisePropertyChanged(nameof(ShowMonitorOutControls));
                RaisePropertyChanged(nameof(IsClosedLoopMode));
                RaisePropertyChanged(nameof(IsOpenLoopMode));
                RaisePropertyChanged(nameof(IsClosedLoopOrOpenLoopMode));
                RaisePropertyChanged(nameof(StabilityDetectionEnabled));
                RaisePropertyChanged(nameof(OutputModeSupportsStability));
                RaisePropertyChanged(nameof(IsEnabled));
                RaisePropertyChanged(nameof(OutputMode));
            }
        }

        public string OutputModeDisplayValue
        {
            get { return OutputMode.GetDescription(); }
        }

        public bool ShowMonitorOutControls
        {
            get { return OutputMode == Ls346OutputMode.MonitorOut; }
        }

        public bool ShowMessagePanel
        {
            get { return !IsEnabled; }
        }

        public bool IsClosedLoopMode
        {
            get { return OutputMode == Ls346OutputMode.ClosedLoopPid; }
        }

        public bool IsOpenLoopMode
        {
            get { return OutputMode == Ls346OutputMode.OpenLoop; }
        }

        public bool IsClosedLoopOrOpenLoopMode
        {
            get { return IsClosedLoopMode || IsOpenLoopMode; }
        }

        /// <summary>
        /// The heater-group check comes first, so an output assigned to Heater9 or Heater10 shows
        /// that assignment even when its mode is Off. An enabled, unassigned output gives an empty
        /// string.
        /// </summary>
        public string MessagePanelText
        {
            get
            {
                if (Model.AssignedOutputGroup == Ls346OutputChannel.Heater9 ||
                    Model.AssignedOutputGroup == Ls346OutputChannel.Heater10)
                {
                    return "Heater assigned to: " + Model.AssignedOutputGroup.GetDescription();
                }

                if (!IsEnabled)
                {
                    return "Output mode: Off";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The setter resolves the new input's settings before refreshing units.
        /// UpdateAssociatedInputValues reads associatedInputSettings, and passing true lets it
        /// convert the stored setpoint into the new input's units when they differ.
        /// </summary>
        public override Ls346InputChannel Input
        {
            get
            {
                return Model.Input;
            }
            set
            {
                if (Model.Input == value) return;

                Model.Input = value;

                StoreAssociatedInputSettings();
                UpdateAssociatedInputValues(true);
                RaisePropertyChanged(nameof(Input));
            }
        }

        public string InputDisplayValue => Input.GetDescription();

        public bool PowerUpEnabled
        {
            get { return Model.PowerupEnabled; }
            set
            {
                if (Model.PowerupEnabled == value) return;

                Model.PowerupEnabled = value;
                RaisePropertyChanged(nameof(PowerUpEnabled));
            }
        }

        /// <summary>
        /// Model.Setpoint is a bare number whose unit is the associated input's Units, or kelvin
        /// when no input settings are associated.
        /// </summary>
        public Temperature TemperatureSetpoint
        {
            get
            {
                if (associatedInputSettings == null)
                {
                    return Temperature.Kelvin(Model.Setpoint);
                }

                return new Temperature(Model.Setpoint, associatedInputSettings.Units.ToTemperatureUnits());
            }
            set
            {
                // A Temperature without a numeric value is rejected with an exception rather than
                // being stored.
                if (!value.Value.HasValue)
                {
                    throw new InvalidOperationException("TemperatureSetpoint must be set to a valid temperature value.");
                }

                // MathHelper.AreEqual decides equality, so a value it treats as equal to the
                // current one neither writes nor notifies.
                if (MathHelper.AreEqual(Model.Setpoint, value.Value.Value))
                {
                    return;
                }

                // Only the number is stored and the incoming value's unit is not converted.
                // Callers therefore pass a value already in the associated input's units, as the
                // edit dialog's copy does.
                Model.Setpoint = value.Value.Value;

                RaisePropertyChanged(nameof(TemperatureSetpoint));
                RaisePropertyChanged(nameof(TemperatureSetpointDisplayValue));
            }
        }

        public string TemperatureSetpointDisplayValue
        {
            // Shows "N/A" unless the mode is closed-loop PID and an input settings entry is
            // associated.
            get { return IsClosedLoopMode && associatedInputSettings != null ? TemperatureSetpoint.ToString() : "N/A"; }
        }

        public bool SetpointRampingEnabled
        {
            get { return Model.SetpointRampingEnabled; }
            set
            {
                if (Model.SetpointRampingEnabled == value)
                {
                    return;
                }

                Model.SetpointRampingEnabled = value;
                RaisePropertyChanged(nameof(SetpointRampingEnabled));
                RaisePropertyChanged(nameof(SetpointRampingEnabledDisplayValue));
            }
        }

        public string SetpointRampingEnabledDisplayValue
        {
            get 
            {
                // Ramping is reported as On or Off only in closed-loop mode; otherwise "N/A" is
                // shown whatever the stored flag holds.
                if (!IsClosedLoopMode) return "N/A";
                else if (SetpointRampingEnabled) return "On";
                else return "Off";
            }
        }

        /// <summary>
        /// The ramp rate is compared with MathHelper.AreEqual, like the other numeric settings.
        /// </summary>
        public double SetpointRampRate
        {
            get { return Model.SetpointRampRate; }
            set
            {
                if (MathHelper.AreEqual(Model.SetpointRampRate, value))
                {
                    return;
                }

                Model.SetpointRampRate = value;
                RaisePropertyChanged(nameof(SetpointRampRate));
                RaisePropertyChanged(nameof(SetpointRampRateDisplayValue));
            }
        }

        public string RampRateUnits
        {
            get { return "°/min"; }
        }

        public string SetpointRampRateDisplayValue
        {
            get 
            {
                // Depends only on the ramping flag, not on the mode. A rate of 2.5 with ramping on
                // shows "2.5 °/min".
                return SetpointRampingEnabled ? $"{SetpointRampRate} {RampRateUnits}" : "N/A";
            }
        }

        public Ls346HeaterRange Range
        {
            get
            {
                return Model.Range;
            }
            set
            {
                if (Model.Range == value) return;

                Model.Range = value;

                RaisePropertyChanged(nameof(Range));
                RaisePropertyChanged(nameof(RangeDisplayValue));
            }
        }

        /// <summary>
        /// Only Off and LowOrOn map to text, matching the two choices in AvailableRanges. Any other
        /// value throws NotSupportedException when read.
        /// </summary>
        public string RangeDisplayValue
        {
            get
            {
                switch (Range)
                {
                    case Ls346HeaterRange.Off:
                    {
                        return "Off";
                    }
                    case Ls346HeaterRange.LowOrOn:
                    {
                        return "On";
                    }
                    case Ls346HeaterRange.High:
                    {
                        //Not currently supported by this application, unused value
                        return string.Empty;
                    }
                    default:
                    {
                        throw new NotSupportedException($"Unsupported heater range: {Range}");
                    }
                }
            }
        }

        /// <summary>
        /// The manual output value is a percentage, shown with a " %" suffix.
        /// </summary>
        public double ManualOutput
        {
            get { return Model.ManualOutput; }
            set
            {
                if (MathHelper.AreEqual(Model.ManualOutput, value))
                {
                    return;
                }

                Model.ManualOutput = value;
                RaisePropertyChanged(nameof(ManualOutput));
                RaisePropertyChanged(nameof(ManualOutputDisplayValue));
            }
        }

        public string ManualOutputDisplayValue
        {
            get { return $"{ManualOutput} %"; }
        }

        public double? OutputPercentageLimit
        {
            get { return Model.OutputPercentageLimit; }
            set
            {
                // A null from a cleared edit box is stored as 100, so clearing the field sets the
                // limit to 100 % rather than leaving it empty.
                var percentageLimit = value ?? 100d;
                if (MathHelper.AreEqual(Model.OutputPercentageLimit, percentageLimit))
                {
                    return;
                }

                Model.OutputPercentageLimit = percentageLimit;
                RaisePropertyChanged(nameof(OutputPercentageLimit));
                RaisePropertyChanged(nameof(OutputPercentageLimitDisplayValue));
            }
        }

        /// <summary>
        /// Formatted with the current culture and a " %" suffix whatever the mode.
        /// </summary>
        public string OutputPercentageLimitDisplayValue
        {
            get { return $"{OutputPercentageLimit} %"; }
        }

        /// <summary>
        /// Proportional, Integral and Derivative share the same pattern: a tolerant comparison, a
        /// write to the model, then notifications for the value and its display string.
        /// </summary>
        public double Proportional
        {
            get { return Model.Proportional; }
            set
            {
                if (MathHelper.AreEqual(Model.Proportional, value))
                {
                    return;
                }

                Model.Proportional = value;
                RaisePropertyChanged(nameof(Proportional));
                RaisePropertyChanged(nameof(ProportionalDisplayValue));
            }
        }

        public string ProportionalDisplayValue
        {
            // The PID gains are shown only in closed-loop mode; any other mode gives "N/A".
            get { return IsClosedLoopMode ? Proportional.ToString(CultureInfo.CurrentCulture) : "N/A"; }
        }

        public double Integral
        {
            get { return Model.Integral; }
            set
            {
                if (MathHelper.AreEqual(Model.Integral, value))
                {
                    return;
                }

                Model.Integral = value;
                RaisePropertyChanged(nameof(Integral));
                RaisePropertyChanged(nameof(IntegralDisplayValue));
            }
        }

        public string IntegralDisplayValue
        {
            get { return IsClosedLoopMode ? Integral.ToString(CultureInfo.CurrentCulture) : "N/A"; }
        }


        public double Derivative
        {
            get { return Model.Derivative; }
            set
            {
                if (MathHelper.AreEqual(Model.Derivative, value))
                {
                    return;
                }

                Model.Derivative = value;
                RaisePropertyChanged(nameof(Derivative));
                RaisePropertyChanged(nameof(DerivativeDisplayValue));
            }
        }

        public string DerivativeDisplayValue
        {
            get { return IsClosedLoopMode ? Derivative.ToString(CultureInfo.CurrentCulture) : "N/A"; }
        }
        
        public bool WarmupEnabled
        {
            get { return Model.WarmupEnabled; }
            set
            {
                if (Model.WarmupEnabled == value)
                {
                    return;
                }

                Model.WarmupEnabled = value;
                RaisePropertyChanged(nameof(WarmupEnabled));
            }
        }

        /// <summary>
        /// The setter has no equality check, so every assignment writes the model and raises
        /// notifications. It refreshes both monitor-out display strings, as does the low-value
        /// setter.
        /// </summary>
        public double MonitorOutHighValue
        {
            get { return Model.MonitorOutHighValue; }
            set
            {
                Model.MonitorOutHighValue = value;
                RaisePropertyChanged(nameof(MonitorOutHighValue));
                RaisePropertyChanged(nameof(MonitorOutHighDisplayValue));
                RaisePropertyChanged(nameof(MonitorOutLowDisplayValue));
            }
        }

        public string MonitorOutHighDisplayValue
        {
            // The value and its units are shown only in MonitorOut mode, e.g. "5 K" when the units
            // text is "K".
            get { return OutputMode == Ls346OutputMode.MonitorOut ? $"{MonitorOutHighValue} {MonitorOutUnits}" : "N/A"; }
        }

        public double MonitorOutLowValue
        {
            get { return Model.MonitorOutLowValue; }
            set
            {
                Model.MonitorOutLowValue = value;
                RaisePropertyChanged(nameof(MonitorOutLowValue));
                RaisePropertyChanged(nameof(MonitorOutLowDisplayValue));
                RaisePropertyChanged(nameof(MonitorOutHighDisplayValue));
            }
        }

        public string MonitorOutLowDisplayValue
        {
            get { return OutputMode == Ls346OutputMode.MonitorOut ? $"{MonitorOutLowValue} {MonitorOutUnits}" : "N/A"; }
        }

        /// <summary>
        /// Empty when no input is selected or its sensor is disabled. When the input's CurveNumber
        /// is 0 the sensor units are used; any other curve number uses the input's temperature
        /// units description.
        /// </summary>
        public string MonitorOutUnits
        {
            get
            {
                if (Input == Ls346InputChannel.None || associatedInputSettings.TemperatureSensorType == Ls346TemperatureSensorType.Disabled)
                    return string.Empty;

                return associatedInputSettings?.CurveNumber == 0 ? InputSensorUnits : InputTemperatureUnits.GetDescription();
            }
        }

        public string InputSensorUnits
        {
            get { return inputSensorUnits; }
            private set
            {
                // SetProperty returns false when the value is unchanged, so the monitor-out
                // dependents are raised only when the units text really changes.
                if (!SetProperty(ref inputSensorUnits, value)) return;

                RaisePropertyChanged(nameof(MonitorOutUnits));
                RaisePropertyChanged(nameof(MonitorOutHighDisplayValue));
                RaisePropertyChanged(nameof(MonitorOutLowDisplayValue));
            }
        }

        public bool OutputModeSupportsStability => IsClosedLoopMode;

        /// <summary>
        /// The getter is true only when the model flag is set and the mode is closed loop. The
        /// setter compares against the raw model flag, so with the model flag true in open-loop
        /// mode, assigning false still writes false.
        /// </summary>
        public bool StabilityDetectionEnabled
        {
            get { return Model.StabilityDetectionEnabled && OutputModeSupportsStability; }
            set
            {
                if (Model.StabilityDetectionEnabled == value)
                {
                    return;
                }

                Model.StabilityDetectionEnabled = value;
                RaisePropertyChanged(nameof(StabilityDetectionEnabled));
                RaisePropertyChanged(nameof(StabilityDetectionEnabledDisplayValue));
            }
        }

        public string StabilityDetectionEnabledDisplayValue
        {
            get { return StabilityDetectionEnabled ? "On" : "Off"; }
        }

        public double StabilitySetpointError
        {
            get { return Model.StabilitySetpointError; }
            set
            {
                // Compared with exact Equals, so any difference, however small, is written and
                // notified.
                if (Model.StabilitySetpointError.Equals(value))
                {
                    return;
                }

                Model.StabilitySetpointError = value;
                RaisePropertyChanged(nameof(StabilitySetpointError));
                RaisePropertyChanged(nameof(StabilitySetpointErrorDisplayValue));
            }
        }

        public string StabilitySetpointErrorDisplayValue
        { 
            // Appends " K" to the error whatever the associated input's units are.
            get { return StabilityDetectionEnabled ? StabilitySetpointError.ToString(CultureInfo.CurrentCulture) + " K" : "N/A"; }
        }

        public double StabilitySettleTimeInSeconds
        {
            get { return Model.StabilitySettleTimeInSeconds; }
            set
            {
                if (MathHelper.AreEqual(Model.StabilitySettleTimeInSeconds, value))
                {
                    return;
                }

                Model.StabilitySettleTimeInSeconds = value;
                RaisePropertyChanged(nameof(StabilitySettleTimeInSeconds));
                RaisePropertyChanged(nameof(StabilitySettleTimeInSecondsDisplayValue));
            }
        }

        public string StabilitySettleTimeInSecondsDisplayValue
        { 
            get { return StabilityDetectionEnabled ? $"{StabilitySettleTimeInSeconds} s" : "N/A"; }
        }

        public bool StabilityAudible
        {
            get { return Model.StabilityAudible; }
            set
            {
                if (Model.StabilityAudible == value)
                {
                    return;
                }

                Model.StabilityAudible = value;
                RaisePropertyChanged(nameof(StabilityAudible));
                RaisePropertyChanged(nameof(StabilityAudibleDisplayValue));
            }
        }

        public string StabilityAudibleDisplayValue
        {
            // "N/A" while stability detection is off (including outside closed loop), otherwise On
            // or Off for the audible flag; the visible flag's display works the same way.
            get { return StabilityDetectionEnabled ? StabilityAudible ? "On" : "Off" : "N/A"; }
        }

        public bool StabilityVisible
        {
            get { return Model.StabilityVisible; }
            set
            {
                if (Model.StabilityVisible == value)
                {
                    return;
                }

                Model.StabilityVisible = value;
                RaisePropertyChanged(nameof(StabilityVisible));
                RaisePropertyChanged(nameof(StabilityVisibleDisplayValue));
            }
        }

        public string StabilityVisibleDisplayValue
        {
            get { return StabilityDetectionEnabled ? StabilityVisible ? "On" : "Off" : "N/A"; }
        }

        /// <summary>
        /// Copied from the associated input by UpdateAssociatedInputValues and never set from the
        /// UI, hence the private setter.
        /// </summary>
        public Ls346InputUnits InputTemperatureUnits
        {
            get { return inputTemperatureUnits; }
            private set { SetProperty(ref inputTemperatureUnits, value); }
        }

        /// <summary>
        /// Shared input-selection entries for all outputs; their IsUsed/Use/Release state records
        /// which output owns each input channel.
        /// </summary>
        public IReadOnlyCollection<Ls346InputSelectionViewModel> AvailableInputs { get; }

        /// <summary>
        /// Built once in the constructor from AvailableInputs, so entries added to that collection
        /// later do not appear here unless this list is rebuilt.
        /// </summary>
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableInputChannels { get; set; }

        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableRanges { get; private set; }

        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableOutputModes { get; private set; }

        /// <summary>
        /// Runs the base handler first, then maps each model property name to the view-model names
        /// that depend on it. A mode change refreshes every mode-dependent display string, because
        /// most of them return "N/A" outside closed loop.
        /// </summary>
        protected override void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Model_PropertyChanged(sender, e);

            if (e.PropertyName == nameof(Ls346OutputSettings.OutputMode))
            {
                RaisePropertyChanged(nameof(OutputMode));
                RaisePropertyChanged(nameof(OutputModeDisplayValue));
                RaisePropertyChanged(nameof(ShowMonitorOutControls));
                RaisePropertyChanged(nameof(IsClosedLoopMode));
                RaisePropertyChanged(nameof(IsOpenLoopMode));
                RaisePropertyChanged(nameof(IsClosedLoopOrOpenLoopMode));
                RaisePropertyChanged(nameof(ShowMessagePanel));
                RaisePropertyChanged(nameof(MessagePanelText));
                RaisePropertyChanged(nameof(TemperatureSetpointDisplayValue));
                RaisePropertyChanged(nameof(SetpointRampingEnabledDisplayValue));
                RaisePropertyChanged(nameof(SetpointRampRateDisplayValue));
                RaisePropertyChanged(nameof(ProportionalDisplayValue));
                RaisePropertyChanged(nameof(IntegralDisplayValue));
                RaisePropertyChanged(nameof(DerivativeDisplayValue));
                RaisePropertyChanged(nameof(OutputModeSupportsStability));
                RaisePropertyChanged(nameof(StabilityDetectionEnabled));
            }

            // A setpoint change also raises RampRateUnits.
            if (e.PropertyName == nameof(Ls346OutputSettings.Setpoint))
            {
                RaisePropertyChanged(nameof(TemperatureSetpoint));
                RaisePropertyChanged(nameof(TemperatureSetpointDisplayValue));
                RaisePropertyChanged(nameof(RampRateUnits));
            }

            if (e.PropertyName == nameof(Ls346OutputSettings.SetpointRampingEnabled))
            {
                RaisePropertyChanged(nameof(SetpointRampingEnabled));
                RaisePropertyChanged(nameof(SetpointRampingEnabledDisplayValue));
            }

            if (e.PropertyName == nameof(Ls346OutputSettings.SetpointRampRate))
            {
                RaisePropertyChanged(nameof(SetpointRampRate));
                RaisePropertyChanged(nameof(SetpointRampRateDisplayValue));
            }

            // This branch runs only if the model raises a property literally named
            // "RampRateUnits".
            if (e.PropertyName == nameof(RampRateUnits))
            {
                RaisePropertyChanged(nameof(SetpointRampRateDisplayValue));
            }

            if (e.PropertyName == nameof(Ls346OutputSettings.Range))
            {
                RaisePropertyChanged(nameof(Range));
                RaisePropertyChanged(nameof(RangeDisplayValue));
            }

            if (e.PropertyName == nameof(Ls346OutputSettings.ManualOutput))
            {
                RaisePropertyChanged(nameof(ManualOutput));
                RaisePropertyChanged(nameof(ManualOutputDisplayValue));
            }

            if (e.PropertyName == nameof(Ls346OutputSettings.OutputPercentageLimit))
            {
                RaisePropertyChanged(nameof(OutputPercentageLimit));
                RaisePropertyChanged(nameof(OutputPercentageLimitDisplayValue));
            }

            if (e.PropertyName == nameof(Ls346OutputSettings.Proportional))
            {
                RaisePropertyChanged(nameof(Proportional));
                RaisePropertyChanged(nameof(ProportionalDisplayValue));
            }

            if (e.PropertyName == nameof(Ls346OutputSettings.Integral))
            {
                RaisePropertyChanged(nameof(Integral));
                RaisePropertyChanged(nameof(IntegralDisplayValue));
            }

            if (e.PropertyName == nameof(Ls346OutputSettings.Derivative))
            {
                RaisePropertyChanged(nameof(Derivative));
                RaisePropertyChanged(nameof(DerivativeDisplayValue));
            }

            // The associated input settings are resolved again so that later unit and setpoint
            // reads follow the new channel, and the header and monitor-out strings are refreshed.
            if (e.PropertyName == nameof(Ls346OutputSettings.Input))
            {
                StoreAssociatedInputSettings();
                RaisePropertyChanged(nameof(Input));
                RaisePropertyChanged(nameof(InputDisplayValue));
                RaisePropertyChanged(nameof(ExpanderHeader));
                RaisePropertyChanged(nameof(MonitorOutLowDisplayValue));
                RaisePropertyChanged(nameof(MonitorOutHighDisplayValue));
            }

            if (e.PropertyName == nameof(Ls346OutputSettings.MonitorOutHighValue))
            {
                RaisePropertyChanged(nameof(MonitorOutHighValue));
                RaisePropertyChanged(nameof(MonitorOutHighDisplayValue));
            }

            if (e.PropertyName == nameof(Ls346OutputSettings.MonitorOutLowValue))
            {
                RaisePropertyChanged(nameof(MonitorOutLowValue));
                RaisePropertyChanged(nameof(MonitorOutLowDisplayValue));
            }

            // Every stability display string depends on StabilityDetectionEnabled, so all of them
            // are refreshed when the flag changes.
            if (e.PropertyName == nameof(Model.StabilityDetectionEnabled))
            {
                RaisePropertyChanged(nameof(StabilityDetectionEnabled));
                RaisePropertyChanged(nameof(StabilityDetectionEnabledDisplayValue));
                RaisePropertyChanged(nameof(StabilitySetpointErrorDisplayValue));
                RaisePropertyChanged(nameof(StabilitySettleTimeInSecondsDisplayValue));
                RaisePropertyChanged(nameof(StabilityAudibleDisplayValue));
                RaisePropertyChanged(nameof(StabilityVisibleDisplayValue));
            }

            if (e.PropertyName == nameof(Model.StabilitySetpointError))
            {
                RaisePropertyChanged(nameof(StabilitySetpointError));
                RaisePropertyChanged(nameof(StabilitySetpointErrorDisplayValue));
            }

            if (e.PropertyName == nameof(Model.StabilitySettleTimeInSeconds))
            {
                RaisePropertyChanged(nameof(StabilitySettleTimeInSeconds));
                RaisePropertyChanged(nameof(StabilitySettleTimeInSecondsDisplayValue));
            }

            if (e.PropertyName == nameof(Model.StabilityAudible))
            {
                RaisePropertyChanged(nameof(StabilityAudible));
                RaisePropertyChanged(nameof(StabilityAudibleDisplayValue));
            }

            if (e.PropertyName == nameof(Model.StabilityVisible))
            {
                RaisePropertyChanged(nameof(StabilityVisible));
                RaisePropertyChanged(nameof(StabilityVisibleDisplayValue));
            }
        }

        private void PopulateAvailableInputChannelChoices()
        {
            // Keys are the enum names and values are the boxed enum members, in the order of
            // AvailableInputs.
            AvailableInputChannels = AvailableInputs.Select(availableInput => new KeyValuePair<string, Enum>(availableInput.Input.ToString(), availableInput.Input)).ToList();
        }

        private void PopulateAvailableRangeChoices()
        {
            // Only two range choices are offered; RangeDisplayValue gives empty text for High and
            // throws for any value other than the three it names.
            AvailableRanges = new List<KeyValuePair<string, Enum>>
            {
                new KeyValuePair<string, Enum>("Off", Ls346HeaterRange.Off),
                new KeyValuePair<string, Enum>("On", Ls346HeaterRange.LowOrOn)
            };
        }

        private void PopulateAvailableOutputModeChoices()
        {
            // The mode choices come from the Ls346OutputMode enum, with WarmupSupply, Mirroring
            // and Zone passed to ToKeyValueList.
            AvailableOutputModes = typeof(Ls346OutputMode).ToKeyValueList(Ls346OutputMode.WarmupSupply, Ls346OutputMode.Mirroring, Ls346OutputMode.Zone);
        }

        private void UpdateSelectedChannel()
        {
            // If the current input is no longer among AvailableInputs, it is cleared through the
            // Input setter. That drops the associated input settings and writes None to the model.
            if (AvailableInputs.All(inputSelectionViewModel => inputSelectionViewModel.Input != Input))
            {
                Input = Ls346InputChannel.None;
            }
        }

        private void ShowEditOutputSettingsDialog()
        {
            // The number is captured before any work, so the delayed resume in finally can tell
            // whether another edit has begun since this one.
            var edit = ++editCount;
            try
            {
                // Shows the wait cursor while the copy and dialog are built, and pauses monitoring
                // so the model is not refreshed from the instrument during the edit.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                if (Model.MonitorService != null)
                {
                    Model.MonitorService.MonitorServicePaused = true;
                }

                // The dialog edits a second view model over Model.Copy(), so cancelling leaves the
                // real model untouched. The copy shares settings and AvailableInputs with this
                // instance.
                var copiedModel = new Ls346AnalogOutputViewModel(Model.Copy(), settings, AvailableInputs, dialogService, userPreferences);
                var ls346SettingsControl = new Ls346AnalogOutputEditView() { DataContext = copiedModel };
                var dialog = new Ls346SettingsDialog(new Ls346SettingsDialogViewModel(ls346SettingsControl, "Edit Output " + OutputName + " Settings")) { Owner = Application.Current.MainWindow };
                try
                {
                    // The cursor override is cleared before the modal call, otherwise the wait
                    // cursor would stay over the dialog.
                    Mouse.OverrideCursor = null;
                    var result = dialog.ShowDialog();
                    // Cancel or close (false or null) returns without copying anything. The
                    // finally block still restores the cursor and schedules the resume.
                    if (!result.HasValue || !result.Value) return;
                }
                catch (Exception exception)
                {
                    // Only failures while showing the dialog are reported here. Failures while
                    // building the copy or the dialog propagate to the caller after finally runs.
                    var errorMessage = $"An error occurred while attempting to display the edit dialog: {exception}.";
                    dialogService.ShowMessageBox(Application.Current.MainWindow, errorMessage, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    return;
                }

                // Input is copied before the setpoint. The Input setter may convert the stored
                // setpoint into the new input's units, and the copied setpoint, already in those
                // units, then overwrites it. Assigning the setpoint first would convert it a
                // second time whenever the units differ.
                if (Input != copiedModel.Input)
                {
                    UpdateInputUsage(Input, copiedModel.Input);
                    Input = copiedModel.Input;
                }

                // WarmupSupply and Mirroring chosen in the copy are not written back, so the
                // output keeps its current mode.
                if (copiedModel.OutputMode != Ls346OutputMode.WarmupSupply && copiedModel.OutputMode != Ls346OutputMode.Mirroring)
                {
                    OutputMode = copiedModel.OutputMode;
                }

                // Each assignment goes through a setter with its own equality check, so only
                // values that differ raise notifications.
                Proportional = copiedModel.Proportional;
                Integral = copiedModel.Integral;
                Derivative = copiedModel.Derivative;
                PowerUpEnabled = copiedModel.PowerUpEnabled;
                TemperatureSetpoint = copiedModel.TemperatureSetpoint;
                SetpointRampingEnabled = copiedModel.SetpointRampingEnabled;
                SetpointRampRate = copiedModel.SetpointRampRate;
                Range = copiedModel.Range;
                ManualOutput = copiedModel.ManualOutput;
                MonitorOutHighValue = copiedModel.MonitorOutHighValue;
                MonitorOutLowValue = copiedModel.MonitorOutLowValue;
                StabilityDetectionEnabled = copiedModel.StabilityDetectionEnabled;
                StabilitySetpointError = copiedModel.StabilitySetpointError;
                StabilitySettleTimeInSeconds = copiedModel.StabilitySettleTimeInSeconds;
                StabilityAudible = copiedModel.StabilityAudible;
                StabilityVisible = copiedModel.StabilityVisible;

                // After the bulk copy, every model property is announced so that all bound views
                // refresh.
                Model.RaisePropertyChangedAll();
            }
            finally
            {
                Mouse.OverrideCursor = null;
                // Monitoring resumes 2000 ms after the edit ends, on a continuation. For example,
                // if edit 1 ends and edit 2 starts 1 s later, editCount is 2 when edit 1's delay
                // finishes, so edit 1's continuation does nothing.
                if (Model.MonitorService != null)
                {
                    // a later edit, begun within the delay, resumes monitoring when it ends
                    Task.Delay(2000).ContinueWith(_ => { if (edit == editCount) Model.MonitorService.MonitorServicePaused = false; });
                }
            }

            // Both channels must be present in AvailableInputs, because First throws
            // InvalidOperationException when no entry matches. If another output holds the new
            // channel, it is taken over before the old channel is released and the new one is
            // marked used.
            void UpdateInputUsage(Ls346InputChannel oldInput, Ls346InputChannel newInput)
            {
                var oldSelection = AvailableInputs.First(selection => selection.Input == oldInput);
                var newSelection = AvailableInputs.First(selection => selection.Input == newInput);

                if (newSelection.IsUsed)
                {
                    StealInput(newSelection.Input);
                }

                oldSelection.Release();
                newSelection.Use();
            }

            // Finds the first output in settings.AvailableOutputSettings on this channel, clears
            // its input to None and releases the selection. UpdateInputUsage then marks the
            // channel used again for this output. If no output holds the channel, nothing is
            // released.
            void StealInput(Ls346InputChannel input)
            {
                var inputSelection = AvailableInputs.First(selection => selection.Input == input);
                var victim = settings.AvailableOutputSettings.FirstOrDefault(os => os.Input == input);
                if (victim == null)
                {
                    return;
                }

                victim.Input = Ls346InputChannel.None;
                inputSelection.Release();
            }
        }

        private void StoreAssociatedInputSettings()
        {
            // Looks up the input settings for the current channel. When none match, the handler on
            // the previous entry is removed and the reference cleared, so no stale input's changes
            // are observed.
            var inputSettings = settings.BaseInputSettings.FirstOrDefault(s => s.Input == Input);
            if (inputSettings == null)
            {
                if (associatedInputSettings != null)
                {
                    Utilities.RemoveWeakPropertyChangedHandler(associatedInputSettings, AssociatedInputSettings_PropertyChanged);
                }

                associatedInputSettings = null;
                return;
            }

            // The handler moves from the old entry to the new one, so only one input settings
            // object raises AssociatedInputSettings_PropertyChanged for this view model.
            if (associatedInputSettings != null)
            {
                Utilities.RemoveWeakPropertyChangedHandler(associatedInputSettings, AssociatedInputSettings_PropertyChanged);
            }

            associatedInputSettings = inputSettings;
            Utilities.AddWeakPropertyChangedHandler(associatedInputSettings, AssociatedInputSettings_PropertyChanged);
        }

        /// <summary>
        /// Copies the associated input's units and sensor units, then refreshes the monitor-out
        /// strings. With no associated input nothing changes, and the setpoint keeps its number.
        /// </summary>
        private void UpdateAssociatedInputValues(bool temperatureUnitsChanged)
        {
            if (associatedInputSettings == null)
            {
                return;
            }

            // The previous units are captured before being overwritten, because the conversion
            // below needs both the old and the new units.
            var previousInputTemperatureUnits = InputTemperatureUnits;
            InputTemperatureUnits = associatedInputSettings.Units;
            InputSensorUnits = associatedInputSettings.TemperatureSensorType.GetSensorUnits().GetDescription();

            RaisePropertyChanged(nameof(MonitorOutUnits));
            RaisePropertyChanged(nameof(MonitorOutHighDisplayValue));
            RaisePropertyChanged(nameof(MonitorOutLowDisplayValue));

            // The setpoint is converted only when asked and the units really differ. For example,
            // a setpoint of 300 in kelvin becomes 26.85 when the input switches to Celsius. It is
            // written to Model.Setpoint directly, so no view-model setter check runs.
            if (temperatureUnitsChanged && previousInputTemperatureUnits != InputTemperatureUnits)
            {
                Model.Setpoint =
                    new Temperature(Model.Setpoint, previousInputTemperatureUnits.ToTemperatureUnits()).ConvertTo(InputTemperatureUnits.ToTemperatureUnits()).Value.Value;
            }
        }

        /// <summary>
        /// Any change on the associated input refreshes the units. Only a change of Units, named
        /// "Units" here via nameof, also converts the setpoint.
        /// </summary>
        private void AssociatedInputSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateAssociatedInputValues(e.PropertyName == nameof(associatedInputSettings.Units));
        }

        /// <summary>
        /// When any of option cards E to H changes, the set of inputs on offer may change.
        /// AvailableInputs is re-announced, and the output's input is cleared if its channel is no
        /// longer offered.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Ls346Settings.OptionCardE) || e.PropertyName == nameof(Ls346Settings.OptionCardF) ||
                e.PropertyName == nameof(Ls346Settings.OptionCardG) || e.PropertyName == nameof(Ls346Settings.OptionCardH))
            {
                RaisePropertyChanged(nameof(AvailableInputs));
                UpdateSelectedChannel();
            }
        }
    }
}
