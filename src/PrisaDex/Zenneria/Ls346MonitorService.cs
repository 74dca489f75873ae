/*
 * Keeps an in-memory picture of a temperature controller current by polling it with SCPI queries
 * on a timer. The constructor creates an input object for each configured base and scanner-card
 * temperature input, keyed by channel name. It then creates output objects keyed by channel number
 * and links each output to its input. StartMonitoring stores the cancellation token, builds two
 * fixed query batches (input configuration and output mode), runs one refresh on the caller's
 * thread and then lets 250 ms timer ticks repeat it. Each refresh holds timerTickLock, runs the
 * fixed batches, then builds a new batch of reading queries chosen from the sensor types and
 * output modes the fixed batches keep up to date. Reply callbacks copy values into the driver's
 * command objects and the input and output objects, and they send some values to data channels no
 * more than once per second.
 */
namespace PrisaDex.Zenneria;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Commands;
using Enums;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Interfaces;
using OptionCards;
using OptionCards.Settings;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.DataFeed;
using MCSPlatformCommon.Drivers;
using Ls346HeaterStatus = PrisaDex.Ls346HeaterStatus;
using Ls346OutputUnits = PrisaDex.Ls346OutputUnits;

/// <summary>
/// The monitor service class.
/// </summary>
public sealed class Ls346MonitorService : ILs346MonitorService
{
    #region Constants
    
    /// <summary>
    /// Timer period in milliseconds, applied in the constructor. A tick is only an attempt, because
    /// Timer_Tick skips it while the service is paused or a refresh is still running.
    /// </summary>
    private const int RefreshInterval = 250;
    /// <summary>
    /// Minimum age, in milliseconds, of an active channel's last update before
    /// UpdateChannelIfNeeded writes to it again. At 250 ms per tick, an active channel takes a new
    /// value on at most about one refresh in four.
    /// </summary>
    private const int MinChannelRefreshInterval = 1000;
    
    #endregion

    #region Fields
    
    private readonly Ls346Settings settings;
    private readonly ILs346Driver driver;
    /// <summary>
    /// Receives each InstrumentCommunicationException caught in RefreshDataFromInstrument. Unlike
    /// the other caught failures, it does not lead to a disconnect, and polling goes on with the
    /// next tick.
    /// </summary>
    private readonly Action<InstrumentCommunicationException> exceptionAction;
    /// <summary>
    /// Called at the end of each refresh in which both query stages finished without throwing.
    /// </summary>
    private readonly Action resetExceptionCountAction;
    private readonly ITimer timer;
    /// <summary>
    /// Built by BuildConstantPeriodicQueries when StartMonitoring runs and reused on every refresh
    /// after that. It stays null in simulation, where refreshes return before using it.
    /// </summary>
    private IScpiQueryBuilder constantPeriodicInputQueries;
    private IScpiQueryBuilder constantPeriodicOutputQueries;
    private readonly bool isSimulated;
    /// <summary>
    /// Called once for each fixed batch when monitoring starts and once more on every refresh for
    /// the dynamic batch.
    /// </summary>
    private readonly Func<IScpiQueryBuilder> scpiQueryBuilderFactory;
    /// <summary>
    /// Checked before and between query batches so that a cancelled refresh stops early. Until
    /// StartMonitoring assigns it, it holds the default token, which never reports cancellation.
    /// </summary>
    private CancellationToken monitorCancelToken;
    /// <summary>
    /// RefreshDataFromInstrument holds this for its whole run, and the pause setter and the token
    /// assignment also take it. Changing either one therefore waits for a running refresh to
    /// finish.
    /// </summary>
    private readonly object timerTickLock = new object();    
    /// <summary>
    /// Read without the lock in Timer_Tick, and only Timer_Tick honours it. Direct calls to
    /// RefreshDataFromInstrument poll regardless.
    /// </summary>
    private bool monitorServicePaused;
    /// <summary>
    /// Set for the length of a tick-driven refresh so that a tick arriving during it returns at
    /// once instead of queuing behind the lock.
    /// </summary>
    private bool inRefresh;
    private readonly IMonitorPaneTemplate monitorPaneTemplate;

    #endregion

    #region Constructors
    
    /// <summary>
    /// Initializes a new instance of the Ls346MonitorService class.
    /// </summary>
    public Ls346MonitorService(ILs346Driver driver, Action<InstrumentCommunicationException> exceptionAction,
        Action resetExceptionCountAction, ITimer timer, Ls346Settings settings, Ls346Simulator simulator,
        IMonitorPaneTemplate monitorPaneTemplate, IReadOnlyDictionary<string, DataChannel> dataChannels,
        Func<IScpiQueryBuilder> scpiQueryBuilderFactory, 
        bool isSimulated = false)
    {
        this.settings = settings;
        this.scpiQueryBuilderFactory = scpiQueryBuilderFactory;
        // Simulation needs both a simulator object and the flag. Passing true with a null
        // simulator gives live polling.
        this.isSimulated = simulator != null && isSimulated;
        
        this.driver = driver;
        this.exceptionAction = exceptionAction;
        this.resetExceptionCountAction = resetExceptionCountAction;

        // Inputs must exist before outputs, because InitializeOutputs looks each output's input up
        // by name in Inputs.
        InitializeInputs(dataChannels);
        InitializeOutputs();

        this.timer = timer;
        // Only the interval is set here. The Tick handler is attached in StartMonitoring.
        this.timer.Interval = TimeSpan.FromMilliseconds(RefreshInterval);

        this.monitorPaneTemplate = monitorPaneTemplate;
    }
    
    #endregion
	
    #region Properties
    
    /// <inheritdoc />
    public Dictionary<string, ILs346Input> Inputs { get; private set; }

    /// <inheritdoc />
    public Dictionary<int, ILs346Output> Outputs { get; private set; }

    /// <inheritdoc />
    public InputCommandDictionary InputCommands => driver.SettingsMonitor.InputCommands;

    /// <inheritdoc />
    public OutputCommandDictionary OutputCommands => driver.SettingsMonitor.OutputCommands;

    /// <inheritdoc />
    public bool MonitorServicePaused { get => monitorServicePaused;
        // The setter blocks until any refresh in progress ends, so a pause takes effect between
        // refreshes, never partway through one.
        set { lock(timerTickLock) monitorServicePaused = value; } }

    #endregion

    #region Local Methods 

    
    /// <summary>
    /// Writes the value unless the channel is active and was updated less than
    /// MinChannelRefreshInterval ago. For example, an active channel last updated 400 ms ago is
    /// skipped, while one updated 1200 ms ago is written. An inactive channel is written every
    /// time. Either way, the caller has already stored the latest reading on the output object.
    /// </summary>
    private static void UpdateChannelIfNeeded(DataChannel channel, object currentValue)
    {
        if (channel.IsActive && (DateTime.Now - channel.UpdateTimestamp).TotalMilliseconds < MinChannelRefreshInterval)
            return;

        channel.UpdateCurrentValue(currentValue);
    }
    
    private void InitializeInputs(IReadOnlyDictionary<string, DataChannel> dataChannels)
    {
        // Keys are the input channel names from ToString. The same string is appended to every
        // per-input query, such as "INTYPE? " plus the key, so the key doubles as the instrument's
        // channel argument.
        Inputs = new Dictionary<string, ILs346Input>();

        // Base inputs are added first, then slots E through H in order. Dictionary.Add throws
        // ArgumentException if two settings name the same channel.
        foreach (var temperatureInputSettings in settings.BaseInputSettings)
        {
            InitializeTemperatureInput(temperatureInputSettings);
        }

        InitializeOptionCardInputs(Ls346Slot.E);
        InitializeOptionCardInputs(Ls346Slot.F);
        InitializeOptionCardInputs(Ls346Slot.G);
        InitializeOptionCardInputs(Ls346Slot.H);

        return;


        // Resolves the card type configured for one slot. Only scanner cards add inputs, the other
        // listed card types add nothing, and any other value throws ArgumentOutOfRangeException.
        void InitializeOptionCardInputs(Ls346Slot slot)
        {
            Ls346OptionCard optionCard;
            
            switch (slot)
            {
                case Ls346Slot.E: optionCard = settings.OptionCardE; break;
                case Ls346Slot.F: optionCard = settings.OptionCardF; break;
                case Ls346Slot.G: optionCard = settings.OptionCardG; break;
                case Ls346Slot.H: optionCard = settings.OptionCardH; break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(slot), slot, null);
            }

            switch (optionCard)
            {
                case Ls346OptionCard.None:
                case Ls346OptionCard.LevelSense:
                case Ls346OptionCard.MotorControl:
                case Ls346OptionCard.Thermocouple:
                    break;
                case Ls346OptionCard.Scanner:
                    // A slot set to Scanner adds inputs only when SelectedOptionCards holds a
                    // Ls346ScannerOptionCard object for it. Any other object in that entry adds
                    // nothing.
                    if (settings.SelectedOptionCards[slot] is Ls346ScannerOptionCard scannerCard)
                        InitializeScannerCardInputs(scannerCard);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        void InitializeScannerCardInputs(Ls346OptionCardBase card)
        {
            foreach (var inputSettings in card.InputSettingsCollection)
            {
                // Entries on the card that are not temperature input settings are passed over.
                if (inputSettings is Ls346TemperatureInputSettings temperatureInputSettings)
                {
                    InitializeTemperatureInput(temperatureInputSettings);
                }
            }
        }

        void InitializeTemperatureInput(Ls346TemperatureInputSettings temperatureInputSettings)
        {
            // Settings with no channel assigned produce no input object and so are never queried.
            if (temperatureInputSettings.Input == Ls346InputChannel.None)
                return;

            // The settings receive a reference back to this service before the input object is
            // built from them.
            temperatureInputSettings.MonitorService = this;
            var input = new Ls346Input(temperatureInputSettings, dataChannels);
            Inputs.Add(temperatureInputSettings.Input.ToString(), input);
        }
    }

    private void InitializeOutputs()
    {
        // Keys are the output channel cast to int, and that number is what every output query
        // sends. For example, key n produces "SETP? n".
        Outputs = new Dictionary<int, ILs346Output>();

        foreach (var outputSetting in settings.AvailableOutputSettings)
        {
            outputSetting.MonitorService = this;
            var output = new Ls346Output(outputSetting);
            var outputInput = outputSetting.Input;

            // The link set here is only a starting value, because every OUTMODE? reply replaces
            // output.Input through GetInputFor. A configured input with no entry in Inputs throws
            // KeyNotFoundException during construction.
            if (outputInput != Ls346InputChannel.None)
                output.Input = Inputs[outputInput.ToString()];

            Outputs.Add((int)output.Channel, output);
        }
    }

    /// <inheritdoc />
    public void StartMonitoring(CancellationToken cancellationToken)
    {
        // The token is assigned under the lock so that a refresh already running keeps seeing the
        // token it started with.
        lock (timerTickLock)
            monitorCancelToken = cancellationToken;
        // Batches are built before the first refresh because RefreshDataFromInstrument runs them.
        // That first refresh runs synchronously before the timer is attached and started.
        BuildConstantPeriodicQueries();
        RefreshDataFromInstrument();
        timer.Tick += Timer_Tick;
        timer.Start();
    }

    /// <inheritdoc />
    public void StopMonitoring()
    {
        // Detaching the handler and stopping the timer does not interrupt a refresh already in
        // progress. That refresh runs to the end under timerTickLock.
        timer.Tick -= Timer_Tick;
        timer.Stop();
    }

    /// <inheritdoc />
    public void RefreshDataFromInstrument()
    {
        lock (timerTickLock)
        {
            // Simulation returns before any query runs, so the fixed batches, which are never
            // built in that mode, are never touched.
            if (isSimulated)
                return;

            try
            {
                // An OperationCanceledException thrown here or between stages is caught below and
                // ignored. A cancelled refresh therefore ends without reporting anything and
                // without calling resetExceptionCountAction.
                monitorCancelToken.ThrowIfCancellationRequested();
                ExecuteConstantPeriodicQueries();
                monitorCancelToken.ThrowIfCancellationRequested();
                ExecuteDynamicQueries();
                // Reached only when both stages completed without an exception.
                resetExceptionCountAction();
            }
            catch (InstrumentCommunicationException e)
            {
                exceptionAction(e);
            }
            catch (IOException e)
            {
                // An IOException that occurs once cancellation has been requested is taken as part
                // of shutdown and dropped. Otherwise it disconnects the instrument.
                if (monitorCancelToken.IsCancellationRequested)
                    return;

                ReportErrorAndDisconnect($"{e.GetType()}, the instrument will be disconnected", e);
            }
            catch (ScpiErrorException e)
            {
                ReportErrorAndDisconnect("ScpiError, the instrument will be disconnected", e);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // Any other exception type ends in a disconnect. This includes the
                // NotSupportedException that BuildDynamicInputQueries throws for unsupported input
                // units.
                ReportErrorAndDisconnect($"{e.GetType()}, the instrument will be disconnected", e);
            }
        }

        return;

        void ReportErrorAndDisconnect(string logMessage, Exception ex)
        {
            // The monitor pane template receives both the exception and the message and performs
            // the report and the disconnect.
            monitorPaneTemplate.ReportMonitorPaneOperationExceptionAndDisconnect(ex, logMessage);
        }

        // Cancellation is checked between the input batch and the output batch as well, so the
        // output batch is not sent once a cancel arrives.
        void ExecuteConstantPeriodicQueries()
        {
            constantPeriodicInputQueries.ExecuteQuery(driver);
            monitorCancelToken.ThrowIfCancellationRequested();
            constantPeriodicOutputQueries.ExecuteQuery(driver);
        }

        // A new builder is used on every refresh because which queries it holds depends on state
        // that the fixed batches update: TemperatureSensorType from INTYPE? and OutputMode from
        // OUTMODE?. For example, an input last reported as Disabled gets no KRDG?, SRDG? or RDGST?
        // query.
        void ExecuteDynamicQueries()
        {
            var dynamicQueryBuilder = scpiQueryBuilderFactory();

            foreach (var input in Inputs.Where(pair =>
                         pair.Value.TemperatureSensorType != Ls346TemperatureSensorType.Disabled))
            {
                BuildDynamicInputQueries(input);
            }

            foreach (var output in Outputs.Where(pair => pair.Value.OutputMode != Ls346OutputMode.Off))
            {
                BuildDynamicOutputQueries(output);
            }

            if (isSimulated)
                return;

            // All registered queries run in one ExecuteQuery call, and each reply goes to its
            // registered callback.
            dynamicQueryBuilder.ExecuteQuery(driver);

            void BuildDynamicInputQueries(KeyValuePair<string, ILs346Input> input)
            {
                char units;
                // The unit letter selects the reading query. Kelvin sends "KRDG? " plus the key,
                // Celsius sends "CRDG? " plus the key, and any other unit throws before anything
                // is sent.
                switch (input.Value.ConfiguredInputUnits)
                {
                    case Ls346InputUnits.Kelvin:
                        units = 'K';
                        break;
                    case Ls346InputUnits.Celsius:
                        units = 'C';
                        break;
                    default:
                        throw new NotSupportedException("Unsupported input units");
                }

                // Every callback in this file returns early on an empty reply, so the previous
                // value stays. The third argument is an empty action in each registration.
                dynamicQueryBuilder.RegisterQuery($"{units}RDG? {input.Key}",
                    response =>
                    {
                        if (string.IsNullOrEmpty(response)) return;

                        // The reading is tagged with the units last reported by INTYPE?, the same
                        // units that chose K or C above.
                        input.Value.TemperatureReading = new Temperature(response.ScpiConvert<double>(),
                            input.Value.ConfiguredInputUnits.ToTemperatureUnits());
                    }, () => { });

                dynamicQueryBuilder.RegisterQuery("SRDG? " + input.Key,
                    response =>
                    {
                        if (string.IsNullOrEmpty(response)) return;

                        input.Value.SensorReading = response.ScpiConvert<double>();
                    }, () => { });

                dynamicQueryBuilder.RegisterQuery("RDGST? " + input.Key,
                    response =>
                    {
                        if (string.IsNullOrEmpty(response)) return;

                        input.Value.Status = response.FromScpi<Ls346InputStatus>();
                    }, () => { });
            }

            void BuildDynamicOutputQueries(KeyValuePair<int, ILs346Output> output)
            {
                dynamicQueryBuilder.RegisterQuery($"SETP? {output.Key}",
                    response =>
                    {
                        // Replies are discarded while the output has no linked input. This applies
                        // to SETP?, RAMPSETP?, RAMP?, RANGE?, PID?, HTR? and MOUT?, but not to
                        // ANALOG?, HTRSET?, HTRLIM? or HTRST?.
                        if (string.IsNullOrEmpty(response)) return;
                        if (output.Value.Input == null) return;

                        var newSetpoint = response.ScpiConvert<double>();
                        var channel = (Ls346OutputChannel)output.Key;
                        // The value goes both to the driver's command object for this channel and
                        // to the output object, and the other multi-field callbacks follow the
                        // same pattern.
                        OutputCommands.GetCommand<Ls346ControlSetpointCommand>(channel).Setpoint = newSetpoint;
                        output.Value.TemperatureSetpoint = new Temperature(newSetpoint,
                            output.Value.ConfiguredInputUnits.ToTemperatureUnits());
                        // The setpoint is offered to the linked input's data channel, subject to
                        // the once-per-second limit for active channels.
                        UpdateChannelIfNeeded(output.Value.Input.SetpointDataChannel, output.Value.TemperatureSetpoint);
                    }, () => { });

                dynamicQueryBuilder.RegisterQuery($"RAMPSETP? {output.Key}",
                    response =>
                    {
                        if (string.IsNullOrEmpty(response)) return;
                        if (output.Value.Input == null) return;

                        var newRampSetpoint = response.ScpiConvert<double>();
                        output.Value.TemperatureRampSetpoint = new Temperature(newRampSetpoint,
                            output.Value.ConfiguredInputUnits.ToTemperatureUnits());
                        UpdateChannelIfNeeded(output.Value.Input.RampSetpointDataChannel,
                            output.Value.TemperatureRampSetpoint);
                    }, () => { });

                dynamicQueryBuilder.RegisterQuery($"RAMP? {output.Key}",
                    response =>
                    {
                        if (string.IsNullOrEmpty(response)) return;
                        if (output.Value.Input == null) return;

                        var splits = response.Split(',');
                        // The reply must hold exactly two fields, the enabled flag and then the
                        // rate in degrees per minute. Any other count throws
                        // InstrumentCommunicationException.
                        if (splits.Length != 2)
                        {
                            throw new InstrumentCommunicationException("ZENNERIA",
                                $"Expected two comma-delimited values to be returned in response to the \"RAMP?\" query. Response = \"{response}\".");
                        }
                        var rampingEnabled = splits[0].FromScpi();
                        var rampRate = splits[1].ScpiConvert<double>();

                        var channel = (Ls346OutputChannel)output.Key;
                        var command = OutputCommands.GetCommand<Ls346SetpointRampCommand>(channel);
                        command.IsEnabled = rampingEnabled;
                        command.RampRateInDegreesPerMin = rampRate;

                        output.Value.SetpointRampingEnabled = rampingEnabled;
                        output.Value.SetpointRampRate = rampRate;
                    }, () => { });

                dynamicQueryBuilder.RegisterQuery($"RANGE? {output.Key}",
                    response =>
                    {
                        if (string.IsNullOrEmpty(response)) return;
                        if (output.Value.Input == null) return;

                        // The range reply is parsed to the heater range enum. The data channel
                        // then receives that value cast to int, not the enum.
                        var newValue = response.FromScpi<Ls346HeaterRange>();
                        var channel = (Ls346OutputChannel)output.Key;
                        OutputCommands.GetCommand<Ls346HeaterRangeCommand>(channel).Range = newValue;
                        output.Value.HeaterRange = newValue;
                        UpdateChannelIfNeeded(output.Value.Input.HeaterRangeDataChannel, (int)output.Value.HeaterRange);
                    }, () => { });

                dynamicQueryBuilder.RegisterQuery($"PID? {output.Key}",
                    response =>
                    {
                        if (string.IsNullOrEmpty(response)) return;
                        if (output.Value.Input == null) return;

                        var splits = response.Split(',');
                        // PID? must return exactly three fields, in the order proportional,
                        // integral, derivative.
                        if (splits.Length != 3)
                        {
                            throw new InstrumentCommunicationException("ZENNERIA",
                                $"Expected three comma-delimited values to be returned in response to the \"PID?\" query. Response = \"{response}\".");
                        }
                        var newGain = splits[0].ScpiConvert<double>();
                        var newIntegral = splits[1].ScpiConvert<double>();
                        var newDerivative = splits[2].ScpiConvert<double>();

                        var channel = (Ls346OutputChannel)output.Key;
                        var command = OutputCommands.GetCommand<Ls346PidValuesCommand>(channel);
                        command.Proportional = newGain;
                        command.Integral = newIntegral;
                        command.Derivative = newDerivative;

                        output.Value.Gain = newGain;
                        output.Value.Integral = newIntegral;
                        output.Value.Derivative = newDerivative;
                    }, () => { });

                dynamicQueryBuilder.RegisterQuery($"HTR? {output.Key}",
                    response =>
                    {
                        if (string.IsNullOrEmpty(response)) return;
                        if (output.Value.Input == null) return;

                        // Heater output is stored as a percentage and offered to the heater power
                        // data channel under the same rate limit.
                        output.Value.PercentOutput = response.ScpiConvert<double>();
                        UpdateChannelIfNeeded(output.Value.Input.HeaterPowerDataChannel, output.Value.PercentOutput);
                    }, () => { });

                // The comparisons use the output channel enum's underlying values. ANALOG? is sent
                // only for channels above Heater4 that are in MonitorOut mode, while the heater
                // queries below are sent only for channels at or below Heater4. No output gets
                // both sets.
                if (output.Value.Channel > Ls346OutputChannel.Heater4 && output.Value.OutputMode == Ls346OutputMode.MonitorOut)
                {
                    dynamicQueryBuilder.RegisterQuery($"ANALOG? {output.Key}",
                        response =>
                        {
                            if (string.IsNullOrEmpty(response)) return;

                            var splits = response.Split(',');
                            // ANALOG? fields are high value then low value.
                            if (splits.Length != 2)
                            {
                                throw new InstrumentCommunicationException("ZENNERIA",
                                    $"Expected two comma-delimited values to be returned in response to the \"ANALOG?\" query. Response = \"{response}\".");
                            }
                            var newHighValue = splits[0].ScpiConvert<double>();
                            var newLowValue = splits[1].ScpiConvert<double>();

                            var channel = (Ls346OutputChannel)output.Key;
                            var command = OutputCommands.GetCommand<Ls346AnalogCommand>(channel);
                            command.HighValue = newHighValue;
                            command.LowValue = newLowValue;

                            output.Value.MonitorOutHighValue = newHighValue;
                            output.Value.MonitorOutLowValue = newLowValue;
                        }, () => { });
                }

                if (output.Value.Channel <= Ls346OutputChannel.Heater4)
                {
                    dynamicQueryBuilder.RegisterQuery($"HTRSET? {output.Key}",
                        response =>
                        {
                            if (string.IsNullOrEmpty(response)) return;

                            var splits = response.Split(',');
                            if (splits.Length != 3)
                            {
                                throw new InstrumentCommunicationException("ZENNERIA",
                                    $"Expected three comma-delimited values to be returned in response to the \"HTRSET?\" query. Response = \"{response}\".");
                            }
                            var newHeaterResistance = splits[0].ScpiConvert<double>();
                            var newMaxOutput = splits[1].ScpiConvert<double>();
                            // The third field is a numeric code cast directly to the output units
                            // enum.
                            var newOutputUnits = (Ls346OutputUnits)splits[2].ScpiConvert<int>();

                            var channel = (Ls346OutputChannel)output.Key;
                            var command = OutputCommands.GetCommand<Ls346HeaterSetupCommand>(channel);
                            command.HeaterResistance = newHeaterResistance;
                            command.MaxOutput = newMaxOutput;
                            command.OutputUnit = newOutputUnits;

                            output.Value.HeaterResistance = newHeaterResistance;
                            output.Value.MaxOutput = newMaxOutput;
                            output.Value.OutputUnits = newOutputUnits;
                        }, () => { });

                    dynamicQueryBuilder.RegisterQuery($"HTRLIM? {output.Key}",
                        response =>
                        {
                            if (string.IsNullOrEmpty(response)) return;

                            var splits = response.Split(',');
                            // HTRLIM? fields are the protection flag, the short resistance limit
                            // and the open resistance limit.
                            if (splits.Length != 3)
                            {
                                throw new InstrumentCommunicationException("ZENNERIA",
                                    $"Expected three comma-delimited values to be returned in response to the \"HTRLIM?\" query. Response = \"{response}\".");
                            }
                            var newShortOpenProtectionEnabled = splits[0].FromScpi();
                            var newShortResistanceLimit = splits[1].ScpiConvert<double>();
                            var newOpenResistanceLimit = splits[2].ScpiConvert<double>();

                            var channel = (Ls346OutputChannel)output.Key;
                            var command = OutputCommands.GetCommand<Ls346HeaterLimitCommand>(channel);
                            command.Enabled = newShortOpenProtectionEnabled;
                            command.ShortResistance = newShortResistanceLimit;
                            command.OpenResistance = newOpenResistanceLimit;

                            output.Value.ShortOpenProtectionEnabled = newShortOpenProtectionEnabled;
                            output.Value.ShortResistanceLimit = newShortResistanceLimit;
                            output.Value.OpenResistanceLimit = newOpenResistanceLimit;
                        }, () => { });

                    dynamicQueryBuilder.RegisterQuery($"HTRST? {output.Key}",
                        response =>
                        {
                            if (string.IsNullOrEmpty(response)) return;

                            // The integer reply is cast directly to the heater status enum.
                            output.Value.HeaterStatus = (Ls346HeaterStatus)response.ScpiConvert<int>();
                        }, () => { });
                }

                dynamicQueryBuilder.RegisterQuery($"MOUT? {output.Key}",
                    response =>
                    {
                        if (string.IsNullOrEmpty(response)) return;
                        if (output.Value.Input == null) return;

                        var newManualOutput = response.ScpiConvert<double>();
                        var channel = (Ls346OutputChannel)output.Key;
                        OutputCommands.GetCommand<Ls346ManualOutputCommand>(channel).ManualOutput = newManualOutput;
                        output.Value.ManualOutput = newManualOutput;
                    }, () => { });
            }
        }
    }

    private void BuildConstantPeriodicQueries()
    {
        // In simulation both batch fields stay null, and RefreshDataFromInstrument returns before
        // reaching them.
        if (isSimulated)
            return;
        
        BuildConstantPeriodicInputQueries();
        BuildConstantPeriodicOutputQueries();

        return;

        void BuildConstantPeriodicInputQueries()
        {
            // The batch covers the entries in Inputs when StartMonitoring runs. Later refreshes
            // reuse it unchanged.
            constantPeriodicInputQueries = scpiQueryBuilderFactory();

            foreach (var input in Inputs)
            {
                AddInputQueries(input);
            }
        }

        void BuildConstantPeriodicOutputQueries()
        {
            constantPeriodicOutputQueries = scpiQueryBuilderFactory();

            foreach (var output in Outputs)
            {
                AddOutputQueries(output);
            }
        }

        void AddInputQueries(KeyValuePair<string, ILs346Input> input)
        {
            // Inputs with no channel are skipped here as well. The constructor already leaves them
            // out of Inputs.
            if (input.Value.Channel == Ls346InputChannel.None)
                return;

            constantPeriodicInputQueries.RegisterQuery("INTYPE? " + input.Key,
                response =>
                {
                    if (string.IsNullOrEmpty(response)) return;

                    var splits = response.Split(',');
                    // INTYPE? fields in order are sensor type, autorange flag, range number,
                    // compensation flag and units code.
                    if (splits.Length != 5)
                    {
                        throw new InstrumentCommunicationException("ZENNERIA",
                            $"Expected five comma-delimited values to be returned in response to the \"INTYPE?\" query. Response = \"{response}\".");
                    }
                    var newTemperatureSensorType = (Ls346TemperatureSensorType)splits[0].ScpiConvert<int>();
                    var newAutoRangeEnabled = splits[1].FromScpi();
                    var newRange = splits[2].ScpiConvert<int>();
                    var newCompensationEnabled = splits[3].FromScpi();
                    var newConfiguredInputUnits = (Ls346InputUnits)splits[4].ScpiConvert<int>();

                    var command = InputCommands
                        .GetCommand<Ls346TemperatureInputTypeCommand>(input.Value.Channel);
                    command.SensorType = newTemperatureSensorType;
                    command.AutoRangeEnabled = newAutoRangeEnabled;
                    
                    // The range number goes to the range property that matches the sensor type.
                    // Disabled sets no range, and an unrecognised type throws
                    // ArgumentOutOfRangeException.
                    switch (newTemperatureSensorType)
                    {
                        case Ls346TemperatureSensorType.Diode:
                            command.DiodeInputRange = (Ls346DiodeInputRange)newRange;
                            break;
                        case Ls346TemperatureSensorType.PtcRtd:
                            command.PtcInputRange = (Ls346PtcInputRange)newRange;
                            break;
                        case Ls346TemperatureSensorType.NtcRtd:
                            command.NtcInputRange = (Ls346NtcInputRange)newRange;
                            break;
                        case Ls346TemperatureSensorType.Disabled:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    command.Reversal = newCompensationEnabled;
                    command.Units = newConfiguredInputUnits;

                    input.Value.TemperatureSensorType = newTemperatureSensorType;
                    input.Value.AutoRangeEnabled = newAutoRangeEnabled;
                    // Range is null while autorange is on and holds the raw range number
                    // otherwise. For example, "1,1,3,0,1" leaves Range null, while "1,0,3,0,1"
                    // sets it to 3.
                    if (input.Value.AutoRangeEnabled)
                    {
                        input.Value.Range = null;
                    }
                    else
                    {
                        input.Value.Range = newRange;
                    }
                    input.Value.CompensationEnabled = newCompensationEnabled;
                    input.Value.ConfiguredInputUnits = newConfiguredInputUnits;
                    // The associated output takes the same units, so its setpoint and ramp
                    // setpoint readings are tagged to match the input.
                    if (input.Value.AssociatedOutput != null)
                    {
                        input.Value.AssociatedOutput.ConfiguredInputUnits = newConfiguredInputUnits;
                    }
                }, () => { });

            constantPeriodicInputQueries.RegisterQuery("INCRV? " + input.Key,
                response =>
                {
                    if (string.IsNullOrEmpty(response)) return;

                    var newValue = response.ScpiConvert<int>();
                    var channel = input.Value.Channel;
                    InputCommands.GetCommand<Ls346InputCurveCommand>(channel).CurveNumber = newValue;
                    input.Value.CurveNumber = newValue;
                }, () => { });

            constantPeriodicInputQueries.RegisterQuery("INNAME? " + input.Key,
                response =>
                {
                    if (!string.IsNullOrEmpty(response))
                    {
                        // The instrument returns the name inside double quotes, and those quotes
                        // are removed before the name is stored.
                        response = response.Trim('"');
                        input.Value.Name = response;
                    }
                }, () => { });

            constantPeriodicInputQueries.RegisterQuery("FILTER? " + input.Key,
                response =>
                {
                    if (!string.IsNullOrEmpty(response))
                    {
                        var splits = response.Split(',');
                        if(splits.Length != 3)
                        {
                            throw new InstrumentCommunicationException("ZENNERIA",
                                $"Expected three comma-delimited values to be returned in response to the \"FILTER?\" query. Response = \"{response}\".");
                        }
                        var filterEnabled = splits[0].FromScpi();
                        var points = splits[1].ScpiConvert<int>();
                        var windowSize = splits[2].ScpiConvert<int>();
                        var channel = input.Value.Channel;
                        InputCommands.GetCommand<Ls346FilterCommand>(channel).FilterEnabled = filterEnabled;
                        InputCommands.GetCommand<Ls346FilterCommand>(channel).Points = points;
                        InputCommands.GetCommand<Ls346FilterCommand>(channel).WindowSize = windowSize;

                        input.Value.Settings.FilterEnabled = filterEnabled;
                        input.Value.Settings.FilterPoints = points;
                        input.Value.Settings.FilterWindowSize = windowSize;
                    }
                }, () => { });

            constantPeriodicInputQueries.RegisterQuery("ALARM? " + input.Key,
                response =>
                {
                    if (!string.IsNullOrEmpty(response))
                    {
                        var splits = response.Split(',');
                        // ALARM? fields are enabled, high limit, low limit, deadband, latch,
                        // audible and visible, in that order.
                        if (splits.Length != 7)
                        {
                            throw new InstrumentCommunicationException("ZENNERIA",
                                $"Expected seven comma-delimited values to be returned in response to the \"ALARM?\" query. Response = \"{response}\".");
                        }
                        var alarmEnabled = splits[0].FromScpi();
                        var highLimit = splits[1].ScpiConvert<double>();
                        var lowLimit = splits[2].ScpiConvert<double>();
                        var deadband = splits[3].ScpiConvert<double>();
                        var latchEnabled = splits[4].FromScpi();
                        var audible = splits[5].FromScpi();
                        var visible = splits[6].FromScpi();
                        var channel = input.Value.Channel;
                        InputCommands.GetCommand<Ls346AlarmCommand>(channel).AlarmEnabled = alarmEnabled;
                        InputCommands.GetCommand<Ls346AlarmCommand>(channel).HighLimit = highLimit;
                        InputCommands.GetCommand<Ls346AlarmCommand>(channel).LowLimit = lowLimit;
                        InputCommands.GetCommand<Ls346AlarmCommand>(channel).Deadband = deadband;
                        InputCommands.GetCommand<Ls346AlarmCommand>(channel).LatchEnabled = latchEnabled;
                        InputCommands.GetCommand<Ls346AlarmCommand>(channel).Audible = audible;
                        InputCommands.GetCommand<Ls346AlarmCommand>(channel).Visible = visible;

                        input.Value.Settings.AlarmEnabled = alarmEnabled;
                        input.Value.Settings.AlarmHighLimit = highLimit;
                        input.Value.Settings.AlarmLowLimit = lowLimit;
                        input.Value.Settings.AlarmDeadband = deadband;
                        input.Value.Settings.AlarmLatchEnabled = latchEnabled;
                        input.Value.Settings.AlarmAudible = audible;
                        input.Value.Settings.AlarmVisible = visible;
                    }
                }, () => { });
        }

        void AddOutputQueries(KeyValuePair<int, ILs346Output> output)
        {
            constantPeriodicOutputQueries.RegisterQuery($"OUTMODE? {output.Key}",
                response =>
                {
                    if (string.IsNullOrEmpty(response)) return;

                    var splits = response.Split(',');
                    // OUTMODE? fields are mode, input name, power-up flag and warm-up flag.
                    if (splits.Length != 4)
                    {
                        throw new InstrumentCommunicationException("ZENNERIA",
                            $"Expected four comma-delimited values to be returned in response to the \"OUTMODE?\" query. Response = \"{response}\".");
                    }
                    var newOutputMode = (Ls346OutputMode)splits[0].ScpiConvert<int>();
                    var newInput = splits[1];
                    var newPowerUpEnabled = splits[2].FromScpi();
                    var newWarmupEnabled = splits[3].FromScpi();

                    var channel = (Ls346OutputChannel) output.Key;
                    var command = OutputCommands.GetCommand<Ls346OutputModeCommand>(channel);
                    command.OutputMode = newOutputMode;
                    // When the input field equals the description of None, the output has no
                    // input. Any other text is parsed as a channel name, and Enum.Parse throws
                    // ArgumentException if it matches no channel.
                    if (newInput == Ls346InputChannel.None.GetDescription())
                    {
                        command.InputChannel = Ls346InputChannel.None;
                    }
                    else
                    {
                        command.InputChannel = (Ls346InputChannel)Enum.Parse(typeof(Ls346InputChannel), newInput);
                    }
                    command.PowerupEnabled = newPowerUpEnabled;
                    command.WarmupEnabled = newWarmupEnabled;

                    output.Value.OutputMode = newOutputMode;
                    // The output's link is reset from this reply on every refresh, which decides
                    // whether its dynamic callbacks store values. For example, a reply naming no
                    // input makes SETP? and the similar queries drop their replies.
                    output.Value.Input = GetInputFor(newInput);
                    output.Value.PowerUpEnabled = newPowerUpEnabled;
                    output.Value.WarmupEnabled = newWarmupEnabled;
                }, () => { }
            );
        }
    }
    
    /// <summary>
    /// inRefresh is cleared in finally, so an exception that escapes the refresh does not block
    /// later ticks.
    /// </summary>
    private void Timer_Tick(object sender, EventArgs args)
    {
        if (monitorServicePaused || inRefresh)
            return;

        try
        {
            inRefresh = true;
            RefreshDataFromInstrument(); 
        }
        finally
        {
            inRefresh = false;
        }
    }

    #endregion

    #region Local Methods (monitor)

    private ILs346Input GetInputFor(string input)
    {
        // A string matching the description of None yields null, meaning the output is unlinked.
        // Any other string must be a key in Inputs, or the indexer throws KeyNotFoundException.
        return input == Ls346InputChannel.None.GetDescription() ? null : Inputs[input];
    }

    #endregion
}
