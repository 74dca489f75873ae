/*
 * Wraps one output's settings model for data binding: each property reads and writes the model and
 * raises change notifications, and the DisplayValue properties format those values with units.
 * Where the output channel falls in its enum decides whether it is treated as a heater, analog or
 * virtual output. That in turn picks the range and mode choices offered and the edit view shown.
 * The view model follows its associated input's settings in the shared settings object and takes
 * reading type and units from them, refreshing when they or the option cards change. Editing
 * happens on a copied model inside a modal dialog, with the model's monitor service paused, and
 * results are copied back through the setters only when the dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using FluentValidation.Results;
using PrisaDex.Zenneria.Enums;
using PrisaDex.Zenneria.OptionCards.Settings;
using PrisaDex.Zenneria.Validators;
using PrisaDex.Zenneria.Views;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Exceptions;
using Prism.Commands;

namespace PrisaDex.Zenneria.ViewModels
{
    /// <summary>
    /// The base class supplies Model, SetProperty, RaisePropertyChanged and the overridable
    /// Model_PropertyChanged used throughout; every public property here forwards to Model or to
    /// the shared settings.
    /// </summary>
    public class Ls346HeaterOutputViewModel : LiveSettingsViewModelBase<Ls346OutputSettings>
    {
        /// <summary>
        /// Shared device settings, read for default heater ranges, option card changes and
        /// per-input settings; the edit view model built in ShowEditOutputSettingsDialog receives
        /// this same instance.
        /// </summary>
        private readonly Ls346Settings settings;

        private string inputSensorUnits;
        /// <summary>
        /// The input settings whose weak PropertyChanged handler is currently attached; null when
        /// Input is None or has no matching entry in BaseInputSettings.
        /// </summary>
        private Ls346TemperatureInputSettings associatedInputSettings;
        private Ls346ReadingType inputReadingType;
        private Ls346InputUnits inputTemperatureUnits;

        private bool inputUsesSensorUnits;
        /// <summary>
        /// Created on the first validation request and reused for later ones.
        /// </summary>
        private Ls346HeaterOutputViewModelValidator validator;
        /// <summary>
        /// Counts edit dialogs opened from this instance; each edit keeps its own number so only
        /// the most recent one clears the monitor pause.
        /// </summary>
        private int editCount;

        /// <summary>
        /// The model handler is attached with += while the settings handler is weak. With Input
        /// None the association steps are skipped, leaving reading type and units at their
        /// defaults. The populate calls read Model.Output, so an output the range switch does not
        /// list makes construction throw.
        /// </summary>
        public Ls346HeaterOutputViewModel(Ls346OutputSettings model, Ls346Settings settings, IReadOnlyCollection<Ls346InputSelectionViewModel> availableInputs)
        {
            Model = model;
            Model.PropertyChanged += Model_PropertyChanged;

            this.settings = settings;
            this.settings.AddWeakPropertyChangedHandler(Settings_PropertyChanged);

            AvailableInputs = availableInputs;
            if (model.Input != Ls346InputChannel.None)
            {
                StoreAssociatedInputSettings();
                UpdateAssociatedInputValues();
            }

            // Captured once, after association, so it keeps the input as loaded regardless of
            // later edits.
            OriginalInput = model.Input;

            PopulateAvailableRangeChoices();
            PopulateAvailableOutputModeChoices();
            PopulateAvailableOutputUnitsChoices();

            EditCommand = new DelegateCommand(ShowEditOutputSettingsDialog);
        }

        public DelegateCommand EditCommand { get; }
        public BitmapImage EditImage => ImageResourceLoader.LoadCallingAssemblyBitmap("EditSmall.png");

        public virtual bool SupportedByColdSync => true;

        /// <summary>
        /// These three tests depend on enum order: Heater1 to Heater4 count as heater outputs,
        /// Heater5 to Heater8 as analog, and anything after Heater8 as virtual.
        /// </summary>
        public bool IsVirtualOutput => Model.Output > Ls346OutputChannel.Heater8;
        public bool IsAnalogOutput => Model.Output > Ls346OutputChannel.Heater4 && Model.Output < Ls346OutputChannel.Heater9;
        public bool IsHeaterOutput => Model.Output < Ls346OutputChannel.Heater5;

        /// <summary>
        /// Only Off counts as disabled; LowOrOn and High both enable the output.
        /// </summary>
        public bool IsEnabled => Range != Ls346HeaterRange.Off;

        /// <summary>
        /// The name is the channel's underlying integer, so a channel whose value is 5 shows as
        /// "5".
        /// </summary>
        public string OutputName => ((int)Model.Output).ToString();
        public int OutputChannelNumber => (int)Model.Output;
        /// <summary>
        /// With an input set, the header is the output number, a run of spaces and the bracketed
        /// input; with None it is the number alone.
        /// </summary>
        public string ExpanderHeader => Input != Ls346InputChannel.None ? $"{OutputName}      [Input {Input}]" : OutputName;

        public Ls346OutputMode OutputMode
        {
            get => Model.OutputMode;
            set
            {
                // Same value returns early, so no notifications fire for a no-op write.
                if (Model.OutputMode == value)
                {
                    return;
                }

                Model.OutputMode = value;

                // The visibility flags are raised before OutputMode itself; if the model reports
                // the change, Model_PropertyChanged raises them again with OutputModeDisplayValue.
                RaisePropertyChanged(nameof(ShowPidControls));
                RaisePropertyChanged(nameof(ShowMonitorOutControls));
                RaisePropertyChanged(nameof(ShowInputDisplayControl));

                RaisePropertyChanged(nameof(OutputMode));
            }
        }

        public string OutputModeDisplayValue => OutputMode.GetDescription();

        public bool ShowPidControls => OutputMode == Ls346OutputMode.ClosedLoopPid;
        /// <summary>
        /// Needs both an analog output and MonitorOut mode; heater outputs never have MonitorOut in
        /// their mode list.
        /// </summary>
        public bool ShowMonitorOutControls => IsAnalogOutput && OutputMode == Ls346OutputMode.MonitorOut;

        public Ls346InputChannel OriginalInput { get; }

        public Ls346InputChannel Input
        {
            get => Model.Input;
            set
            {
                if (Model.Input == value)
                {
                    return;
                }

                // The model is updated first because StoreAssociatedInputSettings looks up the
                // input by the new Input value.
                Model.Input = value;

                // Re-pointing the weak handler before refreshing units means later changes to the
                // old input no longer reach this output. Setting None detaches and clears the
                // association but leaves the last reading type and units as they were.
                StoreAssociatedInputSettings();
                UpdateAssociatedInputValues();

                RaisePropertyChanged(nameof(Input));
            }
        }

        public string InputDisplayValue => Input.GetDescription();

        public bool ShowInputDisplayControl => OutputMode == Ls346OutputMode.ClosedLoopPid;

        public bool PowerUpEnabled
        {
            get => Model.PowerUpEnabled;
            set
            {
                if (Model.PowerUpEnabled == value)
                {
                    return;
                }

                Model.PowerUpEnabled = value;

                RaisePropertyChanged(nameof(PowerUpEnabled));
            }
        }

        public Temperature TemperatureSetpoint
        {
            get => Model.TemperatureSetpoint;
            set
            {
                // Uses Equals, so sameness follows Temperature's own comparison rather than
                // reference identity.
                if (Model.TemperatureSetpoint.Equals(value))
                {
                    return;
                }

                Model.TemperatureSetpoint = value;

                RaisePropertyChanged(nameof(TemperatureSetpoint));
            }
        }

        /// <summary>
        /// Appends "/min" to the setpoint units' description, so a setpoint in units described as
        /// "X" gives "X/min".
        /// </summary>
        public string RampRateUnits => TemperatureSetpoint.Units.GetDescription() + "/min";

        public bool SetpointRampingEnabled
        {
            get => Model.SetpointRampingEnabled;
            set
            {
                if (Model.SetpointRampingEnabled == value)
                {
                    return;
                }

                Model.SetpointRampingEnabled = value;

                RaisePropertyChanged(nameof(SetpointRampingEnabled));
            }
        }

        public double SetpointRampRate
        {
            get => Model.SetpointRampRate;
            set
            {
                // MathHelper.AreEqual decides sameness for the double, and a write it deems equal
                // is dropped without notification.
                if (MathHelper.AreEqual(Model.SetpointRampRate, value))
                {
                    return;
                }

                Model.SetpointRampRate = value;

                RaisePropertyChanged(nameof(SetpointRampRate));
            }
        }

        /// <summary>
        /// A rate of 2.5 with ramp units "X/min" renders as "2.5 X/min".
        /// </summary>
        public string SetpointRampRateDisplayValue => $"{SetpointRampRate} {RampRateUnits}";

        public Ls346HeaterRange Range
        {
            get => Model.Range;
            set
            {
                if (Model.Range == value)
                {
                    return;
                }

                Model.Range = value;

                RaisePropertyChanged(nameof(Range));
            }
        }

        public Ls346HeaterRange DefaultRange
        {
            // Reads the per-output default from the shared settings array, indexed by the channel
            // value minus one, so a channel whose value is 3 uses index 2.
            get => settings.DefaultOutputHeaterRanges[(int)Model.Output - 1];
            set
            {
                // Writes straight into the shared array with no equality check, so every set
                // raises both notifications.
                settings.DefaultOutputHeaterRanges[(int)Model.Output - 1] = value;

                RaisePropertyChanged(nameof(DefaultRange));
                RaisePropertyChanged(nameof(DefaultRangeDisplayValue));
            }
        }

        public string RangeDisplayValue
        {
            get
            {
                // Analog outputs label LowOrOn as On and show High as empty text, matching the
                // two-entry list they are offered. Other outputs use Off, Low and High. A Range
                // outside these three throws.
                if (IsAnalogOutput)
                {
                    switch (Range)
                    {
                        case Ls346HeaterRange.Off:
                            return "Off";
                        case Ls346HeaterRange.LowOrOn:
                            return "On";
                        case Ls346HeaterRange.High:
                            return string.Empty;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                switch (Range)
                {
                    case Ls346HeaterRange.Off:
                        return "Off";
                    case Ls346HeaterRange.LowOrOn:
                        return "Low";
                    case Ls346HeaterRange.High:
                        return "High";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public string DefaultRangeDisplayValue
        {
            get
            {
                // Same mapping as RangeDisplayValue, applied to the default range held in the
                // shared settings.
                if (IsAnalogOutput)
                {
                    switch (DefaultRange)
                    {
                        case Ls346HeaterRange.Off:
                            return "Off";
                        case Ls346HeaterRange.LowOrOn:
                            return "On";
                        case Ls346HeaterRange.High:
                            return string.Empty;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                switch (DefaultRange)
                {
                    case Ls346HeaterRange.Off:
                        return "Off";
                    case Ls346HeaterRange.LowOrOn:
                        return "Low";
                    case Ls346HeaterRange.High:
                        return "High";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public double HeaterResistance
        {
            get => Model.HeaterResistance;
            set
            {
                if (MathHelper.AreEqual(Model.HeaterResistance, value))
                {
                    return;
                }

                Model.HeaterResistance = value;

                RaisePropertyChanged(nameof(HeaterResistance));
            }
        }

        public string HeaterResistanceDisplayValue => $"{HeaterResistance} Ω";

        public double MaxOutput
        {
            get => Model.MaxOutput;
            set
            {
                if (MathHelper.AreEqual(Model.MaxOutput, value))
                {
                    return;
                }

                Model.MaxOutput = value;

                RaisePropertyChanged(nameof(MaxOutput));
            }
        }

        /// <summary>
        /// A MaxOutput of 1.5 with Current units renders as "1.5 A".
        /// </summary>
        public string MaxOutputDisplayValue => $"{MaxOutput} {DisplayUnits}";

        public Ls346OutputUnits OutputUnits
        {
            get => Model.OutputUnits;
            set
            {
                if (Model.OutputUnits == value)
                {
                    return;
                }

                Model.OutputUnits = value;

                RaisePropertyChanged(nameof(OutputUnits));
                RaisePropertyChanged(nameof(DisplayUnits));
                RaisePropertyChanged(nameof(MaxOutputDisplayValue));
            }
        }

        public string OutputUnitsDisplayValue => OutputUnits.GetDescription();

        /// <summary>
        /// Current maps to amps; every other OutputUnits value maps to watts.
        /// </summary>
        public string DisplayUnits => OutputUnits == Ls346OutputUnits.Current ? "A" : "W";

        public double ManualOutput
        {
            get => Model.ManualOutput;
            set
            {
                if (MathHelper.AreEqual(Model.ManualOutput, value))
                {
                    return;
                }

                Model.ManualOutput = value;

                RaisePropertyChanged(nameof(ManualOutput));
            }
        }

        /// <summary>
        /// ManualOutput is shown with a percent sign, e.g. 40 becomes "40 %".
        /// </summary>
        public string ManualOutputDisplayValue => $"{ManualOutput} %";

        public double Proportional
        {
            get => Model.Proportional;
            set
            {
                if (MathHelper.AreEqual(Model.Proportional, value))
                {
                    return;
                }

                Model.Proportional = value;

                RaisePropertyChanged(nameof(Proportional));
            }
        }

        public double Integral
        {
            get => Model.Integral;
            set
            {
                if (MathHelper.AreEqual(Model.Integral, value))
                {
                    return;
                }

                Model.Integral = value;

                RaisePropertyChanged(nameof(Integral));
            }
        }

        public double Derivative
        {
            get => Model.Derivative;
            set
            {
                if (MathHelper.AreEqual(Model.Derivative, value))
                {
                    return;
                }

                Model.Derivative = value;

                RaisePropertyChanged(nameof(Derivative));
            }
        }

        public bool ShortOpenProtectionEnabled
        {
            get => Model.ShortOpenProtectionEnabled;
            set
            {
                if (Model.ShortOpenProtectionEnabled == value)
                {
                    return;
                }

                Model.ShortOpenProtectionEnabled = value;

                RaisePropertyChanged(nameof(ShortOpenProtectionEnabled));
            }
        }

        public double ShortResistanceLimit
        {
            get => Model.ShortResistanceLimit;
            set
            {
                if (MathHelper.AreEqual(Model.ShortResistanceLimit, value))
                {
                    return;
                }

                Model.ShortResistanceLimit = value;

                RaisePropertyChanged(nameof(ShortResistanceLimit));
            }
        }

        public string ShortResistanceLimitDisplayValue => $"{ShortResistanceLimit} Ω";

        public double OpenResistanceLimit
        {
            get => Model.OpenResistanceLimit;
            set
            {
                if (MathHelper.AreEqual(Model.OpenResistanceLimit, value))
                {
                    return;
                }

                Model.OpenResistanceLimit = value;

                RaisePropertyChanged(nameof(OpenResistanceLimit));
            }
        }

        public string OpenResistanceLimitDisplayValue => $"{OpenResistanceLimit} Ω";

        public double MonitorOutHighValue
        {
            get => Model.MonitorOutHighValue;
            set
            {
                // Unlike the other setters this writes and notifies on every set, and it refreshes
                // both sensor and temperature strings for high and low together.
                Model.MonitorOutHighValue = value;

                RaisePropertyChanged(nameof(MonitorOutHighValue));
                RaisePropertyChanged(nameof(MonitorOutHighSensor));
                RaisePropertyChanged(nameof(MonitorOutLowSensor));
                RaisePropertyChanged(nameof(MonitorOutHighTemperature));
                RaisePropertyChanged(nameof(MonitorOutLowTemperature));
            }
        }

        public double MonitorOutLowValue
        {
            get => Model.MonitorOutLowValue;
            set
            {
                Model.MonitorOutLowValue = value;

                RaisePropertyChanged(nameof(MonitorOutLowValue));
                RaisePropertyChanged(nameof(MonitorOutHighSensor));
                RaisePropertyChanged(nameof(MonitorOutLowSensor));
                RaisePropertyChanged(nameof(MonitorOutHighTemperature));
                RaisePropertyChanged(nameof(MonitorOutLowTemperature));
            }
        }

        /// <summary>
        /// The sensor strings pair the raw value with InputSensorUnits, so 1.2 with a SensorVoltage
        /// input gives "1.2 V".
        /// </summary>
        public string MonitorOutHighSensor => $"{MonitorOutHighValue} {InputSensorUnits}";
        public string MonitorOutLowSensor => $"{MonitorOutLowValue} {InputSensorUnits}";

        /// <summary>
        /// The temperature forms read the same raw values and attach the input's temperature units.
        /// Both forms are always computed; InputUsesSensorUnits records which one matches the
        /// input's reading type.
        /// </summary>
        public Temperature MonitorOutHighTemperature => new Temperature(Model.MonitorOutHighValue, InputTemperatureUnits.ToTemperatureUnits());
        public Temperature MonitorOutLowTemperature => new Temperature(Model.MonitorOutLowValue, InputTemperatureUnits.ToTemperatureUnits());

        public Ls346ReadingType InputReadingType
        {
            get => inputReadingType;
            private set => SetProperty(ref inputReadingType, value);
        }

        public bool InputUsesSensorUnits
        {
            get => inputUsesSensorUnits;
            private set => SetProperty(ref inputUsesSensorUnits, value);
        }

        public string InputSensorUnits
        {
            get => inputSensorUnits;
            private set
            {
                // SetProperty reports whether the field changed, and the sensor strings are
                // refreshed only in that case.
                if (!SetProperty(ref inputSensorUnits, value))
                {
                    return;
                }

                RaisePropertyChanged(nameof(MonitorOutHighSensor));
                RaisePropertyChanged(nameof(MonitorOutLowSensor));
            }
        }

        public Ls346InputUnits InputTemperatureUnits
        {
            get => inputTemperatureUnits;
            private set => SetProperty(ref inputTemperatureUnits, value);
        }

        /// <summary>
        /// Set only by the populate methods called from the constructor, so the lists are fixed for
        /// the life of the view model.
        /// </summary>
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableOutputModes { get; private set; }
        /// <summary>
        /// Passed unchanged to the edit view model, so both see the same input entries and their
        /// Use/Release state.
        /// </summary>
        public IReadOnlyCollection<Ls346InputSelectionViewModel> AvailableInputs { get; }
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableRanges { get; private set; }
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableOutputUnits { get; private set; }

        /// <summary>
        /// Maps model property names to this view model's names plus their dependent display
        /// strings, so changes made on the model by anything, including the setters above, reach
        /// bindings.
        /// </summary>
        protected override void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Model_PropertyChanged(sender, e);

            if (e.PropertyName == nameof(Ls346OutputSettings.OutputMode))
            {
                RaisePropertyChanged(nameof(OutputMode));
                RaisePropertyChanged(nameof(OutputModeDisplayValue));

                RaisePropertyChanged(nameof(ShowPidControls));
                RaisePropertyChanged(nameof(ShowMonitorOutControls));
                RaisePropertyChanged(nameof(ShowInputDisplayControl));
            }
            if (e.PropertyName == nameof(Ls346OutputSettings.TemperatureSetpoint))
            {
                RaisePropertyChanged(nameof(TemperatureSetpoint));
            }
            if (e.PropertyName == nameof(Ls346OutputSettings.SetpointRampRate))
            {
                RaisePropertyChanged(nameof(SetpointRampRate));
                RaisePropertyChanged(nameof(SetpointRampRateDisplayValue));
            }
            if (e.PropertyName == nameof(RampRateUnits))
            {
                RaisePropertyChanged(nameof(SetpointRampRateDisplayValue));
            }
            if (e.PropertyName == nameof(Ls346OutputSettings.Range))
            {
                RaisePropertyChanged(nameof(Range));
                RaisePropertyChanged(nameof(RangeDisplayValue));
            }
            if (e.PropertyName == nameof(Ls346OutputSettings.HeaterResistance))
            {
                RaisePropertyChanged(nameof(HeaterResistance));
                RaisePropertyChanged(nameof(HeaterResistanceDisplayValue));
            }
            if (e.PropertyName == nameof(Ls346OutputSettings.MaxOutput))
            {
                RaisePropertyChanged(nameof(MaxOutput));
                RaisePropertyChanged(nameof(MaxOutputDisplayValue));
            }
            if (e.PropertyName == nameof(Ls346OutputSettings.OutputUnits))
            {
                RaisePropertyChanged(nameof(OutputUnits));
                RaisePropertyChanged(nameof(OutputUnitsDisplayValue));
            }
            if (e.PropertyName == nameof(Ls346OutputSettings.ManualOutput))
            {
                RaisePropertyChanged(nameof(ManualOutput));
                RaisePropertyChanged(nameof(ManualOutputDisplayValue));
            }
            // An input change also alters the expander header text.
            if (e.PropertyName == nameof(Ls346OutputSettings.Input))
            {
                RaisePropertyChanged(nameof(Input));
                RaisePropertyChanged(nameof(InputDisplayValue));
                RaisePropertyChanged(nameof(ExpanderHeader));
            }
            if (e.PropertyName == nameof(Ls346OutputSettings.OpenResistanceLimit))
            {
                RaisePropertyChanged(nameof(OpenResistanceLimit));
                RaisePropertyChanged(nameof(OpenResistanceLimitDisplayValue));
            }
            if (e.PropertyName == nameof(Ls346OutputSettings.ShortResistanceLimit))
            {
                RaisePropertyChanged(nameof(ShortResistanceLimit));
                RaisePropertyChanged(nameof(ShortResistanceLimitDisplayValue));
            }
        }

        /// <summary>
        /// Heater outputs and Heater9/Heater10 offer Off, Low and High; Heater5 to Heater8 offer
        /// only Off and On, both lists mapping to the same Ls346HeaterRange values.
        /// </summary>
        private void PopulateAvailableRangeChoices()
        {
            switch (Model.Output)
            {
                case Ls346OutputChannel.Heater1:
                case Ls346OutputChannel.Heater2:
                case Ls346OutputChannel.Heater3:
                case Ls346OutputChannel.Heater4:
                case Ls346OutputChannel.Heater9:
                case Ls346OutputChannel.Heater10:
                    AvailableRanges = new List<KeyValuePair<string, Enum>>
                    {
                        new KeyValuePair<string, Enum>("Off", Ls346HeaterRange.Off),
                        new KeyValuePair<string, Enum>("Low", Ls346HeaterRange.LowOrOn),
                        new KeyValuePair<string, Enum>("High", Ls346HeaterRange.High),
                    };
                    break;
                case Ls346OutputChannel.Heater5:
                case Ls346OutputChannel.Heater6:
                case Ls346OutputChannel.Heater7:
                case Ls346OutputChannel.Heater8:
                    AvailableRanges = new List<KeyValuePair<string, Enum>>
                    {
                        new KeyValuePair<string, Enum>("Off", Ls346HeaterRange.Off),
                        new KeyValuePair<string, Enum>("On", Ls346HeaterRange.LowOrOn),
                    };
                    break;
                default:
                    // Any other channel value aborts with an exception, which surfaces from the
                    // constructor.
                    throw new OperationFailedException("Unrecognized heater output value");
            }
        }

        private void PopulateAvailableOutputModeChoices()
        {
            // Builds the list from every Ls346OutputMode value; only heater outputs are then
            // trimmed.
            var outputModes = typeof(Ls346OutputMode).ToKeyValueList();

            if (Model.Output < Ls346OutputChannel.Heater5) //heaters
            {
                // MonitorOut is removed only when present, so a list without it passes through
                // unchanged.
                if (outputModes.Any(m => (Ls346OutputMode)m.Value == Ls346OutputMode.MonitorOut))
                {
                    var monitorOutMode = outputModes.FirstOrDefault(m => (Ls346OutputMode)m.Value == Ls346OutputMode.MonitorOut);
                    outputModes.Remove(monitorOutMode);
                }
            }

            AvailableOutputModes = outputModes;
        }

        private void PopulateAvailableOutputUnitsChoices()
        {
            AvailableOutputUnits = typeof(Ls346OutputUnits).ToKeyValueList();
        }

        private void UpdateSelectedChannel()
        {
            // If no available input matches the current one, which includes an empty
            // AvailableInputs, the input falls back to None through the setter, which also
            // detaches the input settings handler.
            if (AvailableInputs.All(inputSelectionViewModel => inputSelectionViewModel.Input != Input))
            {
                Input = Ls346InputChannel.None;
            }
        }

        /// <summary>
        /// Opens a modal editor on a copy of the model and, only on a true result, copies every
        /// edited value back through this instance's setters so Model changes and notifications
        /// fire here.
        /// </summary>
        private void ShowEditOutputSettingsDialog()
        {
            // Pre-increment gives this edit its number before anything in the try can throw, so
            // the finally check always has a value to compare.
            var edit = ++editCount;
            try
            {
                //pause monitor service while in edit mode
                if (Model.MonitorService != null)
                {
                    // Paused before the copy is taken, so the monitor service stays held for the
                    // whole edit.
                    Model.MonitorService.MonitorServicePaused = true;
                }

                // Editing a copy means Cancel leaves Model untouched; the new view model over the
                // copy runs the same constructor logic, including input association.
                var outputSettingsCopy = Model.Copy() as Ls346OutputSettings;

                var viewModel = new Ls346HeaterOutputViewModel(outputSettingsCopy, settings, AvailableInputs);
                // While the dialog is open, the copy's validation runs the validator against the
                // edit view model; the delegate is cleared once ShowDialog returns.
                outputSettingsCopy.ValidateModelDelegate = viewModel.ValidationCallback;

                System.Windows.Controls.UserControl dialogContentUserControl;
                // Heater outputs use the default 445 by 375 size; analog and virtual outputs
                // override it below.
                var dialogHeight = 445;
                var dialogWidth = 375;

                if (IsHeaterOutput)
                {
                    dialogContentUserControl = new Ls346HeaterOutputEditView
                    {
                        DataContext = viewModel,
                    };
                }
                else if (IsAnalogOutput)
                {
                    dialogContentUserControl = new Ls346AnalogOutputEditView
                    {
                        DataContext = viewModel,
                    };

                    dialogHeight = 175;
                    dialogWidth = 285;
                }
                else if (IsVirtualOutput)
                {
                    dialogContentUserControl = new Ls346VirtualOutputEditView
                    {
                        DataContext = viewModel,
                    };

                    dialogHeight = 335;
                    dialogWidth = 350;
                }
                else
                {
                    // Returning here still runs the finally block, which schedules the resume of
                    // the monitor service.
                    return;
                }

                // Height is passed before width.
                var dialogViewModel = new Ls346SettingsDialogViewModel(dialogContentUserControl, $"Edit Output {OutputName} Settings", dialogHeight, dialogWidth);

                var dialog = new Ls346SettingsDialog(dialogViewModel)
                {
                    Owner = Application.Current.MainWindow
                };

                // The edit view model shares the settings object, so DefaultRange changes made in
                // the dialog land in the shared array before OK or Cancel; oldRange is kept to
                // undo them on cancel.
                var oldRange = DefaultRange;
                var result = dialog.ShowDialog();
                outputSettingsCopy.ValidateModelDelegate = null;

                // ShowDialog returns bool?, and both null and false are treated as cancel.
                if (!result.HasValue || !result.Value)
                {
                    DefaultRange = oldRange;
                    return;
                }

                // Input usage is swapped while Input still holds the old channel; after the
                // assignment the old value would be gone.
                if (Input != viewModel.Input)
                {
                    UpdateInputUsage(Input, viewModel.Input);
                    Input = viewModel.Input;
                }

                // Each assignment goes through the property setter, so unchanged values are
                // skipped and changed ones raise notifications on this instance.
                OutputMode = viewModel.OutputMode;
                Proportional = viewModel.Proportional;
                Integral = viewModel.Integral;
                Derivative = viewModel.Derivative;
                PowerUpEnabled = viewModel.PowerUpEnabled;
                TemperatureSetpoint = viewModel.TemperatureSetpoint;
                SetpointRampingEnabled = viewModel.SetpointRampingEnabled;
                SetpointRampRate = viewModel.SetpointRampRate;
                Range = viewModel.Range;
                // Assigned through the setter so this instance raises DefaultRange notifications,
                // since DefaultRange lives in the shared settings rather than the model.
                DefaultRange = viewModel.DefaultRange;
                HeaterResistance = viewModel.HeaterResistance;
                MaxOutput = viewModel.MaxOutput;
                OutputUnits = viewModel.OutputUnits;
                ManualOutput = viewModel.ManualOutput;
                ShortOpenProtectionEnabled = viewModel.ShortOpenProtectionEnabled;
                ShortResistanceLimit = viewModel.ShortResistanceLimit;
                OpenResistanceLimit = viewModel.OpenResistanceLimit;
                MonitorOutHighValue = viewModel.MonitorOutHighValue;
                MonitorOutLowValue = viewModel.MonitorOutLowValue;
            }
            finally
            {
                // Runs on every exit path, including the early return and a thrown exception.
                if (Model.MonitorService != null)
                {
                    // a later edit, begun within the delay, resumes monitoring when it ends
                    _ = System.Threading.Tasks.Task.Delay(2000).ContinueWith(_ => { if (edit == editCount) Model.MonitorService.MonitorServicePaused = false; });
                }
            }

            // Releases the old input's entry and marks the new one used; First throws
            // InvalidOperationException if either channel has no entry in AvailableInputs.
            void UpdateInputUsage(Ls346InputChannel oldInput, Ls346InputChannel newInput)
            {
                var oldInputViewModel = AvailableInputs.First(inputViewModel => inputViewModel.Input == oldInput);
                var newInputViewModel = AvailableInputs.First(inputViewModel => inputViewModel.Input == newInput);

                oldInputViewModel.Release();
                newInputViewModel.Use();
            }
        }

        /// <summary>
        /// Validates this instance, which is the edit view model when called from the copied model
        /// during a dialog.
        /// </summary>
        private ValidationResult ValidationCallback()
        {
            validator ??= new Ls346HeaterOutputViewModelValidator();
            return validator.Validate(this);
        }

        private void StoreAssociatedInputSettings()
        {
            // Looks up the input settings by the current Input; None or an unlisted input finds
            // nothing.
            var inputSettings = settings.BaseInputSettings.FirstOrDefault(s => s.Input == Input);

            if (inputSettings == null)
            {
                // No match detaches any previous handler and clears the field, so
                // UpdateAssociatedInputValues then does nothing.
                associatedInputSettings?.RemoveWeakPropertyChangedHandler(AssociatedInputSettings_PropertyChanged);
                associatedInputSettings = null;
                return;
            }

            // Detaching before attaching keeps at most one input's changes driving this output.
            if (associatedInputSettings != null)
            {
                associatedInputSettings.RemoveWeakPropertyChangedHandler(AssociatedInputSettings_PropertyChanged);
            }

            associatedInputSettings = inputSettings;
            associatedInputSettings.AddWeakPropertyChangedHandler(AssociatedInputSettings_PropertyChanged);
        }

        private void UpdateAssociatedInputValues()
        {
            // Without associated settings the earlier reading type and units are kept unchanged.
            if (associatedInputSettings == null)
            {
                return;
            }

            InputReadingType = associatedInputSettings.ReadingType;

            switch (InputReadingType)
            {
                case Ls346ReadingType.Temperature:
                    // Temperature readings set the temperature units and leave InputSensorUnits at
                    // its previous value.
                    InputTemperatureUnits = associatedInputSettings.Units;
                    InputUsesSensorUnits = false;
                    break;
                case Ls346ReadingType.SensorVoltage:
                    // Voltage and resistance readings use fixed sensor unit strings and flag that
                    // the sensor form applies.
                    InputSensorUnits = "V";
                    InputUsesSensorUnits = true;
                    break;
                case Ls346ReadingType.SensorResistance:
                    InputSensorUnits = "Ω";
                    InputUsesSensorUnits = true;
                    break;
                default:
                    // A reading type outside these three throws, which also propagates out of the
                    // Input setter and the constructor.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void AssociatedInputSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the input settings re-reads all values, since the property
            // name is not checked.
            UpdateAssociatedInputValues();
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the option card properties trigger a refresh; other settings changes are
            // ignored here.
            if (e.PropertyName == nameof(Ls346Settings.OptionCardE) ||
                e.PropertyName == nameof(Ls346Settings.OptionCardF) ||
                e.PropertyName == nameof(Ls346Settings.OptionCardG) ||
                e.PropertyName == nameof(Ls346Settings.OptionCardH))
            {
                // AvailableInputs is re-announced although the reference is unchanged, so bindings
                // re-read the collection.
                RaisePropertyChanged(nameof(AvailableInputs));

                // Runs after the notification so an input that is no longer available drops to
                // None.
                UpdateSelectedChannel();
            }
        }
    }
}
