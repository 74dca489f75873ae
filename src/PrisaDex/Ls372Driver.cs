/*
 * Drives a resistance and temperature instrument with text commands over an IScpiCommunicator, or
 * through an Ls372Simulator when IsSimulated is set. Connecting stops the monitor timer, connects,
 * builds the simulator, applies configured settings and seeds cached values with bulk queries
 * before restarting the timer, whose 2-second tick refreshes them. Connecting relies on
 * ChannelsList, DataChannels and MonitorPaneTemplate, which AddToMonitorPane sets up. Settings
 * kept as comma-separated lists are changed by reading the list, replacing one field and writing
 * it back. Writing a setpoint starts a background task that waits for ramping and settling;
 * GoToTemperature blocks on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using PrisaDex.Enums;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.Interfaces;
using PrisaDex.MLInfrastructure.Types;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.DataFeed;
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Interfaces;
using MCSPlatformCommon.Models;
using MCSPlatformCommon.Settings;

namespace PrisaDex
{
    [Scriptable]
    public sealed partial class Ls372Driver : InstrumentDriverBase, ITemperatureController
    {
        #region Constants

        /// <summary>
        /// Fixed names of the heater-side data channels; SetupOutputDataChannels registers one
        /// channel under each, whatever inputs are configured.
        /// </summary>
        public const string SampleSetpointDataChannelName = "SampleSetpoint";
        public const string WarmupSetpointDataChannelName = "WarmupSetpoint";
        public const string SampleHeaterOutputDataChannelName = "SampleHeaterOutput";
        public const string SampleHeaterRangeDataChannelName = "SampleHeaterRange";
        public const string WarmupHeaterOutputDataChannelName = "WarmupHeaterOutput";
        /// <summary>
        /// Suffixes passed with a channel description to Ls372OptionsHelper.GetDataChannelName to
        /// form one temperature, one resistance and one quadrature data-channel name per entry in
        /// ChannelsList; the initializers and refresh methods rebuild the same names to look those
        /// channels up in DataChannels.
        /// </summary>
        public const string TemperatureDataChannelName = "Temperature";
        public const string ResistanceDataChannelName = "Resistance";
        public const string QuadratureDataChannelName = "Quadrature";

        public const string HelpTarget = "Ls372DriverModule";
        public const string InstrumentName = "Ls372";

        public const double DefaultTemperatureRampRateInKPerSec = 2.0;
        /// <summary>
        /// Settle band as a fraction of the setpoint, used by Ramping: a 100 K setpoint gives 100 ×
        /// 0.005 = 0.5 K, so readings from 99.5 K to 100.5 K count as inside the band.
        /// </summary>
        public const double DefaultSettleBandFactor = 0.005;            // 0.5%

        /// <summary>
        /// Instrument mnemonics. Those without '?' are used both as setters ("CMD arg,arg,...")
        /// and, with '?' appended, as queries; those ending in '?' are query-only. Several queries
        /// are joined with ';' into one compound query whose reply is split on ';' in the same
        /// order.
        /// </summary>
        private const string CmrCommand = "CMR";
        private const string FilterCommand = "FILTER";
        private const string ExcitationFrequencyCommand = "FREQ";
        private const string OptionQuery = "CALOPT?";
        private const string InputTypeCommand = "INTYPE";
        private const string ScanCommand = "SCAN";
        private const string HeaterOutputQuery = "HTR?";
        private const string AnalogOutputQuery = "AOUT?";
        private const string Analog = "ANALOG";
        private const string HeaterManualOutputCommand = "MOUT";
        private const string HeaterSetupCommand = "HTRSET";
        private const string InputNameCommand = "INNAME";
        private const string PidCommand = "PID";
        private const string QuadratureQuery = "QRDG?";
        private const string KelvinQuery = "RDGK?";
        private const string ExcitationPowerQuery = "RDGPWR?";
        private const string SensorQuery = "SRDG?";
        private const string InputStatusQuery = "RDGST?";
        private const string SettleStatusQuery = "RDGSTL?";
        private const string TemperatureSetpointCommand = "SETP";
        private const string TemperatureLimitCommand = "TLIMIT";
        private const string HeaterRangeCommand = "RANGE";
        private const string OutputModeCommand = "OUTMODE";
        private const string RampCommand = "RAMP";
        private const string RampStatusQuery = "RAMPST?";
        private const string InputSetupCommand = "INSET";
        private const string WarmupCommand = "WARMUP";
        private const string StillCommand = "STILL";

        /// <summary>
        /// Poll period of the ramp task, and also the fixed amount added to the settle assertion
        /// time on each in-band poll, so assertion time counts polls rather than measured
        /// wall-clock time.
        /// </summary>
        private const int DefaultStatusPollInterval = 250; // milliseconds
        /// <summary>
        /// Placeholders returned in the low and high fields of the simulated analog-output list
        /// from GetAnalog.
        /// </summary>
        private const int DefaultLowValue = 0;
        private const int DefaultHighValue = 1000;
        /// <summary>
        /// Used both as each DataChannel's refresh interval and as the monitor pane timer interval,
        /// so values are re-read every 2000 ms while connected.
        /// </summary>
        private const int DataChannelRefreshInterval = 2000; // milliseconds

        /// <summary>
        /// settingsFactory supplies fresh default settings for GetDefaultSettings; simulatorFactory
        /// builds a simulator from the current settings on each simulated connect.
        /// </summary>
        private readonly Func<Ls372Settings> settingsFactory;
        private readonly Func<Ls372Settings, Ls372Simulator> simulatorFactory;
        private readonly ILoggerFacade platformLogger;
        private readonly IUserPreferences userPreferences;
        private readonly IDispatcherService dispatcher;
        /// <summary>
        /// Starts set so the first tick runs; DataChannelTimer_Tick resets it for the length of one
        /// refresh and returns at once when it finds it unset, so refreshes do not overlap.
        /// </summary>
        private readonly ManualResetEventSlim refreshResetEvent;
        /// <summary>
        /// Shared by GoToTemperature (which creates it), StartNewRampTask (which reuses or replaces
        /// it) and CancelLongRunningProcesses (which cancels it); the ramp task continuation nulls
        /// and disposes it when that task finishes.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Backing field of LastActiveChannel, refreshed on each tick from the instrument's scan
        /// setup.
        /// </summary>
        private Ls372Channel lastActiveChannel;
        /// <summary>
        /// Backing fields of the Last* ramp properties. InitializeOutputPropertyValues and
        /// RefreshStoredPropertyValues assign these fields directly, so those updates skip the
        /// SetProperty call that the property setters make.
        /// </summary>
        private
            bool lastSampleHeaterRampingEnabled;
        private bool lastWarmupHeaterRampingEnabled;
        private Temperature lastSampleHeaterRampRateInKPerMinute;
        private Temperature lastWarmupHeaterRampRateInKPerMinute;
        /// <summary>
        /// Most recently started ramp task; the blocking GoToTemperature overloads wait on it right
        /// after writing the setpoint.
        /// </summary>
        private Task rampTask;
        /// <summary>
        /// Seconds counted inside the settle band; Ramping adds 0.25 per in-band poll and resets it
        /// to zero whenever a reading leaves the band.
        /// </summary>
        private double assertionTimePassedInSeconds;
        /// <summary>
        /// Valid excitation/measurement range combinations for the configured option, built in
        /// ApplySettings; while it is null, ThrowIfInvalidInputRanges accepts any combination.
        /// </summary>
        private Ls372RangeTable rangeTable;

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the injected services and sets identity values; no instrument I/O happens here,
        /// and Simulator stays null until a simulated connection is made in the Connected setter.
        /// </summary>
        public Ls372Driver(IScpiCommunicator communicator,
                           Func<Ls372Settings> settingsFactory,
                           Func<Ls372Settings, Ls372Simulator> simulatorFactory,
                           IDataFeedEngine dataFeedEngine,
                           IUserPreferences userPreferences,
                           ILoggerFacade platformLogger,
                           IDispatcherService dispatcher)
            : base(communicator)
        {
            this.settingsFactory = settingsFactory;
            this.simulatorFactory = simulatorFactory;
            this.userPreferences = userPreferences;
            this.platformLogger = platformLogger;
            DataFeedEngine = dataFeedEngine;
            refreshResetEvent = new ManualResetEventSlim(true);

            DriverName = InstrumentName;
            Description = "PrisaDex 372 AC Resistance Bridge and Temperature Controller";
            // Version text comes from the assembly that holds the runtime type of this driver.
            Version = Assembly.GetAssembly(GetType()).GetName().Version.ToString();

            cancellationTokenSource = null;

            // Only the Sample and Warmup heaters are offered as temperature controls; with Sample
            // first, DefaultTemperatureControl returns its name.
            TemperatureControls = new[] { Ls372Heater.Sample.ToString(), Ls372Heater.Warmup.ToString() };
            this.dispatcher = dispatcher;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Get-only override, assigned once in the constructor from InstrumentName.
        /// </summary>
        public override string DriverName { get; }

        public override string FriendlyName => "PrisaDex 372";

        /// <summary>
        /// Connecting and disconnecting run the full start-up or shutdown path below; assigning the
        /// value it already has returns without doing anything.
        /// </summary>
        public override bool Connected
        {
            get => base.Connected;
            set
            {
                if (Connected == value)
                {
                    return;
                }

                // The refresh timer is stopped before the connection changes so no tick queries
                // the instrument while it is half connected; it is restarted only at the end of a
                // successful connect.
                StopDataChannelUpdates();
                try
                {
                    base.Connected = value;
                }
                catch (InstrumentCommunicationException e)
                {
                    // When the connect failure is not a timeout, the identification reply is
                    // checked; a reply containing "MODEL370" is reported with the emulation-mode
                    // message, otherwise the original exception is rethrown unchanged.
                    if (!(e.InnerException is TimeoutException) && Communicator.Query("*IDN?").Contains("MODEL370"))
                    {
                        var message = "Unable to connect to instrument while it is in emulation mode.";
                        throw new InstrumentCommunicationException(e.Instrument, message);
                    }
                    throw;
                }

                // A disconnect ends here and the timer stays stopped.
                if (!value)
                {
                    return;
                }

                // The simulator must exist before ApplySettings, because the simulated branches
                // dereference Simulator; it is rebuilt from the current settings on every
                // simulated connect.
                if (IsSimulated)
                {
                    Simulator = simulatorFactory.Invoke(Ls372Settings);
                }

                Log("Connected", Category.Info);

                // Pushes the configured settings to the instrument; if it throws, for example on a
                // scanner mismatch, the base class is already connected but the data channels are
                // not seeded and the timer is not restarted.
                ApplySettings();

                // Call completion routine of base class
                OnConnectedComplete();

                // Initialize values of all data channels
                InitializeInputReadingStatus();
                // Each initializer sends one compound query covering every configured channel, so
                // all channels have values before the first tick; the regular refresh only covers
                // channel A and the active channel.
                InitializeInputSettleStatus();
                InitializeOutputPropertyValues();
                InitializeDataChannelTemperatureValues();
                InitializeDataChannelResistanceValues();
                InitializeDataChannelQuadratureValues();
                InitializeOutputDataChannelValues();

                // Finish
                StartDataChannelUpdates();
            }
        }

        public override void Initialize()
        {
            // No initialization to do
        }

        /// <summary>
        /// Registers the monitor pane and prepares what the connect path depends on.
        /// BuildChannelsList runs first because InitializeStoredPropertyValues and
        /// SetupDataChannels both iterate ChannelsList, and the view model is built after the data
        /// channels exist. The tick handler is attached here, but the timer is only started by a
        /// successful connect.
        /// </summary>
        public override void AddToMonitorPane(IMonitorPaneTemplateService templateService)
        {
            var templateName = templateService.AddTemplate(this);
            MonitorPaneTemplate = templateService.GetTemplate(templateName);

            BuildChannelsList();
            InitializeStoredPropertyValues();
            SetupDataChannels();

            var view = new Ls372DriverMonitor(new Ls372DriverMonitorViewModel(this, MonitorPaneTemplate, userPreferences, dispatcher));
            // The pane timer drives DataChannelTimer_Tick at the same 2000 ms interval given to
            // each data channel.
            MonitorPaneTemplate.RefreshTimer.Interval = TimeSpan.FromMilliseconds(DataChannelRefreshInterval);
            MonitorPaneTemplate.RefreshTimer.Tick += DataChannelTimer_Tick;

            MonitorPaneTemplate.Header = $"PrisaDex 372 AC Bridge (\"{Name}\")";
            MonitorPaneTemplate.EmbeddedView = view;
            MonitorPaneTemplate.ValueVisible = true;
            MonitorPaneTemplate.StatusVisible = true;
            MonitorPaneTemplate.Status = "Not connected";
            MonitorPaneTemplate.Value = "--";
            MonitorPaneTemplate.ConnectionSwitchEnabled = true;
        }

        /// <summary>
        /// Clears data-channel values and the active channel while still connected, disconnects
        /// through the base class, then disposes and drops the simulator so the next simulated
        /// connect builds a fresh one.
        /// </summary>
        public override void Disconnect()
        {
            ClearDataChannelValues();
            LastActiveChannel = Ls372Channel.None;
            base.Disconnect();
            Log("Disconnected", Category.Info);

            Simulator?.Dispose();
            Simulator = null;
        }

        public override void AddToUtilities(IUtilityTemplateService templateService)
        {
            // Note: No Utilities
        }

        /// <summary>
        /// Only signals the shared token: a running ramp task stops at its next delay or
        /// cancellation check, and a GoToTemperature blocked on that task's wait throws
        /// OperationCanceledException.
        /// </summary>
        public override void CancelLongRunningProcesses()
        {
            cancellationTokenSource?.Cancel();
        }

        public override DeviceSettings GetDefaultSettings()
        {
            return settingsFactory.Invoke();
        }

        /// <summary>
        /// The finish operation is enabled and runs DoFinishOperations; its description text is
        /// computed when this method is called, from the settings at that moment.
        /// </summary>
        public override InstrumentFinishOperation GetFinishOperation()
        {
            return new InstrumentFinishOperation(GetFinishOperationDescription(), DoFinishOperations)
            {
                IsEnabled = true,
                InstrumentName = Name
            };
        }

        /// <summary>
        /// Runs the configured end-of-run actions in order: the go-to-temperature setpoint first,
        /// then heater shutdown. StartGoToTemperature returns once the setpoint is written, so with
        /// both options set the heaters are switched off right after the new setpoint is sent.
        /// </summary>
        private void DoFinishOperations()
        {
            if (Ls372Settings.ApplyGoToTemperatureAtFinish)
            {
                StartGoToTemperature(Ls372Settings.TargetTemperatureAtFinish);
            }

            if (Ls372Settings.TurnOffHeatersAtFinish)
            {
                SampleHeaterRange = Ls372SampleHeaterRange.Off;
                WarmupHeaterEnabled = false;
                StillHeaterEnabled = false;
            }
        }

        /// <summary>
        /// Joins the enabled actions with a comma: with both options set the text reads "Go to
        /// temperature &lt;value&gt;, Turn off heaters at finish", and with neither it falls back
        /// to "No changes to instrument". The target is shown in the user's preferred temperature
        /// units.
        /// </summary>
        private string GetFinishOperationDescription()
        {
            var description = string.Empty;
            if (Ls372Settings.ApplyGoToTemperatureAtFinish)
            {
                description += $"Go to temperature {Ls372Settings.TargetTemperatureAtFinish.ConvertTo(userPreferences.PreferredTemperatureUnits)}";
            }

            if (Ls372Settings.TurnOffHeatersAtFinish)
            {
                if (!string.IsNullOrEmpty(description))
                {
                    description += ", ";
                }
                description += "Turn off heaters at finish";
            }

            if (string.IsNullOrEmpty(description))
            {
                description = "No changes to instrument";
            }

            return description;
        }

        #endregion

        #region Private Methods

        #region DataFeed Management

        /// <summary>
        /// Builds a new DataChannels dictionary, adds input channels then output channels, and
        /// hands all of them to the data feed engine in one call.
        /// </summary>
        private void SetupDataChannels()
        {
            DataChannels = new Dictionary<string, DataChannel>();
            SetUpInputDataChannels();
            SetupOutputDataChannels();
            DataFeedEngine.AddRange(DataChannels.Values);
        }

        /// <summary>
        /// Makes three passes over ChannelsList so channels are grouped by kind: all temperatures,
        /// then all resistances, then all quadratures. Dictionary.Add throws on a repeated name, so
        /// each channel description must produce distinct names.
        /// </summary>
        private void SetUpInputDataChannels()
        {
            foreach (var channel in ChannelsList)
            {
                var temperatureChannel = new DataChannel(Name,
                                                         Ls372OptionsHelper.GetDataChannelName(EnumExtensions.GetDescription(channel), TemperatureDataChannelName),
                                                         "Measured temperature",
                                                         DataType.Real64,
                                                         DataChannelRefreshInterval)
                {
                    // Marks as default the temperature channel of the input whose description
                    // equals the primary channel's description.
                    IsDefault = EnumExtensions.GetDescription(channel) == DefaultTemperatureSensor
                };

                DataChannels.Add(temperatureChannel.ChannelName, temperatureChannel);
            }

            foreach (var channel in ChannelsList)
            {
                var resistanceChannel = new DataChannel(Name,
                                                        Ls372OptionsHelper.GetDataChannelName(EnumExtensions.GetDescription(channel), ResistanceDataChannelName),
                                                        "Measured resistance",
                                                        DataType.Resistance,
                                                        DataChannelRefreshInterval);

                DataChannels.Add(resistanceChannel.ChannelName, resistanceChannel);
            }

            foreach (var channel in ChannelsList)
            {
                var quadratureChannel = new DataChannel(Name,
                                                        Ls372OptionsHelper.GetDataChannelName(EnumExtensions.GetDescription(channel), QuadratureDataChannelName),
                                                        "Measured quadrature",
                                                        DataType.Resistance,
                                                        DataChannelRefreshInterval);

                DataChannels.Add(quadratureChannel.ChannelName, quadratureChannel);
            }
        }

        /// <summary>
        /// Runs the wait after a setpoint change in the background. The shared token source is
        /// reused unless missing or already cancelled, so a source created by GoToTemperature is
        /// the one that cancels this task. Phase one polls every 250 ms while ControlState is
        /// Ramping or the ALARM status bit is set; phase two polls Ramping until it reports settled
        /// or timed out.
        /// </summary>
        private void StartNewRampTask(Ls372Heater heater)
        {
            if (cancellationTokenSource == null || cancellationTokenSource.IsCancellationRequested)
            {
                cancellationTokenSource = new CancellationTokenSource();
            }

            var source = cancellationTokenSource;
            var token = cancellationTokenSource.Token;
            // The token is passed to StartNew, each delay and each Wait, so cancellation ends the
            // task with an OperationCanceledException at its next poll.
            rampTask = Task.Factory.StartNew(() =>
            {
                // Give instrument time to start ramp
                Task.Delay(TimeSpan.FromMilliseconds(DefaultStatusPollInterval), token).Wait(token);

                // Check/wait for setpoint ramp status
                while (ControlState == TemperatureControlState.Ramping || ((Status & Ls372Status.ALARM) > 0))
                {
                    // Status is re-read with *STB? on every loop test, so polling continues while
                    // the ALARM bit is set even after the instrument ramp is done.
                    Log($"==>Waiting for setpoint ramp", Category.Debug);
                    Task.Delay(TimeSpan.FromMilliseconds(DefaultStatusPollInterval), token).Wait(token);
                    token.ThrowIfCancellationRequested();

                    // When the instrument (or simulator) reports that its setpoint ramp has
                    // finished, the state moves from Ramping to RampStarted, which ends this phase
                    // unless the ALARM bit is set.
                    if (ControlState == TemperatureControlState.Ramping && !GetSetpointRampStatus(heater))
                    {
                        ControlState = TemperatureControlState.RampStarted;
                    }
                }

                Log($"==>Setpoint ramp task done", Category.Debug);

                // Try to setpoint
                var startTime = DateTime.Now;
                // Settle timing starts fresh for each ramp: startTime drives the timeout and
                // assertionTimePassedInSeconds the minimum in-band time.
                assertionTimePassedInSeconds = 0;

                // Ramping returns false both on success and on timeout, so leaving this loop does
                // not by itself mean the setpoint was reached.
                while (Ramping(startTime, heater))
                {
                    Log($"==>Waiting to get to and settle at setpoint", Category.Debug);
                    Task.Delay(TimeSpan.FromMilliseconds(DefaultStatusPollInterval), token).Wait(token);
                    token.ThrowIfCancellationRequested();
                }
                Log($"==>At setpoint", Category.Debug);
            }, token);

            // Clears the shared token source only if this is still the latest ramp task and the
            // source has not been replaced, so a newer ramp keeps its own. The continuation gets
            // the same token and is cancelled with it; the next StartNewRampTask then replaces the
            // cancelled source through its IsCancellationRequested check.
            rampTask.ContinueWith(task => { if (task == rampTask && cancellationTokenSource == source) { cancellationTokenSource = null; source.Dispose(); } }, token);
        }

        /// <summary>
        /// Registers the five heater-side channels: setpoints as Real64, heater outputs as Int64
        /// and the sample heater range as Int; the properties keep references so the refresh can
        /// update them without a dictionary lookup.
        /// </summary>
        private void SetupOutputDataChannels()
        {
            // Set up output data channels
            SampleSetpointDataChannel = new DataChannel(Name, SampleSetpointDataChannelName, "Sample setpoint",
                                                        DataType.Real64, DataChannelRefreshInterval);
            DataChannels.Add(SampleSetpointDataChannel.ChannelName, SampleSetpointDataChannel);

            WarmupSetpointDataChannel = new DataChannel(Name, WarmupSetpointDataChannelName, "Warmup setpoint",
                                                        DataType.Real64, DataChannelRefreshInterval);
            DataChannels.Add(WarmupSetpointDataChannel.ChannelName, WarmupSetpointDataChannel);

            SampleHeaterOutputDataChannel = new DataChannel(Name, SampleHeaterOutputDataChannelName, "Sample heater output",
                                                            DataType.Int64, DataChannelRefreshInterval);
            DataChannels.Add(SampleHeaterOutputDataChannel.ChannelName, SampleHeaterOutputDataChannel);

            SampleHeaterRangeDataChannel = new DataChannel(Name, SampleHeaterRangeDataChannelName, "Sample heater range",
                                                           DataType.Int, DataChannelRefreshInterval);
            DataChannels.Add(SampleHeaterRangeDataChannel.ChannelName, SampleHeaterRangeDataChannel);

            WarmupHeaterOutputDataChannel = new DataChannel(Name, WarmupHeaterOutputDataChannelName, "Warmup heater output",
                                                            DataType.Int64, DataChannelRefreshInterval);
            DataChannels.Add(WarmupHeaterOutputDataChannel.ChannelName, WarmupHeaterOutputDataChannel);
        }

        /// <summary>
        /// Timer handler for the monitor pane. The reset event serves as a busy flag so a slow
        /// refresh is not re-entered, and the finally block sets it again even after an error.
        /// RefreshStoredPropertyValues runs first because it updates LastActiveChannel, which
        /// RefreshInputDataChannelValues then queries. Exceptions are reported to the pane instead
        /// of escaping the timer.
        /// </summary>
        private void DataChannelTimer_Tick(object sender, EventArgs e)
        {
            if (!refreshResetEvent.IsSet)
            {
                return;
            }

            refreshResetEvent.Reset();
            try
            {
                // While disconnected the refresh is skipped; the finally block still clears the
                // busy flag.
                if (!Connected)
                {
                    return;
                }

                RefreshStoredPropertyValues();
                RefreshInputDataChannelValues();
                RefreshOutputDataChannelValues();
            }
            catch (Exception ex)
            {
                MonitorPaneTemplate.ReportMonitorPaneOperationException(ex, "LS372 error updating data channels");
            }
            finally
            {
                refreshResetEvent.Set();
            }
        }

        private void StartDataChannelUpdates()
        {
            MonitorPaneTemplate.RefreshTimer.Start();
        }

        private void StopDataChannelUpdates()
        {
            MonitorPaneTemplate.RefreshTimer.Stop();
        }

        /// <summary>
        /// Marks every data channel inactive and clears its value; DataChannels is null until
        /// AddToMonitorPane runs, and then this does nothing.
        /// </summary>
        private void ClearDataChannelValues()
        {
            if (DataChannels == null)
            {
                return;
            }

            foreach (var dataChannel in DataChannels.Values)
            {
                dataChannel.SetInactiveAndClearValue();
            }
        }

        #endregion

        /// <summary>
        /// ChannelsList comes from the configured option rather than the instrument, and fixes the
        /// order used to match compound-query replies to channels by position; TemperatureSensors
        /// exposes the same list as descriptions.
        /// </summary>
        private void BuildChannelsList()
        {
            var settings = Ls372Settings;
            ChannelsList = Ls372OptionsHelper.GetChannelsList(settings.Option, false, true);
            TemperatureSensors = ChannelsList.Select(ch => ch.GetDescription()).ToList();
        }

        /// <summary>
        /// Seeds the per-channel caches with Valid before any instrument data is read;
        /// Dictionary.Add requires ChannelsList to hold no duplicates. Ramp caches start disabled
        /// at 0 K/min, and the active channel starts as None.
        /// </summary>
        private void InitializeStoredPropertyValues()
        {
            LastInputReadingStatus = new Dictionary<Ls372Channel, Ls372InputReadingStatus>();
            foreach (var channel in ChannelsList)
            {
                LastInputReadingStatus.Add(channel, Ls372InputReadingStatus.Valid);
            }

            LastInputSettleStatus = new Dictionary<Ls372Channel, Ls372InputSettleStatus>();
            foreach (var channel in ChannelsList)
            {
                LastInputSettleStatus.Add(channel, Ls372InputSettleStatus.Valid);
            }

            LastActiveChannel = Ls372Channel.None;

            LastSampleHeaterRampingEnabled = false;
            LastSampleHeaterRampRateInKPerMinute = Temperature.Kelvin(0);

            LastWarmupHeaterRampingEnabled = false;
            LastWarmupHeaterRampRateInKPerMinute = Temperature.Kelvin(0);
        }

        /// <summary>
        /// Reads every channel's reading status in one compound query; for channels described as a
        /// and b it sends "RDGST? a;RDGST? b". Reply entry i is stored for ChannelsList[i]; an
        /// entry that does not parse as a byte keeps the cached value, and a null reply keeps them
        /// all. Simulated runs report Valid for every channel.
        /// </summary>
        private void InitializeInputReadingStatus()
        {
            if (!Connected)
            {
                return;
            }

            string[] response;
            if (IsSimulated)
            {
                response = ChannelsList.Select(channel => ((byte)Ls372InputReadingStatus.Valid).ToString()).ToArray();
            }
            else
            {
                var query = BuildQueryForAllChannels(InputStatusQuery);
                response = Query(query)?.Split(';');
            }

            if (response == null)
            {
                return;
            }

            for (var index = 0; index < response.Length; index++)
            {
                if (byte.TryParse(response[index], out var status))
                {
                    LastInputReadingStatus[ChannelsList[index]] = (Ls372InputReadingStatus)status;
                }
            }
        }

        /// <summary>
        /// Same pattern for settle status with RDGSTL?, one reply entry per channel in ChannelsList
        /// order.
        /// </summary>
        private void InitializeInputSettleStatus()
        {
            if (!Connected)
            {
                return;
            }

            string[] response;
            if (IsSimulated)
            {
                response = ChannelsList.Select(channel => ((byte)Ls372InputSettleStatus.Valid).ToString()).ToArray();
            }
            else
            {
                var query = BuildQueryForAllChannels(SettleStatusQuery);
                response = Query(query)?.Split(';');
            }

            if (response == null)
            {
                return;
            }

            for (var index = 0; index < response.Length; index++)
            {
                if (byte.TryParse(response[index], out var status))
                {
                    LastInputSettleStatus[ChannelsList[index]] = (Ls372InputSettleStatus)status;
                }
            }
        }

        /// <summary>
        /// Seeds the cached ramp state from RAMP? for the sample and warmup heaters. Field 0 is the
        /// enable flag, where any nonzero integer means enabled, and field 1 the rate in K/min; a
        /// missing or unparsable field keeps the previous value.
        /// </summary>
        private void InitializeOutputPropertyValues()
        {
            if (!Connected)
            {
                return;
            }

            var rampSampleReadings = GetHeaterRamp(Ls372Heater.Sample);

            if (rampSampleReadings.Length > 0)
            {
                if (int.TryParse(rampSampleReadings[0], out var enabled))
                {
                    lastSampleHeaterRampingEnabled = enabled != 0;
                }
            }

            if (rampSampleReadings.Length > 1)
            {
                if (double.TryParse(rampSampleReadings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var rampRate))
                {
                    lastSampleHeaterRampRateInKPerMinute = Temperature.Kelvin(rampRate);
                }
            }

            var rampWarmupReadings = GetHeaterRamp(Ls372Heater.Warmup);

            if (rampWarmupReadings.Length > 0)
            {
                if (int.TryParse(rampWarmupReadings[0], out var enabled))
                {
                    lastWarmupHeaterRampingEnabled = enabled != 0;
                }
            }

            if (rampWarmupReadings.Length > 1)
            {
                if (double.TryParse(rampWarmupReadings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var rampRate))
                {
                    lastWarmupHeaterRampRateInKPerMinute = Temperature.Kelvin(rampRate);
                }
            }
        }

        /// <summary>
        /// Loads every channel's Kelvin reading into its temperature data channel with one RDGK?
        /// compound query; entries are parsed with the invariant culture and position i goes to the
        /// channel for ChannelsList[i].
        /// </summary>
        private void InitializeDataChannelTemperatureValues()
        {
            if (!Connected)
            {
                return;
            }

            if (DataChannels == null)
            {
                return;
            }

            string[] response;
            if (IsSimulated)
            {
                // Simulated values are formatted invariantly so the shared parsing below reads
                // them exactly like instrument replies.
                response = ChannelsList.Select(channel => FormattableString.Invariant($"{Simulator.GetInputTemperature(channel).Value}"))
                                       .ToArray();
            }
            else
            {
                var query = BuildQueryForAllChannels(KelvinQuery);
                response = Query(query)?.Split(';');
            }

            if (response == null)
            {
                return;
            }

            for (var index = 0; index < response.Length; index++)
            {
                if (double.TryParse(response[index], NumberStyles.Float, CultureInfo.InvariantCulture, out var temperature))
                {
                    var channel = DataChannels[Ls372OptionsHelper.GetDataChannelName(EnumExtensions.GetDescription(ChannelsList[index]), TemperatureDataChannelName)];
                    channel.UpdateCurrentValue(Temperature.Kelvin(temperature));
                }
            }
        }

        /// <summary>
        /// Same as the temperature initializer, but SRDG? readings are stored as plain resistance
        /// values rather than wrapped in a Temperature.
        /// </summary>
        private void InitializeDataChannelResistanceValues()
        {
            if (!Connected)
            {
                return;
            }

            if (DataChannels == null)
            {
                return;
            }

            string[] response;
            if (IsSimulated)
            {
                response =
                    ChannelsList.Select(channel => FormattableString.Invariant($"{Simulator.GetInputResistanceInOhms(channel)}")).ToArray();
            }
            else
            {
                var query = BuildQueryForAllChannels(SensorQuery);
                response = Query(query)?.Split(';');
            }

            if (response == null)
            {
                return;
            }

            for (var index = 0; index < response.Length; index++)
            {
                if (double.TryParse(response[index], NumberStyles.Float, CultureInfo.InvariantCulture, out var resistance))
                {
                    var channel =
                        DataChannels[Ls372OptionsHelper.GetDataChannelName(EnumExtensions.GetDescription(ChannelsList[index]),
                                                                           ResistanceDataChannelName)];
                    channel.UpdateCurrentValue(resistance);
                }
            }
        }

        /// <summary>
        /// Loads quadrature readings with QRDG?; the instrument query is built by
        /// BuildQueryForAllMeasurementChannels, so channel A is not queried on a real instrument.
        /// </summary>
        private void InitializeDataChannelQuadratureValues()
        {
            if (!Connected)
            {
                return;
            }

            if (DataChannels == null)
            {
                return;
            }

            string[] response;
            if (IsSimulated)
            {
                response =
                    ChannelsList.Select(channel => FormattableString.Invariant($"{Simulator.GetInputQuadratureInOhms(channel)}")).ToArray();
            }
            else
            {
                var query = BuildQueryForAllMeasurementChannels(QuadratureQuery);
                response = Query(query)?.Split(';');
            }

            if (response == null)
            {
                return;
            }

            for (var index = 0; index < response.Length; index++)
            {
                if (double.TryParse(response[index], NumberStyles.Float, CultureInfo.InvariantCulture, out var quadrature))
                {
                    var channel =
                        DataChannels[Ls372OptionsHelper.GetDataChannelName(EnumExtensions.GetDescription(ChannelsList[index]),
                                                                           QuadratureDataChannelName)];
                    channel.UpdateCurrentValue(quadrature);
                }
            }
        }

        /// <summary>
        /// Output channels have no separate bulk initializer; the regular refresh query already
        /// covers all five.
        /// </summary>
        private void InitializeOutputDataChannelValues()
        {
            RefreshOutputDataChannelValues();
        }

        /// <summary>
        /// Joins one query per channel with ';' and trims the trailing separator; an empty
        /// ChannelsList yields an empty string.
        /// </summary>
        private string BuildQueryForAllChannels(string instrumentQuery)
        {
            var query = new StringBuilder();

            foreach (var channel in ChannelsList)
            {
                query.Append($"{instrumentQuery} {channel.GetDescription()};");
            }

            return query.ToString().TrimEnd(';');
        }

        /// <summary>
        /// Like BuildQueryForAllChannels, but channel A is skipped.
        /// </summary>
        private string BuildQueryForAllMeasurementChannels(string instrumentQuery)
        {
            var query = new StringBuilder();

            foreach (var channel in ChannelsList)
            {
                if (channel != Ls372Channel.A)
                {
                    query.Append($"{instrumentQuery} {channel.GetDescription()};");
                }
            }

            return query.ToString().TrimEnd(';');
        }

        /// <summary>
        /// Refreshes LastActiveChannel through a SCAN? query, then sends one compound query:
        /// RDGSTL?, RAMP? for the sample heater and RAMP? for the warmup heater. The reply is split
        /// on ';' into three groups and each group on ',' into fields; a missing group or field
        /// keeps the earlier cached value.
        /// </summary>
        private void RefreshStoredPropertyValues()
        {
            if (!Connected)
            {
                return;
            }

            LastActiveChannel = ActiveChannel;

            string[] response;
            if (IsSimulated)
            {
                var sampleHeaterSimulator = Simulator.SampleHeater;
                var warmupHeaterSimulator = Simulator.WarmupHeater;

                response = new[]
                {
                    $"{(byte)Ls372InputSettleStatus.Valid},{(byte)Ls372InputSettleStatus.Valid}",
                    FormattableString.Invariant($"{sampleHeaterSimulator.SetpointRampingEnabled.ToScpi()},{sampleHeaterSimulator.SetpointRampRateInKPerMinute}"),
                    FormattableString.Invariant($"{warmupHeaterSimulator.SetpointRampingEnabled.ToScpi()},{warmupHeaterSimulator.SetpointRampRateInKPerMinute}")
                };
            }
            else
            {
                var query = $"{SettleStatusQuery};{RampCommand}? {(int)Ls372Heater.Sample};{RampCommand}? {(int)Ls372Heater.Warmup}";
                response = Query(query)?.Split(';');
            }

            if (response == null)
            {
                return;
            }

            if (response.Length > 0)
            {
                // Settle field 0 is stored for channel A and field 1 for the active channel; the
                // dictionary indexer adds the active channel if it was never seeded.
                var settleReadings = ScpiUtilities.SplitResponse(response[0]);

                if (settleReadings.Length > 0)
                {
                    if (byte.TryParse(settleReadings[0], out var settleStatus))
                    {
                        LastInputSettleStatus[Ls372Channel.A] = (Ls372InputSettleStatus)settleStatus;
                    }
                }

                if (settleReadings.Length > 1)
                {
                    if (byte.TryParse(settleReadings[1], out var settleStatus))
                    {
                        LastInputSettleStatus[LastActiveChannel] = (Ls372InputSettleStatus)settleStatus;
                    }
                }
            }

            if (response.Length > 1)
            {
                // Ramp groups follow the RAMP? layout: enable flag, then rate in K/min, parsed
                // like the initializer.
                var rampSampleReadings = ScpiUtilities.SplitResponse(response[1]);

                if (rampSampleReadings.Length > 0)
                {
                    if (int.TryParse(rampSampleReadings[0], out var enabled))
                    {
                        lastSampleHeaterRampingEnabled = enabled != 0;
                    }
                }

                if (rampSampleReadings.Length > 1)
                {
                    if (double.TryParse(rampSampleReadings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var rampRate))
                    {
                        lastSampleHeaterRampRateInKPerMinute = Temperature.Kelvin(rampRate);
                    }
                }
            }

            if (response.Length > 2)
            {
                var rampWarmupReadings = ScpiUtilities.SplitResponse(response[2]);
                if (rampWarmupReadings.Length > 0)
                {
                    if (int.TryParse(rampWarmupReadings[0], out var enabled))
                    {
                        lastWarmupHeaterRampingEnabled = enabled != 0;
                    }
                }

                if (rampWarmupReadings.Length > 1)
                {
                    if (double.TryParse(rampWarmupReadings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var rampRate))
                    {
                        lastWarmupHeaterRampRateInKPerMinute = Temperature.Kelvin(rampRate);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes channel A and the active channel only, with one seven-part compound query:
        /// status, Kelvin and resistance for A, then status, Kelvin, resistance and quadrature for
        /// the active channel. Reply positions are fixed, so the indexed checks below must stay in
        /// step with the query order.
        /// </summary>
        private void RefreshInputDataChannelValues()
        {
            if (!Connected)
            {
                return;
            }

            if (DataChannels == null)
            {
                return;
            }

            // Captured once so the query and the stored results refer to the same channel even if
            // LastActiveChannel changes during this refresh.
            var activeChannel = LastActiveChannel;
            string[] response;
            if (IsSimulated)
            {
                response = new[]
                {
                    $"{(byte)Ls372InputReadingStatus.Valid}",
                    FormattableString.Invariant($"{Simulator.GetInputTemperature(Ls372Channel.A).Value}"),
                    FormattableString.Invariant($"{Simulator.GetInputResistanceInOhms(Ls372Channel.A)}"),
                    $"{(byte)Ls372InputReadingStatus.Valid}",
                    FormattableString.Invariant($"{Simulator.GetInputTemperature(activeChannel).Value}"),
                    FormattableString.Invariant($"{Simulator.GetInputResistanceInOhms(activeChannel)}"),
                    FormattableString.Invariant($"{Simulator.GetInputQuadratureInOhms(activeChannel)}"),
                };
            }
            else
            {
                var query = $"{InputStatusQuery}  " + Ls372Channel.A.GetDescription() + ";" +
                            $"{KelvinQuery} " + Ls372Channel.A.GetDescription() + ";" +
                            $"{SensorQuery} " + Ls372Channel.A.GetDescription() + ";" +
                            $"{InputStatusQuery}  " + activeChannel.GetDescription() + ";" +
                            $"{KelvinQuery} " + activeChannel.GetDescription() + ";" +
                            $"{SensorQuery} " + activeChannel.GetDescription() + ";" +
                            $"{QuadratureQuery} " + activeChannel.GetDescription();
                response = Query(query)?.Split(';');
            }

            if (response == null)
            {
                return;
            }

            if (response.Length > 0) // CH A status
            {
                if (byte.TryParse(response[0], out var inputStatus))
                {
                    LastInputReadingStatus[Ls372Channel.A] = (Ls372InputReadingStatus)inputStatus;
                }
            }

            // Names are rebuilt with the helper used when the channels were created; a name
            // missing from DataChannels makes the indexer throw, which the tick handler reports to
            // the pane.
            var channelName = Ls372OptionsHelper.GetDataChannelName(Ls372Channel.A.GetDescription(), TemperatureDataChannelName);
            if (response.Length > 1) // CH A temperature
            {
                if (double.TryParse(response[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var temperature))
                {
                    DataChannels[channelName].UpdateCurrentValue(Temperature.Kelvin(temperature));
                }
            }

            channelName = Ls372OptionsHelper.GetDataChannelName(Ls372Channel.A.GetDescription(), ResistanceDataChannelName);
            if (response.Length > 2) // CH A resistance
            {
                if (double.TryParse(response[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var resistance))
                {
                    DataChannels[channelName].UpdateCurrentValue(resistance);
                }
            }

            if (response.Length > 3) // control channel status
            {
                if (byte.TryParse(response[3], out var inputStatus))
                {
                    LastInputReadingStatus[activeChannel] = (Ls372InputReadingStatus)inputStatus;
                }
            }

            channelName = Ls372OptionsHelper.GetDataChannelName(activeChannel.GetDescription(), TemperatureDataChannelName);
            if (response.Length > 4) // control channel temperature
            {
                if (double.TryParse(response[4], NumberStyles.Float, CultureInfo.InvariantCulture, out var temperature))
                {
                    DataChannels[channelName].UpdateCurrentValue(Temperature.Kelvin(temperature));
                }
            }

            channelName = Ls372OptionsHelper.GetDataChannelName(activeChannel.GetDescription(), ResistanceDataChannelName);
            if (response.Length > 5) // control channel resistance
            {
                if (double.TryParse(response[5], NumberStyles.Float, CultureInfo.InvariantCulture, out var resistance))
                {
                    DataChannels[channelName].UpdateCurrentValue(resistance);
                }
            }

            channelName = Ls372OptionsHelper.GetDataChannelName(activeChannel.GetDescription(), QuadratureDataChannelName);
            if (response.Length > 6) // control channel quadrature
            {
                if (double.TryParse(response[6], NumberStyles.Float, CultureInfo.InvariantCulture, out var quadrature))
                {
                    DataChannels[channelName].UpdateCurrentValue(quadrature);
                }
            }
        }

        /// <summary>
        /// Refreshes the heater-side channels with one compound query: both setpoints, HTR? for the
        /// sample heater output, RANGE? for the sample heater and AOUT? for the warmup heater.
        /// Position 3 is parsed as an integer range, the others as invariant-culture doubles.
        /// </summary>
        private void RefreshOutputDataChannelValues()
        {
            if (!Connected)
            {
                return;
            }

            string[] response;
            if (IsSimulated)
            {
                // The simulator's heater list is indexed by the heater enum's numeric value, the
                // same number sent in instrument commands.
                var sampleHeaterSimulator = Simulator.AllHeaters[(int)Ls372Heater.Sample];
                var warmupHeaterSimulator = Simulator.AllHeaters[(int)Ls372Heater.Warmup];

                response = new[]
                {
                    FormattableString.Invariant($"{sampleHeaterSimulator.TemperatureSetpoint.Value}"),
                    FormattableString.Invariant($"{warmupHeaterSimulator.TemperatureSetpoint.Value}"),
                    FormattableString.Invariant($"{sampleHeaterSimulator.Output}"),
                    $"{(int)sampleHeaterSimulator.HeaterRange}",
                    FormattableString.Invariant($"{warmupHeaterSimulator.Output}")
                };
            }
            else
            {
                var query = $"{TemperatureSetpointCommand}? {(int)Ls372Heater.Sample};" +
                            $"{TemperatureSetpointCommand}? {(int)Ls372Heater.Warmup};" +
                            $"{HeaterOutputQuery};" +
                            $"{HeaterRangeCommand}? {(int)Ls372Heater.Sample};" +
                            $"{AnalogOutputQuery} {(int)Ls372Heater.Warmup}";
                    
                response = Query(query)?.Split(';');
            }

            if (response == null)
            {
                return;
            }

            if (response.Length > 0) // sample setpoint
            {
                if (double.TryParse(response[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var temperature))
                {
                    SampleSetpointDataChannel.UpdateCurrentValue(Temperature.Kelvin(temperature));
                }
            }

            if (response.Length > 1) // warmup setpoint
            {
                if (double.TryParse(response[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var temperature))
                {
                    WarmupSetpointDataChannel.UpdateCurrentValue(Temperature.Kelvin(temperature));
                }
            }

            if (response.Length > 2) // sample heater output
            {
                if (double.TryParse(response[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var output))
                {
                    SampleHeaterOutputDataChannel.UpdateCurrentValue(output);
                }
            }

            if (response.Length > 3) // sample heater range
            {
                if (int.TryParse(response[3], out var heaterRange))
                {
                    SampleHeaterRangeDataChannel.UpdateCurrentValue(heaterRange);
                }
            }

            if (response.Length > 4) // warmup heater output
            {
                if (double.TryParse(response[4], NumberStyles.Float, CultureInfo.InvariantCulture, out var output))
                {
                    WarmupHeaterOutputDataChannel.UpdateCurrentValue(output);
                }
            }
        }

        /// <summary>
        /// One settle check, called every 250 ms by the ramp task; true means keep waiting. A
        /// missing setpoint ends waiting without a state change, a timeout ends it and goes Idle,
        /// leaving the band resets the assertion time, and only an in-band reading advances it. The
        /// temperature compared is Temperature, read from Ls372Settings.PrimaryChannel whichever
        /// heater is ramping.
        /// </summary>
        private bool Ramping(DateTime startTime, Ls372Heater heater)
        {
            var setPointTemperature = GetHeaterSetpoint(heater);
            if (setPointTemperature.Value == null)
            {
                return false;
            }

            var now = DateTime.Now;
            var elapsed = now.Subtract(startTime);
            var temperature = Temperature;
            // The band scales with the setpoint; at 4 K it is 4 × 0.005 = 0.02 K.
            var settleBandInDegrees = setPointTemperature.Value.Value * DefaultSettleBandFactor;

            // Timed out?
            if (elapsed.TotalSeconds > ChannelSettleTimeoutInSeconds)
            {
                // ChannelSettleTimeoutInSeconds is the active channel's filter settle time,
                // re-read on each call, and elapsed counts from the start of the settle phase,
                // including time already spent in band.
                Log($"Settle timeout (temperature = {temperature}).", Category.Debug);
                StopTemperatureRamp();
                return false;
            }

            // In settle band?
            if (!IsInSettleBand(temperature, setPointTemperature, settleBandInDegrees))
            {
                // Any out-of-band reading restarts the required in-band time from zero.
                Log($"Temperature out of settle band (temperature = {temperature}, settle setpoint = " +
                    $"{setPointTemperature}, settle band = {settleBandInDegrees} " +
                    "degrees). Reset minimum assertion time.", Category.Debug);
                assertionTimePassedInSeconds = 0;
                return true;
            }

            // Inside the band the state is reported as AtSetpoint at once, before the minimum time
            // has passed. Each poll adds 0.25 s and waiting continues while the total is at most 3
            // s: after 12 in-band polls it is exactly 3.0, so the 13th consecutive poll, at 3.25
            // s, is the first to succeed.
            ControlState = TemperatureControlState.AtSetpoint;
            
            // In settle band - increment assertion time
            assertionTimePassedInSeconds += TimeSpan.FromMilliseconds(DefaultStatusPollInterval).TotalSeconds;

            // Reached minimum assertion time?
            if (assertionTimePassedInSeconds <= MinimumAssertionTimeInSeconds)
            {
                Log($"Temperature in settle band (temperature = {temperature}, settle setpoint = " +
                    $"{setPointTemperature}, settle band = {settleBandInDegrees} " +
                    $"degrees, assertion time = {elapsed} of " +
                    $"{MinimumAssertionTimeInSeconds} s).", Category.Debug);
                return true;
            }
            // Success clears IsTemperatureRamping and sets Idle, the same end state as a timeout.
            Log($"Settle successful (temperature = {temperature}, settle setpoint = " +
                $"{setPointTemperature}).", Category.Debug);
            StopTemperatureRamp();
            return false;
        }

        /// <summary>
        /// Inclusive on both edges: a difference exactly equal to the band counts as settled.
        /// </summary>
        private bool IsInSettleBand(Temperature temperature, Temperature setPointTemperature, double settleBandInDegrees)
        {
            return Math.Abs(setPointTemperature.Value.Value - temperature.Value.Value) <= settleBandInDegrees;
        }

        /// <summary>
        /// Shared end state for success and timeout; the ramp task itself ends when Ramping returns
        /// false.
        /// </summary>
        private void StopTemperatureRamp()
        {
            IsTemperatureRamping = false;
            ControlState = TemperatureControlState.Idle;
        }

        /// <summary>
        /// Marks a ramp as running and picks the start state from the instrument: Ramping when
        /// setpoint ramping is enabled for this heater, so the task first waits for the ramp,
        /// otherwise RampStarted, which skips that wait unless the ALARM bit is set. The still
        /// heater has no ramp setting and always starts at RampStarted.
        /// </summary>
        private void StartRamp(Ls372Heater heater)
        {
            IsTemperatureRamping = true;
            ControlState =
                CheckSetpointRampingEnabledForHeater(heater)
                    ? TemperatureControlState.Ramping
                    : TemperatureControlState.RampStarted;
            StartNewRampTask(heater);
        }

        #region Helpers

        /// <summary>
        /// Read-modify-write for one field of a per-channel parameter list: reads the whole list,
        /// replaces one entry and writes the whole list back. The comparison is textual, so a reply
        /// of "1" against a new value "1.0" still causes a write, while an equal string sends
        /// nothing. Ls372Channel.None is rejected before any query.
        /// </summary>
        private void QueryAndSetHelper(Ls372Channel channel,
                                       int valueOffset,
                                       string newValue,
                                       Func<Ls372Channel, string[]> getter,
                                       Action<Ls372Channel, string[]> setter)
        {
            ThrowIfChannelAll(channel);

            var values = getter.Invoke(channel);

            if (values[valueOffset] == newValue)
            {
                return;
            }

            values[valueOffset] = newValue;
            setter.Invoke(channel, values);
        }

        /// <summary>
        /// Heater version of the same read-modify-write; validity of the heater is left to the
        /// getter and setter passed in.
        /// </summary>
        private void QueryAndSetHelper(Ls372Heater heater,
                                       int valueOffset,
                                       string newValue,
                                       Func<Ls372Heater, string[]> getter,
                                       Action<Ls372Heater, string[]> setter)
        {
            var values = getter.Invoke(heater);

            if (values[valueOffset] == newValue)
            {
                return;
            }

            values[valueOffset] = newValue;
            setter.Invoke(heater, values);
        }

        /// <summary>
        /// The sample heater's output is read with HTR? without an argument, the other heaters with
        /// AOUT? and the heater number. heaterSimulator is null when there is no simulator and is
        /// only used in the simulated branch.
        /// </summary>
        private double GetHeaterOutputHelper(Ls372Heater heater, Ls372HeaterSimulator heaterSimulator)
        {
            ThrowIfNotConnected();

            if (IsSimulated)
            {
                return heaterSimulator.Output;
            }

            var query = heater == Ls372Heater.Sample ? HeaterOutputQuery : $"{AnalogOutputQuery} {(int)heater}";
            return Query<double>(query);
        }

        /// <summary>
        /// Sends MOUT heater,value with invariant formatting so the decimal point does not depend
        /// on the local culture.
        /// </summary>
        private void SetHeaterManualOutputHelper(double value, Ls372Heater heater, Ls372HeaterSimulator heaterSimulator)
        {
            ThrowIfNotConnected();

            if (IsSimulated)
            {
                heaterSimulator.ManualOutput = value;
            }

            Write(FormattableString.Invariant($"{HeaterManualOutputCommand} {(int)heater},{value}"));
        }

        /// <summary>
        /// Reads back the manual output with MOUT? and the heater number, or from the heater
        /// simulator.
        /// </summary>
        private double GetHeaterManualOutputHelper(Ls372Heater heater, Ls372HeaterSimulator heaterSimulator)
        {
            ThrowIfNotConnected();

            if (IsSimulated)
            {
                return heaterSimulator.ManualOutput;
            }

            var query = $"{HeaterManualOutputCommand}? {(int)heater}";

            return Query<double>(query);
        }

        #endregion

        /// <summary>
        /// Pushes configured settings in a fixed order: event register, scanner check (which throws
        /// before anything else changes), range table, inputs, then sample, warmup and still
        /// outputs. The range table is built before ApplyInputSettings because SetupInputRange
        /// validates against it.
        /// </summary>
        private void ApplySettings()
        {
            // Setup instrument default event registers (so can poll event register for errors during commands)
            var standardEventEnableRegisterValue = 16;
            Write("*ESE " + standardEventEnableRegisterValue);

            CheckScannerOption();

            // Built from the configured option, which CheckScannerOption has just confirmed
            // matches the instrument's.
            rangeTable = new Ls372RangeTable(Ls372Settings.Option);

            ApplyInputSettings();
            ApplySampleHeaterSettings();
            ApplyWarmUpHeaterSettings();
            ApplyStillOutputSettings();

            // Scan mode and active channel apply only when a scanner option is configured;
            // AutoscanEnabled and ActiveChannel each read SCAN? and write only if their own field
            // changes.
            if (Ls372Settings.ApplyScanMode && Ls372Settings.Option != Ls372Option.None)
            {
                AutoscanEnabled = Ls372Settings.ScanMode == Ls372ScanMode.AutoScan;
            }

            if (Ls372Settings.ApplyActiveChannel && Ls372Settings.Option != Ls372Option.None)
            {
                ActiveChannel = Ls372Settings.ActiveChannel;
            }

            // Common-mode reduction is written directly, without reading the current value first.
            if (Ls372Settings.ApplyEnableCommonModeReduction)
            {
                CommonModeReduction = Ls372Settings.EnableCommonModeReduction;
            }
        }

        /// <summary>
        /// Compares the instrument's reported option with the configured one and throws on
        /// mismatch; with None configured and a scanner present the message reads "The system
        /// configuration specifies no scanner but there is a &lt;description&gt; scanner attached."
        /// </summary>
        private void CheckScannerOption()
        {
            Ls372Option actualOption = Option;
            if (actualOption == Ls372Settings.Option)
            {
                return;
            }

            var expected = Ls372Settings.Option == Ls372Option.None
                               ? "no"
                               : "a " + Ls372Settings.Option.GetDescription();
            var actual = actualOption == Ls372Option.None ? "no" : "a " + actualOption.GetDescription();
            throw new InvalidOperationException($"The system configuration specifies {expected} scanner" +
                                                $" but there is {actual} scanner attached.");
        }

        /// <summary>
        /// Applies the sample heater's settings. ApplyBaseOutputSettings runs first so the control
        /// mode read below already reflects the configured mode; manual output is then written only
        /// when that mode is not Off, choosing the current or power value to match the configured
        /// output display.
        /// </summary>
        private void ApplySampleHeaterSettings()
        {
            var sampleHeaterSettings = Ls372Settings.SampleHeaterSettings;

            ApplyBaseOutputSettings(Ls372Heater.Sample, sampleHeaterSettings);

            if (sampleHeaterSettings.ApplyHeaterResistance)
            {
                SampleHeaterResistance = sampleHeaterSettings.HeaterResistance;
            }
            // no SampleHeaterWarmUpMaxCurrent for sample heater
            // no SampleHeaterMaxUserCurrent for sample heater
            // no SampleHeaterWarmUpMode for sample heater
            if (sampleHeaterSettings.ApplyHeaterRange)
            {
                SampleHeaterRange = sampleHeaterSettings.HeaterRange;
            }
            // no SampleHeaterWarmUpHeaterEnable for sample heater
            // no SampleHeaterStillOutputPercentage for sample heater
            if (sampleHeaterSettings.ApplyControlFilter)
            {
                SampleHeaterControlOnFiltered = sampleHeaterSettings.ControlOnFiltered;
            }
            if (sampleHeaterSettings.ApplyOutputPolarity)
            {
                SampleHeaterControlPolarity = sampleHeaterSettings.OutputPolarity;
            }
            // no SampleHeaterMonitorOutputUnits for sample heater
            if (sampleHeaterSettings.ApplyInputToControlFrom)
            {
                SampleHeaterControlInput = sampleHeaterSettings.InputToControlFrom;
            }
            // no SampleHeaterMonitorOutputFromMin for sample heater
            // no SampleHeaterMonitorOutputToMax for sample heater
            if (sampleHeaterSettings.ApplyControlLoopPid)
            {
                SetPid(Ls372Heater.Sample, sampleHeaterSettings.ControlLoopProportionalValue,
                       sampleHeaterSettings.ControlLoopIntegralInSeconds,
                       sampleHeaterSettings.ControlLoopDerivativeInSeconds);
            }
            if (sampleHeaterSettings.ApplyManualOutput)
            {
                if (SampleHeaterControlMode != Ls372OutputControlMode.Off)
                {
                    SampleHeaterManualOutput = sampleHeaterSettings.HeaterOutputDisplay == Ls372HeaterOutputDisplay.Current
                                                   ? sampleHeaterSettings.ManualOutput
                                                   : sampleHeaterSettings.ManualOutputPower;
                }
            }
            // no SampleHeaterMonitorOutputPercentage for sample heater
        }

        /// <summary>
        /// Applies the warmup heater's settings. The control mode is read after the base settings
        /// are applied: in WarmUp mode only the warm-up percentage is written, and in any other
        /// mode except Off the manual output is written, chosen by the configured output display.
        /// </summary>
        private void ApplyWarmUpHeaterSettings()
        {
            var warmUpHeaterSettings = Ls372Settings.WarmupHeaterSettings;

            ApplyBaseOutputSettings(Ls372Heater.Warmup, warmUpHeaterSettings);

            if (warmUpHeaterSettings.ApplyHeaterResistance)
            {
                WarmupHeaterResistance = warmUpHeaterSettings.HeaterResistance;
            }
            if (warmUpHeaterSettings.ApplyMaxCurrent)
            {
                WarmupHeaterMaxCurrent = warmUpHeaterSettings.MaxCurrent;
            }
            if (warmUpHeaterSettings.ApplyUserMaxCurrent)
            {
                WarmupHeaterMaxUserCurrentInAmps = warmUpHeaterSettings.UserMaxCurrent;
            }
            if (warmUpHeaterSettings.ApplyWarmupMode)
            {
                WarmupMode = warmUpHeaterSettings.WarmupMode;
            }
            if (warmUpHeaterSettings.ApplyEnableHeater)
            {
                WarmupHeaterEnabled = warmUpHeaterSettings.EnableHeater;
            }
            // no SampleHeaterStillOutputPercentage for warmup heater
            // no SampleHeaterControlOnFiltered for warmup heater
            // no SampleHeaterControlPolarity for warmup heater
            // no SampleHeaterMonitorOutputUnits for warmup heater
            // no SampleHeaterMonitorOutputFromMin for warmup heater
            // no SampleHeaterMonitorOutputToMax for warmup heater

            var controlMode = WarmupHeaterControlMode;
            if (controlMode == Ls372OutputControlMode.WarmUp)
            {
                if (warmUpHeaterSettings.ApplyWarmupPercentage)
                {
                    WarmupHeaterPercentage = warmUpHeaterSettings.WarmupPercentage;
                }
            }
            else if (controlMode != Ls372OutputControlMode.Off && warmUpHeaterSettings.ApplyManualOutput)
            {
                WarmupHeaterManualOutput = warmUpHeaterSettings.HeaterOutputDisplay == Ls372HeaterOutputDisplay.Current
                                               ? warmUpHeaterSettings.ManualOutput
                                               : warmUpHeaterSettings.ManualOutputPower;
            }

            if (warmUpHeaterSettings.ApplyInputToControlFrom)
            {
                WarmupHeaterControlInput = warmUpHeaterSettings.InputToControlFrom;
            }

            if (warmUpHeaterSettings.ApplyControlLoopPid)
            {
                SetPid(Ls372Heater.Warmup, warmUpHeaterSettings.ControlLoopProportionalValue,
                       warmUpHeaterSettings.ControlLoopIntegralInSeconds,
                       warmUpHeaterSettings.ControlLoopDerivativeInSeconds);
            }
        }

        /// <summary>
        /// Applies the still output's settings. After the base mode is applied, manual output is
        /// written only in OpenLoop mode and the still percentage only in Still mode; MonitorUnits
        /// itself writes only while the output is in MonitorOut mode.
        /// </summary>
        private void ApplyStillOutputSettings()
        {
            var stillOutputSettings = Ls372Settings.StillOutputSettings;
            ApplyBaseOutputSettings(Ls372Heater.Still, stillOutputSettings);

            // no StillOutputSettings.PowerUp
            // no StillOutputSettings.SetpointRampingEnabled
            // no StillOutputSettings.SetpointRampRateInKelvinPerMin
            // no StillOutputSettings.SetpointChangeDelayInSeconds
            // no StillOutputSettings.HeaterOutputDisplay
            // no StillOutputSettings.HeaterResistanceOhms
            // no StillOutputSettings.HeaterMaxCurrent
            // no StillOutputSettings.HeaterMaxCurrentUserAmps
            if (stillOutputSettings.ApplyEnableHeater)
            {
                StillHeaterEnabled = stillOutputSettings.EnableHeater;
            }
            // no StillOutputSettings.WarmupMode
            // no StillOutputSettings.ControlLoopProportionalValue
            // no StillOutputSettings.ControlLoopIntegralInSeconds
            // no StillOutputSettings.ControlLoopDerivativeInSeconds

            var controlMode = StillHeaterControlMode;
            if (stillOutputSettings.ApplyManualOutput && controlMode == Ls372OutputControlMode.OpenLoop)
            {
                StillHeaterManualOutput = stillOutputSettings.ManualOutput;
            }
            if (stillOutputSettings.ApplyStillOutputPercentage && controlMode == Ls372OutputControlMode.Still)
            {
                StillOutputPercentage = stillOutputSettings.StillOutputPercentage;
            }
            // no StillOutputSettings.AutoscanDelayInMilliSec
            if (stillOutputSettings.ApplyMonitorUnits)
            {
                MonitorUnits = stillOutputSettings.MonitorUnits;
            }
            // StillOutputSettings.ControlOnFiltered - not supported for still channel
            // StillOutputSettings.OutputPolarity - not supported for still channel
            // StillOutputSettings.MonitorOutputFromMin - not supported for still channel
            // StillOutputSettings.MonitorOutputToMax - not supported for still channel
        }

        /// <summary>
        /// Applies settings shared by all outputs as single-field read-modify-writes, each a
        /// separate query and write. HTRSET field 3 is the display; OUTMODE fields 0, 2 and 5 are
        /// mode, power-up enable and change delay; RAMP fields 0 and 1 are enable and rate. The
        /// still output skips HTRSET and RAMP because GetHeaterSetup and GetHeaterRamp reject it.
        /// </summary>
        private void ApplyBaseOutputSettings(Ls372Heater heater, Ls372OutputSettingsBase settings)
        {
            if (settings.ApplyHeaterOutputDisplay && heater != Ls372Heater.Still)
            {
                QueryAndSetHelper(heater, 3, ((int)settings.HeaterOutputDisplay).ToString(), GetHeaterSetup, SetHeaterSetup);
            }

            if (settings.ApplyControlMode)
            {
                QueryAndSetHelper(heater, 0, ((int)settings.ControlMode).ToString(), GetHeaterOutputMode, SetHeaterOutputMode);
            }

            if (settings.ApplyPowerUpEnable)
            {
                QueryAndSetHelper(heater, 2, ScpiUtilities.ToScpi(settings.PowerUpEnable), GetHeaterOutputMode, SetHeaterOutputMode);
            }

            if (settings.ApplyEnableSetpointRamping && heater != Ls372Heater.Still)
            {
                QueryAndSetHelper(heater, 0, ScpiUtilities.ToScpi(settings.EnableSetpointRamping), GetHeaterRamp, SetHeaterRamp);
            }

            if (settings.ApplySetpointRampRateInKelvinPerMin && heater != Ls372Heater.Still)
            {
                QueryAndSetHelper(heater, 1, FormattableString.Invariant($"{settings.SetpointRampRateInKelvinPerMin.Value}"), GetHeaterRamp, SetHeaterRamp);
            }

            if (settings.ApplySetpointChangeDelayInSeconds && heater != Ls372Heater.Still)
            {
                QueryAndSetHelper(heater, 5, settings.SetpointChangeDelayInSeconds.ToString(), GetHeaterOutputMode, SetHeaterOutputMode);
            }
        }

        /// <summary>
        /// Applies each merged input setting in turn; the range group goes first, through
        /// SetupInputRange, so the three range fields are validated together rather than one at a
        /// time.
        /// </summary>
        private void ApplyInputSettings()
        {
            foreach (var inputSettings in Ls372Settings.MergeInputSettings())
            {
                var input = inputSettings.Input;

                if (inputSettings.ApplyRangeGroup)
                {
                    SetupInputRange(input, inputSettings.ExcitationMode, inputSettings.ExcitationRange, inputSettings.MeasurementRange);
                }
                if (inputSettings.ApplyEnableExcitation)
                {
                    // Enabling excitation means switching the current-source shunt off, hence the
                    // negation.
                    SetInputCurrentSourceShunt(input, !inputSettings.EnableExcitation);
                }
                if (inputSettings.ApplyExcitationFrequency)
                {
                    SetInputExcitationFrequency(input, inputSettings.ExcitationFrequency);
                }
                if (inputSettings.ApplyAutoRange)
                {
                    SetInputAutorange(input, inputSettings.AutoRange);
                }
                if (inputSettings.ApplySensorUnits)
                {
                    SetInputUnits(input, inputSettings.SensorUnits);
                }
                // Dwell time applies only to channels other than A, and only with a scanner
                // fitted; pause time applies to any channel with a scanner fitted. Option queries
                // the instrument on each test.
                if (input != Ls372Channel.A)
                {
                    if (Option != Ls372Option.None && inputSettings.ApplyDwellTimeInSeconds)
                    {
                        SetInputAutoscanDwell(input, inputSettings.DwellTimeInSeconds);
                    }
                }
                if (Option != Ls372Option.None && inputSettings.ApplyPauseTimeInSeconds)
                {
                    SetInputChangePause(input, inputSettings.PauseTimeInSeconds);
                }
                if (inputSettings.ApplyEnableFilter)
                {
                    SetInputFilterEnabled(input, inputSettings.EnableFilter);
                }
                if (inputSettings.ApplyFilterSettleTimeInSeconds)
                {
                    SetInputFilterSettleTimeInSeconds(input, inputSettings.FilterSettleTimeInSeconds);
                }
                if (inputSettings.ApplyFilterWindow)
                {
                    SetInputFilterWindowInPercent(input, inputSettings.FilterWindow);
                }
                if (inputSettings.ApplyCurveNumber)
                {
                    SetInputCurveNumber(input, inputSettings.CurveNumber);
                }
                if (inputSettings.ApplyTemperatureLimit)
                {
                    SetInputTemperatureLimit(input, inputSettings.TemperatureLimit);
                }
                if (inputSettings.ApplyInputName)
                {
                    SetInputName(input, inputSettings.InputName);
                }
                if (inputSettings.ApplyTemperatureCoefficient)
                {
                    SetInputTemperatureCoefficient(input, inputSettings.TemperatureCoefficient);
                }
                if (inputSettings.ApplyEnableChannel)
                {
                    SetInputEnabled(input, inputSettings.EnableChannel);
                }
            }
        }

        /// <summary>
        /// Prefixes every message with the driver and instance names before passing it to the
        /// platform logger.
        /// </summary>
        private void Log(string message, Category category)
        {
            platformLogger.Log(
                $"{DriverName} ({Name}):  {message}",
                category,
                Priority.None);
        }

        /// <summary>
        /// Rejects Ls372Channel.None, the value InvokeActionOnSimulatorInput treats as every
        /// channel, for operations that address a single input.
        /// </summary>
        private void ThrowIfChannelAll(Ls372Channel channel)
        {
            if (channel == Ls372Channel.None)
            {
                throw new NotSupportedException("Channel \"All\" is not valid for this operation");
            }
        }

        /// <summary>
        /// Rejects channels beyond the configured list by numeric value: channel A is compared as
        /// if it were None, and other channels pass only when their numeric value is below
        /// ChannelsList.Count.
        /// </summary>
        private void ThrowIfInvalidChannel(Ls372Channel channel)
        {
            if ((int)(channel == Ls372Channel.A ? Ls372Channel.None : channel) >= ChannelsList.Count)
            {
                throw new InvalidOperationException($"Channel {channel.GetDescription()} not configured. Are your option settings correct?");
            }
        }

        private void ThrowIfInvalidHeater(Ls372Heater heater, Ls372Heater invalidHeater)
        {
            if (heater == invalidHeater)
            {
                throw new NotSupportedException($"Heater \"{heater}\" is not valid for this operation");
            }
        }

        /// <summary>
        /// Applies a simulator update to one input, or to every measurement input when the channel
        /// is None.
        /// </summary>
        private void InvokeActionOnSimulatorInput(Ls372Channel channel, Action<Ls372InputSimulator> action)
        {
            if (channel != Ls372Channel.None)
            {
                var input = Simulator.GetInputSimulator(channel);
                action.Invoke(input);
            }
            else
            {
                foreach (var input in Simulator.MeasurementInputSimulators)
                {
                    action.Invoke(input);
                }
            }
        }

        /// <summary>
        /// Reads SETP? for the heater number and wraps the result in Kelvin.
        /// </summary>
        private Temperature GetHeaterSetpoint(Ls372Heater heater)
        {
            ThrowIfNotConnected();

            if (IsSimulated)
            {
                return Simulator.AllHeaters[(int)heater].TemperatureSetpoint;
            }

            return Temperature.Kelvin(Query<double>($"{TemperatureSetpointCommand}? {(int)heater}"));
        }

        /// <summary>
        /// Converts the requested temperature to Kelvin, writes SETP heater,value or sets the
        /// simulator's final setpoint, then starts the ramp task in either case. caller only labels
        /// the null-temperature error.
        /// </summary>
        private void SetHeaterSetpoint(Ls372Heater heater, Temperature temperature, [CallerMemberName] string caller = "")
        {
            ThrowIfNotConnected();
            ThrowIfTemperatureNull(temperature, caller);
            var finalTemperature = temperature.ConvertTo(TemperatureUnits.Kelvin);

            if (IsSimulated)
            {
                Simulator.AllHeaters[(int)heater].FinalTemperatureSetpoint = finalTemperature;
                StartRamp(heater);
                return;
            }

            Write(FormattableString.Invariant($"{TemperatureSetpointCommand} {(int)heater},{finalTemperature.Value}"));
            StartRamp(heater);
        }

        /// <summary>
        /// True while the setpoint is still ramping: the simulator compares its current and final
        /// setpoints, the instrument answers RAMPST? as a SCPI boolean.
        /// </summary>
        private bool GetSetpointRampStatus(Ls372Heater heater)
        {
            if (IsSimulated)
            {
                var heaterSimulator = Simulator.AllHeaters[(int)heater];
                return !heaterSimulator.TemperatureSetpoint.Equals(heaterSimulator.FinalTemperatureSetpoint);
            }

            return Query($"{RampStatusQuery} {(int)heater}").FromScpi();
        }

        /// <summary>
        /// Go-to operations are allowed only in ClosedLoop or Zone control mode; any other mode
        /// throws before a setpoint is written.
        /// </summary>
        private void ValidateOutputModeForRamping(Ls372OutputControlMode controlMode)
        {
            if (controlMode != Ls372OutputControlMode.ClosedLoop && controlMode != Ls372OutputControlMode.Zone)
            {
                throw new InvalidOperationException("The Ls372 must be in closed-loop or zone control mode to GoToTemperature");
            }
        }

        private void ThrowIfTemperatureNull(Temperature temperature, [CallerMemberName] string caller = "")
        {
            if (temperature is null || !temperature.Value.HasValue)
            {
                throw new InvalidOperationException($"Cannot accept a a null temperature in {caller}");
            }
        }

        /// <summary>
        /// Case-insensitive match against channel descriptions; First throws
        /// InvalidOperationException when no configured channel matches.
        /// </summary>
        private Ls372Channel FindChannelByName(string sensorName)
        {
            return ChannelsList.First(ch => ch.GetDescription().Equals(sensorName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Accepts heater names in any letter case; an unknown name throws.
        /// </summary>
        private Ls372Heater FindHeaterByName(string controlName)
        {
            switch (controlName.ToLowerInvariant())
            {
                case "sample":
                    return Ls372Heater.Sample;

                case "warmup":
                    return Ls372Heater.Warmup;

                case "still":
                    return Ls372Heater.Still;

                default:
                    throw new NotImplementedException("Unknown heater name " + controlName);
            }
        }

        /// <summary>
        /// Reads the named heater's control mode from the instrument (OUTMODE? field 0) on every
        /// call.
        /// </summary>
        private Ls372OutputControlMode GetOutputModeForHeater(Ls372Heater heater)
        {
            switch (heater)
            {
                case Ls372Heater.Sample:
                    return SampleHeaterControlMode;

                case Ls372Heater.Warmup:
                    return WarmupHeaterControlMode;

                case Ls372Heater.Still:
                    return StillHeaterControlMode;

                default:
                    throw new ArgumentException($"Unexpected heater {heater}");
            }
        }

        /// <summary>
        /// Reads the instrument's ramp-enable flag for the sample or warmup heater; any other
        /// heater reports false.
        /// </summary>
        private bool CheckSetpointRampingEnabledForHeater(Ls372Heater heater)
        {
            switch (heater)
            {
                case Ls372Heater.Sample:
                    return SampleSetpointRampingEnabled;

                case Ls372Heater.Warmup:
                    return WarmupSetpointRampingEnabled;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Skipped while rangeTable is null, that is before ApplySettings has run on a connection.
        /// </summary>
        private void ThrowIfInvalidInputRanges(Ls372Channel channel,
                                               SourceMode excitationMode,
                                               int excitationRange,
                                               Ls372ResistanceMeasurementRange measurementRange)
        {
            if (rangeTable == null)
            {
                return;
            }

            if (!rangeTable.IsValidRangeSetting(channel, excitationMode, excitationRange, measurementRange))
            {
                throw new InvalidOperationException($"The excitation mode, excitation range and measurement range combination for channel {channel} is not valid.");
            }
        }
        #endregion

        #region Monitorpane properties & helpers
        // Note: This list may not change at run time but a list is need for the monitor pane
        public IReadOnlyList<Ls372Channel> ChannelsList { get; private set; }

        /// <summary>
        /// Names of every Ls372Channel member, used by GetTemperatureInSensorUnits to match a
        /// sensor name with underscores ignored.
        /// </summary>
        private readonly List<string> channelNames = Enum.GetValues(typeof(Ls372Channel)).Cast<Ls372Channel>().Select(n => n.ToString()).ToList();
        #endregion

        #region Driver properties

        #region Optional device properties and methods
        /// <summary>
        /// Status byte from *STB?; the ramp task keeps waiting while its ALARM bit is set.
        /// Simulated runs return Ls372Status.None.
        /// </summary>
        [Scriptable]
        public Ls372Status Status
        {
            get
            {
                ThrowIfNotConnected();

                if (IsSimulated)
                {
                    return Ls372Status.None; // state ok, value/limit/heater ok, query ok
                }

                return (Ls372Status)Query<int>("*STB?");
            }
        }

        /// <summary>
        /// Option reported through CALOPT?; CheckScannerOption compares it with the configured
        /// option, and ApplyInputSettings uses it to decide whether scan timing applies.
        /// </summary>
        [Scriptable]
        public Ls372Option Option
        {
            get
            {
                ThrowIfNotConnected();

                if (IsSimulated)
                {
                    return Simulator.Option;
                }

                return Query(OptionQuery).FromScpi<Ls372Option>();
            }
        }
        #endregion Optional device properties and methods

        #region Mandatory driver properties and methods (ITemperatureControllerExtension)

        /// <summary>
        /// Null unless connected in simulation; set in the Connected setter and cleared in
        /// Disconnect.
        /// </summary>
        public Ls372Simulator Simulator { get; private set; }
        #endregion Mandatory driver properties and methods

        #region Temperature Controller Extension

        #region Top level properties
        /// <summary>
        /// Temperature of the configured primary channel; Ramping compares this reading with the
        /// setpoint.
        /// </summary>
        [Scriptable]
        public Temperature Temperature => GetInputTemperature(Ls372Settings.PrimaryChannel);

        /// <summary>
        /// The fixed maximum temperature of the active input
        /// </summary>
        [Scriptable]
        public Temperature MaxTemperature => GetInputTemperatureLimit(Ls372Settings.PrimaryChannel);

        /// <summary>
        /// The sample heater's setpoint, queried on each read.
        /// </summary>
        [Scriptable]
        public Temperature SetPointTemperature => SampleSetpoint;

        /// <summary>
        /// True from StartRamp until Ramping ends by success or timeout.
        /// </summary>
        [Scriptable]
        public bool IsTemperatureRamping { get; private set; }

        /// <summary>
        /// Moves Ramping → RampStarted (instrument ramp done) → AtSetpoint (first in-band reading)
        /// → Idle (settled or timed out); StartRamp may begin directly at RampStarted.
        /// </summary>
        [Scriptable]
        public TemperatureControlState ControlState { get; private set; }

        [Scriptable]
        public IReadOnlyCollection<string> TemperatureSensors { get; private set; }

        [Scriptable]
        public IReadOnlyCollection<string> TemperatureControls { get; }

        [Scriptable]
        public string DefaultTemperatureSensor => Ls372Settings.PrimaryChannel.GetDescription();

        [Scriptable]
        public string DefaultTemperatureControl => TemperatureControls.First();

        /// <summary>
        /// Read with CMR? and written as CMR with a SCPI boolean.
        /// </summary>
        [Scriptable]
        public bool CommonModeReduction
        {
            get
            {
                ThrowIfNotConnected();

                if (IsSimulated)
                {
                    return Simulator.CommonModeReduction;
                }

                return Query(CmrCommand + "?").FromScpi();
            }
            set
            {
                ThrowIfNotConnected();

                if (IsSimulated)
                {
                    Simulator.CommonModeReduction = value;
                }

                Write(CmrCommand + " " + value.ToScpi());
            }
        }

        /// <summary>
        /// The SCAN list: field 0 is the active channel and field 1 the autoscan flag. The setter
        /// writes the whole list back as SCAN a,b.
        /// </summary>
        public string[] ScanSetup
        {
            get
            {
                ThrowIfNotConnected();
                if (IsSimulated)
                {
                    return new[] { Simulator.ActiveChannel.GetDescription(), Simulator.Autoscan.ToScpi() };
                }

                return Query(ScanCommand + "?").SplitResponse();
            }
            set
            {
                ThrowIfNotConnected();

                if (IsSimulated)
                {
                    Simulator.ActiveChannel = value[0].FromScpi<Ls372Channel>();
                    Simulator.Autoscan = value[1].FromScpi();
                }

                var command = ScanCommand + " " + value.ToParamList();
                Write(command);
            }
        }

        /// <summary>
        /// Changes only the channel field of the scan setup; the new value is written as the enum's
        /// number, and a reply with the same text skips the write.
        /// </summary>
        [Scriptable]
        public Ls372Channel ActiveChannel
        {
            get => ScanSetup[0].FromScpi<Ls372Channel>();
            set
            {
                var setup = ScanSetup;
                var newValue = ((int)value).ToString();
                if (setup[0] == newValue)
                {
                    return;
                }

                setup[0] = newValue;
                ScanSetup = setup;
            }
        }

        /// <summary>
        /// Changes only the autoscan field of the scan setup, writing the channel field back as
        /// read.
        /// </summary>
        [Scriptable]
        public bool AutoscanEnabled
        {
            get => ScanSetup[1].FromScpi();
            set
            {
                var setup = ScanSetup;
                var newValue = value.ToScpi();
                if (setup[1] == newValue)
                {
                    return;
                }

                setup[1] = newValue;
                ScanSetup = setup;
            }
        }

        /// <summary>
        /// Heater output readings; GetHeaterOutputHelper picks HTR? for the sample heater and AOUT?
        /// for the others.
        /// </summary>
        [Scriptable]
        public double SampleHeaterOutput => GetHeaterOutputHelper(Ls372Heater.Sample, Simulator?.SampleHeater);

        [Scriptable]
        public double WarmupHeaterOutput => GetHeaterOutputHelper(Ls372Heater.Warmup, Simulator?.WarmupHeater);

        [Scriptable]
        public double StillHeaterOutput => GetHeaterOutputHelper(Ls372Heater.Still, Simulator?.StillHeater);

        /// <summary>
        /// Manual output written with MOUT and read with MOUT? for each heater.
        /// </summary>
        [Scriptable]
        public double SampleHeaterManualOutput
        {
            get => GetHeaterManualOutputHelper(Ls372Heater.Sample, Simulator?.SampleHeater);
            set => SetHeaterManualOutputHelper(value, Ls372Heater.Sample, Simulator?.SampleHeater);
        }

        [Scriptable]
        public double WarmupHeaterManualOutput
        {
            get => GetHeaterManualOutputHelper(Ls372Heater.Warmup, Simulator?.WarmupHeater);
            set => SetHeaterManualOutputHelper(value, Ls372Heater.Warmup, Simulator?.WarmupHeater);
        }

        [Scriptable]
        public double StillHeaterManualOutput
        {
            get => GetHeaterManualOutputHelper(Ls372Heater.Still, Simulator?.StillHeater);
            set => SetHeaterManualOutputHelper(value, Ls372Heater.Still, Simulator?.StillHeater);
        }

        #endregion

        #region Heater Settings

        /// <summary>
        /// HTRSET field 0 of the sample heater, written with invariant formatting; SetHeaterSetup
        /// fixes the current fields for the sample heater before writing.
        /// </summary>
        [Scriptable]
        public double SampleHeaterResistance
        {
            get => GetHeaterSetup(Ls372Heater.Sample)[0].ScpiConvert<double>();
            set
            {
                var setup = GetHeaterSetup(Ls372Heater.Sample);
                var newValue = value.ToString(CultureInfo.InvariantCulture);
                if (setup[0] == newValue)
                {
                    return;
                }

                setup[0] = newValue;
                SetHeaterSetup(Ls372Heater.Sample, setup);
            }
        }

        /// <summary>
        /// Warmup heater HTRSET fields: 0 resistance, 1 maximum current, 2 user maximum current in
        /// amps, 3 output display; each setter rewrites only its own field and skips the write when
        /// the text already matches.
        /// </summary>
        [Scriptable]
        public Ls372WarmupHeaterResistance WarmupHeaterResistance
        {
            get => GetHeaterSetup(Ls372Heater.Warmup)[0].FromScpi<Ls372WarmupHeaterResistance>();
            set
            {
                var setup = GetHeaterSetup(Ls372Heater.Warmup);
                var newValue = ((int)value).ToString();
                if (setup[0] == newValue)
                {
                    return;
                }

                setup[0] = newValue;
                SetHeaterSetup(Ls372Heater.Warmup, setup);
            }
        }

        /// <summary>
        /// Field 1 of the warmup HTRSET list, written as the enum's number.
        /// </summary>
        [Scriptable]
        public Ls372WarmupHeaterMaxCurrent WarmupHeaterMaxCurrent
        {
            get => GetHeaterSetup(Ls372Heater.Warmup)[1].FromScpi<Ls372WarmupHeaterMaxCurrent>();
            set
            {
                var setup = GetHeaterSetup(Ls372Heater.Warmup);
                var newValue = ((int)value).ToString();
                if (setup[1] == newValue)
                {
                    return;
                }

                setup[1] = newValue;
                SetHeaterSetup(Ls372Heater.Warmup, setup);
            }
        }

        /// <summary>
        /// Field 2 of the warmup HTRSET list, written with invariant formatting.
        /// </summary>
        [Scriptable]
        public double WarmupHeaterMaxUserCurrentInAmps
        {
            get => GetHeaterSetup(Ls372Heater.Warmup)[2].ScpiConvert<double>();
            set
            {
                var setup = GetHeaterSetup(Ls372Heater.Warmup);
                var newValue = value.ToString(CultureInfo.InvariantCulture);
                if (setup[2] == newValue)
                {
                    return;
                }

                setup[2] = newValue;
                SetHeaterSetup(Ls372Heater.Warmup, setup);
            }
        }

        /// <summary>
        /// Field 3 of the HTRSET list selects how the heater output is displayed;
        /// ApplySampleHeaterSettings and ApplyWarmUpHeaterSettings use the configured display to
        /// pick current or power for manual output.
        /// </summary>
        [Scriptable]
        public Ls372HeaterOutputDisplay WarmupHeaterDisplay
        {
            get => GetHeaterSetup(Ls372Heater.Warmup)[3].FromScpi<Ls372HeaterOutputDisplay>();
            set
            {
                var setup = GetHeaterSetup(Ls372Heater.Warmup);
                var newValue = ((int)value).ToString();
                if (setup[3] == newValue)
                {
                    return;
                }

                setup[3] = newValue;
                SetHeaterSetup(Ls372Heater.Warmup, setup);
            }
        }

        [Scriptable]
        public Ls372HeaterOutputDisplay SampleHeaterDisplay
        {
            get => GetHeaterSetup(Ls372Heater.Sample)[3].FromScpi<Ls372HeaterOutputDisplay>();
            set
            {
                var setup = GetHeaterSetup(Ls372Heater.Sample);
                var newValue = ((int)value).ToString();
                if (setup[3] == newValue)
                {
                    return;
                }

                setup[3] = newValue;
                SetHeaterSetup(Ls372Heater.Sample, setup);
            }
        }

        #region Sample heater settings
        /// <summary>
        /// Reading queries SETP?; writing rejects null, writes the setpoint and starts a ramp task,
        /// passing the data channel name as the label for the null-temperature error.
        /// </summary>
        [Scriptable]
        public Temperature SampleSetpoint
        {
            get => GetHeaterSetpoint(Ls372Heater.Sample);
            set => SetHeaterSetpoint(Ls372Heater.Sample, value, SampleSetpointDataChannelName);
        }

        [Scriptable]
        public Temperature WarmupSetpoint
        {
            get => GetHeaterSetpoint(Ls372Heater.Warmup);
            set => SetHeaterSetpoint(Ls372Heater.Warmup, value, WarmupSetpointDataChannelName);
        }
        #endregion

        #region Warmup heater settings

        /// <summary>
        /// WARMUP? replies with the mode in field 0 and the percentage in field 1; the setter
        /// rewrites the full list with only the mode changed and skips the write when the text
        /// already matches.
        /// </summary>
        [Scriptable]
        public Ls372WarmupMode WarmupMode
        {
            get
            {
                ThrowIfNotConnected();
                if (IsSimulated)
                {
                    return Simulator.WarmupHeater.WarmupMode;
                }

                var response = Query(WarmupCommand + "?");
                var values = response.SplitResponse();
                return values[0].FromScpi<Ls372WarmupMode>();
            }
            set
            {
                ThrowIfNotConnected();
                if (IsSimulated)
                {
                    Simulator.WarmupHeater.WarmupMode = value;
                    return;
                }

                var warmupMode = ((int)value).ToString();
                var response = Query(WarmupCommand + "?");
                var values = response.SplitResponse();
                if (values[0] == warmupMode)
                {
                    return;
                }

                values[0] = warmupMode;
                Write(WarmupCommand + " " + values.ToParamList());
            }
        }

        /// <summary>
        /// Field 1 of the WARMUP list, written with invariant formatting; a textually equal reply
        /// skips the write.
        /// </summary>
        [Scriptable]
        public double WarmupHeaterPercentage
        {
            get
            {
                ThrowIfNotConnected();
                if (IsSimulated)
                {
                    return Simulator.WarmupHeater.WarmupHeaterPercentage;
                }

                var response = Query(WarmupCommand + "?");
                var values = response.SplitResponse();
                return values[1].ScpiConvert<double>();
            }
            set
            {
                ThrowIfNotConnected();
                if (IsSimulated)
                {
                    Simulator.WarmupHeater.WarmupHeaterPercentage = value;
                    return;
                }

                var warmupPercentage = value.ToString(CultureInfo.InvariantCulture);
                var response = Query(WarmupCommand + "?");
                var values = response.SplitResponse();
                if (values[1] == warmupPercentage)
                {
                    return;
                }

                values[1] = warmupPercentage;
                Write(WarmupCommand + " " + values.ToParamList());
            }
        }

        #endregion

        #region Still output settings
        /// <summary>
        /// Field 0 of the STILL? list, with the same read-modify-write as the warm-up percentage.
        /// </summary>
        [Scriptable]
        public double StillOutputPercentage
        {
            get
            {
                ThrowIfNotConnected();
                if (IsSimulated)
                {
                    return Simulator.StillHeater.StillOutputPercentage;
                }

                var response = Query(StillCommand + "?");
                var values = response.SplitResponse();
                return values[0].ScpiConvert<double>();
            }
            set
            {
                ThrowIfNotConnected();
                if (IsSimulated)
                {
                    Simulator.StillHeater.StillOutputPercentage = value;
                    return;
                }

                var stillPercentage = value.ToString(CultureInfo.InvariantCulture);
                var response = Query(StillCommand + "?");
                var values = response.SplitResponse();
                if (values[0] == stillPercentage)
                {
                    return;
                }

                values[0] = stillPercentage;
                Write(StillCommand + " " + values.ToParamList());
            }
        }
        #endregion

        /// <summary>
        /// RANGE for the sample heater; the setter writes directly without reading first, and
        /// DoFinishOperations sets it to Off.
        /// </summary>
        [Scriptable]
        public Ls372SampleHeaterRange SampleHeaterRange
        {
            get
            {
                ThrowIfNotConnected();
                if (IsSimulated)
                {
                    return Simulator.SampleHeater.HeaterRange;
                }

                var response = Query($"{HeaterRangeCommand}? {(int)Ls372Heater.Sample}");
                return response.FromScpi<Ls372SampleHeaterRange>();
            }
            set
            {
                ThrowIfNotConnected();
                if (IsSimulated)
                {
                    Simulator.SampleHeater.HeaterRange = value;
                    return;
                }

                var command = $"{HeaterRangeCommand} {(int)Ls372Heater.Sample},{(int)value}";
                Write(command);
            }
        }

        /// <summary>
        /// On the instrument the warmup RANGE reply is read as a SCPI boolean and written from one;
        /// the simulator stores true as the Normal still range value and false as Off.
        /// </summary>
        [Scriptable]
        public bool WarmupHeaterEnabled
        {
            get
            {
                ThrowIfNotConnected();
                if (IsSimulated)
                {
                    return Simulator.WarmupHeater.HeaterRange != Ls372SampleHeaterRange.Off;
                }

                var response = Query($"{HeaterRangeCommand}? {(int)Ls372Heater.Warmup}");
                return response.FromScpi();
            }
            set
            {
                ThrowIfNotConnected();
                if (IsSimulated)
                {
                    Simulator.WarmupHeater.HeaterRange = value ? (Ls372SampleHeaterRange)Ls372StillHeaterRange.Normal : Ls372SampleHeaterRange.Off;
                    return;
                }

                var command = $"{HeaterRangeCommand} {(int)Ls372Heater.Warmup}," + value.ToScpi();
                Write(command);
            }
        }

        /// <summary>
        /// Maps true/false to the Normal/Off still range numbers for both the instrument and the
        /// simulator.
        /// </summary>
        [Scriptable]
        public bool StillHeaterEnabled
        {
            get
            {
                ThrowIfNotConnected();
                if (IsSimulated)
                {
                    return Simulator.StillHeater.HeaterRange != Ls372SampleHeaterRange.Off;
                }

                var response = Query($"{HeaterRangeCommand}? {(int)Ls372Heater.Still}");
                return response.FromScpi();
            }
            set
            {
                ThrowIfNotConnected();
                var valueConverted = (value ? (int)Ls372StillHeaterRange.Normal : (int)Ls372StillHeaterRange.Off);
                if (IsSimulated)
                {
                    Simulator.StillHeater.HeaterRange = (Ls372SampleHeaterRange)valueConverted;
                    return;
                }

                var command = $"{HeaterRangeCommand} {(int)Ls372Heater.Still},{valueConverted}";
                Write(command);
            }
        }


        #region Heater Output Mode
        /// <summary>
        /// OUTMODE fields: 0 control mode, 1 control input, 2 power-up enable, 3 polarity, 4
        /// control on filtered readings, 5 setpoint change delay. Setters change one field through
        /// QueryAndSetHelper, so SetHeaterOutputMode validates the mode for the heater and clears
        /// the data channels whenever it writes.
        /// </summary>
        [Scriptable]
        public Ls372OutputControlMode SampleHeaterControlMode
        {
            get => GetHeaterOutputMode(Ls372Heater.Sample)[0].FromScpi<Ls372OutputControlMode>();
            set => QueryAndSetHelper(Ls372Heater.Sample, 0, ((int)value).ToString(),
                                     GetHeaterOutputMode, SetHeaterOutputMode);
        }
        
        [Scriptable]
        public Ls372OutputControlMode WarmupHeaterControlMode
        {
            get => GetHeaterOutputMode(Ls372Heater.Warmup)[0].FromScpi<Ls372OutputControlMode>();
            set => QueryAndSetHelper(Ls372Heater.Warmup, 0, ((int)value).ToString(),
                                     GetHeaterOutputMode, SetHeaterOutputMode);
        }

        [Scriptable]
        public Ls372OutputControlMode StillHeaterControlMode
        {
            get => GetHeaterOutputMode(Ls372Heater.Still)[0].FromScpi<Ls372OutputControlMode>();
            set => QueryAndSetHelper(Ls372Heater.Still, 0, ((int)value).ToString(),
                                     GetHeaterOutputMode, SetHeaterOutputMode);
        }

        [Scriptable]
        public Ls372Channel SampleHeaterControlInput
        {
            get => GetHeaterOutputMode(Ls372Heater.Sample)[1].FromScpi<Ls372Channel>();
            set => QueryAndSetHelper(Ls372Heater.Sample, 1, value.GetDescription(),
                                     GetHeaterOutputMode, SetHeaterOutputMode);
        }

        /// <summary>
        /// Clears the data channels even when the control input was already set, because this call
        /// runs whether or not QueryAndSetHelper wrote anything.
        /// </summary>
        [Scriptable]
        public Ls372Channel WarmupHeaterControlInput
        {
            get => GetHeaterOutputMode(Ls372Heater.Warmup)[1].FromScpi<Ls372Channel>();
            set
            {
                QueryAndSetHelper(Ls372Heater.Warmup, 1, value.GetDescription(),
                                  GetHeaterOutputMode, SetHeaterOutputMode);
                ClearDataChannelValues();
            }
        }

        [Scriptable]
        public bool SampleHeaterPowerupEnable
        {
            get => GetHeaterOutputMode(Ls372Heater.Sample)[2].FromScpi();
            set => QueryAndSetHelper(Ls372Heater.Sample, 2, value.ToScpi(),
                                     GetHeaterOutputMode, SetHeaterOutputMode);
        }

        [Scriptable]
        public bool WarmupHeaterPowerupEnable
        {
            get => GetHeaterOutputMode(Ls372Heater.Warmup)[2].FromScpi();
            set => QueryAndSetHelper(Ls372Heater.Warmup, 2, value.ToScpi(),
                                     GetHeaterOutputMode, SetHeaterOutputMode);
        }

        [Scriptable]
        public bool StillHeaterPowerupEnable
        {
            get => GetHeaterOutputMode(Ls372Heater.Still)[2].FromScpi();
            set => QueryAndSetHelper(Ls372Heater.Still, 2, value.ToScpi(),
                                     GetHeaterOutputMode, SetHeaterOutputMode);
        }

        [Scriptable]
        public Ls372Polarity SampleHeaterControlPolarity
        {
            get => GetHeaterOutputMode(Ls372Heater.Sample)[3].FromScpi<Ls372Polarity>();
            set => QueryAndSetHelper(Ls372Heater.Sample, 3, ((int)value).ToString(),
                                     GetHeaterOutputMode, SetHeaterOutputMode);
        }

        [Scriptable]
        public bool SampleHeaterControlOnFiltered
        {
            get => GetHeaterOutputMode(Ls372Heater.Sample)[4].FromScpi();
            set => QueryAndSetHelper(Ls372Heater.Sample, 4, value.ToScpi(),
                                     GetHeaterOutputMode, SetHeaterOutputMode);
        }

        [Scriptable]
        public bool WarmupHeaterControlOnFiltered
        {
            get => GetHeaterOutputMode(Ls372Heater.Warmup)[4].FromScpi();
            set => QueryAndSetHelper(Ls372Heater.Warmup, 4, value.ToScpi(),
                                     GetHeaterOutputMode, SetHeaterOutputMode);
        }

        [Scriptable]
        public int SampleHeaterSetpointChangeDelay
        {
            get => GetHeaterOutputMode(Ls372Heater.Sample)[5].ScpiConvert<int>();
            set => QueryAndSetHelper(Ls372Heater.Sample, 5, value.ToString(),
                                     GetHeaterOutputMode, SetHeaterOutputMode);
        }

        [Scriptable]
        public int WarmupHeaterSetpointChangeDelay
        {
            get => GetHeaterOutputMode(Ls372Heater.Warmup)[5].ScpiConvert<int>();
            set => QueryAndSetHelper(Ls372Heater.Warmup, 5, value.ToString(),
                                     GetHeaterOutputMode, SetHeaterOutputMode);
        }
        #endregion

        #region Heater Ramp
        /// <summary>
        /// RAMP fields: 0 enable, 1 rate in K/min; the still heater is rejected by GetHeaterRamp
        /// and SetHeaterRamp.
        /// </summary>
        [Scriptable]
        public bool SampleSetpointRampingEnabled
        {
            get => GetHeaterRamp(Ls372Heater.Sample)[0].FromScpi();
            set => QueryAndSetHelper(Ls372Heater.Sample, 0, value.ToScpi(), GetHeaterRamp, SetHeaterRamp);
        }

        [Scriptable]
        public bool WarmupSetpointRampingEnabled
        {
            get => GetHeaterRamp(Ls372Heater.Warmup)[0].FromScpi();
            set => QueryAndSetHelper(Ls372Heater.Warmup, 0, value.ToScpi(), GetHeaterRamp, SetHeaterRamp);
        }

        [Scriptable]
        public double SampleSetpointRampRateInKPerMinute
        {
            get => GetHeaterRamp(Ls372Heater.Sample)[1].ScpiConvert<double>();
            set => QueryAndSetHelper(Ls372Heater.Sample, 1, value.ToString(CultureInfo.InvariantCulture),
                                     GetHeaterRamp, SetHeaterRamp);
        }

        [Scriptable]
        public double WarmupSetpointRampRateInKPerMinute
        {
            get => GetHeaterRamp(Ls372Heater.Warmup)[1].ScpiConvert<double>();
            set => QueryAndSetHelper(Ls372Heater.Warmup, 1, value.ToString(CultureInfo.InvariantCulture),
                                     GetHeaterRamp, SetHeaterRamp);
        }
        #endregion

        /// <summary>
        /// ANALOG field 3 of the still output. The setter does nothing unless the still output is
        /// in MonitorOut mode.
        /// </summary>
        [Scriptable]
        public Ls372Units MonitorUnits
        {
            get => GetAnalog(Ls372Heater.Still)[3].FromScpi<Ls372Units>();
            set
            {
                if (StillHeaterControlMode == Ls372OutputControlMode.MonitorOut)
                {
                    QueryAndSetHelper(Ls372Heater.Still, 3, ((int)value).ToString(), GetAnalog, SetAnalog);
                }
            }
        }

        /// <summary>
        /// Minimum in-band time Ramping requires before it reports settled.
        /// </summary>
        public double MinimumAssertionTimeInSeconds => 3;

        /// <summary>
        /// Settle timeout for the ramp task: the active channel's filter settle time, fetched
        /// through SCAN? and then FILTER? each time it is read.
        /// </summary>
        public int ChannelSettleTimeoutInSeconds => GetInputFilterSettleTimeInSeconds(ActiveChannel);

        /// <summary>
        /// Each of these two properties sends its own RDGSTL? query and picks one field from the
        /// reply.
        /// </summary>
        public Ls372InputSettleStatus ControlChannelSettleStatus
            => InputReadingSettleStatus[0].FromScpi<Ls372InputSettleStatus>();

        public Ls372InputSettleStatus ActiveChannelSettleStatus
            => InputReadingSettleStatus[1].FromScpi<Ls372InputSettleStatus>();

        /// <summary>
        /// RDGSTL? takes no channel argument; RefreshStoredPropertyValues stores its field 0 for
        /// channel A and field 1 for the active channel.
        /// </summary>
        public string[] InputReadingSettleStatus
        {
            get
            {
                ThrowIfNotConnected();
                if (IsSimulated)
                {
                    return new[]
                    {
                        Simulator.GetInputSettleStatus(Ls372Channel.A).ToString(), Simulator.GetInputSettleStatus(ActiveChannel).ToString()
                    };
                }

                var response = Query(SettleStatusQuery);
                return response.SplitResponse();
            }
        }
        #endregion

        /// <summary>
        /// Set by SetupOutputDataChannels; null until AddToMonitorPane runs.
        /// </summary>
        public DataChannel SampleSetpointDataChannel { get; private set; }
        public DataChannel WarmupSetpointDataChannel { get; private set; }
        public DataChannel SampleHeaterOutputDataChannel { get; private set; }
        public DataChannel SampleHeaterRangeDataChannel { get; private set; }
        public DataChannel WarmupHeaterOutputDataChannel { get; private set; }

        /// <summary>
        /// Filled with Valid for every configured channel by InitializeStoredPropertyValues, then
        /// updated by the initializers and each refresh.
        /// </summary>
        public Dictionary<Ls372Channel, Ls372InputReadingStatus> LastInputReadingStatus { get; set; }
        
        public Dictionary<Ls372Channel, Ls372InputSettleStatus> LastInputSettleStatus { get; set; }

        /// <summary>
        /// Updated from ActiveChannel on each refresh and reset to None on disconnect and when the
        /// pane is set up.
        /// </summary>
        public Ls372Channel LastActiveChannel
        {
            get => lastActiveChannel;
            private set => SetProperty(ref lastActiveChannel, value, nameof(LastActiveChannel));
        }

        public bool LastSampleHeaterRampingEnabled
        {
            get => lastSampleHeaterRampingEnabled;
            private set => SetProperty(ref lastSampleHeaterRampingEnabled, value, nameof(LastSampleHeaterRampingEnabled));
        }

        public Temperature LastSampleHeaterRampRateInKPerMinute
        {
            get => lastSampleHeaterRampRateInKPerMinute;
            private set => SetProperty(ref lastSampleHeaterRampRateInKPerMinute, value, nameof(LastSampleHeaterRampRateInKPerMinute));
        }

        public bool LastWarmupHeaterRampingEnabled
        {
            get => lastWarmupHeaterRampingEnabled;
            private set => SetProperty(ref lastWarmupHeaterRampingEnabled, value, nameof(LastWarmupHeaterRampingEnabled));
        }

        public Temperature LastWarmupHeaterRampRateInKPerMinute
        {
            get => lastWarmupHeaterRampRateInKPerMinute;
            private set => SetProperty(ref lastWarmupHeaterRampRateInKPerMinute, value, nameof(LastWarmupHeaterRampRateInKPerMinute));
        }

        private IDataFeedEngine DataFeedEngine { get; }

        /// <summary>
        /// The base Settings cast to this driver's settings type; a settings object of another type
        /// makes the cast throw.
        /// </summary>
        private Ls372Settings Ls372Settings => (Ls372Settings)Settings;

        #region Input commands

        /// <summary>
        /// FILTER? fields: 0 enable, 1 settle time in seconds, 2 window in percent.
        /// </summary>
        public string[] GetInputFilter(Ls372Channel channel)
        {
            ThrowIfNotConnected();
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                var input = Simulator.GetInputSimulator(channel);
                return new[]
                {
                    input.FilterEnable.ToScpi(),
                    input.FilterSettleTimeInSeconds.ToString(),
                    input.FilterWindowResetPercentage.ToString()
                };
            }

            return Query($"{FilterCommand}? {channel.GetDescription()}").SplitResponse();
        }

        /// <summary>
        /// Writes FILTER channel,enable,settle,window; Ls372Channel.None is not rejected here, and
        /// for the simulator it applies the values to every measurement input.
        /// </summary>
        public void SetInputFilter(Ls372Channel channel, string[] values)
        {
            ThrowIfNotConnected();
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                InvokeActionOnSimulatorInput(channel, input =>
                {
                    input.FilterEnable = values[0].FromScpi();
                    input.FilterSettleTimeInSeconds = values[1].ScpiConvert<int>();
                    input.FilterWindowResetPercentage = values[2].ScpiConvert<int>();
                });
            }

            var command = $"{FilterCommand} {channel.GetDescription()},{values.ToParamList()}";
            Write(command);
        }

        [Scriptable]
        public bool GetInputFilterEnabled(Ls372Channel channel)
        {
            ThrowIfInvalidChannel(channel);
            return GetInputFilter(channel)[0].FromScpi();
        }

        /// <summary>
        /// The filter setters change one field through QueryAndSetHelper and send nothing when the
        /// field already matches.
        /// </summary>
        [Scriptable]
        public void SetInputFilterEnabled(Ls372Channel channel, bool enabled)
        {
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);
            QueryAndSetHelper(channel, 0, enabled.ToScpi(), GetInputFilter, SetInputFilter);
        }

        [Scriptable]
        public int GetInputFilterSettleTimeInSeconds(Ls372Channel channel)
        {
            ThrowIfInvalidChannel(channel);
            return GetInputFilter(channel)[1].ScpiConvert<int>();
        }

        [Scriptable]
        public void SetInputFilterSettleTimeInSeconds(Ls372Channel channel, int settleTimeInSeconds)
        {
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);
            QueryAndSetHelper(channel, 1, settleTimeInSeconds.ToString(), GetInputFilter, SetInputFilter);
        }

        [Scriptable]
        public int GetInputFilterWindowInPercent(Ls372Channel channel)
        {
            ThrowIfInvalidChannel(channel);
            return GetInputFilter(channel)[2].ScpiConvert<int>();
        }

        [Scriptable]
        public void SetInputFilterWindowInPercent(Ls372Channel channel, int filterWindowInPercent)
        {
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);
            QueryAndSetHelper(channel, 2, filterWindowInPercent.ToString(), GetInputFilter, SetInputFilter);
        }

        /// <summary>
        /// Channel A has its own excitation frequency; every other channel is read through the All
        /// address, so scanner channels share one value.
        /// </summary>
        [Scriptable]
        public Ls372Frequency GetInputExcitationFrequency(Ls372Channel channel)
        {
            ThrowIfNotConnected();
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                return Simulator.GetExcitationFrequency(channel);
            }

            var frequencyChannel = channel == Ls372Channel.A ? Ls372Channel.A : Ls372Channel.All;
            return Query($"{ExcitationFrequencyCommand}? {frequencyChannel.GetDescription()}").FromScpi<Ls372Frequency>();
        }

        /// <summary>
        /// Setting any channel other than A writes the frequency for All, changing it for every
        /// scanner channel.
        /// </summary>
        [Scriptable]
        public void SetInputExcitationFrequency(Ls372Channel channel, Ls372Frequency frequency)
        {
            ThrowIfNotConnected();
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                Simulator.SetExcitationFrequency(channel, frequency);
            }

            var frequencyChannel = channel == Ls372Channel.A ? Ls372Channel.A : Ls372Channel.All;
            var command = $"{ExcitationFrequencyCommand} {frequencyChannel.GetDescription()},{(int)frequency}";
            Write(command);
        }

        /// <summary>
        /// INTYPE? fields: 0 excitation mode, 1 excitation range, 2 autorange, 3 measurement range,
        /// 4 current-source shunt, 5 units. For channel A the instrument's excitation range is
        /// shifted by CurrentExcitationParameterTranslator, so callers see one numbering for all
        /// channels.
        /// </summary>
        public string[] GetInputType(Ls372Channel channel)
        {
            ThrowIfNotConnected();
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                var input = Simulator.GetInputSimulator(channel);
                return new[]
                {
                    ((int)input.ExcitationMode).ToString(),
                    input.ExcitationRange.ToString(),
                    ((int)input.AutoRange).ToString(),
                    ((int)input.Range).ToString(),
                    input.CurrentSourceShuntOn.ToScpi(),
                    ((int)input.Units).ToString()
                };
            }

            var values = Query($"{InputTypeCommand}? {channel.GetDescription()}").SplitResponse();
            CurrentExcitationParameterTranslator.Translate(values, channel);
            return values;
        }

        /// <summary>
        /// Validates mode, excitation range and measurement range together against the range table
        /// in the caller's numbering, then shifts channel A's excitation range back to the
        /// instrument's numbering and writes INTYPE channel,fields. The values array is changed in
        /// place.
        /// </summary>
        public void SetInputType(Ls372Channel channel, string[] values)
        {
            ThrowIfNotConnected();
            ThrowIfInvalidChannel(channel);

            var excitationRange = values[1].ScpiConvert<int>();
            ThrowIfInvalidInputRanges(channel,
                                      values[0].FromScpi<SourceMode>(),
                                      excitationRange,
                                      values[3].FromScpi<Ls372ResistanceMeasurementRange>());

            if (IsSimulated)
            {
                InvokeActionOnSimulatorInput(channel, input =>
                {
                    input.ExcitationMode = values[0].FromScpi<SourceMode>();
                    input.ExcitationRange = values[1].ScpiConvert<int>();
                    input.AutoRange = values[2].FromScpi<Ls372AutoRange>();
                    input.Range = values[3].FromScpi<Ls372ResistanceMeasurementRange>();
                    input.CurrentSourceShuntOn = values[4].FromScpi();
                    input.Units = values[5].FromScpi<Ls372Units>();
                });
            }

            CurrentExcitationParameterTranslator.TranslateBack(values, channel, excitationRange);
            var command = $"{InputTypeCommand} {channel.GetDescription()},{values.ToParamList()}";
            Write(command);
        }

        /// <summary>
        /// ANALOG? fields: 0 polarity, 1 control mode, 2 control input, 3 monitor units, 4 low, 5
        /// high, 6 manual output. The sample heater is rejected, and the simulated units field
        /// comes from the settings object rather than the simulator.
        /// </summary>
        public string[] GetAnalog(Ls372Heater heater)
        {
            ThrowIfNotConnected();
            ThrowIfInvalidHeater(heater, Ls372Heater.Sample);

            if (IsSimulated)
            {
                var heaterSimulator = Simulator.AllHeaters[(int)heater];
                return new[]
                {
                    ((int)heaterSimulator.Polarity).ToString(),
                    ((int)heaterSimulator.ControlMode).ToString(),
                    ((int)heaterSimulator.ControlInputChannel).ToString(),
                    ((int)Ls372Settings.StillOutputSettings.MonitorUnits).ToString(),
                    DefaultLowValue.ToString(),
                    DefaultHighValue.ToString(),
                    heaterSimulator.ManualOutput.ToString(CultureInfo.InvariantCulture)
                };
            }

            return Query($"{Analog}? {(int)heater}").SplitResponse();
        }

        /// <summary>
        /// For the simulator, monitor units are stored back into the settings object and fields 4
        /// and 5 are not stored; the instrument receives the whole list as ANALOG heater,fields.
        /// </summary>
        public void SetAnalog(Ls372Heater heater, string[] values)
        {
            ThrowIfNotConnected();
            ThrowIfInvalidHeater(heater, Ls372Heater.Sample);

            if (IsSimulated)
            {
                var heaterSimulator = Simulator.AllHeaters[(int)heater];
                heaterSimulator.Polarity = values[0].FromScpi<Ls372Polarity>();
                heaterSimulator.ControlMode = values[1].FromScpi<Ls372OutputControlMode>();
                heaterSimulator.ControlInputChannel = values[2].FromScpi<Ls372Channel>();
                Ls372Settings.StillOutputSettings.MonitorUnits = values[3].FromScpi<Ls372Units>();
                heaterSimulator.ManualOutput = Convert.ToDouble(values[6], CultureInfo.InvariantCulture);
                return;
            }

            var command = $"{Analog} {(int)heater},{values.ToParamList()}";
            Write(command);
        }

        [Scriptable]
        public SourceMode GetInputExcitationMode(Ls372Channel channel)
        {
            ThrowIfInvalidChannel(channel);
            return GetInputType(channel)[0].FromScpi<SourceMode>();
        }

        [Scriptable]
        [Obsolete]
        public void SetInputExcitationMode(Ls372Channel channel, SourceMode excitationMode)
        {
            ThrowIfInvalidChannel(channel);
            ThrowIfChannelAll(channel);
            QueryAndSetHelper(channel, 0, ((int)excitationMode).ToString(), GetInputType, SetInputType);
        }

        [Scriptable]
        public int GetInputExcitationRange(Ls372Channel channel)
        {
            ThrowIfInvalidChannel(channel);
            return GetInputType(channel)[1].ScpiConvert<int>();
        }

        [Scriptable]
        [Obsolete]
        public void SetInputExcitationRange(Ls372Channel channel, int excitationRange)
        {
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);
            QueryAndSetHelper(channel, 1, excitationRange.ToString(), GetInputType, SetInputType);
        }

        /// <summary>
        /// Writes mode, excitation range and measurement range in one INTYPE write, so SetInputType
        /// validates the new combination as a whole; the single-field setters validate each change
        /// against the other two fields as currently set.
        /// </summary>
        [Scriptable]
        public void SetupInputRange(Ls372Channel channel,
                                    SourceMode excitationMode,
                                    int excitationRange,
                                    Ls372ResistanceMeasurementRange measurementRange)
        {
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);

            var values = GetInputType(channel);
            values[0] = ((int)excitationMode).ToString();
            values[1] = excitationRange.ToString();
            values[3] = ((int)measurementRange).ToString();
            SetInputType(channel, values);
        }

        [Scriptable]
        public Ls372AutoRange GetInputAutorange(Ls372Channel channel)
        {
            ThrowIfInvalidChannel(channel);
            return GetInputType(channel)[2].FromScpi<Ls372AutoRange>();
        }

        [Scriptable]
        public void SetInputAutorange(Ls372Channel channel, Ls372AutoRange autoRangeMode)
        {
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);
            QueryAndSetHelper(channel, 2, ((int)autoRangeMode).ToString(), GetInputType, SetInputType);
        }

        [Scriptable]
        public Ls372ResistanceMeasurementRange GetInputRange(Ls372Channel channel)
        {
            ThrowIfInvalidChannel(channel);
            return GetInputType(channel)[3].FromScpi<Ls372ResistanceMeasurementRange>();
        }

        [Scriptable]
        [Obsolete]
        public void SetInputRange(Ls372Channel channel, Ls372ResistanceMeasurementRange range)
        {
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);
            QueryAndSetHelper(channel, 3, ((int)range).ToString(), GetInputType, SetInputType);
        }

        [Scriptable]
        [Obsolete]
        public bool GetInputCurrentSourceShunt(Ls372Channel channel)
        {
            ThrowIfInvalidChannel(channel);
            return GetInputType(channel)[4].FromScpi();
        }

        [Scriptable]
        [Obsolete]
        public void SetInputCurrentSourceShunt(Ls372Channel channel, bool enabled)
        {
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);
            QueryAndSetHelper(channel, 4, enabled.ToScpi(), GetInputType, SetInputType);
        }

        [Scriptable]
        public Ls372Units GetInputUnits(Ls372Channel channel)
        {
            ThrowIfInvalidChannel(channel);
            return GetInputType(channel)[5].FromScpi<Ls372Units>();
        }

        [Scriptable]
        public void SetInputUnits(Ls372Channel channel, Ls372Units units)
        {
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);
            QueryAndSetHelper(channel, 5, ((int)units).ToString(), GetInputType, SetInputType);
        }

        /// <summary>
        /// INSET? fields: 0 enabled, 1 autoscan dwell, 2 change pause, 3 curve number, 4
        /// temperature coefficient.
        /// </summary>
        public string[] GetInputSetup(Ls372Channel channel)
        {
            ThrowIfNotConnected();
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                var input = Simulator.GetInputSimulator(channel);
                return new[]
                {
                    input.Enabled.ToScpi(),
                    input.ScanDwell.ToString(),
                    input.ChangePause.ToString(),
                    input.CurveNumber.ToString(),
                    ((int)input.TemperatureCoefficient).ToString()
                };
            }

            return Query($"{InputSetupCommand}? {channel.GetDescription()}").SplitResponse();
        }

        /// <summary>
        /// Writes INSET channel,fields; a None channel updates every simulated measurement input.
        /// </summary>
        public void SetInputSetup(Ls372Channel channel, string[] values)
        {
            ThrowIfNotConnected();
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                InvokeActionOnSimulatorInput(channel, input =>
                {
                    input.Enabled = values[0].FromScpi();
                    input.ScanDwell = values[1].ScpiConvert<int>();
                    input.ChangePause = values[2].ScpiConvert<int>();
                    input.CurveNumber = values[3].ScpiConvert<int>();
                    input.TemperatureCoefficient = values[4].FromScpi<Ls372TemperatureCoefficient>();
                });
            }

            var command = $"{InputSetupCommand} {channel.GetDescription()},{values.ToParamList()}";
            Write(command);
        }

        [Scriptable]
        public void SetInputEnabled(Ls372Channel channel, bool enabled)
        {
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);
            QueryAndSetHelper(channel, 0, enabled.ToScpi(), GetInputSetup, SetInputSetup);
        }

        [Scriptable]
        public bool GetInputEnabled(Ls372Channel channel)
        {
            ThrowIfInvalidChannel(channel);
            return GetInputSetup(channel)[0].FromScpi();
        }

        [Scriptable]
        public void SetInputAutoscanDwell(Ls372Channel channel, int dwellInSeconds)
        {
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);
            QueryAndSetHelper(channel, 1, dwellInSeconds.ToString(), GetInputSetup, SetInputSetup);
        }

        [Scriptable]
        public int GetInputAutoscanDwell(Ls372Channel channel)
        {
            ThrowIfInvalidChannel(channel);
            return GetInputSetup(channel)[1].ScpiConvert<int>();
        }

        [Scriptable]
        public void SetInputChangePause(Ls372Channel channel, int pauseInSeconds)
        {
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);
            QueryAndSetHelper(channel, 2, pauseInSeconds.ToString(), GetInputSetup, SetInputSetup);
        }

        [Scriptable]
        public int GetInputChangePause(Ls372Channel channel)
        {
            ThrowIfInvalidChannel(channel);
            return GetInputSetup(channel)[2].ScpiConvert<int>();
        }

        [Scriptable]
        public void SetInputCurveNumber(Ls372Channel channel, int curveNumber)
        {
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);
            QueryAndSetHelper(channel, 3, curveNumber.ToString(), GetInputSetup, SetInputSetup);
        }

        [Scriptable]
        public int GetInputCurveNumber(Ls372Channel channel)
        {
            ThrowIfInvalidChannel(channel);
            return GetInputSetup(channel)[3].ScpiConvert<int>();
        }

        [Scriptable]
        public void SetInputTemperatureCoefficient(Ls372Channel channel, Ls372TemperatureCoefficient coefficient)
        {
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);
            QueryAndSetHelper(channel, 4, ((int)coefficient).ToString(), GetInputSetup, SetInputSetup);
        }

        [Scriptable]
        public Ls372TemperatureCoefficient GetInputTemperatureCoefficient(Ls372Channel channel)
        {
            ThrowIfInvalidChannel(channel);
            return GetInputSetup(channel)[4].FromScpi<Ls372TemperatureCoefficient>();
        }

        /// <summary>
        /// Trailing whitespace is trimmed from the instrument's reply.
        /// </summary>
        [Scriptable]
        public string GetInputName(Ls372Channel channel)
        {
            ThrowIfNotConnected();
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                return Simulator.GetInputSimulator(channel).Name;
            }

            return Query($"{InputNameCommand}? {channel.GetDescription()}").TrimEnd();
        }

        /// <summary>
        /// Strips surrounding double quotes and sends the name inside exactly one pair, so the name
        /// Mixer, with or without quotes, is sent as INNAME channel,"Mixer"; the simulator keeps
        /// the name as passed.
        /// </summary>
        [Scriptable]
        public void SetInputName(Ls372Channel channel, string name)
        {
            ThrowIfNotConnected();
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                Simulator.GetInputSimulator(channel).Name = name;
            }

            name = name.Trim('"');
            var command = $"{InputNameCommand} {channel.GetDescription()},\"{name}\"";
            Write(command);
        }

        /// <summary>
        /// Quadrature reading in ohms from QRDG? for one channel.
        /// </summary>
        [Scriptable]
        public double GetInputQuadratureInOhms(Ls372Channel channel)
        {
            ThrowIfNotConnected();
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                return Simulator.GetInputQuadratureInOhms(channel);
            }

            return Query<double>($"{QuadratureQuery} {channel.GetDescription()}");
        }

        /// <summary>
        /// RDGK? reading wrapped in Kelvin; Temperature and GetTemperature both end here.
        /// </summary>
        [Scriptable]
        public Temperature GetInputTemperature(Ls372Channel channel)
        {
            ThrowIfNotConnected();
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                return Simulator.GetInputTemperature(channel);
            }

            return Temperature.Kelvin(Query<double>($"{KelvinQuery} {channel.GetDescription()}"));
        }

        [Scriptable]
        public double GetInputExcitationPowerInWatts(Ls372Channel channel)
        {
            ThrowIfNotConnected();
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                return Simulator.GetInputExcitationPowerInWatts(channel);
            }

            return Query<double>($"{ExcitationPowerQuery} {channel.GetDescription()}");
        }

        [Scriptable]
        public double GetInputResistanceInOhms(Ls372Channel channel)
        {
            ThrowIfNotConnected();
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                return Simulator.GetInputResistanceInOhms(channel);
            }

            return Query<double>($"{SensorQuery} {channel.GetDescription()}");
        }

        [Scriptable]
        public Ls372InputReadingStatus GetInputReadingStatus(Ls372Channel channel)
        {
            ThrowIfNotConnected();
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                return Ls372InputReadingStatus.Valid;
            }

            return (Ls372InputReadingStatus)Query<byte>($"{InputStatusQuery} {channel.GetDescription()}");
        }

        /// <summary>
        /// TLIMIT? reading wrapped in Kelvin; MaxTemperature and GetMaxTemperature use it.
        /// </summary>
        [Scriptable]
        public Temperature GetInputTemperatureLimit(Ls372Channel channel)
        {
            ThrowIfNotConnected();
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);

            if (IsSimulated)
            {
                return Simulator.GetInputTemperatureLimit(channel);
            }

            return Temperature.Kelvin(Query<double>($"{TemperatureLimitCommand}? {channel.GetDescription()}"));
        }

        /// <summary>
        /// Converts the limit to Kelvin and writes TLIMIT channel,value with invariant formatting;
        /// simulated runs return without writing.
        /// </summary>
        [Scriptable]
        public void SetInputTemperatureLimit(Ls372Channel channel, Temperature limit)
        {
            ThrowIfNotConnected();
            ThrowIfChannelAll(channel);
            ThrowIfInvalidChannel(channel);

            var limitInKelvin = limit.ConvertTo(TemperatureUnits.Kelvin);

            if (IsSimulated)
            {
                Simulator.SetInputTemperatureLimit(channel, limitInKelvin);
                return;
            }

            var command = FormattableString.Invariant($"{TemperatureLimitCommand} {channel.GetDescription()},{limitInKelvin.Value}");
            Write(command);
        }

        #endregion

        #region Heater commands

        /// <summary>
        /// HTRSET? fields: 0 resistance, 1 maximum current, 2 user maximum current, 3 output
        /// display. The still heater is rejected.
        /// </summary>
        public string[] GetHeaterSetup(Ls372Heater heater)
        {
            ThrowIfNotConnected();
            ThrowIfInvalidHeater(heater, Ls372Heater.Still);

            if (IsSimulated)
            {
                var heaterSimulator = Simulator.AllHeaters[(int)heater];
                return new[]
                {
                    heaterSimulator.HeaterResistance.ToString(CultureInfo.InvariantCulture),
                    ((int)heaterSimulator.MaxCurrent).ToString(),
                    heaterSimulator.MaxUserCurrentInAmps.ToString(CultureInfo.InvariantCulture),
                    ((int)heaterSimulator.Display).ToString()
                };
            }

            return Query($"{HeaterSetupCommand}? {(int)heater}").SplitResponse();
        }

        /// <summary>
        /// For the sample heater, fields 1 and 2 are overwritten with 0 and 0.0 before writing
        /// whatever the caller passed; the caller's array is changed in place.
        /// </summary>
        public void SetHeaterSetup(Ls372Heater heater, string[] values)
        {
            ThrowIfNotConnected();
            ThrowIfInvalidHeater(heater, Ls372Heater.Still);

            if (heater == Ls372Heater.Sample)
            {
                values[1] = "0";
                values[2] = "0.0";
            }

            if (IsSimulated)
            {
                var heaterSimulator = Simulator.AllHeaters[(int)heater];
                heaterSimulator.HeaterResistance = values[0].ScpiConvert<double>();
                heaterSimulator.MaxCurrent = values[1].FromScpi<Ls372WarmupHeaterMaxCurrent>();
                heaterSimulator.MaxUserCurrentInAmps = values[2].ScpiConvert<double>();
                heaterSimulator.Display = values[3].FromScpi<Ls372HeaterOutputDisplay>();
                return;
            }

            var command = $"{HeaterSetupCommand} {(int)heater},{values.ToParamList()}";
            Write(command);
        }

        public string[] GetPid(Ls372Heater heater)
        {
            ThrowIfNotConnected();
            ThrowIfInvalidHeater(heater, Ls372Heater.Still);

            if (IsSimulated)
            {
                var heaterSimulator = Simulator.AllHeaters[(int)heater];
                return new[]
                {
                    heaterSimulator.P.ToString(CultureInfo.InvariantCulture),
                    heaterSimulator.I.ToString(),
                    heaterSimulator.D.ToString()
                };
            }

            return Query($"{PidCommand}? {(int)heater}").SplitResponse();
        }

        /// <summary>
        /// Writes PID heater,p,i,d with invariant formatting so p keeps a decimal point in any
        /// culture.
        /// </summary>
        [Scriptable]
        public void SetPid(Ls372Heater heater, double p, int i, int d)
        {
            ThrowIfNotConnected();
            ThrowIfInvalidHeater(heater, Ls372Heater.Still);

            if (IsSimulated)
            {
                var heaterSimulator = Simulator.AllHeaters[(int)heater];
                heaterSimulator.P = p;
                heaterSimulator.I = i;
                heaterSimulator.D = d;
                return;
            }

            var command = FormattableString.Invariant($"{PidCommand} {(int)heater},{p},{i},{d}");
            Write(command);
        }

        /// <summary>
        /// OUTMODE? list for any of the three heaters; the field layout is listed at
        /// SampleHeaterControlMode.
        /// </summary>
        public string[] GetHeaterOutputMode(Ls372Heater heater)
        {
            ThrowIfNotConnected();

            if (IsSimulated)
            {
                var heaterSimulator = Simulator.AllHeaters[(int)heater];
                return new[]
                {
                    ((int)heaterSimulator.ControlMode).ToString(),
                    heaterSimulator.ControlInputChannel.GetDescription(),
                    heaterSimulator.PowerupEnable.ToScpi(),
                    ((int)heaterSimulator.Polarity).ToString(),
                    heaterSimulator.UseFilteredReadings.ToScpi(),
                    heaterSimulator.AutoscanDelay.ToString()
                };
            }

            return Query($"{OutputModeCommand}? {(int)heater}").SplitResponse();
        }

        /// <summary>
        /// Validates the requested control mode for the output before anything is written: the
        /// sample output rejects MonitorOut, Still and WarmUp; the warmup output rejects MonitorOut
        /// and Still; the still output rejects Zone, ClosedLoop and WarmUp. After a write, data
        /// channel values are cleared.
        /// </summary>
        public void SetHeaterOutputMode(Ls372Heater heater, string[] values)
        {
            ThrowIfNotConnected();

            var mode = values[0].FromScpi<Ls372OutputControlMode>();

            void CheckMode()
            {
                switch (heater)
                {
                    case Ls372Heater.Sample:
                        if (mode == Ls372OutputControlMode.MonitorOut || mode == Ls372OutputControlMode.Still || mode == Ls372OutputControlMode.WarmUp)
                        {
                            ThrowError();
                        }
                        break;

                    case Ls372Heater.Warmup:
                        if (mode == Ls372OutputControlMode.MonitorOut || mode == Ls372OutputControlMode.Still)
                        {
                            ThrowError();
                        }
                        break;

                    case Ls372Heater.Still:
                        if (mode == Ls372OutputControlMode.Zone || mode == Ls372OutputControlMode.ClosedLoop || mode == Ls372OutputControlMode.WarmUp)
                        {
                            ThrowError();
                        }
                        break;

                    default:
                        throw new NotImplementedException("Unexpected output");
                }
            }

            void ThrowError()
            {
                throw new InvalidOperationException($"Output control mode '{mode}' is not supported on the {heater.GetDescription()} output.");
            }

            CheckMode();

            if (IsSimulated)
            {
                var heaterSimulator = Simulator.AllHeaters[(int)heater];
                heaterSimulator.ControlMode = mode;
                heaterSimulator.ControlInputChannel = values[1].FromScpi<Ls372Channel>();
                heaterSimulator.PowerupEnable = values[2].FromScpi();
                heaterSimulator.Polarity = values[3].FromScpi<Ls372Polarity>();
                heaterSimulator.UseFilteredReadings = values[4].FromScpi();
                heaterSimulator.AutoscanDelay = values[5].ScpiConvert<int>();
            }
            else
            {
                var command = $"{OutputModeCommand} {(int)heater},{values.ToParamList()}";
                Write(command);
            }

            ClearDataChannelValues();
        }

        /// <summary>
        /// RAMP? fields: enable flag, then rate in K/min; the still heater is rejected.
        /// </summary>
        public string[] GetHeaterRamp(Ls372Heater heater)
        {
            ThrowIfNotConnected();
            ThrowIfInvalidHeater(heater, Ls372Heater.Still);

            if (IsSimulated)
            {
                var heaterSimulator = Simulator.AllHeaters[(int)heater];
                return new[]
                {
                    heaterSimulator.SetpointRampingEnabled.ToScpi(),
                    heaterSimulator.SetpointRampRateInKPerMinute.ToString(CultureInfo.InvariantCulture)
                };
            }

            return Query($"{RampCommand}? {(int)heater}").SplitResponse();
        }

        /// <summary>
        /// Writes RAMP heater,enable,rate with no comparison; the rate-taking StartGoToTemperature
        /// overloads call it directly with enable 1.
        /// </summary>
        public void SetHeaterRamp(Ls372Heater heater, string[] values)
        {
            ThrowIfNotConnected();
            ThrowIfInvalidHeater(heater, Ls372Heater.Still);

            if (IsSimulated)
            {
                var heaterSimulator = Simulator.AllHeaters[(int)heater];
                heaterSimulator.SetpointRampingEnabled = values[0].FromScpi();
                heaterSimulator.SetpointRampRateInKPerMinute = values[1].ScpiConvert<double>();
                return;
            }

            var command = $"{RampCommand} {(int)heater},{values.ToParamList()}";
            Write(command);
        }

        #endregion

        #region Public Other properties & methods

        /// <summary>
        /// Returns an empty string for every input.
        /// </summary>
        [Scriptable]
        public string GetTemperatureSensorFriendlyName(string inputChannel)
        {
            return string.Empty;
        }

        /// <summary>
        /// Validates the name, then finds the Ls372Channel member whose name equals it once
        /// underscores are removed from both, with First throwing when none matches. The simulated
        /// branch uses that channel, while the instrument query sends SRDG? with sensorName as
        /// given.
        /// </summary>
        [Scriptable]
        public double GetTemperatureInSensorUnits(string sensorName)
        {
            ThrowIfNotConnected();

            this.ThrowIfSensorNameNotValid(sensorName);
            var channelName = channelNames.First(name => name.Replace("_", string.Empty) == sensorName.Replace("_", string.Empty));
            Ls372Channel channel = (Ls372Channel)Enum.Parse(typeof(Ls372Channel), channelName);
            ThrowIfChannelAll(channel);

            if (IsSimulated)
            {
                return Simulator.GetInputResistanceInOhms(channel);
            }
            else
            {
                return Query<double>($"{SensorQuery} {sensorName}");
            }
        }

        /// <summary>
        /// Looks the sensor up by description, ignoring case, and reads its temperature.
        /// </summary>
        [Scriptable]
        public Temperature GetTemperature(string sensorName)
        {
            ThrowIfNotConnected();

            this.ThrowIfSensorNameNotValid(sensorName);
            Ls372Channel channel = FindChannelByName(sensorName);

            return GetInputTemperature(channel);
        }

        /// <summary>
        /// Control names are matched case-sensitively here: "Sample" and "Warmup" use their
        /// heater's control input, and any other valid name falls back to the primary channel's
        /// limit.
        /// </summary>
        [Scriptable]
        public Temperature GetMaxTemperature(string controlName)
        {
            ThrowIfNotConnected();

            this.ThrowIfControlNameNotValid(controlName);
            switch (controlName)
            {
                case "Sample":
                    return GetInputTemperatureLimit(SampleHeaterControlInput);

                case "Warmup":
                    return GetInputTemperatureLimit(WarmupHeaterControlInput);

                default:
                    return GetInputTemperatureLimit(Ls372Settings.PrimaryChannel);
            }
        }

        [Scriptable]
        public Temperature GetSetPointTemperature(string controlName)
        {
            ThrowIfNotConnected();

            this.ThrowIfControlNameNotValid(controlName);
            var heater = FindHeaterByName(controlName);

            return GetHeaterSetpoint(heater);
        }

        /// <summary>
        /// Returns the single shared ramping flag; the control name is only validated, as in
        /// GetControlState.
        /// </summary>
        [Scriptable]
        public bool GetIsTemperatureRamping(string controlName)
        {
            ThrowIfNotConnected();

            this.ThrowIfControlNameNotValid(controlName);
            return IsTemperatureRamping;
        }

        [Scriptable]
        public TemperatureControlState GetControlState(string controlName)
        {
            ThrowIfNotConnected();

            this.ThrowIfControlNameNotValid(controlName);
            return ControlState;
        }

        /// <summary>
        /// Blocking go-to for a named heater. A new token source is created before the setpoint is
        /// written so StartNewRampTask reuses it and CancelLongRunningProcesses can cancel both the
        /// task and this wait. Cancelling makes Wait throw OperationCanceledException; a failure
        /// inside the task surfaces as AggregateException.
        /// </summary>
        [Scriptable]
        public void GoToTemperature(string controlName, Temperature temperature)
        {
            ThrowIfNotConnected();

            this.ThrowIfControlNameNotValid(controlName);
            var heater = FindHeaterByName(controlName);
            var outputMode = GetOutputModeForHeater(heater);
            ValidateOutputModeForRamping(outputMode);

            cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;

            SetHeaterSetpoint(heater, temperature);
            rampTask.Wait(token);
            Log("GoToTemperature complete", Category.Info);
        }

        /// <summary>
        /// Non-blocking go-to: validates the mode, writes the setpoint and returns while the ramp
        /// task runs.
        /// </summary>
        [Scriptable]
        public void StartGoToTemperature(string controlName, Temperature temperature)
        {
            ThrowIfNotConnected();

            this.ThrowIfControlNameNotValid(controlName);
            var heater = FindHeaterByName(controlName);
            var outputMode = GetOutputModeForHeater(heater);
            ValidateOutputModeForRamping(outputMode);

            SetHeaterSetpoint(heater, temperature, "StartGoToTemperature");
        }

        /// <summary>
        /// Enables setpoint ramping at the given rate, written as RAMP heater,1,rate, before the
        /// setpoint, so StartRamp finds ramping enabled and the task begins in the Ramping state.
        /// </summary>
        [Scriptable]
        public void StartGoToTemperature(string controlName, Temperature temperature, double rampRateInDegreesPerMinute)
        {
            ThrowIfNotConnected();

            this.ThrowIfControlNameNotValid(controlName);
            var heater = FindHeaterByName(controlName);
            var outputMode = GetOutputModeForHeater(heater);
            ValidateOutputModeForRamping(outputMode);

            SetHeaterRamp(heater, new[] { "1", rampRateInDegreesPerMinute.ToString(CultureInfo.InvariantCulture) });
            SetHeaterSetpoint(heater, temperature, "StartGoToTemperature");
        }

        /// <summary>
        /// Sample-heater go-to without waiting; goes through SampleSetpoint, which writes the
        /// setpoint and starts the ramp task.
        /// </summary>
        [Scriptable]
        public void StartGoToTemperature(Temperature temperature)
        {
            ThrowIfTemperatureNull(temperature);
            ValidateOutputModeForRamping(SampleHeaterControlMode);
            SampleSetpoint = temperature;
            Log($"=> StartGoToTemperature {temperature}", Category.Debug);
        }

        /// <summary>
        /// Same with a ramp rate; here the mode is checked before the null check, and ramping is
        /// enabled before the setpoint is written.
        /// </summary>
        [Scriptable]
        public void StartGoToTemperature(Temperature temperature, double rampRateInDegreesPerMinute)
        {
            ValidateOutputModeForRamping(SampleHeaterControlMode);
            ThrowIfTemperatureNull(temperature);
            SetHeaterRamp(Ls372Heater.Sample, new[] { "1", rampRateInDegreesPerMinute.ToString(CultureInfo.InvariantCulture) });
            SampleSetpoint = temperature;
            Log($"=> StartGoToTemperature {temperature}, {rampRateInDegreesPerMinute}", Category.Debug);
        }

        /// <summary>
        /// Blocking sample-heater go-to with the same token handling as the named overload.
        /// </summary>
        [Scriptable]
        public void GoToTemperature(Temperature temperature)
        {
            ThrowIfTemperatureNull(temperature);
            ValidateOutputModeForRamping(SampleHeaterControlMode);

            cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;

            SampleSetpoint = temperature;
            rampTask.Wait(token);
            Log("GoToTemperature complete", Category.Info);
        }
        #endregion

        #endregion

        #endregion

        #region Nested Types

        /// <summary>
        /// Converts channel A's excitation range between the instrument's numbering and the one
        /// used by the rest of the driver by adding 5 on read and subtracting 5 on write; other
        /// channels pass through untouched. An instrument reply of 3 for channel A is shown as 8,
        /// and writing 8 sends 3.
        /// </summary>
        private static class CurrentExcitationParameterTranslator
        {
            private const int ExcitationRangeIndex = 1;
            private const int DifferenceBetweenInputAndControlChannel = 5;

            public static void Translate(string[] response, Ls372Channel channel)
            {
                if (channel == Ls372Channel.A)
                {
                    // int.Parse uses the current culture and throws on a field that is not an
                    // integer.
                    var excitationRange = int.Parse(response[ExcitationRangeIndex]) + DifferenceBetweenInputAndControlChannel;
                    response[ExcitationRangeIndex] = excitationRange.ToString();
                }
            }

            public static void TranslateBack(string[] values, Ls372Channel channel, int excitationRange)
            {
                if (channel == Ls372Channel.A)
                {
                    excitationRange -= DifferenceBetweenInputAndControlChannel;
                    values[ExcitationRangeIndex] = excitationRange.ToString();
                }
            }
        }

        #endregion
    }
}
