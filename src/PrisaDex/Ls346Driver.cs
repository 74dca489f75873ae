namespace PrisaDex
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    using Zenneria;
    using Zenneria.Commands;
    using Zenneria.Enums;
    using Zenneria.Events;
    using Zenneria.OptionCards;
    using Zenneria.OptionCards.Settings;
    using Zenneria.ViewModels;
    using Zenneria.Views;

    using PrisaDex.MCSPlatform.SensorCurves;

    using MCSPlatformCommon.Communicators;
    using MCSPlatformCommon.DataFeed;
    using MCSPlatformCommon.Drivers;
    using MCSPlatformCommon.Interfaces;
    using MCSPlatformCommon.Settings;

    using MLInfrastructure;
    using MLInfrastructure.Enums;
    using MLInfrastructure.Exceptions;
    using MLInfrastructure.Interfaces;
    using MLInfrastructure.PrismExtensions;
    using MLInfrastructure.Types;

    using Prism.Events;
    using Prism.Regions;

    /// <inheritdoc cref="IDriver" />
    /// <summary>
    /// This class represents an instance of a PrisaDex 346 Temperature Controller Driver.
    /// </summary>
	[Scriptable]
    public class Ls346Driver
        : InstrumentDriverBase, ILs346Driver
    {
        public const string TemperatureDataChannelName = "Temperature";
        public const string SensorDataChannelName = "Sensor";
        public const string HeaterPowerDataChannelName = "Heater %";
        public const string SetPointDataChannelName = "Setpoint temperature";
        public const string RampSetPointDataChannelName = "Ramp setpoint temperature";
        public const string HeaterRangeDataChannelName = "Heater range";
        public const string IsRampingDataChannelName = "Ramping";
        public const string ControlStateDataChannelName = "Control state";

        /// <summary>
        /// Poll period in milliseconds. It drives the settle timer, the GoToTemperature wait loops
        /// and the data channel rates. The timer interval is reset to this on every connect and
        /// disconnect.
        /// </summary>
        private const int DefaultStatusPollInterval = 250;

        /// <summary>
        /// The factor by which to determine the +/- value (in degrees) from the setpoint to if setpoing's SettleBandInDegrees property is not set.
        /// </summary>
        private const double DefaultSettleBandFactor = 0.05;
                                      
        /// <summary>
        /// The default settle timeout in seconds.
        /// </summary>
        private const double DefaultSettleTimeoutInSeconds = 7200;

        /// <summary>
        /// Maximum number of communications errors that can occur and be displayed on the UI repeatedly
        /// before the driver automatically disconnects.  This is a "reporting threshold", not an exact
        /// count and is used to prevent a bad connection from flooding the UI with error messages.
        /// </summary>
        private const int CommunicationsErrorAllowedCount = 3;

        /// <summary>
        /// Holds one entry per valid output channel, filled in the constructor. Code indexes it by
        /// channel without TryGetValue, so its keys must match ValidOutputChannels.
        /// </summary>
        private readonly Dictionary<int, Ls346OutputControlStatus> outputControlStatuses;

        private readonly Func<Ls346Settings> settingsFactory;

        private readonly ITimer timer;

        private readonly ITimer monitorServiceTimer;

        private readonly Func<Ls346Settings, Ls346Simulator> simulatorFactory;

        private readonly IDataFeedEngine dataFeedEngine;

        private readonly ILoggerFacade platformLogger;

        private readonly IUserPreferences userPreferences;

        private readonly IDispatcherService dispatcher;

        private readonly Func<IScpiQueryBuilder> scpiQueryBuilderFactory;
        private readonly Func<ILs346SettingsService> settingsServiceFactory;
        private readonly IEventAggregator eventAggregator;
        private readonly Func<ICurveCacheReader> curveCacheReaderFactory;

        /// <summary>
        /// While true, Timer_Tick does nothing. It is set on every connect and disconnect and by
        /// StopTemperatureRamp, and it is cleared only when a ramp starts.
        /// </summary>
        private bool timerDisabled;

        /// <summary>
        /// Flag used to prevent the Timer_Tick method from re-entering its code prior to exiting a previous execuction.
        /// </summary>
        private bool timerTickLock;

        /// <summary>
        /// Incremented by ReportCommunicationsError and cleared through the callback handed to
        /// MonitorService.
        /// </summary>
        private int communicationsErrorCount;

        /// <summary>
        /// Point counts for the user curve locations, read in one batch on the first user-curve
        /// read. It stays null until then, and entries are dropped when a curve is deleted.
        /// </summary>
        private Dictionary<int, int> userCurvePointCounts;

        /// <summary>
        /// Loaded from the curve cache on first use and kept for the life of the driver.
        /// </summary>
        private CurveDictionary instrumentCurves;

        /// <summary>
        /// Owned by the GoToTemperature wait. Each call replaces it, and CancelLongRunningProcesses
        /// cancels it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Recreated on each successful connect and disposed on every change of Connected.
        /// </summary>
        private CancellationTokenSource monitorCancellationTokenSource;

        private CancellationTokenSource settingsMonitorCancellationTokenSource;

        /// <summary>
        /// Temperature controller driver constructor to allow for DI/Prism to create
        /// new <see cref="Ls346Driver"/> instances.
        /// </summary>
        /// <param name="settingsFactory">
        /// The factory that will be used to create default Ls346Settings for the driver
        /// </param>
        /// <param name="communicator">
        /// The communicator interface object that will be resposible for abstracting away 
        /// the method of communcation to the device (serial, ethernet, etc)
        /// </param>
        /// <param name="timer">
        /// Timer used to poll the status words
        /// </param>
        /// <param name="monitorServiceTimer">
        /// The <see cref="Ls346MonitorService"/>'s timer.
        /// </param>
        /// <param name="simulatorFactory">
        /// The <see cref="Ls346Simulator"/>'s factory.
        /// </param>
        /// <param name="dataFeedEngine">
        /// Optional <see cref="IDataFeedEngine"/> used by <see cref="LoggingSessionViewModel"/>.
        /// </param>
        /// <param name="platformLogger">
        /// Optional <see cref="ILoggerFacade"/> used for logging.
        /// </param>
        /// <param name="userPreferences">
        /// <see cref="IUserPreferences"/> used for user preferences
        /// </param>
        public Ls346Driver(
            Func<Ls346Settings> settingsFactory,
            ICommunicator communicator,
            ITimer timer,
            ITimer monitorServiceTimer,
            Func<Ls346Settings, Ls346Simulator> simulatorFactory,
            IDataFeedEngine dataFeedEngine,
            ILoggerFacade platformLogger,
            IUserPreferences userPreferences,
            IDispatcherService dispatcher,
            Func<IScpiQueryBuilder> scpiQueryBuilderFactory,
            Func<ILs346SettingsService> settingsServiceFactory,
            Func<ICurveCacheReader> curveCacheReaderFactory,
            IEventAggregator eventAggregator)
            : base(communicator)
        {
            this.Communicator = communicator;
            this.settingsFactory = settingsFactory;

            // The timer is optional. Without one, Timer_Tick is never hooked and no ramp or settle
            // tracking happens.
            if (timer != null)
            {
                this.timer = timer;
                this.timer.Tick += this.Timer_Tick;
            }

            this.monitorServiceTimer = monitorServiceTimer;
            this.simulatorFactory = simulatorFactory;
            this.dataFeedEngine = dataFeedEngine;
            this.platformLogger = platformLogger;
            this.userPreferences = userPreferences;
            this.dispatcher = dispatcher;
            this.curveCacheReaderFactory = curveCacheReaderFactory;
            this.eventAggregator = eventAggregator;

            // Uses the assembly of the runtime type, so a derived driver reports its own version.
            this.Version = Assembly.GetAssembly(this.GetType()).GetName().Version.ToString();
            this.Name = "Ls346";
            this.Description = "PrisaDex 346 Temperature Controller driver";

            this.outputControlStatuses = new Dictionary<int, Ls346OutputControlStatus>();
            // eventAggregator must already be assigned here, because building the input list
            // publishes Ls346InputChannelsUpdatedEvent.
            this.ValidInputChannels = this.BuildValidInputChannelsList();
            this.ValidOutputChannels = this.BuildValidOutputChannelsList();

            // Each output gets its status object before anything can index outputControlStatuses
            // by channel.
            foreach (var channel in this.ValidOutputChannels)
            {
                this.outputControlStatuses.Add(channel, new Ls346OutputControlStatus());
            }

            this.cancellationTokenSource = null;
            this.monitorCancellationTokenSource = null;
            this.settingsMonitorCancellationTokenSource = null;

            this.scpiQueryBuilderFactory = scpiQueryBuilderFactory;
            this.settingsServiceFactory = settingsServiceFactory;

            // Temporarily disable synchronous settings until scripting regression tests are run.
            this.SynchronousSettingsEnabled = false;
        }

        public ILs346MonitorService MonitorService { get; private set; }
        public ILs346SettingsMonitor SettingsMonitor { get; private set; }

        /// <summary>
        /// While this is false, ImportSettings throws. The constructor leaves it false.
        /// </summary>
        public bool SynchronousSettingsEnabled { get; set; }

        public Ls346Simulator Simulator { get; private set; }

        public IReadOnlyCollection<string> ValidInputChannels { get; set; }
        public IReadOnlyCollection<int> ValidOutputChannels { get; set; }

        /// <summary>
        /// Before the first connect MonitorService is null, so a new empty dictionary comes back on
        /// each call and anything added to it is lost.
        /// </summary>
        public Dictionary<string, ILs346Input> Inputs { get { return this.MonitorService == null ? new Dictionary<string, ILs346Input>() : this.MonitorService.Inputs; } }
        public Dictionary<int, ILs346Output> Outputs { get { return this.MonitorService == null ? new Dictionary<int, ILs346Output>() : this.MonitorService.Outputs; } }

        public override string DriverName
        {
            get { return "Ls346"; }
        }

        public override string FriendlyName
        {
            get { return "PrisaDex 346"; }
        }

        /// <summary>
        ///  Gets public instrument settings.
        /// </summary>
        public Ls346Settings Ls346Settings
        {
            get { return (Ls346Settings)this.Settings; }
        }

        public override bool IsSimulated
        {
            get
            {
                // Simulation depends only on the name of the current interface settings. A null
                // Settings reads as not simulated, and the setter ignores its value.
                return this.Settings?.CurrentInterfaceSettings.Name == "Simulator";
            }

            set { }
        }

        public override string InstrumentImagePackUrl
        {
            get
            {
                return ImageResourceLoader.GetPackUrlForCallingAssembly("Ls346.png");
            }
        }

        public override bool Connected
        {
            get
            {
                return base.Connected;
            }

            set
            {
                // Setting the current value again does nothing, so repeated disconnect requests do
                // not repeat the teardown.
                if (this.Connected == value)
                {
                    return;
                }

                // On connect as well as disconnect, any running monitor is stopped and its token
                // cancelled before the state changes.
                this.MonitorService?.StopMonitoring();
                this.monitorCancellationTokenSource?.Cancel();

                const int settingsMonitorStopDelay = 200;

                // A connect that failed before it started its settings monitor has none of its own to stop.
                if (!value && this.settingsMonitorCancellationTokenSource != null)
                {
                    this.SettingsMonitor.StopSettingsMonitor();
                    // Gives the settings monitor 200 ms to finish after the stop request, before
                    // its token source is disposed below.
                    Thread.Sleep(settingsMonitorStopDelay);
                }

                if (value)
                {
                    if (this.IsSimulated)
                    {
                        // The simulator must exist before settings are read or applied, because
                        // those steps go through it when IsSimulated.
                        this.Simulator = this.simulatorFactory(this.Ls346Settings);
                    }
                }

                // Old token sources are disposed on both transitions. New ones are created further
                // down, and only after a connect succeeds.
                this.monitorCancellationTokenSource?.Dispose();
                this.monitorCancellationTokenSource = null;

                this.settingsMonitorCancellationTokenSource?.Dispose();
                this.settingsMonitorCancellationTokenSource = null;

                base.Connected = value;

                // The timer should NOT be started until one or more inactive control modes are enabled.
                this.timerDisabled = true;
                // The interval is reset on each change. UpdateSettleStatus multiplies tick counts
                // by this interval to get seconds.
                if (this.timer != null)
                {
                    this.timer.Stop();
                    this.timer.Interval = TimeSpan.FromMilliseconds(DefaultStatusPollInterval);
                }

                if (value)
                {
                    // Import configuration settings from instrument, if desired.
                    if (this.Ls346Settings.ImportSettingsOnConnect)
                    {
                        var settingsService = this.settingsServiceFactory();
                        settingsService.MonitorPaneTemplate = this.MonitorPaneTemplate;

                        // A failed import disconnects and returns, leaving both monitors unstarted
                        // and the token sources null.
                        if (!settingsService.ReadSettingsFromInstrument(this.Ls346Settings, this))
                        {
                            this.Disconnect();
                            return;
                        }
                    }
                    else
                    {
                        // Otherwise, apply settings that the user specified locally.
                        this.ApplySettings();
                    }

                    // Rebuilt after settings are read or applied, because the option cards decide
                    // which inputs exist. The data channels below are built from this list.
                    this.ValidInputChannels = this.BuildValidInputChannelsList();
                    this.SetUpDataFeedChannels();

                    if (this.IsSimulated)
                    {
                        // Needs DataChannels, so it must come after SetUpDataFeedChannels.
                        this.Simulator.ConnectSimulator(this.DataChannels);
                    }

                    // Created before MonitorService, but started only after the monitoring task
                    // has been launched.
                    this.settingsMonitorCancellationTokenSource = new CancellationTokenSource();
                    this.SettingsMonitor = new Ls346SettingsMonitor(this.Ls346Settings, this.Communicator, this.settingsMonitorCancellationTokenSource, this.ReportCommunicationsError);

                    // Start instrument polling monitor
                    this.MonitorService = new Ls346MonitorService(
                        this,
                        this.ReportCommunicationsError,
                        this.ResetCommunicationsErrorCount,
                        this.monitorServiceTimer,
                        this.Ls346Settings,
                        this.Simulator,
                        this.MonitorPaneTemplate,
                        this.DataChannels,
                        this.scpiQueryBuilderFactory,
                        this.IsSimulated);

                    this.Log("Connected", Category.Info);

                    this.OnConnectedComplete();

                    this.monitorCancellationTokenSource = new CancellationTokenSource();

                    // Monitoring runs on a thread-pool task. A fault is passed to the monitor
                    // pane, which also disconnects; a cancelled task is not reported.
                    Task.Run(() => this.MonitorService.StartMonitoring(this.monitorCancellationTokenSource.Token), this.monitorCancellationTokenSource.Token)
                        .ContinueWith(task =>
                        {
                            if (task.IsFaulted && task.Exception != null)
                            {
                                this.MonitorPaneTemplate.ReportMonitorPaneOperationExceptionAndDisconnect(task.Exception, "An error occurred in LS346 while monitoring the instrument");
                            }
                        });

                    this.SettingsMonitor.StartSettingsMonitor();
                }
                else
                {
                    if (this.IsSimulated)
                    {
                        this.Simulator.DisconnectSimulator();
                    }

                    base.Connected = false;

                    ClearDataChannels();

                    this.Log("Disconnected", Category.Info);

                    // Every output shows InstrumentDisconnected until ApplySettings resets it on a
                    // later connect that does not import settings.
                    this.outputControlStatuses.ToList().ForEach(s => s.Value.ControlState = TemperatureControlState.InstrumentDisconnected);

                    void ClearDataChannels()
                    {
                        foreach (var dataChannel in this.DataChannels?.Values ?? Enumerable.Empty<DataChannel>())
                        {
                            dataChannel.SetInactiveAndClearValue();
                        }
                    }

                    // The simulator is disposed last, after DisconnectSimulator. The next
                    // simulated connect creates a new one.
                    this.Simulator?.Dispose();
                    this.Simulator = null;
                }
            }
        }

        /// <inheritdoc />
        public int FirstInstrumentCurveLocation => 1;

        /// <inheritdoc />
        public int LastInstrumentCurveLocation => 20;

        /// <inheritdoc />
        public int FirstUserCurveLocation => 21;

        /// <inheritdoc />
        public int LastUserCurveLocation => 60;

        /// <summary>
        /// Gets the current temperature displayed on temperature hardware.  This is the temperature that 
        /// applies to the measurements taken by the hardware for the default sensor
        /// </summary>
        [Scriptable]
        public Temperature Temperature
        {
            get
            {
                return this.GetTemperature(this.DefaultTemperatureSensor);
            }
        }

        /// <summary>
        /// Gets the current sensor reading from the default sensor
        /// </summary>
        [Scriptable]
        public double SensorReading
        {
            get
            {
                return this.GetSensorReading(this.DefaultTemperatureSensor);
            }
        }

        /// <summary>
        /// Gets the maximum supported temperature of the instrument.
        /// </summary>
        [Scriptable]
        public Temperature MaxTemperature
        {
            get
            {
                return this.GetMaxTemperature(this.DefaultTemperatureControl);
            }
        }

        /// <summary>
        /// Gets the the selected temperature limit of the default sensor.
        /// </summary>
        [Scriptable]
        public Temperature TemperatureLimit
        {
            get
            {
                return this.GetTemperatureLimit(this.DefaultTemperatureSensor);
            }
        }

        /// <summary>
        /// Sets/Gets the temperature setpoint for the default control
        /// </summary>
        [Scriptable]
        public Temperature SetPointTemperature
        {
            get
            {
                return this.GetSetPointTemperature(this.DefaultTemperatureControl);
            }

            set
            {
                var channel = GetOutputChannelNumber(this.DefaultTemperatureControl);
                this.SetSetPointTemperature(channel, value);
            }
        }

        [Scriptable]
        public Temperature RampSetPointTemperature
        {
            get
            {
                return this.GetRampSetPointTemperature(this.DefaultTemperatureControl);
            }
        }

        [Scriptable]
        public bool IsTemperatureRamping
        {
            get
            {                
                // True if any output is ramping or settling, not only the default control.
                // IsRamping stays true through settling.
                return this.outputControlStatuses.Any(o => o.Value.IsRamping);
            }
        }

        [Scriptable]
        public TemperatureControlState ControlState
        {
            get
            {
                // Control names are output channel numbers written as text, so the default control
                // name parses back to its channel.
                var channel = GetOutputChannelNumber(this.DefaultTemperatureControl);
                return this.outputControlStatuses[channel].ControlState;
            }
        }

        [Scriptable]
        public IReadOnlyCollection<string> TemperatureSensors { get { return this.ValidInputChannels; } }

        [Scriptable]
        public string DefaultTemperatureSensor { get { return this.Ls346Settings.DefaultInputChannel; } }

        /// <summary>
        /// Each output number becomes its control name; for example, output 2 becomes "2".
        /// </summary>
        [Scriptable]
        public IReadOnlyCollection<string> TemperatureControls { get { return this.ValidOutputChannels.Select(this.GetTemperatureControlName).ToList(); } }

        [Scriptable]
        public string DefaultTemperatureControl { get { return this.GetTemperatureControlName(this.Ls346Settings.DefaultOutputChannel); } }

        /// <summary>
        /// Gets the current value of the Standard Event Status Register
        /// </summary>
        public ScpiUtilities.StandardEventStatusRegister StandardEventStatus
        {
            get
            {
                this.ThrowIfNotConnected();

                if (this.IsSimulated)
                {
                    // A simulated instrument reports no event bits.
                    return default(ScpiUtilities.StandardEventStatusRegister);
                }

                return (ScpiUtilities.StandardEventStatusRegister)this.Query<int>("*ESR?");
            }
        }

        /// <summary>
        /// Gets the current value of the Instrument's Status Byte Register
        /// </summary>
        public ScpiUtilities.StatusRegister Status
        {
            get
            {
                this.ThrowIfNotConnected();

                return (ScpiUtilities.StatusRegister)this.Query<int>("*STB?");
            }
        }

        /// <summary>
        /// Gets the current condition of the Operation Status Register
        /// </summary>
        public OperationStatusRegister OperationStatus
        {
            get
            {
                this.ThrowIfNotConnected();

                return (OperationStatusRegister)this.Query<int>("STAT:OPER:COND?");
            }
        }

        /// <summary>
        /// Gets the current event value of the Operation Status Register
        /// </summary>
        public OperationStatusRegister OperationStatusEvent
        {
            get
            {
                this.ThrowIfNotConnected();

                return (OperationStatusRegister)this.Query<int>("STAT:OPER:EVEN?");
            }
        }

        /// <summary>
        /// Gets the calibration date of the core unit.
        /// </summary>
        public DateTime CoreUnitCalibrationDate => this.QueryCalibrationDate(0);

        /// <summary>
        /// Gets the calibration date of the option card in slot E.
        /// </summary>
        public DateTime OptionCardECalibrationDate => this.QueryCalibrationDate(1);

        /// <summary>
        /// Gets the calibration date of the option card in slot F.
        /// </summary>
        public DateTime OptionCardFCalibrationDate => this.QueryCalibrationDate(2);

        /// <summary>
        /// Gets the calibration date of the option card in slot G.
        /// </summary>
        public DateTime OptionCardGCalibrationDate => this.QueryCalibrationDate(3);

        /// <summary>
        /// Gets the calibration date of the option card in slot H.
        /// </summary>
        public DateTime OptionCardHCalibrationDate => this.QueryCalibrationDate(4);

        /// <summary>
        /// Formats the data channel name appropriately for an input and channel name.
        /// </summary>
        /// <param name="input">
        /// The input name.
        /// </param>
        /// <param name="channelName">
        /// The channel name.
        /// </param>
        /// <returns>
        /// The formatted string value.
        /// </returns>
        public static string FormatDataChannelName(string input, string channelName)
        {
            // For example, input "A" and "Temperature" give "A Temperature". DataChannels is keyed
            // by these names, so they must be unique.
            return input + " " + channelName;
        }

        public void SetCommunicator(ICommunicator communicator)
        {
            // The communicator may be replaced only while disconnected.
            if (this.Connected)
            {
                throw new InvalidOperationException("Cannot set communicator while driver is connected.");
            }

            this.Communicator = communicator;
        }

        public CurveDictionary GetAllUserCurves()
        {
            this.ThrowIfNotConnected();
            // Returns a copy, so callers cannot change the stored user curves.
            return this.Ls346Settings.UserCurves.Copy();
        }

        public CurveDictionary GetAllInstrumentCurves()
        {
            // No connection check. The first call loads the assembly's curve cache, and later
            // calls return the same dictionary instance.
            if (this.instrumentCurves == null)
            {
                var cacheReader = this.curveCacheReaderFactory();
                this.instrumentCurves = cacheReader.ReadCurveCache(this.GetType().Assembly, "Ls346");
            }

            return this.instrumentCurves;
        }

        /// <summary>
        /// Gets the name assigned to the specified input channel.
        /// </summary>
        /// <param name="inputChannel">Sensor to get the name of.</param>
        /// <returns><see cref="string" /> that represents the configured sensor name.</returns>
        [Scriptable]
        public string GetInputName(string inputChannel)
        {
            this.ThrowIfSensorNameNotValid(inputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Inputs[inputChannel].InputName;
            }

            return this.QueryInputName(inputChannel);
        }

        /// <summary>
        /// Gets the status of the <paramref name="inputChannel"/> reading.
        /// </summary>
        /// <param name="inputChannel">
        /// Input channel sensor.
        /// </param>
        /// <returns>
        /// Status value indicating whether the reading is valid or invalid.  If invalid,
        /// the value indicates the reason.
        /// </returns>
        [Scriptable]
        public Ls346InputStatus GetInputStatus(string inputChannel)
        {
            this.ThrowIfSensorNameNotValid(inputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                // The simulator always reports a valid reading.
                return Ls346InputStatus.OK;
            }

            return this.QueryReadingStatus(inputChannel);
        }

        /// <summary>
        /// Gets the friendly name of a sensor based on the input name.
        /// </summary>
        /// <param name="inputChannel">
        /// A sensor name (like A, B1, D5. etc.)
        /// </param>
        /// <returns>
        /// A friendly name of the sensor (if the feature is supported by the driver)
        /// </returns>
        [Scriptable]
        public string GetTemperatureSensorFriendlyName(string inputChannel)
        {
            return this.GetInputName(inputChannel);
        }

        /// <summary>
        /// Gets the last reading of a given sensor.
        /// </summary>
        /// <param name="sensorName">
        /// The name of the sensor (like A, B1, C20, etc).
        /// </param>
        /// <returns>
        /// The last reading of the sensor as a double in sensor units.
        /// </returns>
        [Scriptable]
        public double GetTemperatureInSensorUnits(string sensorName)
        {
            this.ThrowIfNotConnected();
            this.ThrowIfSensorNameNotValid(sensorName);

            if (this.IsSimulated)
            {
                return this.Simulator.Inputs[sensorName].SensorReading;
            }
            else
            {
                // Unlike GetSensorReading, this sends SRDG? to the instrument on every call
                // instead of reading MonitorService. The reply is parsed with the invariant
                // culture.
                return double.Parse(this.Query("SRDG? " + sensorName), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets the last reading of a given sensor.
        /// </summary>
        /// <param name="sensorName">
        /// The name of the sensor (like A, B1, C20, etc).
        /// </param>
        /// <returns>
        /// The last reading of the sensor as a <see cref="Temperature"/>.
        /// </returns>
        [Scriptable]
        public Temperature GetTemperature(string sensorName)
        {
            this.ThrowIfSensorNameNotValid(sensorName);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                // Simulated temperatures are taken to be in the user's preferred units.
                return new Temperature(this.Simulator.Inputs[sensorName].Temperature, this.userPreferences.PreferredTemperatureUnits);
            }
            else
            {
                return this.QueryTemperature(sensorName);
            }
        }

        /// <summary>
        /// Gets the last reading of a given sensor.
        /// </summary>
        /// <param name="inputChannel">
        /// The name of the sensor (like A, B1, C20, etc).
        /// </param>
        /// <returns>
        /// The last reading of the sensor as a double.
        /// </returns>
        [Scriptable]
        public double GetSensorReading(string inputChannel)
        {
            this.ThrowIfSensorNameNotValid(inputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Inputs[inputChannel].SensorReading;
            }
            else
            {
                return this.QuerySensor(inputChannel);
            }
        }

        /// <summary>
        /// Gets the selected limit for the specified input as a <see cref="Temperature"/>.
        /// </summary>
        /// <param name="inputChannel">Sensor to get the temperature limit for.</param>
        /// <returns>Temperature limit for specified sensor.</returns>
        [Scriptable]
        public Temperature GetTemperatureLimit(string inputChannel)
        {
            this.ThrowIfSensorNameNotValid(inputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Inputs[inputChannel].TemperatureLimit;
            }

            return this.QueryTemperatureLimit(inputChannel);
        }

        /// <summary>
        /// Gets the selected limit for the associated input with the specified control's output channel as a <see cref="Temperature"/>.
        /// </summary>
        /// <param name="controlName">Output channel associated with desired input temperature limit.</param>
        /// <returns>Temperature limit for specified input.</returns>
        [Scriptable]
        public Temperature GetMaxTemperature(string controlName)
        {
            this.ThrowIfNotConnected();
            this.ThrowIfInvalidControl(controlName);

            var outputChannel = GetOutputChannelNumber(controlName);
            // The limit comes from the input whose associated output is this channel. If there is
            // no such input, inputChannel is null.
            var inputChannel = this.GetInputChannelAssociatedWithOutput(outputChannel);

            if (this.IsSimulated)
            {
                return this.Simulator.Inputs[inputChannel].TemperatureLimit;
            }

            return this.QueryTemperatureLimit(inputChannel);
        }

        /// <summary>
        /// Gets the temperature setpoint for the specified control.
        /// </summary>
        /// <param name="controlName">
        /// The control name
        /// </param>
        /// <returns>
        /// A <see cref="Temperature"/> instance representing the control's temperature setpoint.
        /// </returns>
        [Scriptable]
        public Temperature GetSetPointTemperature(string controlName)
        {
            this.ThrowIfNotConnected();
            this.ThrowIfInvalidControl(controlName);

            var outputChannel = GetOutputChannelNumber(controlName);
            return this.GetSetPointTemperature(outputChannel);
        }

        /// <summary>
        /// Gets the ramp setpoint temperature for the specified control.
        /// </summary>
        /// <param name="controlName">
        /// The control name
        /// </param>
        /// <returns>
        /// A <see cref="Temperature"/> instance representing the control's temperature ramp setpoint.
        /// </returns>
        [Scriptable]
        public Temperature GetRampSetPointTemperature(string controlName)
        {
            this.ThrowIfNotConnected();
            this.ThrowIfInvalidControl(controlName);

            var channel = GetOutputChannelNumber(controlName);
            return this.GetRampSetPointTemperature(channel);
        }

        /// <summary>
        /// Gets whether the control is ramping to its setpoint temperature or not.
        /// </summary>
        /// <param name="controlName">
        /// The name of the control.
        /// </param>
        /// <returns>
        /// A boolean representing whether the control is ramping to its setpoint or not.
        /// </returns>
        [Scriptable]
        public bool GetIsTemperatureRamping(string controlName)
        {
            this.ThrowIfNotConnected();
            this.ThrowIfInvalidControl(controlName);

            var channel = GetOutputChannelNumber(controlName);
            return this.outputControlStatuses[channel].IsRamping;
        }

        /// <summary>
        /// Gets the current control state for the specified connected control.
        /// </summary>
        /// <param name="controlName">Name of connected control.</param>
        /// <returns>
        /// A <see cref="TemperatureControlState"/> value indicating the current control state for the specified connected control.
        /// </returns>
        [Scriptable]
        public TemperatureControlState GetControlState(string controlName)
        {
            this.ThrowIfNotConnected();
            this.ThrowIfInvalidControl(controlName);

            var channel = GetOutputChannelNumber(controlName);
            return this.outputControlStatuses[channel].ControlState;
        }

        /// <summary>
        /// Gets the current setpoint change rate for the specified output channel number.
        /// </summary>
        [Scriptable]
        public double GetRampRateInDegreesPerMinute(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].SetPointRampRateInDegreesPerMinute;
            }

            // The reply is "enable,rate" and only the second field is returned; for example,
            // "1,2.5" gives 2.5. Anything other than exactly two fields throws.
            var response = this.Query($"RAMP? {outputChannel}");
            if (string.IsNullOrEmpty(response))
            {
                throw new InstrumentCommunicationException(this.Name, "Empty response to RAMP? query");
            }

            var responseParts = response.Split(new char[] { ',' });
            if (responseParts.Length != 2)
            {
                throw new InstrumentCommunicationException(this.Name, $"Invalid response to RAMP? query. Expected two values separated by a comma. Response = \"{response}\"");
            }

            // Invariant culture, so a decimal point is read the same way under any UI culture.
            if (!Double.TryParse(responseParts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
            {
                throw new InstrumentCommunicationException(this.Name, $"Invalid response to RAMP? query. Error parsing second value returned to a double. Response = \"{response}\"");
            }

            return result;
        }

        /// <summary>
        /// Sets the ramp rate of the setpoint for the specified output channel.
        /// </summary>
        [Scriptable]
        public void SetRampRate(int outputChannel, bool enable, double rateInDegreesPerMinute)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);

            this.ThrowIfNotConnected();

            // Zero is accepted; only negative rates are rejected.
            if (rateInDegreesPerMinute < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(rateInDegreesPerMinute), $"Rate parameter must be greater or equal to zero");
            }

            if (this.IsSimulated)
            {
                var outputSimulator = this.Simulator.Outputs[outputChannel];
                outputSimulator.IsSetPointRampingEnabled = enable;
                outputSimulator.SetPointRampRateInDegreesPerMinute = rateInDegreesPerMinute;
            }
            else
            {
                // Invariant formatting keeps the decimal point under any culture, so 2.5 is sent
                // as "2.5", not "2,5".
                this.Write(FormattableString.Invariant($"RAMP {outputChannel},{enable.ToScpi()},{rateInDegreesPerMinute}"));
            }
        }

        /// <summary>
        /// Gets the current manual output percentage of the specified output channel (Heater 1/2).
        /// </summary>
        [Scriptable]
        public double GetManualOutputPercentage(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);

            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].ManualOutputPercentage;
            }

            return this.QueryManualOutputPercentage(outputChannel);
        }

        /// <summary>
        /// Sets manual output percentage of the specified output channel (Heater 1/2).
        /// <remarks>Percentage parameter must be between 0 and 100.</remarks>
        /// </summary>
        [Scriptable]
        public void SetManualOutputPercentage(int outputChannel, double percentage)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);

            this.ThrowIfNotConnected();
            
            // Both ends are inclusive, so 0 and 100 are accepted.
            if (percentage < 0 || percentage > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(percentage), $"Percentage must be between 0 and 100");
            }

            if (this.IsSimulated)
            {
                this.Simulator.Outputs[outputChannel].ManualOutputPercentage = percentage;
            }
            else
            {
                this.Write(FormattableString.Invariant($"MOUT {outputChannel},{percentage}"));
            }
        }

        /// <summary>
        /// Gets the heater status for the specified Heater output channel.
        /// </summary>
        /// <param name="outputChannel"> Heater output channel (1/2). </param>
        [Scriptable]
        public Ls346HeaterStatus GetHeaterStatus(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);

            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].HeaterStatus;
            }

            return this.QueryHeaterStatus(outputChannel);
        }

        /// <summary>
        /// Starts a control target temperature change on the default output channel.  Note that this method does not
        /// wait for completion, nor does it perform a settle operation.
        /// </summary>
        /// <param name="temperature">The target temperature.</param>
        [Scriptable]
        public void StartGoToTemperature(Temperature temperature)
        {
            var channel = GetOutputChannelNumber(this.DefaultTemperatureControl);
            this.StartGoToTemperatureOnChannel(temperature, channel);
        }

        /// <summary>
        /// Starts a control target temperature change on the default output channel with the specified ramp rate.  Note that this method does not
        /// wait for completion, nor does it perform a settle operation.
        /// </summary>
        /// <param name="temperature">The target temperature.</param>
        /// <param name="rampRateInDegreesPerMinute">The ramp rate in degrees per minute.</param>        
        [Scriptable]
        public void StartGoToTemperature(Temperature temperature, double rampRateInDegreesPerMinute)
        {
            var channel = GetOutputChannelNumber(this.DefaultTemperatureControl);
            // The ramp is enabled before the setpoint is written, so StartRamp sees ramping
            // enabled and tracks the change as RampingToSetpoint.
            this.SetRampRate(channel, true, rampRateInDegreesPerMinute);
            this.SetPointTemperature = temperature;
        }

        /// <summary>
        /// Starts a control target temperature change on the specified output channel.  Note that this method does not
        /// wait for completion, nor does it perform a settle operation.
        /// </summary>
        /// <param name="controlName">Output channel to use.</param>
        /// <param name="temperature">The target temperature.</param>
        [Scriptable]
        public void StartGoToTemperature(string controlName, Temperature temperature)
        {
            this.ThrowIfNotConnected();
            this.ThrowIfInvalidControl(controlName);

            var channel = GetOutputChannelNumber(controlName);
            this.StartGoToTemperatureOnChannel(temperature, channel);
        }

        /// <summary>
        /// Starts a control target temperature change on the specified output channel with the specified ramp rate.  Note that this method does not
        /// wait for completion, nor does it perform a settle operation.
        /// </summary>
        /// <param name="controlName">Connected control name.</param>
        /// <param name="temperature">The target temperature.</param>
        /// <param name="rampRateInDegreesPerMinute">The ramp rate in degrees per minute.</param>        
        [Scriptable]
        public void StartGoToTemperature(string controlName, Temperature temperature, double rampRateInDegreesPerMinute)
        {
            this.ThrowIfNotConnected();
            this.ThrowIfInvalidControl(controlName);

            var channel = GetOutputChannelNumber(controlName);
            // Same order as above: ramp settings first, then the setpoint.
            this.SetRampRate(channel, true, rampRateInDegreesPerMinute);
            this.SetSetPointTemperature(channel, temperature);
        }
        
        /// <summary>
        /// Starts a control target temperature change on the default output channel, asynchronously waits for the device setpoint/temperature to become stable,
        /// i.e., reach the specified temperature and remain within the stability factor for the specified number of seconds.
        /// </summary>
        /// <param name="temperature">The target temperature.</param>
        [Scriptable]
        public void GoToTemperature(Temperature temperature)
        {
            var channel = GetOutputChannelNumber(this.DefaultTemperatureControl);
            // Reuses the settle criteria last stored for this output, either by ApplySettings on
            // connect or by the previous GoToTemperature call.
            var settle = this.outputControlStatuses[channel];

            this.GoToTemperature(temperature, settle.SettleBandInDegrees, settle.MinimumAssertionTimeInSeconds, settle.SettleTimeoutInSeconds);
        }

        [Scriptable]
        public void GoToTemperature(Temperature temperature, double settleBandInDegrees, double minAssertionTimeInSeconds, double settleTimeOutInSeconds)
        {
            var channel = GetOutputChannelNumber(this.DefaultTemperatureControl);
            this.GoToTemperature(channel, temperature, settleBandInDegrees, minAssertionTimeInSeconds, settleTimeOutInSeconds);
        }

        /// <summary>
        /// Starts a control target temperature change on the specified output channel, asynchronously waits for the device setpoint/temperature to become stable,
        /// i.e., reach the specified temperature and remain within the stability facgtor for the specified number of seconds.
        /// </summary>
        /// <param name="controlName">Output channel to use.</param>
        /// <param name="temperature">The target temperature.</param>
        [Scriptable]
        public void GoToTemperature(string controlName, Temperature temperature)
        {
            this.ThrowIfNotConnected();
            this.ThrowIfInvalidControl(controlName);

            var channel = GetOutputChannelNumber(controlName);
            var settle = this.outputControlStatuses[channel];

            this.GoToTemperature(channel, temperature, settle.SettleBandInDegrees, settle.MinimumAssertionTimeInSeconds, settle.SettleTimeoutInSeconds);
        }

        /// <summary>
        /// Gets the current control state for the specified output channel.
        /// </summary>
        /// <param name="outputChannel">Output channel number.</param>
        /// <returns>
        /// A <see cref="TemperatureControlState"/> value indicating the current control state for the specified output channel.
        /// </returns>
        [Scriptable]
        public TemperatureControlState GetControlState(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);
            this.ThrowIfNotConnected();
            
            return this.outputControlStatuses[outputChannel].ControlState;
        }
                                
        /// <summary>
        /// Starts a control target temperature change on the specified output channel.  Note that this method does not
        /// wait for completion, nor does it perform a settle operation.
        /// </summary>
        /// <param name="temperature">The target temperature.</param>
        /// <param name="outputChannel">Output channel to use.</param>
        [Scriptable]
        public void StartGoToTemperatureOnChannel(Temperature temperature, int outputChannel)
        {
            // There is no connection check here; SetSetPointTemperature makes it.
            this.ThrowIfInvalidOutputChannel(outputChannel);

            this.SetSetPointTemperature(outputChannel, temperature);
        }

        /// <summary>
        /// Gets the temperature setpoint for the specified control channel.
        /// </summary>
        /// <param name="outputChannel">
        /// The device output channel
        /// </param>
        /// <returns>
        /// A <see cref="Temperature"/> instance representing the control's temperature setpoint.
        /// </returns>
        [Scriptable]
        public Temperature GetSetPointTemperature(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return new Temperature(this.Simulator.Outputs[outputChannel].TemperatureSetPoint, this.userPreferences.PreferredTemperatureUnits);
            }

            return this.QuerySetPointTemperature(outputChannel);
        }

        public void SetSetPointTemperature(int outputChannel, Temperature setPoint)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);
            this.ThrowIfNotConnected();

            // Throws unless the output is in closed-loop PID or zone mode. The check reads
            // MonitorService, which exists only after a connect.
            this.ThrowIfInvalidControlModeForRamping(outputChannel);

            if (setPoint?.Value == null)
            {
                throw new InvalidOperationException("Cannot ramp to a null temperature");
            }

            // If the heater is off, the output is first switched to its default range. If that
            // default is also Off, the method returns without writing a setpoint and without
            // throwing.
            if (this.GetHeaterRange(outputChannel) == Ls346HeaterRange.Off)
            {
                // If the default heater range is off, can't proceed.
                if (this.Ls346Settings.DefaultOutputHeaterRanges[outputChannel - 1] == Ls346HeaterRange.Off)
                {
                    return;
                }

                // DefaultOutputHeaterRanges is indexed from zero, so output 1 uses element 0.
                this.SetHeaterRange(outputChannel, this.Ls346Settings.DefaultOutputHeaterRanges[outputChannel - 1]);
            }

            if (this.IsSimulated)
            {
                // The simulator keeps setpoints in the user's preferred units.
                var normalized = setPoint.ConvertTo(this.userPreferences.PreferredTemperatureUnits);
                this.Simulator.Outputs[outputChannel].TemperatureSetPoint = normalized.Value.Value;
            }

            // The setpoint must be stored before the ramp starts, because the first timer tick
            // compares readings with SettleSetPointValue.
            SetSetpoint();
            StartRamp();

            void SetSetpoint()
            {
                // On hardware the setpoint is converted to the units of the output's configured
                // input; for example, 20 °C for a Kelvin input is sent as 293.15.
                // SettleSetPointValue is stored in those same units.
                var newSetpoint = setPoint.ConvertTo(this.IsSimulated ? this.userPreferences.PreferredTemperatureUnits : this.MonitorService.Outputs[outputChannel].ConfiguredInputUnits.ToTemperatureUnits());
                this.Write(FormattableString.Invariant($"SETP {outputChannel},{newSetpoint.Value}"));
                this.Log($"Temperature setpoint set to {setPoint} on channel {outputChannel}", Category.Info);
                StoreSetpointValue(newSetpoint);
            }

            void StartRamp()
            {
                // If the output still reads Off, no ramp is tracked and the timer is not started.
                if (this.GetHeaterRange(outputChannel) == Ls346HeaterRange.Off)
                {
                    return;
                }

                var outputStatus = this.outputControlStatuses[outputChannel];

                outputStatus.IsRamping = true;
                // The starting state depends on whether setpoint ramping is enabled for the
                // output.
                outputStatus.ControlState = this.GetSetPointRampingEnabledSetting(outputChannel) ? TemperatureControlState.RampingToSetpoint : TemperatureControlState.RampingToTemperature;
                // Cleared before Start, because Timer_Tick returns at once while timerDisabled is
                // set.
                this.timerDisabled = false;
                this.timer.Start();
            }

            void StoreSetpointValue(Temperature setPointTemperature)
            {
                // An empty converted value throws and leaves SettleSetPointValue unchanged, after
                // SETP has already been written.
                if (!setPointTemperature.Value.HasValue)
                {
                    throw new OperationFailedException($"Invalid temperature setpoint value for output channel {outputChannel}.");
                }

                this.Log($"Output {outputChannel} SettleSetPointValue at {setPointTemperature}", Category.Info);
                this.outputControlStatuses[outputChannel].SettleSetPointValue = setPointTemperature.Value.Value;
            }
        }

        /// <summary>
        /// Gets the ramp setpoint temperature for the specified control channel.
        /// </summary>
        /// <param name="outputChannel">
        /// The device output channel
        /// </param>
        /// <returns>
        /// A <see cref="Temperature"/> instance representing the control's ramp temperature setpoint.
        /// </returns>
        [Scriptable]
        public Temperature GetRampSetPointTemperature(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return new Temperature(this.Simulator.Outputs[outputChannel].TemperatureRampSetPoint, this.userPreferences.PreferredTemperatureUnits);
            }

            return this.QueryRampSetPointTemperature(outputChannel);
        }

        /// <summary>
        /// Gets the heater percent output for the specified channel.
        /// </summary>
        /// <param name="outputChannel">
        /// 1 for Heater1
        /// 2 for Heater2
        /// </param>
        /// <returns>
        /// A double representing the heater percentage output
        /// </returns>
        [Scriptable]
        public double GetHeaterOutputInPercent(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].GetHeaterOutputInPercent();
            }

            return this.QueryHeaterOutputInPercent(outputChannel);
        }

        /// <summary>
        /// Gets the Heater Range for the specified channel.
        /// </summary>
        /// <param name="outputChannel">
        /// 1 for Heater1
        /// 2 for Heater2
        /// </param>
        /// <returns>
        /// A double representing the heater range
        /// </returns>
        [Scriptable]
        public Ls346HeaterRange GetHeaterRange(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].HeaterRange;
            }

            return this.QueryHeaterRange(outputChannel);
        }

        /// <summary>
        /// Sets the Heater Range for the specified channel.
        /// </summary>
        /// <param name="outputChannel">
        /// 1 for Heater1
        /// 2 for Heater2
        /// </param>
        /// <param name="heaterRange">
        /// Specifies the Heater Range.
        /// </param>
        [Scriptable]
        public void SetHeaterRange(int outputChannel, Ls346HeaterRange heaterRange)
        {
            this.ThrowIfNotConnected();
            this.ThrowIfInvalidOutputChannel(outputChannel);

            // The simulator is updated only if it has this output, but the RANGE command is
            // written in either case.
            if (this.IsSimulated && this.Simulator.Outputs.TryGetValue(outputChannel, out var outputSimulator))
            {
                outputSimulator.HeaterRange = heaterRange;
            }

            // LowOrOn is sent as 1, High as 2, and any other value as 0.
            var scpiHeaterRange = heaterRange == Ls346HeaterRange.LowOrOn ? "1"
                                  : heaterRange == Ls346HeaterRange.High ? "2"
                                  : "0";

            this.Write($"RANGE {outputChannel},{scpiHeaterRange}");

            // Turning the heater off ends ramp tracking for this output, and stops the timer if no
            // other output is ramping.
            if (heaterRange == Ls346HeaterRange.Off)
            {
                this.StopTemperatureRamp(this.outputControlStatuses[outputChannel]);
            }
        }

        /// <summary>
        /// Gets the PID Gain Parameter of the specified channel.
        /// </summary>
        /// <param name="outputChannel">
        /// The device output channel (e. g. 1 for Heater 1 and 2 for Heater 2)
        /// </param>
        /// <returns>
        /// A double representing the PID Gain Parameter of the specified channel.
        /// </returns>
        [Scriptable]
        public double GetPidGainParameter(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].GainParameter;
            }

            return this.QueryGainParameter(outputChannel);
        }

        /// <summary>
        /// Gets the PID Integral Parameter of the specified channel.
        /// </summary>
        /// <param name="outputChannel">
        /// The device output channel (e. g. 1 for Heater 1 and 2 for Heater 2)
        /// </param>
        /// <returns>
        /// A double representing the PID Integral of the specified channel.
        /// </returns>
        [Scriptable]
        public double GetPidIntegralParameter(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].IntegralParameter;
            }

            return this.QueryIntegralParameter(outputChannel);
        }

        /// <summary>
        /// Gets the PID Derivative Parameter of the specified channel.
        /// </summary>
        /// <param name="outputChannel">
        /// The device output channel (e. g. 1 for Heater 1 and 2 for Heater 2)
        /// </param>
        /// <returns>
        /// A double representing the PID Derivative of the specified channel.
        /// </returns>
        [Scriptable]
        public double GetPidDerivativeParameter(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].DerivativeParameter;
            }

            return this.QueryDerivativeParameter(outputChannel);
        }

        /// <summary>
        /// Gets the monitor output high value of the specified channel.
        /// </summary>
        /// <param name="outputChannel">
        /// The device output channel (e. g. 5 for Analog 1 and 6 for Analog 2)
        /// </param>
        /// <returns>
        /// A double representing the monitor high value of the channel.
        /// </returns>
        [Scriptable]
        public double GetAnalogMonitorOutHighValue(int outputChannel)
        {
            // Uses the analog channel range check, not ValidOutputChannels.
            this.ThrowIfNotAnalogOutChannel(outputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].MonitorOutHighValue;
            }

            return this.QueryMonitorOutHighValue(outputChannel);
        }

        /// <summary>
        /// Gets the monitor output low value of the specified channel.
        /// </summary>
        /// <param name="outputChannel">
        /// The device output channel (e. g. 5 for Analog 1 and 6 for Analog 2)
        /// </param>
        /// <returns>
        /// A double representing the monitor low value of the channel.
        /// </returns>
        [Scriptable]
        public double GetAnalogMonitorOutLowValue(int outputChannel)
        {
            this.ThrowIfNotAnalogOutChannel(outputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].MonitorOutLowValue;
            }

            return this.QueryMonitorOutLowValue(outputChannel);
        }

        /// <summary>
        /// Sets the monitor output high and low values of the specified channel.
        /// </summary>
        ///  <param name="outputChannel">
        /// The device output channel (e. g. 5 for Analog 1 and 6 for Analog 2)
        /// </param>
        /// <param name="monitorOutHighValue">
        /// Monitor high value of the channel in Kelvin.
        /// </param>
        /// <param name="monitorOutLowValue">
        /// Monitor low value of the channel in Kelvin.
        /// </param>
        [Scriptable]
        public void SetAnalogMonitorOutValues(int outputChannel, double monitorOutHighValue, double monitorOutLowValue)
        {
            this.ThrowIfNotAnalogOutChannel(outputChannel);
            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                this.Simulator.Outputs[outputChannel].MonitorOutHighValue = monitorOutHighValue;
                this.Simulator.Outputs[outputChannel].MonitorOutLowValue = monitorOutLowValue;
            }
            else
            {
                // The number is cast to Ls346OutputChannel, so the caller's channel numbers must
                // match that enum.
                var command = new Ls346AnalogCommand((Ls346OutputChannel)outputChannel)
                {
                    HighValue = monitorOutHighValue, LowValue = monitorOutLowValue
                };

                this.Write(command.ToScpi());
            }
        }

        /// <summary>
        /// Sets the PID (Gain, Integral, Derivative) Parameters for the given channel. 
        /// </summary>
        /// <param name="outputChannel">
        /// The device output channel (e. g. 1 for Heater 1 and 2 for Heater 2)
        /// </param>
        /// <param name="gain">
        /// The gain parameter value (between 0.1  and 1000)
        /// </param>
        /// <param name="integral">
        /// The integral parameter value (between 0 and 1000 seconds)
        /// </param>
        /// <param name="derivative">
        /// The derivative parameter value (between 0 and 200 seconds)
        /// </param>
        [Scriptable]
        public void SetPid(int outputChannel, double gain, double integral, double derivative)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);
            this.ThrowIfNotConnected();

            // Only negative values are rejected. Values above the ranges in the summary are sent
            // unchanged.
            if (gain < 0)
            {
                throw new ArgumentOutOfRangeException("gain", "Gain PID parameter must be greater or equal to zero");
            }

            if (integral < 0)
            {
                throw new ArgumentOutOfRangeException("integral", "Integral PID parameter must be greater or equal to zero");
            }

            if (derivative < 0)
            {
                throw new ArgumentOutOfRangeException("derivative", "Derivative PID parameter must be greater or equal to zero");
            }

            if (this.IsSimulated)
            {
                this.Simulator.Outputs[outputChannel].GainParameter = gain;
                this.Simulator.Outputs[outputChannel].IntegralParameter = integral;
                this.Simulator.Outputs[outputChannel].DerivativeParameter = derivative;
            }
            else
            {
                // Invariant formatting keeps decimal points in the PID values under any culture.
                this.Write(FormattableString.Invariant($"PID {outputChannel},{gain},{integral},{derivative}"));
            }
        }

        /// <summary>
        /// Gets the heater open load resistance limit for the specified output channel (Heater1/2).
        /// </summary>
        [Scriptable]
        public double GetOpenResistanceLimit(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);

            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].OpenResistanceLimit;
            }

            return this.QueryOpenResistanceLimit(outputChannel);
        }

        /// <summary>
        /// Gets the heater short load resistance limit for the specified output channel (Heater1/2).
        /// </summary>
        [Scriptable]
        public double GetShortResistanceLimit(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);

            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].ShortResistanceLimit;
            }

            return this.QueryShortResistanceLimit(outputChannel);
        }

        /// <summary>
        /// Gets the state (Enabled or Disabled) of short/open protection for the specified output channel (Heater1/2) of the device.
        /// </summary>
        [Scriptable]
        public bool GetShortOpenProtectionEnabled(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);

            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].ShortOpenProtectionEnabled;
            }

            return this.QueryShortOpenProtectionEnabled(outputChannel);
        }

        /// <summary>
        /// Sets the heater short/open protection limits of the specified output channel (Heater1/2).
        /// </summary>
        [Scriptable]
        public void SetShortOpenResistanceProtectionLimits(int outputChannel, bool protectionEnabled, double shortResistanceProtectionLimit, double openResistanceProtectionLimit)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);

            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                this.Simulator.Outputs[outputChannel].ShortOpenProtectionEnabled = protectionEnabled;
                this.Simulator.Outputs[outputChannel].ShortResistanceLimit = shortResistanceProtectionLimit;
                this.Simulator.Outputs[outputChannel].OpenResistanceLimit = openResistanceProtectionLimit;
            }
            else
            {
                // Form the query string
                string queryString = FormattableString.Invariant($"HTRLIM {outputChannel},{protectionEnabled.ToScpi()},{shortResistanceProtectionLimit},{openResistanceProtectionLimit};*OPC?");
                // Sent as a query ending in *OPC?, so the call waits for the instrument's reply.
                // The reply itself is not checked.
                this.Query(queryString);
            }
        }

        /// <summary>
        /// Gets the state (Enabled = 1 or Disabled = 0) for the setpoint ramping.
        /// </summary>
        [Scriptable]
        public bool GetSetPointRampingEnabledSetting(int outputChannel)
        {
            this.ThrowIfInvalidOutputChannel(outputChannel);

            this.ThrowIfNotConnected();

            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].IsSetPointRampingEnabled;
            }
            else
            {
                // Only the first character is tested. This is the same RAMP? reply that
                // GetRampRateInDegreesPerMinute splits.
                return this.Query($"RAMP? {outputChannel}").StartsWith("1");    // Ramp is enabled = 1, disabed = 0
            }
        }

        public override void Initialize()
        {
        }

        public override void AddToMonitorPane(IMonitorPaneTemplateService templateService)
        {
            var templateId = templateService.AddTemplate(this);
            var template = templateService.GetTemplate(templateId);

            this.MonitorPaneTemplate = template;
            // Null when no WPF application or main window exists.
            this.MonitorPaneTemplate.Owner = (Application.Current?.MainWindow);

            this.MonitorPaneTemplate.AllowConnectionCancel = true;

            // Need a reference to Ls346DriverMonitor or else its GC'd prematurely
            // ReSharper disable once NotAccessedVariable
            var monitor = new Ls346DriverMonitor(new Ls346DriverMonitorViewModel(this, template, _ => { }, this.userPreferences, this.dispatcher));

            template.Header = "346 Temperature Controller (\"" + this.Name + "\")";
            template.EmbeddedView = monitor;
            template.ValueVisible = true;
            template.StatusVisible = true;
            template.ConnectionSwitchEnabled = true;
        }

        public override void AddToUtilities(IUtilityTemplateService templateService)
        {
        }

        public override string GetCustomSimulatorRibbonSettingsViewName()
        {
            return "Ls346OptionCardRibbonSettingsView";
        }

        public override void AddInstrumentAboutView(IRegionManager regionManager)
        {
            var navParams = new NavigationParameters
            {
                { nameof(Ls346Driver), this }
            };
            // The view receives this driver under the key "Ls346Driver".
            regionManager.RequestNavigate("DeviceSettingsTabRegion", nameof(Ls346InstrumentAboutView), NavigationUtility.Callback, navParams);
        }

        public override void CancelLongRunningProcesses()
        {
            // Cancels a GoToTemperature wait; the blocked caller gets an
            // OperationCanceledException.
            this.cancellationTokenSource?.Cancel();
        }

        public override DeviceSettings GetDefaultSettings()
        {
            return this.settingsFactory();
        }

        public override void Disconnect()
        {
            // Stops ramp and settle ticks before the base disconnect runs.
            this.timer?.Stop();
            base.Disconnect();
        }

        /// <summary>
        /// These overrides add only the Scriptable attribute; the behaviour is the base class's.
        /// </summary>
        [Scriptable]
        public override void Write(string command)
        {
            base.Write(command);
        }

        [Scriptable]
        public override string Read()
        {
            return base.Read();
        }

        [Scriptable]
        public override string Query(string query)
        {
            return base.Query(query);
        }

        /// <inheritdoc />
        public int PointsInCurve(int location)
        {
            this.ThrowIfNotConnected();
            // Accepts both instrument and user locations, 1 to 60.
            if (location < this.FirstInstrumentCurveLocation || location > this.LastUserCurveLocation)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(location),
                    $"Curve number must be between {this.FirstInstrumentCurveLocation} and {this.LastUserCurveLocation}.");
            }

            if (this.IsSimulated)
            {
                // An empty simulated location counts as 0 points.
                return this.Simulator.ReadCurve(location)?.Breakpoints.Count ?? 0;
            }

            return this.Query<int>($"CRVNUMPTS? {location}");
        }

        /// <inheritdoc />
        public bool HasCurveInLocation(int location)
        {
            // On hardware this sends CRVNUMPTS? on every call and ignores the user curve cache.
            return this.PointsInCurve(location) > 0;
        }

        /// <inheritdoc />
        public Curve ReadCurve(int location)
        {
            this.ThrowIfNotConnected();
            if (location < this.FirstInstrumentCurveLocation || location > this.LastUserCurveLocation)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(location),
                    $"Curve number must be between {this.FirstInstrumentCurveLocation} and {this.LastUserCurveLocation}.");
            }

            if (this.IsSimulated)
            {
                return this.Simulator.ReadCurve(location);
            }

            // Try to use the cached user curve info.
            // If it's not present, we need to get it from the instrument.
            if (location >= this.FirstUserCurveLocation && this.userCurvePointCounts == null)
            {
                CacheUserCurveInfo();
            }

            // Uses the cached count when present; otherwise the count is queried directly.
            var curvePoints = this.userCurvePointCounts != null && this.userCurvePointCounts.TryGetValue(location, out var cachedPoints)
                ? cachedPoints
                : this.PointsInCurve(location);
            // An empty location gives null, not a curve with no points.
            if (curvePoints == 0)
            {
                return null;
            }

            var curveQuery = this.scpiQueryBuilderFactory();
            curveQuery.UsePrefix = false;
            curveQuery.UseSuffix = false;

            Curve curve = null;

            // Callbacks must run in registration order, because the point callbacks add to the
            // curve that the header callback creates.
            curveQuery.RegisterQuery(
                $"CRVHDR? {location}",
                response =>
                {
                    // Header fields are name, serial number, format and limit. Quotes are trimmed
                    // from the first two.
                    var parts = response.Split(',');
                    curve = new Curve
                    {
                        Name = parts[0].Trim('\"'),
                        SerialNumber = parts[1].Trim('\"'),
                        Format = parts[2].FromScpi<CurveFormats>(),
                        Limit = parts[3],
                    };
                },
                () => { });

            for (var i = 0; i < curvePoints; i++)
            {
                // Point indices on the instrument start at 1.
                curveQuery.RegisterQuery(
                    $"CRVPT? {location},{i + 1}",
                    result => ParseCurvePoint(curve, result),
                    () => { });
            }

            curveQuery.ExecuteQuery(this.Communicator);

            return curve;

            void CacheUserCurveInfo()
            {
                // Assigned before the batch runs. Any location still missing from it afterwards
                // falls back to PointsInCurve.
                this.userCurvePointCounts = new Dictionary<int, int>();
                var queryBuilder = this.scpiQueryBuilderFactory();

                for (var curveLocation = this.FirstUserCurveLocation; curveLocation <= this.LastUserCurveLocation; curveLocation++)
                {
                    RegisterPointCountQuery(curveLocation);
                }

                queryBuilder.ExecuteQuery(this.Communicator);

                void RegisterPointCountQuery(int curveLocation)
                {
                    queryBuilder.RegisterQuery(
                        $"CRVNUMPTS? {curveLocation}",
                        response => this.userCurvePointCounts.Add(curveLocation, ScpiUtilities.ScpiConvert<int>(response)),
                        () => { });
                }
            }

            void ParseCurvePoint(Curve targetCurve, string curvePointResponse)
            {
                var values = curvePointResponse.Split(',');
                // Each point reply is "sensor,temperature".
                var breakpoint = new Breakpoint(ScpiUtilities.ScpiConvert<double>(values[0]), ScpiUtilities.ScpiConvert<double>(values[1]));
                targetCurve.Breakpoints.Add(breakpoint);
            }
        }

        /// <inheritdoc />
        public void WriteCurve(int location, Curve curve)
        {
            this.WriteCurve(location, curve, progress => { });
        }

        /// <inheritdoc />
        public void WriteCurve(int location, Curve curve, Action<double> progressCallback)
        {
            this.ThrowIfNotConnected();
            // Only user locations 21 to 60 can be written.
            if (location < this.FirstUserCurveLocation || location > this.LastUserCurveLocation)
            {
                throw new ArgumentOutOfRangeException(nameof(location), location, $"Location {location} is not a valid user curve location.");
            }

            progressCallback(0);
            // Must come before the copy is stored, because DeleteCurve removes the location from
            // UserCurves.
            this.DeleteCurve(location);
            // A copy is stored, so later edits to the caller's curve do not change the settings.
            this.Ls346Settings.UserCurves[location] = curve.Copy();

            if (this.IsSimulated)
            {
                this.Simulator.WriteCurve(location, curve);
                return;
            }

            // Get a query suited towards the specific
            // requirements of high-performance writing.
            IScpiQueryBuilder NewPerformanceQuery()
            {
                var writeQuery = this.scpiQueryBuilderFactory();
                writeQuery.UsePrefix = false;
                writeQuery.UseSuffix = false;

                return writeQuery;
            }

            // Quotes and command separators would end the quoted text early.
            string ScpiText(string value) => value?.Replace("\"", string.Empty).Replace(";", string.Empty);

            var queryBuilder = NewPerformanceQuery();

            // A null name or serial number becomes empty quoted text.
            var headerString = $"CRVHDR {location},\"{ScpiText(curve.Name)}\",\"{ScpiText(curve.SerialNumber)}\",{(int)curve.Format},{curve.Limit},{curve.Coefficient}";
            queryBuilder.RegisterQuery(headerString, _ => { }, () => { });

            // We register queries here, but don't need them to respond with anything useful.
            int i = 1;
            foreach (var breakpoint in curve.Breakpoints)
            {
                var breakpointString = FormattableString.Invariant($"CRVPT {location},{i},{breakpoint.Sensor},{breakpoint.Temperature}");
                queryBuilder.RegisterQuery(breakpointString, _ => { }, () => { });
                // An *OPC? after every tenth point produces a progress report; for example, 25
                // points report 0.4 and 0.8, then 1 after the batch. A curve with fewer than 10
                // points reports only 0 and 1.
                if (i % 10 == 0)
                {
                    var progress = (double)i / curve.Breakpoints.Count;
                    // progress is a fresh local on each pass, so every callback reports its own
                    // fraction.
                    queryBuilder.RegisterQuery("*OPC?", _ => progressCallback(progress), () => { });
                }

                i++;
            }

            queryBuilder.ExecuteQuery(this.Communicator);
            progressCallback(1);
        }

        /// <inheritdoc />
        public void DeleteCurve(int location)
        {
            this.ThrowIfNotConnected();
            if (location < this.FirstUserCurveLocation || location > this.LastUserCurveLocation)
            {
                throw new ArgumentOutOfRangeException(nameof(location), location, $"Location {location} is not a valid user curve location.");
            }

            // Settings and the point-count cache are cleared first, in simulation as well.
            this.Ls346Settings.UserCurves.Remove(location);
            this.userCurvePointCounts?.Remove(location);

            if (this.IsSimulated)
            {
                this.Simulator.DeleteCurve(location);
                return;
            }
            // *OPC? makes the call wait until the instrument has finished the delete.
            this.Query($"CRVDEL {location};*OPC?");
        }

        /// <inheritdoc />
        public override void ImportSettings(DeviceSettings settingsToImport)
        {
            this.ThrowIfNotConnected();

            // The constructor disables this, so ImportSettings throws unless a caller turns it on.
            if (!this.SynchronousSettingsEnabled)
            {
                throw new InvalidOperationException("Synchronous settings operations are not enabled.");
            }

            if (!(settingsToImport is Ls346Settings importedSettings))
            {
                throw new ArgumentException($"Settings must be of type {nameof(Ls346Settings)}", nameof(settingsToImport));
            }

            // Only the default control's state is checked; other outputs may still be ramping.
            if (this.ControlState != TemperatureControlState.Nothing &&
                this.ControlState != TemperatureControlState.InstrumentDisconnected)
            {
                throw new InvalidOperationException("Cannot import settings while the device is in a control state other than Off.");
            }

            // Pause the monitor service while importing and wait for it to finish
            // any operations currently executing.
            this.MonitorService.MonitorServicePaused = true;
            this.ApplyImportedSettings(importedSettings);
            this.MonitorService.MonitorServicePaused = false;
        }

        private static int GetOutputChannelNumber(string controlName)
        {
            // For example, "2" gives 2. A name that is not an integer throws ArgumentException.
            if (Int32.TryParse(controlName, out var result))
            {
                return result;
            }

            throw new ArgumentException("Argument is not formatted properly.", nameof(controlName));
        }

        /// <summary>
        /// Determines if a temperature reading is inside the settle band or not, relative to the settle setpoint specified in <paramref name="outputStatus"/>.
        /// That is, inside the setpoint plus or minus the settle band in degrees.  This criteria is used to check for the "setpoint reached" or "target temperature reached"
        /// condition.
        /// </summary>
        /// <param name="outputStatus">
        /// The <see cref="Ls346OutputControlStatus"/> instance for the output channel of interest.
        /// </param>
        /// <param name="temperature">
        /// The &lt;see cref="Temperature"/&gt; instance representing the measured temperature.
        /// </param>
        /// <returns>
        /// A boolean value specifying whether the temperature is inside the settle band or not.
        /// </returns>
        private static bool IsInSettleBand(Ls346OutputControlStatus outputStatus, Temperature temperature)
        {
            // Both edges count as inside. For example, with setpoint 300 and band 15, readings
            // from 285 to 315 are in the band. The reading must have a value.
            return Math.Abs(outputStatus.SettleSetPointValue - temperature.Value.Value) <= outputStatus.SettleBandInDegrees;
        }

        /// <summary>
        /// Sets up a default settle band or settle timeout if necessary.
        /// </summary>
        private static void UseDefaultSettleCriteria(KeyValuePair<int, Ls346OutputControlStatus> outputStatusItem, Ls346OutputControlStatus outputStatus)
        {
            // A band of effectively zero is treated as unset and replaced by 5% of the settle
            // setpoint; for example, 300 gives 15 degrees.
            if (Math.Abs(outputStatus.SettleBandInDegrees) < 0.000001)
            {
                // Invoke custom criteria to determine settleBand when applicable. 
                outputStatus.SettleBandInDegrees = outputStatusItem.Value.SettleSetPointValue * DefaultSettleBandFactor;
            }

            // A timeout under a millisecond is treated as unset and replaced by 7200 s, which is
            // two hours.
            if (Math.Abs(outputStatus.SettleTimeoutInSeconds) < 0.001)
            {
                outputStatus.SettleTimeoutInSeconds = DefaultSettleTimeoutInSeconds;
            }

            // Custom user set-up timeout when exists that will override the default Minimum Assertion time.
            outputStatus.MinimumAssertionTimeInSeconds = 0;
        }

        private string GetTemperatureControlName(int outputChannel)
        {
            // Inverse of GetOutputChannelNumber.
            return $"{outputChannel}";
        }

        /// <summary>
        /// Builds the device data channels.
        /// </summary>
        private void SetUpDataFeedChannels()
        {
            // A new dictionary on each connect. Output channels go in before input channels, and a
            // repeated name makes Add throw.
            this.DataChannels = new Dictionary<string, DataChannel>();
            this.SetUpOutputDataFeedChannels();
            this.SetUpInputDataFeedChannels();

            // All channels are added to the data feed engine again on every connect.
            this.dataFeedEngine.AddRange(this.DataChannels.Values);
        }

        private string GetInputChannelAssociatedWithOutput(int outputChannel)
        {
            var inputChannelItem = this.Inputs.FirstOrDefault(i => i.Value.AssociatedOutput != null && (int)i.Value.AssociatedOutput.Channel == outputChannel);
            // A default KeyValuePair has a null Key, so when no input matches the result is null.
            return inputChannelItem.Key != null ? inputChannelItem.Value.Channel.ToString() : null;
        }
        
        private void GoToTemperature(int outputChannel, Temperature temperature, double settleBandInDegrees, double minAssertionTimeInSeconds, double settleTimeOutInSeconds)
        {
            this.ThrowIfNotConnected();
            this.ThrowIfInvalidControlModeForRamping(outputChannel);

            if (temperature?.Value == null)
            {
                throw new InvalidOperationException("Cannot ramp to a null temperature");
            }

            // Any previous wait is cancelled first. The new source is stored before the old one is
            // disposed, so the field never holds a disposed source.
            this.cancellationTokenSource?.Cancel();

            var previousCancellationToken = this.cancellationTokenSource;
            this.cancellationTokenSource = new CancellationTokenSource();
            previousCancellationToken?.Dispose();

            var token = this.cancellationTokenSource.Token;

            // Set the desired status's settings prior to setting the setpoint as doing so can change the control state immediately.
            var outputStatus = this.outputControlStatuses[outputChannel];
            outputStatus.SettleBandInDegrees = settleBandInDegrees;
            outputStatus.MinimumAssertionTimeInSeconds = minAssertionTimeInSeconds;
            // If both the timeout and the assertion time are zero or less, defaults replace them
            // when settling starts.
            outputStatus.SettleTimeoutInSeconds = settleTimeOutInSeconds;

            // The work runs on another task, but task.Wait below blocks the caller until tracking
            // ends or the token is cancelled.
            var task = Task.Factory.StartNew(() =>
            {
                this.SetSetPointTemperature(outputChannel, temperature);

                // Wait for the setpoint ramp operation to complete so that the control state does not transition to "settling".
                // The control state reported by the RAMPST? query does not indicate whether a setpoint ramp operation is in progress.
                while (this.GetControlState(outputChannel) == TemperatureControlState.RampingToSetpoint)
                {
                    this.Log("==>Waiting for setpoint ramp", Category.Debug);
                    // Polls every 250 ms. Cancelling the token throws out of this wait.
                    Task.Delay(TimeSpan.FromMilliseconds(DefaultStatusPollInterval), token).Wait(token);
                }

                this.Log("==>Setpoint ramp task done", Category.Debug);

                // Now, wait for the ramp to complete and settle to happen.
                // Depending on the setpoint ramping status, the control state will be RampingToSetpoint or RampingToTemperature and not report "Settling".
                while (this.GetIsTemperatureRamping(outputChannel.ToString()))
                {
                    this.Log("==>Waiting to get to and settle at setpoint", Category.Debug);
                    Task.Delay(TimeSpan.FromMilliseconds(DefaultStatusPollInterval), token).Wait(token);
                }

                // Reached once IsRamping is cleared. StopTemperatureRamp does that on a settle, on
                // a settle timeout, or when the heater is turned off, and a timeout is not
                // reported as an error.
                this.Log("==>At setpoint", Category.Debug);
            }, token);

            // Because the wait takes the token, a cancel also throws OperationCanceledException
            // here.
            task.Wait(token);
            this.Log("GoToTemperature complete", Category.Info);

            // Unwrap and rethrow if anything bad happened.
            if (task.Exception != null)
            {
                throw task.Exception.InnerExceptions.First();
            }
        }

        /// <summary>
        /// Handed to MonitorService, which decides when the error count restarts.
        /// </summary>
        private void ResetCommunicationsErrorCount()
        {
            this.communicationsErrorCount = 0;
        }

        private void ThrowIfInvalidOutputChannel(int outputChannel)
        {
            // Valid channels come from the output settings as they were at construction.
            if (!this.ValidOutputChannels.Contains(outputChannel))
            {
                throw new ArgumentOutOfRangeException(nameof(outputChannel), $"Invalid output channel ({outputChannel}).");
            }
        }

        private void ThrowIfInvalidControl(string controlName)
        {
            if (!this.TemperatureControls.Contains(controlName))
            {
                throw new ArgumentOutOfRangeException(nameof(controlName), $"Invalid temperature control ({controlName}).");
            }
        }

        private void ThrowIfInvalidControlModeForRamping(int outputChannel)
        {
            // Needs MonitorService, so callers must already be connected.
            var mode = this.MonitorService.Outputs[outputChannel].OutputMode;

            // Only closed-loop PID and zone modes allow setpoint control here.
            if (mode != Ls346OutputMode.ClosedLoopPid && mode != Ls346OutputMode.Zone)
            {
                throw new InvalidOperationException("The temperature controller must be in closed-loop or zone control mode to GoToTemperature");
            }
        }

        private void ThrowIfNotAnalogOutChannel(int outputChannel)
        {
            // Accepts Heater5 through Heater8 inclusive.
            if (outputChannel < (int)Ls346OutputChannel.Heater5 || outputChannel > (int)Ls346OutputChannel.Heater8)
            {
                throw new ArgumentOutOfRangeException(nameof(outputChannel), $"Invalid analog out channel ({outputChannel}).  Analog out channels are 5-8.");
            }
        }

        /// <summary>
        /// Runs on a connect that does not import settings. Each output takes the default settle
        /// criteria from the settings and starts in Nothing.
        /// </summary>
        private void ApplySettings()
        {
            // Set all settles to defaults
            this.outputControlStatuses.ToList().ForEach(s => s.Value.SettleBandInDegrees = this.Ls346Settings.DefaultSettleBandInDegrees);
            this.outputControlStatuses.ToList().ForEach(s => s.Value.MinimumAssertionTimeInSeconds = this.Ls346Settings.DefaultMinimumAssertionTimeInSeconds);
            this.outputControlStatuses.ToList().ForEach(s => s.Value.SettleTimeoutInSeconds = this.Ls346Settings.DefaultSettleTimeoutInSeconds);

            // Set all output statuses to "no control" because we are not using the instruments keypad lockout state
            this.outputControlStatuses.ToList().ForEach(s => s.Value.ControlState = TemperatureControlState.Nothing);
        }

        /// <summary>
        /// Applies settings that were imported from the instrument.
        /// </summary>
        /// <param name="importedSettings"></param>
        private void ApplyImportedSettings(Ls346Settings importedSettings)
        {
            // Any option card mismatch asks the user first. No is the default answer and ends the
            // import with nothing changed.
            var result = ReconcileHardwareConfiguration();
            if (result.Length > 0)
            {
                // Prompt the user to proceed as we don't want to import settings for hardware that is not physically installed in the target device.
                if (MonitorPaneTemplate.DialogService.ShowMessageBox(
                        MonitorPaneTemplate.Owner,
                        $"The imported settings file corresponds to a hardware configuration that is different from the connected device.  Some settings may not be imported properly.\n\n{result}\nShould the import proceed?",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning,
                        MessageBoxResult.No) == MessageBoxResult.No)
                {
                    // Bail out here.
                    return;
                }
            }

            try
            {
                // The steps run in this order and stop at the first exception. Earlier steps keep
                // their changes, and the error is shown in a dialog rather than rethrown.
                ApplyGeneralSettings();
                ApplyInputSettings();
                ApplyOutputSettings();
                ApplyCurveSettings();

                this.Log("All configuration settings imported successfully", Category.Debug);
                MonitorPaneTemplate.DialogService.ShowMessageBox(
                    MonitorPaneTemplate.Owner,
                    "Settings imported successfully.",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information,
                    MessageBoxResult.OK);
            }
            catch (Exception ex)
            {
                this.Log($"Error importing settings:{ex.Message}", Category.Debug);
                MonitorPaneTemplate.DialogService.ShowMessageBox(
                    MonitorPaneTemplate.Owner,
                    $"An error occurred while importing settings: {ex.Message}",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.None);
            }

            StringBuilder ReconcileHardwareConfiguration()
            {
                var diff = new StringBuilder();
                if (this.Ls346Settings.OptionCardE != importedSettings.OptionCardE)
                {
                    diff.AppendLine($"Option card E: device = {this.Ls346Settings.OptionCardE},  import = {importedSettings.OptionCardE}\n");
                }

                if (this.Ls346Settings.OptionCardF != importedSettings.OptionCardF)
                {
                    diff.AppendLine($"Option card F: device = {this.Ls346Settings.OptionCardF},  import = {importedSettings.OptionCardF}\n");
                }

                if (this.Ls346Settings.OptionCardG != importedSettings.OptionCardG)
                {
                    diff.AppendLine($"Option card G: device = {this.Ls346Settings.OptionCardG},  import = {importedSettings.OptionCardG}\n");
                }

                if (this.Ls346Settings.OptionCardH != importedSettings.OptionCardH)
                {
                    diff.AppendLine($"Option card H: device = {this.Ls346Settings.OptionCardH},  import = {importedSettings.OptionCardH}\n");
                }

                return diff;
            }

            void ApplyGeneralSettings()
            {
                this.Ls346Settings.DefaultMinimumAssertionTimeInSeconds = importedSettings.DefaultMinimumAssertionTimeInSeconds;
                this.Ls346Settings.DefaultSettleBandInDegrees = importedSettings.DefaultSettleBandInDegrees;
                this.Ls346Settings.DefaultSettleTimeoutInSeconds = importedSettings.DefaultSettleTimeoutInSeconds;

                // Copies element by element over the device array's length. A shorter imported
                // array throws and ends the import.
                for (var i = 0; i < this.Ls346Settings.DefaultOutputHeaterRanges.Length; ++i)
                {
                    this.Ls346Settings.DefaultOutputHeaterRanges[i] = importedSettings.DefaultOutputHeaterRanges[i];
                }
            }

            void ApplyInputSettings()
            {
                // Assign the appropriate values for the settings of each LS346 base input.
                foreach (var target in this.Ls346Settings.BaseInputSettings)
                {
                    // Inputs are matched by Input. A device input missing from the import keeps
                    // its settings.
                    var source = importedSettings.BaseInputSettings.FirstOrDefault(setting => setting.Input == target.Input);
                    if (source != null)
                    {
                        CopyTemperatureInputSettings(source, target);
                    }
                }

                // Scanner settings are copied only when both the device and the import hold a
                // scanner card object in the slot. The other listed card types copy nothing, and
                // any other value throws.
                switch (this.Ls346Settings.OptionCardE)
                {
                    case Ls346OptionCard.Scanner:
                    {
                        if (importedSettings.SelectedOptionCards[Ls346Slot.E] is Ls346ScannerOptionCard sourceCard &&
                            this.Ls346Settings.SelectedOptionCards[Ls346Slot.E] is Ls346ScannerOptionCard targetCard)
                        {
                            ApplyScannerCardSettings(sourceCard, targetCard);
                        }

                        break;
                    }

                    case Ls346OptionCard.None:
                    case Ls346OptionCard.LevelSense:
                    case Ls346OptionCard.MotorControl:
                    case Ls346OptionCard.Thermocouple:
                    {
                        break;
                    }

                    default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }

                switch (this.Ls346Settings.OptionCardF)
                {
                    case Ls346OptionCard.Scanner:
                    {
                        if (importedSettings.SelectedOptionCards[Ls346Slot.F] is Ls346ScannerOptionCard sourceCard &&
                            this.Ls346Settings.SelectedOptionCards[Ls346Slot.F] is Ls346ScannerOptionCard targetCard)
                        {
                            ApplyScannerCardSettings(sourceCard, targetCard);
                        }

                        break;
                    }

                    case Ls346OptionCard.None:
                    case Ls346OptionCard.LevelSense:
                    case Ls346OptionCard.MotorControl:
                    case Ls346OptionCard.Thermocouple:
                    {
                        break;
                    }

                    default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }

                switch (this.Ls346Settings.OptionCardG)
                {
                    case Ls346OptionCard.Scanner:
                    {
                        if (importedSettings.SelectedOptionCards[Ls346Slot.G] is Ls346ScannerOptionCard sourceCard &&
                            this.Ls346Settings.SelectedOptionCards[Ls346Slot.G] is Ls346ScannerOptionCard targetCard)
                        {
                            ApplyScannerCardSettings(sourceCard, targetCard);
                        }

                        break;
                    }

                    case Ls346OptionCard.None:
                    case Ls346OptionCard.LevelSense:
                    case Ls346OptionCard.MotorControl:
                    case Ls346OptionCard.Thermocouple:
                    {
                        break;
                    }

                    default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }

                switch (this.Ls346Settings.OptionCardH)
                {
                    case Ls346OptionCard.Scanner:
                    {
                        if (importedSettings.SelectedOptionCards[Ls346Slot.H] is Ls346ScannerOptionCard sourceCard &&
                            this.Ls346Settings.SelectedOptionCards[Ls346Slot.H] is Ls346ScannerOptionCard targetCard)
                        {
                            ApplyScannerCardSettings(sourceCard, targetCard);
                        }

                        break;
                    }

                    case Ls346OptionCard.None:
                    case Ls346OptionCard.LevelSense:
                    case Ls346OptionCard.MotorControl:
                    case Ls346OptionCard.Thermocouple:
                    {
                        break;
                    }

                    default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }
            }

            void ApplyOutputSettings()
            {
                // Assign the appropriate values for the settings of each LS346 output.
                foreach (var targetOutputSettings in this.Ls346Settings.AvailableOutputSettings)
                {
                    // Outputs are matched by Output; unmatched outputs are left as they are.
                    var sourceOutputSettings =
                        importedSettings.AvailableOutputSettings.FirstOrDefault(setting => setting.Output == targetOutputSettings.Output);

                    if (sourceOutputSettings != null)
                    {
                        targetOutputSettings.OutputMode = sourceOutputSettings.OutputMode;
                        targetOutputSettings.PowerUpEnabled = sourceOutputSettings.PowerUpEnabled;
                        targetOutputSettings.TemperatureSetpoint = sourceOutputSettings.TemperatureSetpoint;
                        targetOutputSettings.Range = sourceOutputSettings.Range;
                        targetOutputSettings.MaxOutput = sourceOutputSettings.MaxOutput;
                        targetOutputSettings.OutputUnits = sourceOutputSettings.OutputUnits;
                        targetOutputSettings.ManualOutput = sourceOutputSettings.ManualOutput;

                        // Heater1 takes only the fields above. The input, PID and protection
                        // fields are copied for the other outputs.
                        if (targetOutputSettings.Output != Ls346OutputChannel.Heater1)
                        {
                            targetOutputSettings.Input = sourceOutputSettings.Input;
                            targetOutputSettings.Proportional = sourceOutputSettings.Proportional;
                            targetOutputSettings.Integral = sourceOutputSettings.Integral;
                            targetOutputSettings.Derivative = sourceOutputSettings.Derivative;
                            targetOutputSettings.ShortOpenProtectionEnabled = sourceOutputSettings.ShortOpenProtectionEnabled;
                            targetOutputSettings.ShortResistanceLimit = sourceOutputSettings.ShortResistanceLimit;
                            targetOutputSettings.OpenResistanceLimit = sourceOutputSettings.OpenResistanceLimit;
                        }
                    }
                }
            }

            void ApplyCurveSettings()
            {
                // Walks all 40 user locations, 21 to 60. Each change is sent to the instrument
                // immediately.
                foreach (var curveLocation in Enumerable.Range(this.FirstUserCurveLocation, this.LastUserCurveLocation - this.FirstUserCurveLocation + 1))
                {
                    var importedCurveExists = importedSettings.UserCurves.TryGetValue(curveLocation, out var importedCurve);
                    var deviceCurveExists = this.Ls346Settings.UserCurves.TryGetValue(curveLocation, out var deviceCurve);
                    if (!importedCurveExists && !deviceCurveExists)
                    {
                        continue;
                    }

                    // Equal curves are left alone. A curve missing from the import is deleted from
                    // the device, and any other curve is rewritten.
                    if (importedCurve != null && importedCurve.Equals(deviceCurve))
                    {
                        // The curves are the same
                        continue;
                    }

                    if (importedCurve == null)
                    {
                        this.DeleteCurve(curveLocation);
                    }
                    else
                    {
                        this.WriteCurve(curveLocation, importedCurve);
                    }
                }
            }

            void ApplyScannerCardSettings(Ls346OptionCardBase source, Ls346OptionCardBase target)
            {
                var targetInputSettings = target.InputSettingsCollection.ToArray();
                var sourceInputSettings = source.InputSettingsCollection.ToArray();

                // Inputs are paired by position, not by name. A source with fewer entries than the
                // target throws and ends the import.
                for (var i = 0; i < target.InputSettingsCollection.Count; i++)
                {
                    if (sourceInputSettings[i] is Ls346TemperatureInputSettings sourceInput &&
                        targetInputSettings[i] is Ls346TemperatureInputSettings targetInput)
                    {
                        CopyTemperatureInputSettings(sourceInput, targetInput);
                    }
                }
            }

            void CopyTemperatureInputSettings(Ls346TemperatureInputSettings source, Ls346TemperatureInputSettings target)
            {
                target.Name = source.Name;
                target.TemperatureSensorType = source.TemperatureSensorType;
                // A default sensor type clears the range. Otherwise the range is copied only when
                // auto-range is off.
                if (target.TemperatureSensorType != default(Ls346TemperatureSensorType))
                {
                    target.AutoRangeEnabled = source.AutoRangeEnabled;
                    if (!target.AutoRangeEnabled)
                    {
                        target.Range = source.Range;
                    }
                }
                else
                {
                    target.Range = null;
                }

                target.CompensationEnabled = source.CompensationEnabled;
                target.Units = source.Units;

                target.CurveNumber = source.CurveNumber;
                target.ReadingType = source.ReadingType;
            }
        }

        /// <summary>
        /// Helper method that handles the logic and cleanup for setpoint settling.
        /// </summary>
        /// <param name="outputStatusItem">The key-value pair of the control status to update.</param>
        private void UpdateSettleStatus(KeyValuePair<int, Ls346OutputControlStatus> outputStatusItem)
        {
            // Only outputs already in Settling are processed.
            if (outputStatusItem.Value.ControlState != TemperatureControlState.Settling)
            {
                return;
            }

            var settle = outputStatusItem.Value;
            var inputChannel = this.GetInputChannelAssociatedWithOutput(outputStatusItem.Key);
            var temperature = this.GetTemperature(inputChannel);

            this.Log($"Settle iteration: {settle.SettleTimeoutIterationCount}", Category.Debug);

            if (temperature.Value == null)
            {
                throw new InvalidOperationException("Invalid temperature value.");
            }

            // Check if timeout has passed
            // The settle timeout is specifically how long the temperature has to get inside the setpoint +/- the settle band.
            if (this.timer.Interval.TotalMilliseconds * settle.SettleTimeoutIterationCount++ / 1000.0 > settle.SettleTimeoutInSeconds)
            {
                // Elapsed time is ticks times the interval, and the count is read before it is
                // incremented. With 250 ms ticks and 7200 s, the timeout first fires when the
                // count reaches 28,801.
                this.Log($"Settle timeout (temperature = {temperature}).", Category.Debug);

                // A timeout ends tracking exactly as a successful settle does.
                this.StopTemperatureRamp(settle);
                return;
            }

            // Check if we're inside the settle band or not
            if (!IsInSettleBand(settle, temperature))
            {
                this.Log(
                    $"Temperature out of settle band (temperature = {temperature}, settle setpoint = " +
                    $"{settle.SettleSetPointValue}, settle band = {settle.SettleBandInDegrees} " +
                    "degrees). Reset minimum assertion time.",
                    Category.Debug);

                // Leaving the band restarts the assertion time but not the timeout count.
                settle.MinimumAssertionTimeIterationCount = 0;
                return;
            }

            // We're inside the settle band.
            // Check if we've been inside the band long enough to consider this setpoint really settled
            // The minimum assertion time is specifically how long the temperature stays inside the setpoint +/- the settle band
            // before the controller considers the temperature settled.
            var assertionTimeInMilliseconds = this.timer.Interval.TotalMilliseconds * settle.MinimumAssertionTimeIterationCount++;
            // The first in-band tick gives 0 s. With 250 ms ticks and a 1 s assertion time, counts
            // 0 to 4 give 0 to 1.0 s and keep waiting, and the sixth in-band tick settles. With 0
            // s, the second tick settles.
            var actualMinAssertTimeInSeconds = assertionTimeInMilliseconds / 1000.0;
            if (actualMinAssertTimeInSeconds <= settle.MinimumAssertionTimeInSeconds)
            {
                this.Log(
                    $"Temperature in settle band (temperature = {temperature}, settle setpoint = " +
                    $"{settle.SettleSetPointValue}, settle band = {settle.SettleBandInDegrees} " +
                    $"degrees, assertion time = {actualMinAssertTimeInSeconds} of " +
                    $"{settle.MinimumAssertionTimeInSeconds} s).",
                    Category.Debug);

                return;
            }

            // Temperature is in settle band and stayed in it for long enough, so we are done.
            this.Log(
                $"Settle successful (temperature = {temperature}, settle setpoint = " +
                $"{settle.SettleSetPointValue}).",
                Category.Debug);

            this.StopTemperatureRamp(settle);
        }

        private void StopTemperatureRamp(Ls346OutputControlStatus outputStatus)
        {
            outputStatus.IsRamping = false;
            outputStatus.ControlState = TemperatureControlState.Nothing;

            // The timer keeps running while any other output is still ramping or settling. A timer
            // that is not enabled is left alone, and timerDisabled is then left unchanged.
            if (this.timer == null || !this.timer.IsEnabled || this.IsTemperatureRamping)
            {
                return;
            }

            this.Log("Timer stopped", Category.Debug);

            this.timerDisabled = true;
            this.timer.Stop();
        }

        private Temperature QueryTemperature(string inputChannel)
        {
            // Query helpers that do not call Query return the last values held by MonitorService;
            // no command is sent.
            return this.MonitorService.Inputs[inputChannel].TemperatureReading;
        }

        private double QuerySensor(string inputChannel)
        {
            return this.MonitorService.Inputs[inputChannel].SensorReading;
        }

        private Ls346InputStatus QueryReadingStatus(string inputChannel)
        {
            return this.MonitorService.Inputs[inputChannel].Status;
        }

        private Temperature QueryTemperatureLimit(string inputChannel)
        {
            var response = this.Query($":TLIMIT? {inputChannel}");
            if (string.IsNullOrEmpty(response))
            {
                throw new InstrumentCommunicationException(this.Name, "Empty response to TLIMIT? query");
            }

            if (!Double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
            {
                throw new InstrumentCommunicationException(this.Name, $"Invalid response to TLIMIT? query. Error parsing response to double. Response = \"{response}\"");
            }

            // The instrument's limit is taken as Kelvin. For inputs that read temperature it is
            // converted to the input's configured units; other reading types stay in Kelvin.
            var input = this.Inputs[inputChannel];

            // Set to K for diodes
            var units = input.ReadingType == Ls346ReadingType.Temperature ? input.ConfiguredInputUnits.ToTemperatureUnits() : TemperatureUnits.Kelvin;
            
            return new Temperature(result, TemperatureUnits.Kelvin).ConvertTo(units);
        }

        private Temperature QuerySetPointTemperature(int outputChannel)
        {
            return this.MonitorService.Outputs[outputChannel].TemperatureSetpoint;
        }

        private Temperature QueryRampSetPointTemperature(int outputChannel)
        {
            return this.MonitorService.Outputs[outputChannel].TemperatureRampSetpoint;
        }

        private double QueryHeaterOutputInPercent(int outputChannel)
        {
            return this.MonitorService.Outputs[outputChannel].PercentOutput;
        }

        private Ls346HeaterRange QueryHeaterRange(int outputChannel)
        {
            return this.MonitorService.Outputs[outputChannel].HeaterRange;
        }

        private double QueryGainParameter(int outputChannel)
        {
            return this.MonitorService.Outputs[outputChannel].Gain;
        }

        private double QueryIntegralParameter(int outputChannel)
        {
            return this.MonitorService.Outputs[outputChannel].Integral;
        }

        private double QueryDerivativeParameter(int outputChannel)
        {
            return this.MonitorService.Outputs[outputChannel].Derivative;
        }

        private double QueryMonitorOutHighValue(int outputChannel)
        {
            return this.MonitorService.Outputs[outputChannel].MonitorOutHighValue;
        }

        private double QueryMonitorOutLowValue(int outputChannel)
        {
            return this.MonitorService.Outputs[outputChannel].MonitorOutLowValue;
        }

        private bool QueryShortOpenProtectionEnabled(int outputChannel)
        {
            return this.MonitorService.Outputs[outputChannel].ShortOpenProtectionEnabled;
        }

        private double QueryShortResistanceLimit(int outputChannel)
        {
            return this.MonitorService.Outputs[outputChannel].ShortResistanceLimit;
        }

        private double QueryOpenResistanceLimit(int outputChannel)
        {
            return this.MonitorService.Outputs[outputChannel].OpenResistanceLimit;
        }

        private double QueryManualOutputPercentage(int outputChannel)
        {
            return this.MonitorService.Outputs[outputChannel].ManualOutput;
        }

        private Ls346HeaterStatus QueryHeaterStatus(int outputChannel)
        {
            return this.MonitorService.Outputs[outputChannel].HeaterStatus;
        }

        private bool QuerySetpointRampingStatus(int outputChannel)
        {
            var response = this.Query($":RAMPST? {outputChannel}");
            if (string.IsNullOrEmpty(response))
            {
                throw new InstrumentCommunicationException(this.Name, "Empty response to RAMPST? query");
            }

            // RAMPST? reads true while the setpoint is still ramping.
            return response.FromScpi();
        }

        private string QueryInputName(string inputChannel)
        {
            return this.MonitorService.Inputs[inputChannel].Name;
        }

        private DateTime QueryCalibrationDate(int unit)
        {
            // In simulation the current time is returned, even before the connection check.
            if (this.IsSimulated)
            {
                return DateTime.Now;
            }

            this.ThrowIfNotConnected();

            var parts = ScpiUtilities.SplitResponse(this.Query($"CALDATE? {unit}"));
            // A reply without exactly six fields, or with 0 in the first field, means no
            // calibration date and gives DateTime.MinValue.
            if (parts.Length != 6 || parts[0] == "0")
            {
                return DateTime.MinValue;
            }

            // Fields are year, month, day, hour, minute and second, in that order.
            return new DateTime(
                int.Parse(parts[0]),
                int.Parse(parts[1]),
                int.Parse(parts[2]),
                int.Parse(parts[3]),
                int.Parse(parts[4]),
                int.Parse(parts[5]));
        }

        private Ls346OutputMode QueryOutputMode(int outputChannel)
        {
            if (this.IsSimulated)
            {
                return this.Simulator.Outputs[outputChannel].OutputMode;
            }

            var response = this.Query($"OUTMODE? {outputChannel}");

            if (response.StartsWith("0"))
            {
                return Ls346OutputMode.Off;
            }

            if (response.StartsWith("1"))
            {
                return Ls346OutputMode.ClosedLoopPid;
            }

            if (response.StartsWith("2"))
            {
                return Ls346OutputMode.Zone;
            }

            if (response.StartsWith("3"))
            {
                return Ls346OutputMode.OpenLoop;
            }

            if (response.StartsWith("4"))
            {
                return Ls346OutputMode.MonitorOut;
            }

            if (response.StartsWith("5"))
            {
                return Ls346OutputMode.WarmupSupply;
            }

            if (response.StartsWith("6"))
            {
	            return Ls346OutputMode.Mirroring;
            }

            throw new InstrumentCommunicationException(this.Name, "Invalid response to the \"OUTMODE?\" query.");
        }

        private void Log(string message, Category category)
        {
            // For example, "Ls346 (Ls346): Connected" with the default name.
            this.platformLogger.Log(this.DriverName + " (" + this.Name + "): " + message, category, Priority.None);
        }

        private void ReportCommunicationsError(InstrumentCommunicationException ex)
        {
            this.communicationsErrorCount++;

            // The count must exceed 3. Errors 1 to 3 are logged as "n/3", and the fourth since the
            // last reset disconnects.
            bool disconnect = this.communicationsErrorCount > CommunicationsErrorAllowedCount;

            string disconnectMessage;

            if (disconnect)
            {
                // Goes through the Connected setter, so the full teardown runs, including the
                // simulator.
                this.Connected = false;
                disconnectMessage = "The device will be disconnected. ";
            }
            else
            {
                disconnectMessage = $"Error count {this.communicationsErrorCount}/{CommunicationsErrorAllowedCount}. ";
            }

            var msg = "Communications error for " + this.DriverName + " (" + this.Name + "). " +
                $"{disconnectMessage}" +
                $"Full exception is: {ex}";

            this.Log(msg, Category.Exception);

            // Only a disconnect is shown to the user; earlier errors are only logged.
            if (disconnect && this.MonitorPaneTemplate != null)
            {
                this.MonitorPaneTemplate.SetFault(msg);
                var title = "Error in " + this.DriverName;
                this.MonitorPaneTemplate.ShowErrorDialog(title, msg, MessageBoxImage.Warning);
            }
        }

        private void UpdateSetPointRampStatus(KeyValuePair<int, Ls346OutputControlStatus> outputStatusItem, string inputChannel)
        {
            if (outputStatusItem.Value.ControlState != TemperatureControlState.RampingToSetpoint)
            {
                return;
            }

            // RAMPST? reports that the setpoint is ramping, so the hardware result is negated.
            bool isSetPointRampCompleted = this.IsSimulated
                ? this.Simulator.Outputs[outputStatusItem.Key].IsSetPointRampCompleted
                : !this.QuerySetpointRampingStatus(outputStatusItem.Key);

            if (isSetPointRampCompleted == false)
            {
                var temperature = this.GetTemperature(inputChannel);
                this.Log($"Output {outputStatusItem.Key} setpoint is ramping (current temperature = {temperature})", Category.Debug);
                return;
            }

            // Setpoint ramping is complete
            outputStatusItem.Value.ControlState = TemperatureControlState.RampingToTemperature;
            this.Log($"Output {outputStatusItem.Key} setpoint ramping done", Category.Info);
        }

        private void UpdateTemperatureRampStatus(KeyValuePair<int, Ls346OutputControlStatus> outputStatusItem, string inputChannel)
        {
            if (outputStatusItem.Value.ControlState != TemperatureControlState.RampingToTemperature)
            {
                return;
            }

            var temperature = this.GetTemperature(inputChannel);

            // If not inside the band, skip further processing.
            if (!IsInSettleBand(outputStatusItem.Value, temperature))
            {
                this.Log($"Output {outputStatusItem.Key} temperature is ramping (current temperature = {temperature})", Category.Debug);
                return;
            }

            PrepareForSettle();

            void PrepareForSettle()
            {
                // We're inside the setpoint +/- the settle band.  We're close enough to the setpoint (within defined tolerance of the setpoint) now to change control state to
                // "settling".
                var settle = outputStatusItem.Value;
                settle.ControlState = TemperatureControlState.Settling;

                // Without a positive timeout or assertion time, UseDefaultSettleCriteria fills in
                // the band and timeout and sets the assertion time to zero, so settling needs two
                // in-band ticks.
                if (this.IsSettleEnabled(outputStatusItem.Key) == false)
                {
                    // No settle settings for this output, so set some defaults.
                    UseDefaultSettleCriteria(outputStatusItem, settle);
                }

                this.Log($"Output {outputStatusItem.Key} starting settle", Category.Info);

                // Reset the settle iteration and minimum assertion iteration counters in preparation for the settle operation.
                outputStatusItem.Value.SettleTimeoutIterationCount = 0;
                outputStatusItem.Value.MinimumAssertionTimeIterationCount = 0;
            }
        }

        /// <summary>
        /// The settle band is not considered here; only a positive timeout or assertion time
        /// counts.
        /// </summary>
        private bool IsSettleEnabled(int outputChannel)
        {
            var status = this.outputControlStatuses[outputChannel];
            return status.SettleTimeoutInSeconds > 0 || status.MinimumAssertionTimeInSeconds > 0;
        }

        private void SetUpOutputDataFeedChannels()
        {
            foreach (var outputControlStatus in this.outputControlStatuses)
            {
                var outputName = $"Output {outputControlStatus.Key}";
                // Output channel groups are named "Output 1", "Output 2" and so on.
                var channels = outputControlStatus.Value.CreateDataChannels(this.Name, outputName, DefaultStatusPollInterval);
                foreach (var dataChannel in channels)
                {
                    this.DataChannels.Add(dataChannel.ChannelName, dataChannel);
                }
            }
        }

        private void SetUpInputDataFeedChannels()
        {
            foreach (var sensor in this.ValidInputChannels)
            {
                var temperatureChannel = new DataChannel(
                    this.Name,
                    FormatDataChannelName(sensor, TemperatureDataChannelName),
                    "Measured temperature",
                    DataType.Celsius,
                    DefaultStatusPollInterval);

                // Only the default sensor's temperature channel is marked as default.
                temperatureChannel.IsDefault = sensor == this.DefaultTemperatureSensor;
                this.DataChannels.Add(temperatureChannel.ChannelName, temperatureChannel);

                var sensorChannel = new DataChannel(
                    this.Name,
                    FormatDataChannelName(sensor, SensorDataChannelName),
                    "Measured sensor reading",
                    DataType.Double,
                    DefaultStatusPollInterval);

                this.DataChannels.Add(sensorChannel.ChannelName, sensorChannel);

                var setPointChannel = new DataChannel(
                    this.Name,
                    FormatDataChannelName(sensor, SetPointDataChannelName),
                    "Temperature setpoint",
                    DataType.Celsius,
                    DefaultStatusPollInterval);

                this.DataChannels.Add(setPointChannel.ChannelName, setPointChannel);

                var rampSetPointChannel = new DataChannel(
                    this.Name,
                    FormatDataChannelName(sensor, RampSetPointDataChannelName),
                    "Temperature ramp setpoint",
                    DataType.Celsius,
                    DefaultStatusPollInterval);

                this.DataChannels.Add(rampSetPointChannel.ChannelName, rampSetPointChannel);

                var heaterPowerChannel = new DataChannel(
                    this.Name,
                    FormatDataChannelName(sensor, HeaterPowerDataChannelName),
                    "Heater power as %",
                    DataType.Double,
                    DefaultStatusPollInterval);

                this.DataChannels.Add(heaterPowerChannel.ChannelName, heaterPowerChannel);

                var heaterRangeChannel = new DataChannel(
                    this.Name,
                    FormatDataChannelName(sensor, HeaterRangeDataChannelName),
                    "Heater range.  0 = Off, 1 = High, 2 = Low or off",
                    DataType.Long,
                    DefaultStatusPollInterval);

                this.DataChannels.Add(heaterRangeChannel.ChannelName, heaterRangeChannel);
            }
        }

        private ReadOnlyCollection<string> BuildValidInputChannelsList()
        {
            // Add the temperature diode inputs
            var inputChannels = Ls346Settings.BaseInputSettings.Select(inputSettings => inputSettings.Input.ToString()).ToList();

            void InitializeOptionCardInputs(Ls346Slot slot)
            {
                // An unknown slot throws here, and an unknown card type throws from the default
                // case.
                switch (slot switch
                {
                    Ls346Slot.E => Ls346Settings.OptionCardE,
                    Ls346Slot.F => Ls346Settings.OptionCardF,
                    Ls346Slot.G => Ls346Settings.OptionCardG,
                    Ls346Slot.H => Ls346Settings.OptionCardH,
                    _ => throw new ArgumentOutOfRangeException(nameof(slot), slot, null)
                })
                {
                    case Ls346OptionCard.Scanner:
                    {
                        // A scanner setting with no scanner card object in the slot adds no
                        // inputs.
                        if (this.Ls346Settings.SelectedOptionCards[slot] is Ls346ScannerOptionCard card)
                        {
                            InitializeScannerCardInputs(card);
                        }

                        break;
                    }

                    case Ls346OptionCard.None:
                    case Ls346OptionCard.LevelSense:
                    case Ls346OptionCard.MotorControl:
                    case Ls346OptionCard.Thermocouple:
                    {
                        break;
                    }

                    default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }
            }

            void InitializeScannerCardInputs(Ls346OptionCardBase card)
            {
                foreach (var inputSettings in card.InputSettingsCollection)
                {
                    // Only temperature input settings become channels.
                    if (inputSettings is Ls346TemperatureInputSettings temperatureInputSettings)
                    {
                        InitializeTemperatureInput(temperatureInputSettings);
                    }
                }
            }

            void InitializeTemperatureInput(Ls346TemperatureInputSettings temperatureInputSettings)
            {
                inputChannels.Add(temperatureInputSettings.Input.ToString());
            }

            // Add all channel inputs from active Option Card
            InitializeOptionCardInputs(Ls346Slot.E);
            InitializeOptionCardInputs(Ls346Slot.F);
            InitializeOptionCardInputs(Ls346Slot.G);
            InitializeOptionCardInputs(Ls346Slot.H);

            // Base inputs come first, then scanner inputs from slots E, F, G and H in that order.
            var validInputs = new ReadOnlyCollection<string>(inputChannels);

            var eventArgs = new Ls346InputChannelsUpdatedEventArgs(validInputs);
            // Published on every build, which happens in the constructor and on each connect.
            this.eventAggregator.GetEvent<Ls346InputChannelsUpdatedEvent>().Publish(eventArgs);
                
            return validInputs;
        }

        private ReadOnlyCollection<int> BuildValidOutputChannelsList()
        {
            // Built once, in the constructor. Unlike the input list, it is not rebuilt on connect.
            var outputChannels = this.Ls346Settings.AvailableOutputSettings.Select(s => (int)s.Output).ToList();
            return new ReadOnlyCollection<int>(outputChannels);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // A tick that arrives while another is still running is dropped, not queued.
            if (this.timerDisabled || this.timerTickLock)
            {
                return;
            }

            try
            {
                // Prevent this method from re-entering
                this.timerTickLock = true;

                // Only ramping or settling outputs are visited. Each is tested against all three
                // states in turn, so one tick can move an output from RampingToSetpoint through
                // RampingToTemperature into Settling.
                var ramping = this.outputControlStatuses.Where(s => s.Value.ControlState == TemperatureControlState.RampingToSetpoint || s.Value.ControlState == TemperatureControlState.RampingToTemperature || s.Value.ControlState == TemperatureControlState.Settling );
                foreach (var outputStatusItem in ramping)
                {
                    // Null when no input is tied to this output.
                    var inputChannel = this.GetInputChannelAssociatedWithOutput(outputStatusItem.Key);

                    if (outputStatusItem.Value.ControlState == TemperatureControlState.RampingToSetpoint)
                    {
                        this.UpdateSetPointRampStatus(outputStatusItem, inputChannel);
                    }

                    if (outputStatusItem.Value.ControlState == TemperatureControlState.RampingToTemperature)
                    {
                        this.UpdateTemperatureRampStatus(outputStatusItem, inputChannel);
                    }

                    if (outputStatusItem.Value.ControlState == TemperatureControlState.Settling)
                    {
                        this.UpdateSettleStatus(outputStatusItem);
                    }
                }
            }
            catch (InstrumentCommunicationException ex)
            {
                // Communication errors count toward the disconnect threshold. Any other error
                // disconnects through the monitor pane.
                this.ReportCommunicationsError(ex);
            }
            catch (Exception ex)
            {
                this.MonitorPaneTemplate.ReportMonitorPaneOperationExceptionAndDisconnect(ex, "An error occurred in LS346 while controlling temperature");
            }
            finally
            {
                // Released in finally, so an exception does not block later ticks.
                this.timerTickLock = false;
            }
        }

        /// <summary>
        /// Bits of the operation status register.
        /// </summary>
        [Flags]
        public enum OperationStatusRegister
        {
            /// <summary>
            /// Flags combine by OR; for example, 5 means CoreSummary together with HeaterSummary.
            /// </summary>
            [Description("None")]
            None = 0,

            /// <summary>
            /// Bit 0. Core Summary
            /// This bit shows the logical OR of the Ls346StatusEvent register effective for Channels 1 through 8,
            /// as well as the Control Loop Limit Status and the Setpoint Power Up Status.
            /// </summary>
            [Description("Core summary")]
            CoreSummary = 1 << 0,

            [Description("Option summary")]
            OptionSummary = 1 << 1, 

            [Description("Heater summary")]
            HeaterSummary = 1 << 2,  

            [Description("Analog summary")]
            AnalogSummary = 1 << 3
        }
    }
}
