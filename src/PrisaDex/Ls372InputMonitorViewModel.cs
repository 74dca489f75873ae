/*
 * Backs the monitor pane row for one input channel of an LS372 driver. It turns the driver's live
 * data channels into display strings and offers a dialog for changing the associated heater's
 * setpoint and ramping. If the constructor finds settings for the channel, it subscribes to the
 * channel's temperature and resistance data channels, and to quadrature for channels other than A.
 * It also subscribes to the setpoint, output and range channels of whichever heater is controlled
 * from this input. Each handler caches the new value in a last* field and raises PropertyChanged
 * for the strings that depend on it, and the getters format those cached values. When the driver
 * is disconnected the getters show "--" or empty text; they report any exception to the pane
 * template and show "--".
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using PrisaDex.Enums;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.MvvmUI;
using PrisaDex.MLInfrastructure.Prism;
using MCSPlatformCommon.DataFeed;
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Interfaces;
using Prism.Commands;
using Prism.Mvvm;


namespace PrisaDex
{
    public class Ls372InputMonitorViewModel : BindableBase
    {
        private const string SetPointLabelDisplay = "SP:";

        /// <summary>
        /// Cast to Window when it is set as the dialog's owner; any other type makes the cast
        /// throw, and the dialog method's catch reports the exception.
        /// </summary>
        private readonly object owner;
        private readonly Ls372Driver model;
        private readonly Ls372Channel channel;
        private readonly IMonitorPaneTemplate monitorPaneTemplate;
        private readonly IUserPreferences userPreferences;

        /// <summary>
        /// Assigned at the end of the constructor, so both this field and option keep their
        /// defaults when no input settings are found.
        /// </summary>
        private readonly string inputNameInInstrument;
        private readonly Ls372Option option;

        /// <summary>
        /// Looked up once in AttachInputDataChannels; null when the lookup yields nothing.
        /// quadratureDataChannel is never set for channel A.
        /// </summary>
        private DataChannel temperatureDataChannel;
        private DataChannel sensorDataChannel;
        private DataChannel quadratureDataChannel;
        /// <summary>
        /// Latest values copied in by the data channel handlers; the display getters read only
        /// these, and they hold default values until the first update arrives.
        /// </summary>
        private Temperature lastTemperatureReading;
        private double lastSensorReading;
        private double lastQuadratureReading;

        /// <summary>
        /// Cached setpoint shown by SetPointTemperature; it is also the starting value in the
        /// change dialog.
        /// </summary>
        private Temperature lastSetpointReading;
        private double lastHeaterOutput;
        /// <summary>
        /// Only the sample range handler writes this field.
        /// </summary>
        private Ls372SampleHeaterRange lastSampleHeaterRange;


        /// <summary>
        /// The command is created before the settings lookup, so it exists even when the
        /// constructor returns early.
        /// </summary>
        public Ls372InputMonitorViewModel(Ls372Driver driver, Ls372Channel channel,
            IMonitorPaneTemplate monitorPaneTemplate, IUserPreferences userPreferences)
        {
            this.owner = monitorPaneTemplate.Owner;
            this.model = driver;
            this.channel = channel;
            this.monitorPaneTemplate = monitorPaneTemplate;
            this.userPreferences = userPreferences;

            ChangeControlParametersCommand = new DelegateCommand(
                ShowChangeControlParametersDialog,
                CanShowChangeControlParametersDialog);

            var settings = (Ls372Settings) model.Settings;
            // Takes the first entry whose settings name this channel; when no entry does,
            // InputSettings is null and construction stops at the next check.
            InputSettings = settings.AvailableInputSettings.FirstOrDefault(item => item.Value.Input == this.channel).Value;

            // Without settings, no data channels or driver handler are attached, so this view
            // model never receives readings.
            if (InputSettings == null)
            {
                return;
            }

            AttachInputDataChannels();

            // AssociatedOutput is evaluated only here. If the heater association changes later,
            // these subscriptions are not redone. If the driver is disconnected at this point,
            // AssociatedOutput is None and no output subscriptions are made.
            AttachOutputDataChannels();

            // Only changes to LastActiveChannel are acted on; see Model_PropertyChanged.
            Utilities.AddWeakPropertyChangedHandler(model, Model_PropertyChanged);

            inputNameInInstrument = model.GetInputName(this.channel);
            option = model.Option;
        }

        public DelegateCommand ChangeControlParametersCommand { get; }

        public Ls372InputSettings InputSettings { get; }

        /// <summary>
        /// Combines the input description, the instrument's input name and a suffix naming the
        /// controlled heater. With no associated output the suffix is empty, so the text ends with
        /// a space.
        /// </summary>
        public string InputHeader
        {
            get
            {
                var outputSuffix = string.Empty;

                switch (AssociatedOutput)
                {
                    case Ls372AssociatedOutput.Sample:
                        outputSuffix = "(Sample)";
                        break;
                    case Ls372AssociatedOutput.Warmup:
                        outputSuffix = "(Warmup)";
                        break;
                    case Ls372AssociatedOutput.None:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return $"{InputSettings.Input.GetDescription()}: {inputNameInInstrument} {outputSuffix}";
            }
        }

        public string TemperatureValue
        {
            get
            {
                try
                {
                    if (!model.Connected)
                    {
                        return "--";
                    }

                    // The reading status is passed to the formatter, which can return null. In
                    // that case a Valid status shows "--" and any other status shows the text of
                    // its first flag.
                    var status = model.LastInputReadingStatus[channel];

                    var formattedTemperature = Ls372ReadingFormatHelper.GenerateTemperatureReadingTextWithUnitPrefix(lastTemperatureReading, userPreferences.PreferredTemperatureDigits, status);

                    if (formattedTemperature is null)
                        return status == Ls372InputReadingStatus.Valid ? "--" : status.GetFlags()?.First().ToString();

                    return formattedTemperature.Value;
                }
                catch (Exception ex)
                {
                    monitorPaneTemplate.ReportMonitorPaneOperationException(
                        ex, "LS372 monitor pane error updating temperature value");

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
                    if (!model.Connected)
                    {
                        return string.Empty;
                    }

                    // Uses the same formatter call as TemperatureValue, so the unit prefix matches
                    // the scaling of the displayed number.
                    var formattedTemperature = Ls372ReadingFormatHelper.GenerateTemperatureReadingTextWithUnitPrefix(lastTemperatureReading, userPreferences.PreferredTemperatureDigits, model.LastInputReadingStatus[channel]);

                    return formattedTemperature is null ? string.Empty : formattedTemperature.UnitPrefix + lastTemperatureReading.Units.GetDescription();
                }
                catch (Exception ex)
                {
                    monitorPaneTemplate.ReportMonitorPaneOperationException(
                        ex, "LS372 monitor pane error updating temperature units");

                    return "--";
                }
            }
        }

        public string SensorValue
        {
            get
            {
                try
                {
                    if (!model.Connected)
                    {
                        return "--";
                    }

                    var status = model.LastInputReadingStatus[channel];

                    // Applies the same status handling as TemperatureValue to the resistance
                    // reading.
                    var formattedResistance = Ls372ReadingFormatHelper.GenerateSensorReadingTextWithUnitPrefix(lastSensorReading, userPreferences.PreferredResistanceDigits, status);

                    if (formattedResistance is null)
                        return status == Ls372InputReadingStatus.Valid ? "--" : status.GetFlags()?.First().ToString();

                    return formattedResistance.Value;
                }
                catch (Exception ex)
                {
                    monitorPaneTemplate.ReportMonitorPaneOperationException(
                        ex, "LS372 monitor pane error updating sensor value");

                    return "--";
                }
            }
        }

        /// <summary>
        /// Channel A shows only the resistance. Other channels append the quadrature part in the
        /// resistance's unit prefix, with three decimals and a trailing j. For example, a
        /// resistance formatted with prefix "k" and a quadrature of 250 gives 250 / 10^3 = 0.25, so
        /// "+0.250 j" follows the resistance text.
        /// </summary>
        public string SensorWithQuadratureValue
        {
            get
            {
                try
                {
                    if (!model.Connected)
                    {
                        return "--";
                    }

                    var formattedResistance = Ls372ReadingFormatHelper.GenerateSensorReadingTextWithUnitPrefix(lastSensorReading, userPreferences.PreferredResistanceDigits, model.LastInputReadingStatus[channel]);

                    // Unlike SensorValue, a null result shows "--" whatever the reading status.
                    if (formattedResistance is null) return "--";

                    if (channel == Ls372Channel.A)
                    {
                        return formattedResistance.Value;
                    }

                    var quadratureReadingInUnitsAfterConversion = GetQuadratureInUnitPrefix(lastQuadratureReading, formattedResistance.UnitPrefix);

                    // Negative values get their minus sign from the number formatting, so a plus
                    // is added only for zero and positive values.
                    var quadratureSign = lastQuadratureReading < 0 ? string.Empty : "+";

                    return $"{formattedResistance.Value}{quadratureSign}{quadratureReadingInUnitsAfterConversion:F3} j";
                }
                catch (Exception ex)
                {
                    monitorPaneTemplate.ReportMonitorPaneOperationException(
                        ex, "LS372 monitor pane error updating sensor/quadrature value");

                    return "--";
                }
            }
        }

        public string SensorUnits
        {
            get
            {
                try
                {
                    if (!model.Connected)
                    {
                        return string.Empty;
                    }

                    var formattedResistance = Ls372ReadingFormatHelper.GenerateSensorReadingTextWithUnitPrefix(lastSensorReading, userPreferences.PreferredResistanceDigits, model.LastInputReadingStatus[channel]);

                    // Combines the prefix from the same formatter call with the sensor unit text,
                    // so the units follow the value's scaling.
                    return formattedResistance is null ? string.Empty : formattedResistance.UnitPrefix + Ls372ReadingFormatHelper.SensorUnits;
                }
                catch (Exception ex)
                {
                    monitorPaneTemplate.ReportMonitorPaneOperationException(
                        ex, "LS372 monitor pane error updating sensor units");

                    return "--";
                }
            }
        }

        public Ls372Units DisplayUnits => InputSettings.SensorUnits;

        /// <summary>
        /// Compares this channel with the input each heater controls from. The warmup heater is
        /// checked first, so it wins if both heaters use this input. A disconnected driver always
        /// gives None.
        /// </summary>
        public Ls372AssociatedOutput AssociatedOutput
        {
            get
            {
                if (!model.Connected)
                {
                    return Ls372AssociatedOutput.None;
                }

                var settings = (Ls372Settings) model.Settings;

                if (settings.WarmupHeaterSettings.InputToControlFrom == channel)
                {
                    return Ls372AssociatedOutput.Warmup;
                }

                if (settings.SampleHeaterSettings.InputToControlFrom == channel)
                {
                    return Ls372AssociatedOutput.Sample;
                }

                return Ls372AssociatedOutput.None;
            }
        }

        public bool HasAssociatedOutput => AssociatedOutput != Ls372AssociatedOutput.None;

        public string SetPointLabel => SetPointLabelDisplay;

        public string SetPointTemperature
        {
            get
            {
                try
                {
                    if (!model.Connected)
                    {
                        return "--";
                    }

                    // Unlike the input readings, no reading status is passed here.
                    var formattedSetpoint = Ls372ReadingFormatHelper.GenerateTemperatureReadingTextWithUnitPrefix(lastSetpointReading, userPreferences.PreferredTemperatureDigits);

                    return formattedSetpoint is null ? "--" : $"{formattedSetpoint}{lastSetpointReading.Units.GetDescription()}";
                }
                catch (Exception ex)
                {
                    monitorPaneTemplate.ReportMonitorPaneOperationException(
                        ex, "LS372 monitor pane error updating setpoint");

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
                    // Shows the raw cached number; a null channel value was cached as NaN and
                    // appears as "NaN%".
                    return !model.Connected ? "--" : $"{lastHeaterOutput}%";
                }
                catch (Exception ex)
                {
                    monitorPaneTemplate.ReportMonitorPaneOperationException(
                        ex, "LS372 monitor pane error updating heater output");

                    return "--";
                }
            }
        }

        /// <summary>
        /// Warmup shows no range, because only the sample heater's range channel is ever
        /// subscribed.
        /// </summary>
        public string HeaterRange
        {
            get
            {
                try
                {
                    if (AssociatedOutput == Ls372AssociatedOutput.Warmup)
                    {
                        return string.Empty;
                    }

                    return !model.Connected ? "--" : lastSampleHeaterRange.GetDescription();
                }
                catch (Exception ex)
                {
                    monitorPaneTemplate.ReportMonitorPaneOperationException(
                        ex, "LS372 monitor pane error updating heater range");

                    return "--";
                }
            }
        }

        /// <summary>
        /// False whenever the driver reports no option; otherwise true when the driver's last
        /// active channel is this one.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return option != Ls372Option.None && model.LastActiveChannel == channel;
            }
        }


        /// <summary>
        /// Raises every display property so that bindings re-read them. This class does not observe
        /// model.Connected, so connection changes reach the view through this call.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged(nameof(InputHeader));
            RaisePropertyChanged(nameof(TemperatureValue));
            RaisePropertyChanged(nameof(TemperatureUnits));
            RaisePropertyChanged(nameof(SensorValue));
            RaisePropertyChanged(nameof(SensorWithQuadratureValue));
            RaisePropertyChanged(nameof(SensorUnits));
            RaisePropertyChanged(nameof(DisplayUnits));
            RaisePropertyChanged(nameof(IsActive));
            RaisePropertyChanged(nameof(AssociatedOutput));
            RaisePropertyChanged(nameof(HasAssociatedOutput));
            RaisePropertyChanged(nameof(SetPointLabel));
            RaisePropertyChanged(nameof(SetPointTemperature));
            RaisePropertyChanged(nameof(HeaterOutput));
            RaisePropertyChanged(nameof(HeaterRange));
        }

        /// <summary>
        /// Scales a quadrature value in base units to the resistance's SI prefix by dividing by
        /// 10^exponent: prefix "M" turns 3500000 into 3.5, and prefix "m" turns 0.002 into 2. A
        /// prefix missing from the table throws; the calling getter catches this and shows "--".
        /// </summary>
        private double GetQuadratureInUnitPrefix(double quadratureReading, string resistanceUnitPrefix)
        {
            double exponentToConvertValueToCurrentUnitPrefix;

            switch (resistanceUnitPrefix)
            {
                case "T": 
                    exponentToConvertValueToCurrentUnitPrefix = 12;
                    break;

                case "G": 
                    exponentToConvertValueToCurrentUnitPrefix = 9;
                    break;

                case "M": 
                    exponentToConvertValueToCurrentUnitPrefix = 6;
                    break;

                case "k": 
                    exponentToConvertValueToCurrentUnitPrefix = 3;
                    break;

                // No prefix means the value is already in base units.
                case "": 
                    exponentToConvertValueToCurrentUnitPrefix = 0;
                    break;

                case "m": 
                    exponentToConvertValueToCurrentUnitPrefix = -3;
                    break;

                case "µ": 
                    exponentToConvertValueToCurrentUnitPrefix = -6;
                    break;

                case "n": 
                    exponentToConvertValueToCurrentUnitPrefix = -9;
                    break;

                case "p": 
                    exponentToConvertValueToCurrentUnitPrefix = -12;
                    break;

                case "f": 
                    exponentToConvertValueToCurrentUnitPrefix = -15;
                    break;

                case "a": 
                    exponentToConvertValueToCurrentUnitPrefix = -18;
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException("resistanceUnitPrefix value is out of range.");
            }

            return quadratureReading / Math.Pow(10, exponentToConvertValueToCurrentUnitPrefix);
        }

        /// <summary>
        /// Builds data channel names from the channel description and the driver's name constants.
        /// A null lookup leaves that reading unsubscribed and its cached value at its default.
        /// </summary>
        private void AttachInputDataChannels()
        {
            var temperatureDataChannelName = Ls372OptionsHelper.GetDataChannelName(channel.GetDescription(), Ls372Driver.TemperatureDataChannelName);

            temperatureDataChannel = model.DataChannels[temperatureDataChannelName];

            if (temperatureDataChannel != null)
            {
                Utilities.AddWeakPropertyChangedHandler(temperatureDataChannel, TemperatureDataChannel_PropertyChanged);
            }

            var sensorDataChannelName = Ls372OptionsHelper.GetDataChannelName(channel.GetDescription(), Ls372Driver.ResistanceDataChannelName);

            sensorDataChannel = model.DataChannels[sensorDataChannelName];

            if (sensorDataChannel != null)
            {
                Utilities.AddWeakPropertyChangedHandler(sensorDataChannel, SensorDataChannel_PropertyChanged);
            }

            // Channel A has no quadrature reading, so no quadrature channel is looked up for it.
            if (channel == Ls372Channel.A)
            {
                return;
            }

            var quadratureDataChannelName = Ls372OptionsHelper.GetDataChannelName(channel.GetDescription(), Ls372Driver.QuadratureDataChannelName);

            quadratureDataChannel = model.DataChannels[quadratureDataChannelName];

            if (quadratureDataChannel != null)
            {
                Utilities.AddWeakPropertyChangedHandler(quadratureDataChannel, QuadratureDataChannel_PropertyChanged);
            }
        }

        /// <summary>
        /// For the sample heater, subscribes to its setpoint, output and range channels; for the
        /// warmup heater, to its setpoint and output channels. Which one depends on the heater
        /// controlled from this input.
        /// </summary>
        private void AttachOutputDataChannels()
        {
            switch (AssociatedOutput)
            {
                case Ls372AssociatedOutput.Sample:
                    Utilities.AddWeakPropertyChangedHandler(model.SampleSetpointDataChannel, SampleSetpointDataChannel_PropertyChanged);
                    Utilities.AddWeakPropertyChangedHandler(model.SampleHeaterOutputDataChannel, SampleHeaterOutputDataChannel_PropertyChanged);
                    Utilities.AddWeakPropertyChangedHandler(model.SampleHeaterRangeDataChannel, SampleHeaterRangeDataChannel_PropertyChanged);
                    break;
                case Ls372AssociatedOutput.Warmup:
                    Utilities.AddWeakPropertyChangedHandler(model.WarmupSetpointDataChannel, WarmupSetpointDataChannel_PropertyChanged);
                    Utilities.AddWeakPropertyChangedHandler(model.WarmupHeaterOutputDataChannel, WarmupHeaterOutputDataChannel_PropertyChanged);
                    break;
                case Ls372AssociatedOutput.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Snapshots the associated heater's current setpoint and ramp settings and shows them in a
        /// modal dialog. On OK, it writes back only the values the user changed.
        /// </summary>
        private void ShowChangeControlParametersDialog()
        {
            try
            {
                if (!HasAssociatedOutput)
                {
                    return;
                }

                Ls372ControlParameters controlParametersBeforeChange;

                switch (AssociatedOutput)
                {
                    case Ls372AssociatedOutput.Sample:
                        controlParametersBeforeChange = new Ls372ControlParameters
                        {
                            Heater = Ls372Heater.Sample,
                            SetpointTemperature = lastSetpointReading,
                            SetpointRampingEnabled = model.LastSampleHeaterRampingEnabled,
                            SetpointRampRateInKPerMinute = model.LastSampleHeaterRampRateInKPerMinute
                        };
                        break;
                    case Ls372AssociatedOutput.Warmup:
                        controlParametersBeforeChange = new Ls372ControlParameters
                        {
                            Heater = Ls372Heater.Warmup,
                            SetpointTemperature = lastSetpointReading,
                            SetpointRampingEnabled = model.LastWarmupHeaterRampingEnabled,
                            SetpointRampRateInKPerMinute = model.LastWarmupHeaterRampRateInKPerMinute
                        };
                        break;
                    case Ls372AssociatedOutput.None:
                        return;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                var viewModel = new Ls372ChangeControlParametersDialogViewModel(InputHeader, controlParametersBeforeChange);
                var window = new Ls372ChangeControlParametersDialog(viewModel) { Owner = (Window) owner };
                var dialogResult = window.ShowDialog();

                // A cancelled or closed dialog gives false or null, and nothing is written.
                if (!dialogResult.HasValue || !dialogResult.Value)
                {
                    return;
                }

                // AssociatedOutput is read again after the dialog closes, so values go to
                // whichever heater is associated at that moment.
                switch (AssociatedOutput)
                {
                    case Ls372AssociatedOutput.Sample:

                        // The ramping flag and rate are written before the setpoint, so the driver
                        // already holds the new ramp settings when the new setpoint is sent.
                        if (controlParametersBeforeChange.SetpointRampingEnabled != viewModel.SetpointRampingEnabled)
                        {
                            model.SampleSetpointRampingEnabled = viewModel.SetpointRampingEnabled;
                        }

                        // The rate is written only when the dialog holds a rate that differs from
                        // the snapshot; an empty rate leaves the driver's rate unchanged.
                        if (viewModel.SetpointRampRateInKPerMinute.Value.HasValue && 
                            !controlParametersBeforeChange.SetpointRampRateInKPerMinute.Equals(viewModel.SetpointRampRateInKPerMinute))
                        {
                            model.SampleSetpointRampRateInKPerMinute = viewModel.SetpointRampRateInKPerMinute.Value.Value;
                        }

                        if (!controlParametersBeforeChange.SetpointTemperature.Equals(viewModel.SetpointTemperature))
                        {
                            model.SampleSetpoint = viewModel.SetpointTemperature;
                        }
                        break;

                    case Ls372AssociatedOutput.Warmup:
                        
                        if (controlParametersBeforeChange.SetpointRampingEnabled != viewModel.SetpointRampingEnabled)
                        {
                            model.WarmupSetpointRampingEnabled = viewModel.SetpointRampingEnabled;
                        }

                        if (viewModel.SetpointRampRateInKPerMinute.Value.HasValue &&
                            !controlParametersBeforeChange.SetpointRampRateInKPerMinute.Equals(viewModel.SetpointRampRateInKPerMinute))
                        {
                            model.WarmupSetpointRampRateInKPerMinute = viewModel.SetpointRampRateInKPerMinute.Value.Value;
                        }

                        if (!controlParametersBeforeChange.SetpointTemperature.Equals(viewModel.SetpointTemperature))
                        {
                            model.WarmupSetpoint = viewModel.SetpointTemperature;
                        }
                        break;

                    case Ls372AssociatedOutput.None:
                        return;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                // Failures here go to the reporting call that also disconnects, not to the plain
                // report used by the getters.
                monitorPaneTemplate.ReportMonitorPaneOperationExceptionAndDisconnect(
                    ex, "LS372 monitor pane error updating control parameters");
            }
        }

        /// <summary>
        /// Enabled only while the driver is connected and a heater is controlled from this input.
        /// </summary>
        private bool CanShowChangeControlParametersDialog()
        {
            return HasAssociatedOutput && model.Connected;
        }

        /// <summary>
        /// Ignores changes other than Value and updates from an inactive channel; otherwise it
        /// caches the temperature and refreshes the two temperature strings.
        /// </summary>
        private void TemperatureDataChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(DataChannel.Value) || !temperatureDataChannel.IsActive)
            {
                return;
            }

            lastTemperatureReading = (Temperature)temperatureDataChannel.Value;

            RaisePropertyChanged(nameof(TemperatureValue));
            RaisePropertyChanged(nameof(TemperatureUnits));
        }

        private void SensorDataChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(DataChannel.Value) || !sensorDataChannel.IsActive)
            {
                return;
            }

            // A null value is cached as NaN, so the unboxing cast does not fail.
            lastSensorReading = (double)(sensorDataChannel.Value ?? double.NaN);

            RaisePropertyChanged(nameof(SensorValue));
            RaisePropertyChanged(nameof(SensorWithQuadratureValue));
            RaisePropertyChanged(nameof(SensorUnits));
        }

        private void QuadratureDataChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Repeats the channel A check from attachment, because channel A never gets a
            // quadrature channel.
            if (e.PropertyName != nameof(DataChannel.Value) ||
                channel == Ls372Channel.A ||
                !quadratureDataChannel.IsActive)
                return;

            // Quadrature changes refresh the same three sensor strings because
            // SensorWithQuadratureValue combines both readings.
            lastQuadratureReading = (double)(quadratureDataChannel.Value ?? double.NaN);
            
            RaisePropertyChanged(nameof(SensorValue));
            RaisePropertyChanged(nameof(SensorWithQuadratureValue));
            RaisePropertyChanged(nameof(SensorUnits));
        }

        private void SampleSetpointDataChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(DataChannel.Value) || !model.SampleSetpointDataChannel.IsActive)
            {
                return;
            }

            // The sample and warmup setpoint handlers write the same field; only one of them is
            // subscribed for a given input.
            lastSetpointReading = (Temperature)model.SampleSetpointDataChannel.Value;

            RaisePropertyChanged(nameof(SetPointTemperature));
        }

        private void SampleHeaterOutputDataChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(DataChannel.Value) || !model.SampleHeaterOutputDataChannel.IsActive)
            {
                return;
            }

            lastHeaterOutput = (double)(model.SampleHeaterOutputDataChannel.Value ?? double.NaN);

            RaisePropertyChanged(nameof(HeaterOutput));
        }

        private void SampleHeaterRangeDataChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(DataChannel.Value) || !model.SampleHeaterRangeDataChannel.IsActive)
            {
                return;
            }

            // A null range is treated as Off.
            lastSampleHeaterRange = (Ls372SampleHeaterRange)(model.SampleHeaterRangeDataChannel.Value ?? Ls372SampleHeaterRange.Off);

            RaisePropertyChanged(nameof(HeaterRange));
        }

        private void WarmupSetpointDataChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(DataChannel.Value) || !model.WarmupSetpointDataChannel.IsActive)
            {
                return;
            }

            lastSetpointReading = (Temperature)model.WarmupSetpointDataChannel.Value;

            RaisePropertyChanged(nameof(SetPointTemperature));
        }

        private void WarmupHeaterOutputDataChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(DataChannel.Value) || !model.WarmupHeaterOutputDataChannel.IsActive)
            {
                return;
            }

            lastHeaterOutput = (double)(model.WarmupHeaterOutputDataChannel.Value ?? double.NaN);

            RaisePropertyChanged(nameof(HeaterOutput));
        }

        /// <summary>
        /// IsActive depends on LastActiveChannel, so that is the only driver property relayed here.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Ls372Driver.LastActiveChannel))
            {
                RaisePropertyChanged(nameof(IsActive));
            }
        }
    }
}
