/*
 * Presents one input channel of an Ls346 driver on a monitor pane. Each getter reads the driver
 * state and data channels at the moment it is called and formats text. When the driver is
 * disconnected, the input is disabled, or a channel is inactive, the getters fall back to "--",
 * "DISABLED" or an empty string. Any exception is reported to the pane template. Only the sensor
 * units are cached: SensorReading computes them and SensorReadingUnits returns them, so the
 * reading must be evaluated first. The control-parameters command opens a modal dialog seeded with
 * the driver's current values, writes back what changed, and pauses the monitor service until 2
 * seconds after the exchange.
 */
namespace PrisaDex.Zenneria.ViewModels
{
    using System;
    using System.Threading.Tasks;

    using Enums;

    using Views;

    using MCSPlatformCommon.DataFeed;
    using MCSPlatformCommon.Drivers;
    using MCSPlatformCommon.Interfaces;

    using MLInfrastructure;
    using MLInfrastructure.Enums;

    using Prism.Commands;
    using Prism.Mvvm;

    public class Ls346InputMonitorViewModel : BindableBase
    {
        /// <summary>
        /// The pane's owner object, cast to a Window when the dialog is shown, so it must be a
        /// Window at that point.
        /// </summary>
        private readonly object owner;
        private readonly ILs346Driver model;
        private readonly IMonitorPaneTemplate monitorPaneTemplate;
        private readonly IUserPreferences userPreferences;
        private readonly ILs346Input input;
        /// <summary>
        /// Written as a side effect of the SensorReading getter and read back by
        /// SensorReadingUnits.
        /// </summary>
        private string sensorReadingUnits;

        public Ls346InputMonitorViewModel(
            IMonitorPaneTemplate monitorPaneTemplate,
            IUserPreferences userPreferences,
            ILs346Driver model,
            ILs346Input input)
        {
            owner = monitorPaneTemplate.Owner;
            this.monitorPaneTemplate = monitorPaneTemplate;
            this.userPreferences = userPreferences;
            this.model = model;
            this.input = input;
            ChangeControlParametersCommand = new DelegateCommand(ShowChangeControlParametersDialog, CanShowChangeControlParametersDialog);
        }

        public DelegateCommand ChangeControlParametersCommand { get; }

        public string InputHeader
        {
            get
            {
                if (!model.Connected)
                {
                    return string.Empty;
                }

                // The friendly name is looked up by the channel's string form.
                var friendlyName = model.GetTemperatureSensorFriendlyName(input.Channel.ToString());
                
                // A name consisting of just two double-quote characters counts as no name, so the
                // header falls back to the bare channel text.
                if (!string.IsNullOrEmpty(friendlyName) && friendlyName != "\"\"")
                {
                    return $"{input.Channel}: {friendlyName}";
                }

                return input.Channel.ToString();
            }
        }

        public bool InputEnabled => input.TemperatureSensorType != Ls346TemperatureSensorType.Disabled;

        public Ls346UnitlessReadingType UnitlessReadingType
        {
            get
            {
                // Voltage and resistance readings collapse into a single Sensor category; any
                // other reading type throws.
                switch (input.ReadingType)
                {
                    case Ls346ReadingType.Temperature:
                        return Ls346UnitlessReadingType.Temperature;
                    case Ls346ReadingType.SensorVoltage:
                    case Ls346ReadingType.SensorResistance:
                        return Ls346UnitlessReadingType.Sensor;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// True only when the driver is connected and the input status is OK.
        /// </summary>
        public bool HasValidTemperatureReading => model.Connected && model.GetInputStatus(input.Channel.ToString()) == Ls346InputStatus.OK;

        public string TemperatureValue
        {
            get
            {
                try
                {
                    // The channel is fetched inside the try block, so a failure while reading it
                    // is reported as well.
                    var dataChannel = input.TemperatureDataChannel;

                    if (!model.Connected)
                    {
                        return "--";
                    }

                    if (!InputEnabled)
                    {
                        return "DISABLED";
                    }

                    if (!dataChannel.IsActive)
                    {
                        return "--";
                    }

                    // The channel value is cast to Temperature; a failed cast is caught below and
                    // shows "--". Formatting, including how the input status is shown, is left to
                    // the helper together with the preferred digit count.
                    var temperature = (Temperature) dataChannel.Value;
                    var status = model.GetInputStatus(input.Channel.ToString());
                    var digits = userPreferences.PreferredTemperatureDigits;
                    return TemperatureReadingHelper.GenerateTemperatureValueText(temperature, status, digits);
                }
                catch (Exception ex)
                {
                    monitorPaneTemplate.ReportMonitorPaneOperationException(ex, "Ls346 monitor pane error updating temperature value");
                    return "--";
                }
            }
        }

        public string TemperatureUnits
        {
            get
            {
                try
                {
                    // An inactive channel or a disabled input gives an empty string; a null
                    // temperature also gives an empty string.
                    if (!input.TemperatureDataChannel.IsActive || !InputEnabled)
                    {
                        return string.Empty;
                    }

                    var temperature = (Temperature) input.TemperatureDataChannel.Value;
                    return temperature == null
                        ? string.Empty
                        : temperature.Units.GetDescription();
                }
                catch (Exception ex)
                {
                    monitorPaneTemplate.ReportMonitorPaneOperationException(ex, "Ls346 monitor pane error updating temperature units");
                    return "--";
                }
            }
        }

        public string SensorReading
        {
            get
            {
                try
                {
                    var dataChannel = input.SensorDataChannel;

                    if (!model.Connected)
                    {
                        // Each early exit clears the cached units so that SensorReadingUnits does
                        // not show units left over from an earlier reading.
                        sensorReadingUnits = string.Empty;
                        return "--";
                    }

                    if (!InputEnabled)
                    {
                        sensorReadingUnits = string.Empty;
                        return "DISABLED";
                    }

                    if (!dataChannel.IsActive)
                    {
                        sensorReadingUnits = string.Empty;
                        return "--";
                    }

                    var sensor = (double?) dataChannel.Value;
                    var status = model.GetInputStatus(input.Channel.ToString());
                    // The number of digits depends on the reading type, through
                    // GetSensorReadingDigits.
                    var digits = GetSensorReadingDigits();
                    string units;
                    var sensorReading = TemperatureReadingHelper.GenerateTemperatureSensorReadingText(sensor, status, digits, out units);
                    // The units text returned by the helper is followed by V or Ω for sensor
                    // readings, or by nothing for temperature readings.
                    sensorReadingUnits = units + GetSensorUnits();
                    return sensorReading;
                }
                catch (Exception ex)
                {
                    // The cached units are not touched on this path, so SensorReadingUnits keeps
                    // whatever the last successful or early-exit call left there.
                    monitorPaneTemplate.ReportMonitorPaneOperationException(ex, "Ls346 monitor pane error updating sensor reading");
                    return "--";
                }
            }
        }

        /// <summary>
        /// Returns what the last SensorReading call cached, but always an empty string while
        /// disconnected.
        /// </summary>
        public string SensorReadingUnits
        {
            get
            {
                if (!model.Connected)
                {
                    return string.Empty;
                }

                return sensorReadingUnits;
            }
        }

        /// <summary>
        /// The output channel's integer value gives the label; for example, a channel whose value
        /// is 2 yields "SP2:". Without an associated output the label is empty.
        /// </summary>
        public string SetPointLabel => input.AssociatedOutput == null ? string.Empty : $"SP{(int) input.AssociatedOutput.Channel}:";

        /// <summary>
        /// True only when an output is associated, that output is not Off, and the output's own
        /// input is this channel. If the output has no input, the null-conditional comparison sees
        /// null and this channel as different and returns false.
        /// </summary>
        public bool HasAssociatedOutput
        {
            get
            {
                var associatedOutput = input.AssociatedOutput;
                if (associatedOutput == null || associatedOutput.OutputMode == Ls346OutputMode.Off)
                {
                    return false;
                }

                var associatedOutputInputChannel = associatedOutput.Input?.Channel;
                var inputChannel = input?.Channel;

                if (associatedOutputInputChannel != inputChannel)
                {
                    return false;
                }

                return true;
            }
        }

        public string SetPointTemperature
        {
            get
            {
                try
                {
                    var dataChannel = input.SetpointDataChannel;

                    // Without an associated output, or with an inactive channel, the result is
                    // "--"; a null temperature or one without a value also gives "--".
                    if (input.AssociatedOutput == null || !dataChannel.IsActive)
                    {
                        return "--";
                    }

                    var temperature = (Temperature) dataChannel.Value;
                    return temperature == null || !temperature.Value.HasValue
                        ? "--"
                        : temperature.ToString();
                }
                catch (Exception ex)
                {
                    monitorPaneTemplate.ReportMonitorPaneOperationException(ex, "Ls346 monitor pane error updating setpoint temperature");
                    return "--";
                }
            }
        }

        public string HeaterOutput
        {
            get
            {
                try
                {
                    var dataChannel = input.HeaterPowerDataChannel;

                    if (input.AssociatedOutput == null || !dataChannel.IsActive)
                    {
                        return "--";
                    }

                    // F3 turns 42.5 into "42.500%"; a null value interpolates as empty, which
                    // leaves just "%".
                    return $"{(double?) dataChannel.Value:F3}%";
                }
                catch (Exception ex)
                {
                    monitorPaneTemplate.ReportMonitorPaneOperationException(ex, "Ls346 monitor pane error updating heater output");
                    return "--";
                }
            }
        }

        public string HeaterRange
        {
            get
            {
                try
                {
                    var dataChannel = input.HeaterRangeDataChannel;

                    if (input.AssociatedOutput == null || !dataChannel.IsActive)
                    {
                        return "--";
                    }

                    // This call is reached only with a non-null AssociatedOutput, which
                    // GetRangeText dereferences.
                    return GetRangeText(dataChannel);
                }
                catch (Exception ex)
                {
                    monitorPaneTemplate.ReportMonitorPaneOperationException(ex, "Ls346 monitor pane error updating heater range");
                    return "--";
                }
            }
        }

        /// <summary>
        /// Picks the user's digit preference that matches the reading type; an unknown type throws,
        /// and SensorReading's catch reports it.
        /// </summary>
        private int GetSensorReadingDigits()
        {
            switch (input.ReadingType)
            {
                case Ls346ReadingType.Temperature:
                    return userPreferences.PreferredTemperatureDigits;
                case Ls346ReadingType.SensorVoltage:
                    return userPreferences.PreferredVoltageDigits;
                case Ls346ReadingType.SensorResistance:
                    return userPreferences.PreferredResistanceDigits;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The base unit symbol appended to the helper's units text in SensorReading.
        /// </summary>
        private string GetSensorUnits()
        {
            switch (input.ReadingType)
            {
                case Ls346ReadingType.Temperature:
                    return string.Empty;
                case Ls346ReadingType.SensorVoltage:
                    return "V";
                case Ls346ReadingType.SensorResistance:
                    return "Ω";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Raises notifications for every displayed property. SensorReading is raised before
        /// SensorReadingUnits, so a binding that re-reads on notification refreshes the cached
        /// units before they are read. The command's availability is re-evaluated after the
        /// properties it depends on.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged(nameof(InputHeader));
            RaisePropertyChanged(nameof(UnitlessReadingType));
            RaisePropertyChanged(nameof(HasValidTemperatureReading));
            RaisePropertyChanged(nameof(HasAssociatedOutput));
            RaisePropertyChanged(nameof(SetPointLabel));
            RaisePropertyChanged(nameof(InputEnabled));
            ChangeControlParametersCommand.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(TemperatureValue));
            RaisePropertyChanged(nameof(TemperatureUnits));
            RaisePropertyChanged(nameof(SensorReading));
            RaisePropertyChanged(nameof(SensorReadingUnits));
            RaisePropertyChanged(nameof(SetPointTemperature));
            RaisePropertyChanged(nameof(HeaterOutput));
            RaisePropertyChanged(nameof(HeaterRange));
        }

        private void ShowChangeControlParametersDialog()
        {
            try
            {
                // Returning here still runs the finally block, which schedules an unpause even
                // though nothing was paused.
                if (!HasAssociatedOutput)
                {
                    return;
                }

                if (model.MonitorService != null)
                {
                    model.MonitorService.MonitorServicePaused = true;
                }

                // The integer channel of the associated output is used to address every driver
                // call below.
                var outputChannel = HasAssociatedOutput ? (int) input.AssociatedOutput.Channel : ((Ls346Settings) model.GetDefaultSettings()).DefaultOutputChannel;
                // These current driver values seed the dialog and also serve as the baseline for
                // deciding which edits to send.
                var controlParameters =
                    new Ls346ControlParameters
                    {
                        SetPointTemperature = model.GetSetPointTemperature(outputChannel),
                        EnableSetPointRamping = model.GetSetPointRampingEnabledSetting(outputChannel),
                        RampRateInDegreesPerMinute =  model.GetRampRateInDegreesPerMinute(outputChannel),
                        HeaterRange = model.GetHeaterRange(outputChannel),
                        Gain = model.GetPidGainParameter(outputChannel),
                        Integral = model.GetPidIntegralParameter(outputChannel),
                        Derivative = model.GetPidDerivativeParameter(outputChannel)
                    };

                var viewModel =
                    new Ls346ChangeControlParametersDialogViewModel(InputHeader,  userPreferences, controlParameters);

                var view = new Ls346ChangeControlParametersDialog(viewModel) { Owner = (System.Windows.Window)owner };

                var dialogResult = view.ShowDialog();
               
                // A null or false result, as from Cancel or closing the window, leaves the driver
                // untouched.
                if (dialogResult == null || !dialogResult.Value)
                {
                    return;
                }

                // Choosing Off only turns the heater off; no other edits made in the dialog,
                // including the setpoint, are sent.
                if (viewModel.SelectedHeaterRange == Ls346HeaterRange.Off)
                {
                    model.SetHeaterRange(outputChannel, Ls346HeaterRange.Off);
                    return;
                }

                // The three PID terms are sent in one call when any of them differs, as judged by
                // MathHelper.AreEqual.
                if (!MathHelper.AreEqual(controlParameters.Gain, viewModel.Gain) ||
                    !MathHelper.AreEqual(controlParameters.Integral, viewModel.Integral) ||
                    !MathHelper.AreEqual(controlParameters.Derivative, viewModel.Derivative))
                {
                    model.SetPid(outputChannel, viewModel.Gain, viewModel.Integral, viewModel.Derivative);
                }

                if (controlParameters.HeaterRange != viewModel.SelectedHeaterRange)
                {
                    model.SetHeaterRange(outputChannel, viewModel.SelectedHeaterRange);
                }

                // Ramping is resent when either the enable flag or the rate has changed.
                if (controlParameters.EnableSetPointRamping != viewModel.EnableSetPointRamping ||
                    !MathHelper.AreEqual(controlParameters.RampRateInDegreesPerMinute, viewModel.RampRateInDegreesPerMinute))
                {
                    model.SetRampRate(outputChannel, viewModel.EnableSetPointRamping, viewModel.RampRateInDegreesPerMinute);
                }

                // The setpoint is written on every OK that does not select Off, even when its
                // value is unchanged.
                model.SetSetPointTemperature(outputChannel, viewModel.SetPointTemperature);
            }
            catch (Exception ex)
            {
                // Unlike the getters, a failure here is reported through the template's
                // report-and-disconnect method.
                monitorPaneTemplate.ReportMonitorPaneOperationExceptionAndDisconnect(ex, "Ls346 monitor pane error updating control parameters");
            }
            finally
            {
                if (model.MonitorService != null)
                {
                    // The resume is not awaited; after 2000 ms a continuation clears the pause,
                    // whether the dialog succeeded, failed or was cancelled.
                    Task.Delay(2000).ContinueWith(_ => { return model.MonitorService.MonitorServicePaused = false; });
                }
            }
        }

        /// <summary>
        /// Re-evaluated when Refresh calls RaiseCanExecuteChanged.
        /// </summary>
        private bool CanShowChangeControlParametersDialog()
        {
            return HasAssociatedOutput && model.Connected;
        }

        private string GetRangeText(IDataChannel heaterRangeChannel)
        {
            var outputChannel = input.AssociatedOutput.Channel;
            // The channel value must be an Ls346HeaterRange; any other enum value throws.
            var range = (Ls346HeaterRange) heaterRangeChannel.Value;
            switch (range)
            {
                case Ls346HeaterRange.Off:
                    return "OFF";
                case Ls346HeaterRange.High:
                    return "HIGH";
                case Ls346HeaterRange.LowOrOn:
                    // The same range value reads "ON" for output channels beyond Heater4 and "LOW"
                    // for Heater4 and below.
                    return outputChannel > Ls346OutputChannel.Heater4 ? "ON" : "LOW";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
