/*
 * Keeps a monitor pane for one Ls372 driver in step with that driver, and holds one input monitor
 * for each input shown on the pane. Driver events arrive in three ways. A completed connection
 * rebuilds the input monitors on the UI dispatcher and starts the pane's refresh timer. The
 * disconnect callback resets the pane to placeholder text. A property change on any data channel
 * goes to the primary-channel handler, which formats a temperature or resistance reading.
 * Formatting errors are reported through the pane and not thrown, and closing the pane detaches
 * the template and connection handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using JetBrains.Annotations;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Interfaces;
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Interfaces;
using Prism.Mvvm;

namespace PrisaDex
{
    public class Ls372DriverMonitorViewModel : BindableBase
    {
        private readonly Ls372Driver model;
        private readonly IMonitorPaneTemplate monitorPaneTemplate;
        private readonly IUserPreferences userPreferences;
        private readonly IDispatcherService dispatcher;

        public Ls372DriverMonitorViewModel(
            Ls372Driver driver,
            IMonitorPaneTemplate monitorPaneTemplate,
            IUserPreferences userPreferences,
            IDispatcherService dispatcher)
        {
            this.model = driver;
            this.monitorPaneTemplate = monitorPaneTemplate;
            this.userPreferences = userPreferences;
            this.dispatcher = dispatcher;

            // Subscribed so that the pane's closing can detach this view model from the template
            // and from the driver's ConnectionComplete event.
            this.monitorPaneTemplate.TemplateClosing += MonitorPaneTemplate_OnTemplateClosing;

            model.ConnectionComplete += Model_ConnectionComplete;
            model.RegisterDisconnectCallback(Model_DisconnectCallback);

            // InputMonitors is still null here, so this call only sets the placeholder value and
            // status and skips the refresh loop.
            SetNotConnectedValues();

            // Subscribes to each data channel the driver holds at this point, and every change is
            // routed to DataChannel_PropertyChanged.
            AddDataChannelEventHandlers();

            InputMonitors = new ObservableCollection<Ls372InputMonitor>();
        }

        /// <summary>
        /// Bound by the view; it is cleared and refilled on each completed connection, and both
        /// steps go through the dispatcher.
        /// </summary>
        public ObservableCollection<Ls372InputMonitor> InputMonitors { get; }

        private void AddDataChannelEventHandlers()
        {
            if (model == null)
            {
                return;
            }

            foreach (var dataChannelEntry in model.DataChannels)
            {
                dataChannelEntry.Value.AddWeakPropertyChangedHandler(DataChannel_PropertyChanged);
            }
        }

        /// <summary>
        /// Resets the pane to the placeholder value "--" and the "Not connected" status, then asks
        /// each input monitor to refresh its own display.
        /// </summary>
        private void SetNotConnectedValues()
        {
            monitorPaneTemplate.Value = "--";
            monitorPaneTemplate.Status = "Not connected";

            if (InputMonitors == null)
            {
                return;
            }

            foreach (var inputMonitor in InputMonitors)
            {
                inputMonitor.Refresh();
            }
        }

        /// <summary>
        /// Sets the pane status to "Temperature" without touching the value, then refreshes each
        /// input monitor; it runs after each formatted temperature and once when a connection
        /// completes.
        /// </summary>
        private void SetConnectedValues()
        {
            monitorPaneTemplate.Status = "Temperature";

            if (InputMonitors == null)
            {
                return;
            }

            foreach (var inputMonitor in InputMonitors)
            {
                inputMonitor.Refresh();
            }
        }

        /// <summary>
        /// Shows "--" when the driver is disconnected or the temperature is absent or has no value;
        /// otherwise it formats the reading with the user's preferred digits and the channel's last
        /// reading status and appends the channel description in angle brackets. Any exception is
        /// reported through the pane and not rethrown.
        /// </summary>
        private void UpdateTemplateTemperatureValue( [CanBeNull] Temperature temperature, Ls372Channel channel)
        {
            try
            {
                if( !model.Connected || temperature == null || !temperature.Value.HasValue)
                {
                    monitorPaneTemplate.Value = "--";
                    return;
                }
                var reading = Ls372ReadingFormatHelper.GenerateTemperatureReadingTextWithUnits(temperature, userPreferences.PreferredTemperatureDigits, model.LastInputReadingStatus[channel]);
                monitorPaneTemplate.Value = $"{reading} <{channel.GetDescription()}>";
                // A successful temperature update also resets the status to "Temperature" and
                // refreshes the input monitors.
                SetConnectedValues();
            }
            catch (Exception exception)
            {
                monitorPaneTemplate.ReportMonitorPaneOperationException(exception, "Ls372 monitor pane error updating temperature value.");
            }
        }

        /// <summary>
        /// Formats a resistance reading the same way, using the preferred resistance digits; it
        /// does not check the connection state or reset the status. The value must unbox to a
        /// double, otherwise the cast throws and the error is reported through the pane.
        /// </summary>
        private void UpdateTemplateSensorValue(object sensorValue, Ls372Channel channel)
        {
            try
            {
                if (sensorValue == null)
                {
                    monitorPaneTemplate.Value = "--";
                    return;
                }

                var reading = Ls372ReadingFormatHelper.GenerateSensorReadingTextWithUnits((double)sensorValue, userPreferences.PreferredResistanceDigits, model.LastInputReadingStatus[channel]);
                monitorPaneTemplate.Value = $"{reading} <{channel.GetDescription()}>";
            }
            catch (Exception exception)
            {
                monitorPaneTemplate.ReportMonitorPaneOperationException(exception, "Ls372 monitor pane error updating sensor value.");
            }
        }

        private void UpdateTemplateStatusValue()
        {
            try
            {
                // Each listed state shows its description and clears any fault. NotConnected
                // leaves the status as it is, so the "Not connected" text set on disconnect stays.
                // Any other value throws, and the catch below turns that into a pane error report.
                switch (model.ControlState)
                {
                    case TemperatureControlState.Connected:
                    case TemperatureControlState.UserDrivenHeaterOnAndValveClosed:
                    case TemperatureControlState.HeaterOnAndValveOpenAndScanning:
                    case TemperatureControlState.HeaterOnAndValveOpenAndNotScanning:
                    case TemperatureControlState.HeaterOffAndValveOpenAndScanning:
                    case TemperatureControlState.HeaterOffAndValveOpenAndNotScanning:
                    case TemperatureControlState.UserDrivenHeaterOffAndValveOpen:
                    case TemperatureControlState.Nothing:
                    case TemperatureControlState.Idle:
                    case TemperatureControlState.RampStarted:
                    case TemperatureControlState.Ramping:
                    case TemperatureControlState.AtSetpoint:

                        monitorPaneTemplate.Status = model.ControlState.GetDescription();
                        monitorPaneTemplate.ClearFault();
                        break;
                    case TemperatureControlState.NotConnected:
                        break;
                    default:
                        throw new NotImplementedException(
                            $"The TemperatureControlState enumeration value, {model.ControlState}, is not implemented.");
                }
            }
            catch (Exception exception)
            {
                monitorPaneTemplate.ReportMonitorPaneOperationException(exception, "Ls372 monitor pane error updating status.");
            }
        }

        /// <summary>
        /// Only the primary channel's readings reach the pane: a temperature-channel change is
        /// shown when the primary sensor units are Kelvin, and a resistance-channel change when
        /// they are Ohms. Changes on any other channel are ignored.
        /// </summary>
        private void ProcessPrimaryChannel(MCSPlatformCommon.DataFeed.DataChannel dataChannel, Ls372Settings settings)
        {
            var primaryChannel = settings.PrimaryChannel;
            // The expected names are built from the primary channel's description plus the
            // driver's channel-kind name, so they must match the names the driver gives its data
            // channels.
            var temperatureDataChannelName = Ls372OptionsHelper.GetDataChannelName(primaryChannel.GetDescription(), Ls372Driver.TemperatureDataChannelName);
            if (dataChannel.ChannelName == temperatureDataChannelName && settings.PrimaryChannelSettings.SensorUnits == Ls372Units.Kelvin)
            {
                UpdateTemplateTemperatureValue((Temperature)dataChannel.Value, primaryChannel);
                // The status is set after the value, so a successful update ends with the
                // control-state description instead of the "Temperature" text set inside
                // UpdateTemplateTemperatureValue.
                UpdateTemplateStatusValue();
                return;
            }

            var resistanceDataChannelName = Ls372OptionsHelper.GetDataChannelName(primaryChannel.GetDescription(), Ls372Driver.ResistanceDataChannelName);
            if (dataChannel.ChannelName != resistanceDataChannelName)
            {
                return;
            }

            if (settings.PrimaryChannelSettings.SensorUnits == Ls372Units.Ohms)
            {
                UpdateTemplateSensorValue(dataChannel.Value, primaryChannel);
                UpdateTemplateStatusValue();
            }
        }

        /// <summary>
        /// Creates a view model and view pair for one input; it adds to a collection bound to the
        /// UI, so it is called only through the dispatcher.
        /// </summary>
        private void AddInputMonitor(Ls372Channel channel)
        {
            var viewModel = new Ls372InputMonitorViewModel( model, channel, monitorPaneTemplate, userPreferences);
            var monitor = new Ls372InputMonitor(viewModel);
            InputMonitors.Add(monitor);
        }

        /// <summary>
        /// Rebuilds the input monitors from scratch on each connection, and only inputs flagged
        /// ShowOnMonitorPane get a monitor. The driver settings must be Ls372Settings or the cast
        /// throws.
        /// </summary>
        private void Model_ConnectionComplete(object sender, EventArgs e)
        {
            dispatcher.Invoke(InputMonitors.Clear);

            foreach (var channel in ((Ls372Settings)model.Settings).AvailableInputSettings)
            {
                var inputSettings = channel.Value;

                if (inputSettings.ShowOnMonitorPane)
                {
                    // inputSettings is declared inside the loop, so each queued lambda captures
                    // its own input.
                    dispatcher.Invoke(() => { AddInputMonitor(inputSettings.Input); });
                }
            }

            SetConnectedValues();
            // The refresh timer starts only after the monitors exist and the status has been set.
            monitorPaneTemplate.RefreshTimer.Start();
        }

        private void Model_DisconnectCallback()
        {
            SetNotConnectedValues();
            // Passing null signals that every property may have changed, so bindings re-read all
            // values.
            RaisePropertyChanged(null);
            monitorPaneTemplate.ClearFault();
        }

        /// <summary>
        /// Every property change on any subscribed data channel ends up here; the sender must be a
        /// DataChannel and the driver settings must be Ls372Settings, or the casts throw.
        /// </summary>
        private void DataChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var dataChannel = (MCSPlatformCommon.DataFeed.DataChannel) sender;
            var settings = (Ls372Settings)model.Settings;

            ProcessPrimaryChannel(dataChannel, settings);
        }

        /// <summary>
        /// Unsubscribes itself first, so a second closing event does not run this again, and then
        /// detaches from the driver's connection event.
        /// </summary>
        private void MonitorPaneTemplate_OnTemplateClosing(object sender, EventArgs e)
        {
            monitorPaneTemplate.TemplateClosing -= MonitorPaneTemplate_OnTemplateClosing;
            this.model.ConnectionComplete -= Model_ConnectionComplete;
        }
    }
}
