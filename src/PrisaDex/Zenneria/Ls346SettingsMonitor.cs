/*
 * Keeps an instrument's configuration in step with an in-memory settings model. Property changes
 * become SCPI command strings, which a background task writes to a communicator. The constructor
 * builds cached command objects from the current settings, grouped per base input, per
 * scanner-card temperature input and per available output. StartSettingsMonitor attaches
 * PropertyChanged handlers and starts one consumer task. Each handler writes the new value into
 * the matching cached command, renders it with ToScpi and queues the string, and the task writes
 * queued strings in order. StopSettingsMonitor cancels the shared token and detaches the handlers,
 * and PauseSettingsMonitor suppresses both queuing and sending.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PrisaDex.Zenneria.Commands;
using PrisaDex.Zenneria.Enums;
using PrisaDex.Zenneria.OptionCards;
using PrisaDex.Zenneria.OptionCards.Settings;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Exceptions;
using MCSPlatformCommon.Communicators;

namespace PrisaDex.Zenneria
{
    /// <summary>
    /// An instance can be started only once: isStarted is set on start and never cleared, and
    /// stopping cancels the token source that the consumer task and Task.Run both use.
    /// </summary>
    public class Ls346SettingsMonitor : ILs346SettingsMonitor
    {
        #region Private Fields

        /// <summary>
        /// Root of the settings model. Its base inputs, available outputs and option-card slots are
        /// walked three times: when building commands, when subscribing and when unsubscribing.
        /// </summary>
        private readonly Ls346Settings settings;
        /// <summary>
        /// Receives every queued SCPI string. Only the single consumer task calls Write, so this
        /// class never issues two writes at once.
        /// </summary>
        private readonly ICommunicator communicator;
        /// <summary>
        /// Supplied and owned by the caller. Its token ends the consumer loop and is passed to
        /// Task.Run, and StopSettingsMonitor cancels it, which also cancels anything else built on
        /// the same source.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// FIFO hand-off between the PropertyChanged handlers, which run on whatever thread raises
        /// the event, and the one consumer task. It holds finished strings rather than command
        /// objects, so a later edit to a cached command does not alter anything already queued.
        /// CompleteAdding is never called, so the consuming loop ends only through cancellation.
        /// </summary>
        private readonly BlockingCollection<string> commandsToExecute;
        /// <summary>
        /// Invoked on the consumer task's thread, once for each InstrumentCommunicationException
        /// thrown by a write.
        /// </summary>
        private readonly Action<InstrumentCommunicationException> reportCommunicationsError;

        /// <summary>
        /// Read and set only by StartSettingsMonitor. StopSettingsMonitor does not reset it, so a
        /// second start on the same instance throws even after a stop.
        /// </summary>
        private bool isStarted;

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the collaborators and seeds InputCommands and OutputCommands from the settings'
        /// current values, so the cached commands start out equal to the model. Nothing is
        /// subscribed or sent until StartSettingsMonitor runs. An unlisted option-card value, slot
        /// or sensor type throws ArgumentOutOfRangeException from here.
        /// </summary>
        public Ls346SettingsMonitor(Ls346Settings settings, ICommunicator communicator,
                                    CancellationTokenSource cancellationTokenSource,
                                    Action<InstrumentCommunicationException> reportCommunicationsError)
        {
            this.settings = settings;
            this.communicator = communicator;
            this.cancellationTokenSource = cancellationTokenSource;
            this.reportCommunicationsError = reportCommunicationsError;
            commandsToExecute = new BlockingCollection<string>();
            // The two builders read only the settings and do not depend on each other, so the
            // order of these calls has no effect.
            InitializeInputSettingsCommands();
            InitializeOutputSettingsCommands();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Holds one list per input, each with one command of six types: type, curve, name, limit,
        /// filter and alarm. The input handler fetches a command by input and type and mutates it
        /// in place, so each object holds either the values last queued or those read at
        /// construction.
        /// </summary>
        public InputCommandDictionary InputCommands { get; private set; }

        /// <summary>
        /// Holds one list per output with nine cached commands. The output handler compares
        /// incoming values against these objects and queues nothing when they already match.
        /// </summary>
        public OutputCommandDictionary OutputCommands { get; private set; }

        /// <summary>
        /// While true, both handlers return before touching the cached commands, and the consumer
        /// task still dequeues strings but discards them without writing. A change made while
        /// paused is therefore never sent and never recorded. A later output notification is
        /// compared against the older cached value.
        /// </summary>
        public bool PauseSettingsMonitor { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Attaches the handlers first and then starts the consumer, so notifications raised in
        /// between are queued and written once the task begins. A second call throws
        /// InvalidOperationException before anything is attached again.
        /// </summary>
        public void StartSettingsMonitor()
        {
            if (isStarted)
            {
                throw new InvalidOperationException("Settings monitor is already started.");
            }

            SubscribeToSettingsPropertyChangedEvents();
            isStarted = true;

            // A single consumer writes strings one at a time, in the order they were added.
            // Because the token is passed to Task.Run, a source that is already cancelled keeps
            // the task from running at all.
            Task.Run(() =>
            {
                try
                {
                    // GetConsumingEnumerable blocks while the queue is empty and throws
                    // OperationCanceledException once the token is cancelled. Since adding is
                    // never completed, that exception is how this loop ends.
                    foreach (string scpiCommand in commandsToExecute.GetConsumingEnumerable(cancellationTokenSource.Token))
                    {
                        // Pause is checked for each string at send time. A string taken from the
                        // queue while paused is dropped, not put back.
                        if (!PauseSettingsMonitor)
                        {
                            try
                            {
                                // Only InstrumentCommunicationException is handled per write. Any
                                // other exception type leaves the loop, so no further strings are
                                // sent by this task.
                                communicator.Write(scpiCommand);
                            }
                            catch (InstrumentCommunicationException exception)
                            {
                                // Reported; the commands queued after it are still sent.
                                reportCommunicationsError(exception);
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Ignore. This just means the task is shutting down.
                }
                catch (AggregateException exception)
                {
                    // An AggregateException whose first inner exception is a TaskCanceledException
                    // is treated as shutdown. Any other AggregateException is rethrown, which
                    // leaves the task faulted.
                    if (exception.InnerExceptions.First() is TaskCanceledException)
                    {
                        return;
                    }
                    
                    throw;
                }
            }, cancellationTokenSource.Token);

            // Covers the root settings, the base inputs, the available outputs and the temperature
            // inputs of scanner cards in slots E to H. Each collection is read once here, so
            // objects added to it later get no handler. The typed foreach casts every element, so
            // a base input or output of another type throws InvalidCastException.
            void SubscribeToSettingsPropertyChangedEvents()
            {
                // Ls346Settings
                settings.PropertyChanged += Settings_PropertyChanged;

                // Ls346TemperatureInputSettings (Base Inputs)
                foreach (Ls346TemperatureInputSettings temperatureInputSettings in settings.BaseInputSettings)
                {
                    temperatureInputSettings.PropertyChanged += InputSettings_PropertyChanged;
                }

                // Ls346OutputSettings
                foreach (Ls346OutputSettings outputSettings in settings.AvailableOutputSettings)
                {
                    // Watches only the outputs in AvailableOutputSettings, which is the same set
                    // that received cached commands in the constructor.
                    outputSettings.PropertyChanged += OutputSettings_PropertyChanged;
                }
                
                // Option Card Inputs
                SubscribeToOptionCardSettings(Ls346Slot.E);
                SubscribeToOptionCardSettings(Ls346Slot.F);
                SubscribeToOptionCardSettings(Ls346Slot.G);
                SubscribeToOptionCardSettings(Ls346Slot.H);
            }

            // Reads the card type from the slot's OptionCardE to OptionCardH property. It
            // subscribes only when that type is Scanner and SelectedOptionCards for the slot
            // actually holds an Ls346ScannerOptionCard. LevelSense, MotorControl, Thermocouple and
            // empty slots attach nothing, and an unlisted slot or card value throws
            // ArgumentOutOfRangeException.
            void SubscribeToOptionCardSettings(Ls346Slot slot)
            {
                Ls346OptionCard optionCard;

                switch (slot)
                {
                    case Ls346Slot.E:
                        optionCard = settings.OptionCardE;
                        break;
                    case Ls346Slot.F:
                        optionCard = settings.OptionCardF;
                        break;
                    case Ls346Slot.G:
                        optionCard = settings.OptionCardG;
                        break;
                    case Ls346Slot.H:
                        optionCard = settings.OptionCardH;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(slot), slot, null);
                }

                switch (optionCard)
                {
                    case Ls346OptionCard.Scanner:
                        // A slot marked Scanner whose SelectedOptionCards entry is not an
                        // Ls346ScannerOptionCard, null included, is skipped without error.
                        if (!(settings.SelectedOptionCards[slot] is Ls346ScannerOptionCard scannerCard))
                        {
                            break;
                        }

                        SubscribeToScannerCardSettings(scannerCard);

                        break;
                    case Ls346OptionCard.None:
                    case Ls346OptionCard.LevelSense:
                    case Ls346OptionCard.MotorControl:
                    case Ls346OptionCard.Thermocouple:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Only Ls346TemperatureInputSettings entries get the input handler. Other
            // input-settings types in the card's collection are skipped, which matches the handler
            // returning early for any other sender type.
            void SubscribeToScannerCardSettings(Ls346OptionCardBase scannerCard)
            {
                foreach (Ls346InputSettingsBase inputSettings in scannerCard.InputSettingsCollection)
                {
                    if (!(inputSettings is Ls346TemperatureInputSettings temperatureInputSettings))
                    {
                        continue;
                    }

                    temperatureInputSettings.PropertyChanged += InputSettings_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Cancels first, so the consumer loop exits and strings still queued may never be written.
        /// It then detaches the handlers, so nothing new is queued. The cancellation reaches every
        /// other user of the caller's token source.
        /// </summary>
        public void StopSettingsMonitor()
        {
            cancellationTokenSource.Cancel();
            // Unsubscription re-reads the option-card slots at this point rather than reusing what
            // StartSettingsMonitor saw.
            UnsubscribeFromPropertyChanged();

            // Mirrors the subscription walk: root settings, base inputs, available outputs, then
            // scanner-card temperature inputs in slots E to H.
            void UnsubscribeFromPropertyChanged()
            {
                // Ls346Settings
                settings.PropertyChanged -= Settings_PropertyChanged;

                // Ls346TemperatureInputSettings (Base Inputs)
                foreach (Ls346TemperatureInputSettings temperatureInputSettings in settings.BaseInputSettings)
                {
                    temperatureInputSettings.PropertyChanged -= InputSettings_PropertyChanged;
                }

                // Ls346OutputSettings
                foreach (Ls346OutputSettings outputSettings in settings.AvailableOutputSettings)
                {
                    outputSettings.PropertyChanged -= OutputSettings_PropertyChanged;
                }

                // Input Option Cards
                UnsubscribeFromOptionCardSettings(Ls346Slot.E);
                UnsubscribeFromOptionCardSettings(Ls346Slot.F);
                UnsubscribeFromOptionCardSettings(Ls346Slot.G);
                UnsubscribeFromOptionCardSettings(Ls346Slot.H);
            }

            // Uses the same slot-to-card lookup and Scanner check as subscription. Only scanner
            // temperature inputs carry handlers here, so every other card type falls through with
            // nothing to remove.
            void UnsubscribeFromOptionCardSettings(Ls346Slot slot)
            {
                Ls346OptionCard optionCard;

                switch (slot)
                {
                    case Ls346Slot.E:
                        optionCard = settings.OptionCardE;
                        break;
                    case Ls346Slot.F:
                        optionCard = settings.OptionCardF;
                        break;
                    case Ls346Slot.G:
                        optionCard = settings.OptionCardG;
                        break;
                    case Ls346Slot.H:
                        optionCard = settings.OptionCardH;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(slot), slot, null);
                }

                switch (optionCard)
                {
                    case Ls346OptionCard.Scanner:
                        if (!(settings.SelectedOptionCards[slot] is Ls346ScannerOptionCard scannerCard))
                        {
                            break;
                        }

                        UnsubscribeFromScannerCardSettings(scannerCard);
                        break;
                    case Ls346OptionCard.None:
                    case Ls346OptionCard.LevelSense:
                    case Ls346OptionCard.MotorControl:
                    case Ls346OptionCard.Thermocouple:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Skips non-temperature entries exactly as subscription does, so each handler removed
            // here matches one that was added.
            void UnsubscribeFromScannerCardSettings(Ls346OptionCardBase scannerCard)
            {
                foreach (Ls346InputSettingsBase inputSettings in scannerCard.InputSettingsCollection)
                {
                    if (!(inputSettings is Ls346TemperatureInputSettings temperatureInputSettings))
                    {
                        continue;
                    }

                    temperatureInputSettings.PropertyChanged -= InputSettings_PropertyChanged;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates InputCommands and fills it with one six-command list for each base input and
        /// then for each scanner-card temperature input, each list seeded from current values.
        /// Calls in this method bind to the local builders below. The internal static methods of
        /// the same names at the end of the class build the same curve, name, limit, filter and
        /// alarm commands.
        /// </summary>
        private void InitializeInputSettingsCommands()
        {
            InputCommands = new InputCommandDictionary();

            foreach (Ls346TemperatureInputSettings temperatureInputSettings in settings.BaseInputSettings)
            {
                AddInputSettingsCommands(temperatureInputSettings);
            }

            // Slots E to H are handled in turn after the base inputs, and only scanner cards add
            // entries.
            InitializeOptionCardSettingsCommands(Ls346Slot.E);
            InitializeOptionCardSettingsCommands(Ls346Slot.F);
            InitializeOptionCardSettingsCommands(Ls346Slot.G);
            InitializeOptionCardSettingsCommands(Ls346Slot.H);

            // Uses the same slot lookup and Scanner check as subscription, so the inputs that get
            // commands are the same ones that later get handlers, provided the settings have not
            // changed in between.
            void InitializeOptionCardSettingsCommands(Ls346Slot slot)
            {
                Ls346OptionCard optionCard;

                switch (slot)
                {
                    case Ls346Slot.E:
                        optionCard = settings.OptionCardE;
                        break;
                    case Ls346Slot.F:
                        optionCard = settings.OptionCardF;
                        break;
                    case Ls346Slot.G:
                        optionCard = settings.OptionCardG;
                        break;
                    case Ls346Slot.H:
                        optionCard = settings.OptionCardH;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(slot), slot, null);
                }

                switch (optionCard)
                {
                    case Ls346OptionCard.Scanner:
                        if (!(settings.SelectedOptionCards[slot] is Ls346ScannerOptionCard scannerCard))
                        {
                            break;
                        }

                        AddScannerCardSettingsCommands(scannerCard);

                        break;
                    case Ls346OptionCard.None:
                    case Ls346OptionCard.LevelSense:
                    case Ls346OptionCard.MotorControl:
                    case Ls346OptionCard.Thermocouple:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Non-temperature entries get no commands, which matches the input handler ignoring
            // any sender that is not Ls346TemperatureInputSettings.
            void AddScannerCardSettingsCommands(Ls346OptionCardBase card)
            {
                foreach (Ls346InputSettingsBase inputSettings in card.InputSettingsCollection)
                {
                    if (!(inputSettings is Ls346TemperatureInputSettings temperatureInputSettings))
                    {
                        continue;
                    }

                    AddInputSettingsCommands(temperatureInputSettings);
                }
            }

            // Builds one command of each type for the input, keyed by its Input value. The
            // handler's GetCommand lookups by input and command type rely on finding exactly one
            // of each, and the list order matters only to code that walks the list.
            void AddInputSettingsCommands(Ls346TemperatureInputSettings temperatureInputSettings)
            {
                List<Ls346ScpiCommand> inputSettingsCommands = new List<Ls346ScpiCommand>();

                Ls346TemperatureInputTypeCommand typeCommand =
                    InitializeTemperatureInputTypeCommand(temperatureInputSettings);
                inputSettingsCommands.Add(typeCommand);

                Ls346InputCurveCommand curveCommand = InitializeInputCurveCommand(temperatureInputSettings);
                inputSettingsCommands.Add(curveCommand);

                Ls346InputNameCommand nameCommand = InitializeInputNameCommand(temperatureInputSettings);
                inputSettingsCommands.Add(nameCommand);

                Ls346TemperatureLimitCommand limitCommand = InitializeTemperatureLimitCommand(temperatureInputSettings);
                inputSettingsCommands.Add(limitCommand);

                Ls346FilterCommand filterCommand = InitializeFilterCommand(temperatureInputSettings);
                inputSettingsCommands.Add(filterCommand);

                Ls346AlarmCommand alarmCommand = InitializeAlarmCommand(temperatureInputSettings);
                inputSettingsCommands.Add(alarmCommand);

                InputCommands.Add(temperatureInputSettings.Input, inputSettingsCommands);
            }

            // The name is copied as stored in the settings.
            Ls346InputNameCommand InitializeInputNameCommand(Ls346TemperatureInputSettings inputSettings)
            {
                return new Ls346InputNameCommand(inputSettings.Input)
                {
                    Name = inputSettings.Name
                };
            }

            // Reversal is seeded from CompensationEnabled, the same pairing the handler uses.
            // SetInputCommandRange then fills only the range field matching the sensor type, and
            // leaves it as the command object starts when the range text does not parse.
            Ls346TemperatureInputTypeCommand InitializeTemperatureInputTypeCommand(
                Ls346TemperatureInputSettings inputSettings)
            {
                Ls346TemperatureInputTypeCommand command = new Ls346TemperatureInputTypeCommand(inputSettings.Input)
                {
                    SensorType = inputSettings.TemperatureSensorType,
                    AutoRangeEnabled = inputSettings.AutoRangeEnabled,
                    Reversal = inputSettings.CompensationEnabled,
                    Units = inputSettings.Units
                };

                SetInputCommandRange(command, inputSettings);

                return command;
            }

            // Seeds the curve command with the input's current CurveNumber.
            Ls346InputCurveCommand InitializeInputCurveCommand(Ls346TemperatureInputSettings inputSettings)
            {
                return new Ls346InputCurveCommand(inputSettings.Input)
                {
                    CurveNumber = inputSettings.CurveNumber
                };
            }

            // The limit is always taken from TemperatureLimitInKelvin, whatever Units the input is
            // set to.
            Ls346TemperatureLimitCommand InitializeTemperatureLimitCommand(Ls346TemperatureInputSettings inputSettings)
            {
                return new Ls346TemperatureLimitCommand(inputSettings.Input)
                {
                    TemperatureLimit = inputSettings.TemperatureLimitInKelvin
                };
            }

            // Enabled, points and window size go into one command, so a later change to any of
            // them resends the other two from this cached object.
            Ls346FilterCommand InitializeFilterCommand(Ls346TemperatureInputSettings inputSettings)
            {
                return new Ls346FilterCommand(inputSettings.Input)
                {
                    FilterEnabled = inputSettings.FilterEnabled,
                    Points = inputSettings.FilterPoints,
                    WindowSize = inputSettings.FilterWindowSize
                };
            }

            // All seven alarm fields go into one command. A later change to any one of them
            // resends the other six as cached.
            Ls346AlarmCommand InitializeAlarmCommand(Ls346TemperatureInputSettings inputSettings)
            {
                return new Ls346AlarmCommand(inputSettings.Input)
                {
                    AlarmEnabled = inputSettings.AlarmEnabled,
                    HighLimit = inputSettings.AlarmHighLimit,
                    LowLimit = inputSettings.AlarmLowLimit,
                    Deadband = inputSettings.AlarmDeadband,
                    LatchEnabled = inputSettings.AlarmLatchEnabled,
                    Audible = inputSettings.AlarmAudible,
                    Visible = inputSettings.AlarmVisible
                };
            }
        }

        /// <summary>
        /// Builds nine cached commands for each available output, keyed by Output, so the output
        /// handler's equality checks start from the model's values. Outputs have no option-card
        /// walk: only AvailableOutputSettings contributes.
        /// </summary>
        private void InitializeOutputSettingsCommands()
        {
            OutputCommands = new OutputCommandDictionary();

            foreach (Ls346OutputSettings outputSettings in settings.AvailableOutputSettings)
            {
                List<Ls346ScpiCommand> outputCommands = new List<Ls346ScpiCommand>();

                // Mode, power-up, warm-up and the controlling input share this one command, so a
                // change to any of them sends all four.
                Ls346OutputModeCommand modeCommand = new Ls346OutputModeCommand(outputSettings.Output)
                {
                    OutputMode = outputSettings.OutputMode,
                    PowerupEnabled = outputSettings.PowerUpEnabled,
                    WarmupEnabled = outputSettings.WarmupEnabled,
                    InputChannel = outputSettings.Input
                };
                outputCommands.Add(modeCommand);

                Ls346PidValuesCommand pidCommand = new Ls346PidValuesCommand(outputSettings.Output)
                {
                    Proportional = outputSettings.Proportional,
                    Integral = outputSettings.Integral,
                    Derivative = outputSettings.Derivative
                };
                outputCommands.Add(pidCommand);

                // Heater range stands alone, so its handler case compares and sends only this
                // value.
                Ls346HeaterRangeCommand heaterRangeCommand = new Ls346HeaterRangeCommand(outputSettings.Output)
                {
                    Range = outputSettings.Range
                };
                outputCommands.Add(heaterRangeCommand);

                // The protection enable and both resistance limits form one command, and the
                // handler compares and refreshes all three fields together.
                Ls346HeaterLimitCommand heaterLimitCommand = new Ls346HeaterLimitCommand(outputSettings.Output)
                {
                    Enabled = outputSettings.ShortOpenProtectionEnabled,
                    OpenResistance = outputSettings.OpenResistanceLimit,
                    ShortResistance = outputSettings.ShortResistanceLimit
                };
                outputCommands.Add(heaterLimitCommand);

                // Manual output stands alone in its own command.
                Ls346ManualOutputCommand manualOutputCommand = new Ls346ManualOutputCommand(outputSettings.Output)
                {
                    ManualOutput = outputSettings.ManualOutput
                };
                outputCommands.Add(manualOutputCommand);

                // Heater resistance, max output and output units share this command. Each has its
                // own handler case, but the sent string carries all three.
                Ls346HeaterSetupCommand heaterSetupCommand = new Ls346HeaterSetupCommand(outputSettings.Output)
                {
                    HeaterResistance = outputSettings.HeaterResistance,
                    MaxOutput = outputSettings.MaxOutput,
                    OutputUnit = outputSettings.OutputUnits
                };
                outputCommands.Add(heaterSetupCommand);

                // An output with no setpoint yet gets the command too, so that a setpoint assigned later is sent.
                Ls346ControlSetpointCommand controlSetpointCommand =
                    new Ls346ControlSetpointCommand(outputSettings.Output)
                    {
                        Setpoint = outputSettings.TemperatureSetpoint.Value ?? 0.0
                    };
                outputCommands.Add(controlSetpointCommand);

                // Ramp enable and ramp rate share one command, and the handler treats a change to
                // either as a reason to resend both.
                Ls346SetpointRampCommand setpointRampCommand = new Ls346SetpointRampCommand(outputSettings.Output)
                {
                    IsEnabled = outputSettings.SetpointRampingEnabled,
                    RampRateInDegreesPerMin = outputSettings.SetpointRampRate
                };
                outputCommands.Add(setpointRampCommand);

                // The high and low monitor-out values share one command and one handler case.
                Ls346AnalogCommand analogCommand = new Ls346AnalogCommand(outputSettings.Output)
                {
                    HighValue = outputSettings.MonitorOutHighValue,
                    LowValue = outputSettings.MonitorOutLowValue
                };
                outputCommands.Add(analogCommand);

                // The output handler reads these lists back through GetCommand using the same
                // Output key.
                OutputCommands.Add(outputSettings.Output, outputCommands);
            }
        }

        /// <summary>
        /// Converts the general Range into the sensor-specific range by text. Range.ToString() is
        /// parsed with Enum.TryParse into the diode, Ptc or Ntc range type chosen by
        /// TemperatureSensorType, and only that one field is set. For example, a diode input whose
        /// Range text equals a member name of Ls346DiodeInputRange stores that member in
        /// DiodeInputRange. When parsing fails, the field keeps its previous value. Disabled sets
        /// nothing, and an unlisted sensor type throws ArgumentOutOfRangeException.
        /// </summary>
        private void SetInputCommandRange(Ls346TemperatureInputTypeCommand command,
                                          Ls346TemperatureInputSettings inputSettings)
        {
            string range = inputSettings.Range.ToString();

            switch (inputSettings.TemperatureSensorType)
            {
                case Ls346TemperatureSensorType.Diode:
                    // Enum.TryParse also accepts numeric text, so a Range whose text is a number
                    // becomes that numeric value of the target enum.
                    if (!Enum.TryParse(range, out Ls346DiodeInputRange diodeRange))
                    {
                        break;
                    }

                    command.DiodeInputRange = diodeRange;
                    break;
                case Ls346TemperatureSensorType.PtcRtd:
                    if (!Enum.TryParse(range, out Ls346PtcInputRange ptcRange))
                    {
                        break;
                    }

                    command.PtcInputRange = ptcRange;
                    break;
                case Ls346TemperatureSensorType.NtcRtd:
                    if (!Enum.TryParse(range, out Ls346NtcInputRange ntcRange))
                    {
                        break;
                    }

                    command.NtcInputRange = ntcRange;
                    break;
                case Ls346TemperatureSensorType.Disabled:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The handler is still attached and detached with the others, so every root-level
        /// notification arrives here and is dropped.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // We don't need any Ls346Settings properties.
        }

        /// <summary>
        /// Maps one changed input property to the cached command that carries it, writes the new
        /// value into that command and queues its full SCPI text. Unlike the output handler, it
        /// queues on every notification without comparing old and new values. If a needed command
        /// is missing, OperationFailedException propagates out of this handler to whoever raised
        /// PropertyChanged.
        /// </summary>
        private void InputSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PauseSettingsMonitor)
            {
                return;
            }

            if (InputCommands == null)
            {
                return; // Commands aren't ready yet.
            }

            if (!(sender is Ls346TemperatureInputSettings inputSettings))
            {
                // This shouldn't happen. If it does, there is a bug somewhere.
                return;
            }

            // Every case that breaks assigns this, and every other path returns, so ToScpi at the
            // end never runs on null.
            Ls346ScpiCommand command = null;

            // Each getter finds the cached command by this sender's Input and the command type. A
            // missing entry becomes OperationFailedException rather than a later null dereference.
            Ls346InputNameCommand GetInputNameCommand()
            {
                return InputCommands.GetCommand<Ls346InputNameCommand>(inputSettings.Input)
                       ?? throw new OperationFailedException(
                              "Unable to generate command to update instrument with new setting.");
            }

            Ls346TemperatureInputTypeCommand GetInputTypeCommand()
            {
                return InputCommands.GetCommand<Ls346TemperatureInputTypeCommand>(inputSettings.Input)
                       ?? throw new OperationFailedException(
                              "Unable to generate command to update instrument with new setting.");
            }

            Ls346InputCurveCommand GetInputCurveCommand()
            {
                return InputCommands.GetCommand<Ls346InputCurveCommand>(inputSettings.Input)
                       ?? throw new OperationFailedException(
                              "Unable to generate command to update instrument with new setting.");
            }

            Ls346TemperatureLimitCommand GetTemperatureLimitCommand()
            {
                return InputCommands.GetCommand<Ls346TemperatureLimitCommand>(inputSettings.Input)
                       ?? throw new OperationFailedException(
                              "Unable to generate command to update instrument with new setting.");
            }

            Ls346FilterCommand GetFilterCommand()
            {
                return InputCommands.GetCommand<Ls346FilterCommand>(inputSettings.Input)
                       ?? throw new OperationFailedException(
                              "Unable to generate command to update instrument with new setting.");
            }

            Ls346AlarmCommand GetAlarmCommand()
            {
                return InputCommands.GetCommand<Ls346AlarmCommand>(inputSettings.Input)
                       ?? throw new OperationFailedException(
                              "Unable to generate command to update instrument with new setting.");
            }

            // Cases match with nameof, so renaming a settings property keeps its case in step at
            // compile time.
            switch (e.PropertyName)
            {
                // Only SensorType changes here. The range fields keep their earlier values until a
                // Range notification runs SetInputCommandRange.
                case nameof(Ls346TemperatureInputSettings.TemperatureSensorType):
                    Ls346TemperatureInputTypeCommand typeCommand = GetInputTypeCommand();
                    typeCommand.SensorType = inputSettings.TemperatureSensorType;
                    command = typeCommand;
                    break;
                case nameof(Ls346TemperatureInputSettings.CurveNumber):
                    Ls346InputCurveCommand curveCommand = GetInputCurveCommand();
                    curveCommand.CurveNumber = inputSettings.CurveNumber;
                    command = curveCommand;
                    break;
                case nameof(Ls346TemperatureInputSettings.AutoRangeEnabled):
                    Ls346TemperatureInputTypeCommand autoRangeCommand = GetInputTypeCommand();
                    autoRangeCommand.AutoRangeEnabled = inputSettings.AutoRangeEnabled;
                    command = autoRangeCommand;
                    break;
                // Re-derives the sensor-specific range from the current Range and sensor type. If
                // the text does not parse, the command is queued with its previous range field.
                case nameof(Ls346TemperatureInputSettings.Range):
                    Ls346TemperatureInputTypeCommand rangeCommand = GetInputTypeCommand();
                    SetInputCommandRange(rangeCommand, inputSettings);
                    command = rangeCommand;
                    break;
                // CompensationEnabled feeds Reversal, matching the way the constructor seeds the
                // command.
                case nameof(Ls346TemperatureInputSettings.CompensationEnabled):
                    Ls346TemperatureInputTypeCommand reversalCommand = GetInputTypeCommand();
                    reversalCommand.Reversal = inputSettings.CompensationEnabled;
                    command = reversalCommand;
                    break;
                case nameof(Ls346TemperatureInputSettings.ReadingType):
                    // No command needed. We handled this command locally.
                    return;
                case nameof(Ls346TemperatureInputSettings.Units):
                    Ls346TemperatureInputTypeCommand unitsCommand = GetInputTypeCommand();
                    unitsCommand.Units = inputSettings.Units;
                    command = unitsCommand;
                    break;
                // The Kelvin-valued property is sent as is, independent of the Units case above.
                case nameof(Ls346TemperatureInputSettings.TemperatureLimitInKelvin):
                    Ls346TemperatureLimitCommand temperatureLimitCommand = GetTemperatureLimitCommand();
                    temperatureLimitCommand.TemperatureLimit = inputSettings.TemperatureLimitInKelvin;
                    command = temperatureLimitCommand;
                    break;
                case nameof(Ls346TemperatureInputSettings.Name):
                    Ls346InputNameCommand nameCommand = GetInputNameCommand();
                    nameCommand.Name = inputSettings.Name;
                    command = nameCommand;
                    break;
                // The three filter properties share one cached command, so each notification
                // resends enabled, points and window size together.
                case nameof(Ls346TemperatureInputSettings.FilterEnabled):
                    Ls346FilterCommand filterEnabledCommand = GetFilterCommand();
                    filterEnabledCommand.FilterEnabled = inputSettings.FilterEnabled;
                    command = filterEnabledCommand;
                    break;
                case nameof(Ls346TemperatureInputSettings.FilterPoints):
                    Ls346FilterCommand filterPointsCommand = GetFilterCommand();
                    filterPointsCommand.Points = inputSettings.FilterPoints;
                    command = filterPointsCommand;
                    break;
                case nameof(Ls346TemperatureInputSettings.FilterWindowSize):
                    Ls346FilterCommand filterWindowSizeCommand = GetFilterCommand();
                    filterWindowSizeCommand.WindowSize = inputSettings.FilterWindowSize;
                    command = filterWindowSizeCommand;
                    break;
                // The seven alarm properties update one shared command. A change to the high
                // limit, for example, resends the current low limit, deadband and flags alongside
                // it.
                case nameof(Ls346TemperatureInputSettings.AlarmEnabled):
                    Ls346AlarmCommand alarmEnabledCommand = GetAlarmCommand();
                    alarmEnabledCommand.AlarmEnabled = inputSettings.AlarmEnabled;
                    command = alarmEnabledCommand;
                    break;
                case nameof(Ls346TemperatureInputSettings.AlarmHighLimit):
                    Ls346AlarmCommand alarmHighLimitCommand = GetAlarmCommand();
                    alarmHighLimitCommand.HighLimit = inputSettings.AlarmHighLimit;
                    command = alarmHighLimitCommand;
                    break;
                case nameof(Ls346TemperatureInputSettings.AlarmLowLimit):
                    Ls346AlarmCommand alarmLowLimitCommand = GetAlarmCommand();
                    alarmLowLimitCommand.LowLimit = inputSettings.AlarmLowLimit;
                    command = alarmLowLimitCommand;
                    break;
                case nameof(Ls346TemperatureInputSettings.AlarmDeadband):
                    Ls346AlarmCommand alarmDeadbandCommand = GetAlarmCommand();
                    alarmDeadbandCommand.Deadband = inputSettings.AlarmDeadband;
                    command = alarmDeadbandCommand;
                    break;
                case nameof(Ls346TemperatureInputSettings.AlarmLatchEnabled):
                    Ls346AlarmCommand alarmLatchEnabledCommand = GetAlarmCommand();
                    alarmLatchEnabledCommand.LatchEnabled = inputSettings.AlarmLatchEnabled;
                    command = alarmLatchEnabledCommand;
                    break;
                case nameof(Ls346TemperatureInputSettings.AlarmAudible):
                    Ls346AlarmCommand alarmAudibleCommand = GetAlarmCommand();
                    alarmAudibleCommand.Audible = inputSettings.AlarmAudible;
                    command = alarmAudibleCommand;
                    break;
                case nameof(Ls346TemperatureInputSettings.AlarmVisible):
                    Ls346AlarmCommand alarmVisibleCommand = GetAlarmCommand();
                    alarmVisibleCommand.Visible = inputSettings.AlarmVisible;
                    command = alarmVisibleCommand;
                    break;
                // The default also catches any property named in no case, so a new driver-related
                // property needs its own case or it queues nothing.
                case nameof(Ls346TemperatureInputSettings.ShowOnMonitorPane):
                case nameof(Ls346TemperatureInputSettings.IsDriverConnected):
                default:
                    // No command needed. This property is not driver-related.
                    return;
            }

            // ToScpi renders the command's values at this moment. The queue keeps the string, and
            // BlockingCollection.Add may be called from whichever thread raised the event.
            commandsToExecute.Add(command.ToScpi());
        }

        /// <summary>
        /// Works like the input handler, but each case first compares the model's value with the
        /// cached command and returns when they match, so a repeated notification queues nothing.
        /// Doubles are compared through MathHelper.AreEqual, enums and booleans with ==. Property
        /// names with no case, and a TemperatureSetpoint notification carrying null, fall out of
        /// the switch without queuing.
        /// </summary>
        private void OutputSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PauseSettingsMonitor)
            {
                return;
            }

            if (OutputCommands == null)
            {
                return; // Commands aren't ready yet.
            }

            if (!(sender is Ls346OutputSettings outputSettings))
            {
                // This shouldn't happen. If it does, there is a bug somewhere.
                return;
            }

            switch (e.PropertyName)
            {
                // Four properties share the mode command. Each case compares only its own field,
                // but the queued string carries all four.
                case nameof(Ls346OutputSettings.OutputMode):
                {
                    Ls346OutputModeCommand modeCommand =
                        OutputCommands.GetCommand<Ls346OutputModeCommand>(outputSettings.Output);

                    if (modeCommand.OutputMode == outputSettings.OutputMode)
                    {
                        // Nothing is changing.
                        return;
                    }

                    modeCommand.OutputMode = outputSettings.OutputMode;
                    commandsToExecute.Add(modeCommand.ToScpi());
                    break;
                }
                // Example: with the mode unchanged and PowerUpEnabled going from false to true,
                // this case finds the cached false and stores true. It then queues the mode
                // command with the existing mode, warm-up and input.
                case nameof(Ls346OutputSettings.PowerUpEnabled):
                {
                    Ls346OutputModeCommand modeCommand =
                        OutputCommands.GetCommand<Ls346OutputModeCommand>(outputSettings.Output);

                    if (modeCommand.PowerupEnabled == outputSettings.PowerUpEnabled)
                    {
                        // Nothing is changing.
                        return;
                    }

                    modeCommand.PowerupEnabled = outputSettings.PowerUpEnabled;
                    commandsToExecute.Add(modeCommand.ToScpi());
                    break;
                }
                case nameof(Ls346OutputSettings.WarmupEnabled):
                {
                    Ls346OutputModeCommand modeCommand =
                        OutputCommands.GetCommand<Ls346OutputModeCommand>(outputSettings.Output);

                    if (modeCommand.WarmupEnabled == outputSettings.WarmupEnabled)
                    {
                        // Nothing is changing.
                        return;
                    }

                    modeCommand.WarmupEnabled = outputSettings.WarmupEnabled;
                    commandsToExecute.Add(modeCommand.ToScpi());
                    break;
                }
                case nameof(Ls346OutputSettings.Input):
                {
                    Ls346OutputModeCommand modeCommand =
                        OutputCommands.GetCommand<Ls346OutputModeCommand>(outputSettings.Output);

                    if (modeCommand.InputChannel == outputSettings.Input)
                    {
                        // Nothing is changing.
                        return;
                    }

                    modeCommand.InputChannel = outputSettings.Input;
                    commandsToExecute.Add(modeCommand.ToScpi());
                    break;
                }
                case nameof(Ls346OutputSettings.Proportional):
                {
                    Ls346PidValuesCommand pidCommand =
                        OutputCommands.GetCommand<Ls346PidValuesCommand>(outputSettings.Output);

                    if (MathHelper.AreEqual(pidCommand.Proportional, outputSettings.Proportional))
                    {
                        // Nothing is changing.
                        return;
                    }

                    pidCommand.Proportional = outputSettings.Proportional;
                    commandsToExecute.Add(pidCommand.ToScpi());
                    break;
                }
                case nameof(Ls346OutputSettings.Integral):
                {
                    Ls346PidValuesCommand pidCommand =
                        OutputCommands.GetCommand<Ls346PidValuesCommand>(outputSettings.Output);

                    if (MathHelper.AreEqual(pidCommand.Integral, outputSettings.Integral))
                    {
                        // Nothing is changing.
                        return;
                    }

                    pidCommand.Integral = outputSettings.Integral;
                    commandsToExecute.Add(pidCommand.ToScpi());
                    break;
                }
                case nameof(Ls346OutputSettings.Derivative):
                {
                    Ls346PidValuesCommand pidCommand =
                        OutputCommands.GetCommand<Ls346PidValuesCommand>(outputSettings.Output);

                    if (MathHelper.AreEqual(pidCommand.Derivative, outputSettings.Derivative))
                    {
                        // Nothing is changing.
                        return;
                    }

                    pidCommand.Derivative = outputSettings.Derivative;
                    commandsToExecute.Add(pidCommand.ToScpi());
                    break;
                }
                // The when clause sends a null setpoint past this case entirely, so clearing the
                // setpoint queues nothing and the cached command keeps its last value.
                case nameof(Ls346OutputSettings.TemperatureSetpoint)
                    when outputSettings.TemperatureSetpoint.Value.HasValue:
                {
                    Ls346ControlSetpointCommand setpointCommand =
                        OutputCommands.GetCommand<Ls346ControlSetpointCommand>(outputSettings.Output);

                    if (MathHelper.AreEqual(setpointCommand.Setpoint, outputSettings.TemperatureSetpoint.Value.Value))
                    {
                        // Nothing is changing.
                        return;
                    }

                    setpointCommand.Setpoint = outputSettings.TemperatureSetpoint.Value.Value;
                    commandsToExecute.Add(setpointCommand.ToScpi());
                    break;
                }
                // Either notification compares both fields. Example: the rate goes from 5.0 to
                // 10.0 with ramping still enabled, so the rate comparison fails, both fields are
                // refreshed and one ramp command is queued. When both fields already match,
                // nothing is queued.
                case nameof(Ls346OutputSettings.SetpointRampRate):
                case nameof(Ls346OutputSettings.SetpointRampingEnabled):
                {
                    Ls346SetpointRampCommand rampCommand =
                        OutputCommands.GetCommand<Ls346SetpointRampCommand>(outputSettings.Output);

                    if (rampCommand.IsEnabled == outputSettings.SetpointRampingEnabled &&
                        MathHelper.AreEqual(rampCommand.RampRateInDegreesPerMin, outputSettings.SetpointRampRate))
                    {
                        // Nothing is changing.
                        return;
                    }

                    rampCommand.IsEnabled = outputSettings.SetpointRampingEnabled;
                    rampCommand.RampRateInDegreesPerMin = outputSettings.SetpointRampRate;
                    commandsToExecute.Add(rampCommand.ToScpi());
                    break;
                }
                // Heater range is an exact == comparison on its own command.
                case nameof(Ls346OutputSettings.Range):
                {
                    Ls346HeaterRangeCommand rangeCommand =
                        OutputCommands.GetCommand<Ls346HeaterRangeCommand>(outputSettings.Output);

                    if (rangeCommand.Range == outputSettings.Range)
                    {
                        // Nothing is changing.
                        return;
                    }

                    rangeCommand.Range = outputSettings.Range;
                    commandsToExecute.Add(rangeCommand.ToScpi());
                    break;
                }
                // MaxOutput, OutputUnits and HeaterResistance each have a case but share the setup
                // command, so a change to one resends the other two as cached.
                case nameof(Ls346OutputSettings.MaxOutput):
                {
                    Ls346HeaterSetupCommand setupCommand =
                        OutputCommands.GetCommand<Ls346HeaterSetupCommand>(outputSettings.Output);

                    if (MathHelper.AreEqual(setupCommand.MaxOutput, outputSettings.MaxOutput))
                    {
                        // Nothing is changing.
                        return;
                    }

                    setupCommand.MaxOutput = outputSettings.MaxOutput;
                    commandsToExecute.Add(setupCommand.ToScpi());
                    break;
                }
                case nameof(Ls346OutputSettings.OutputUnits):
                {
                    Ls346HeaterSetupCommand setupCommand =
                        OutputCommands.GetCommand<Ls346HeaterSetupCommand>(outputSettings.Output);

                    if (setupCommand.OutputUnit == outputSettings.OutputUnits)
                    {
                        // Nothing is changing.
                        return;
                    }

                    setupCommand.OutputUnit = outputSettings.OutputUnits;
                    commandsToExecute.Add(setupCommand.ToScpi());
                    break;
                }
                // Manual output has its own command, so only this value is compared and sent.
                case nameof(Ls346OutputSettings.ManualOutput):
                {
                    Ls346ManualOutputCommand manualOutputCommand =
                        OutputCommands.GetCommand<Ls346ManualOutputCommand>(outputSettings.Output);

                    if (MathHelper.AreEqual(manualOutputCommand.ManualOutput, outputSettings.ManualOutput))
                    {
                        // Nothing is changing.
                        return;
                    }

                    manualOutputCommand.ManualOutput = outputSettings.ManualOutput;
                    commandsToExecute.Add(manualOutputCommand.ToScpi());
                    break;
                }
                case nameof(Ls346OutputSettings.HeaterResistance):
                {
                    Ls346HeaterSetupCommand setupCommand =
                        OutputCommands.GetCommand<Ls346HeaterSetupCommand>(outputSettings.Output);

                    if (MathHelper.AreEqual(setupCommand.HeaterResistance, outputSettings.HeaterResistance))
                    {
                        // Nothing is changing.
                        return;
                    }

                    setupCommand.HeaterResistance = outputSettings.HeaterResistance;
                    commandsToExecute.Add(setupCommand.ToScpi());
                    break;
                }
                // One case compares and refreshes all three protection fields. A notification for
                // any of them therefore also picks up changes to the other two made while paused,
                // which were not recorded at the time.
                case nameof(Ls346OutputSettings.ShortOpenProtectionEnabled):
                case nameof(Ls346OutputSettings.OpenResistanceLimit):
                case nameof(Ls346OutputSettings.ShortResistanceLimit):
                {
                    Ls346HeaterLimitCommand heaterLimitCommand =
                        OutputCommands.GetCommand<Ls346HeaterLimitCommand>(outputSettings.Output);

                    if (heaterLimitCommand.Enabled == outputSettings.ShortOpenProtectionEnabled &&
                        MathHelper.AreEqual(heaterLimitCommand.OpenResistance, outputSettings.OpenResistanceLimit) &&
                        MathHelper.AreEqual(heaterLimitCommand.ShortResistance, outputSettings.ShortResistanceLimit))
                    {
                        // Nothing is changing.
                        return;
                    }

                    heaterLimitCommand.Enabled = outputSettings.ShortOpenProtectionEnabled;
                    heaterLimitCommand.OpenResistance = outputSettings.OpenResistanceLimit;
                    heaterLimitCommand.ShortResistance = outputSettings.ShortResistanceLimit;
                    commandsToExecute.Add(heaterLimitCommand.ToScpi());
                    break;
                }
                // Both monitor-out bounds are compared and refreshed together. A change to either
                // bound also carries any unrecorded change to the other.
                case nameof(Ls346OutputSettings.MonitorOutHighValue):
                case nameof(Ls346OutputSettings.MonitorOutLowValue):
                {
                    Ls346AnalogCommand analogCommand =
                        OutputCommands.GetCommand<Ls346AnalogCommand>(outputSettings.Output);

                    if (MathHelper.AreEqual(analogCommand.HighValue, outputSettings.MonitorOutHighValue) &&
                        MathHelper.AreEqual(analogCommand.LowValue, outputSettings.MonitorOutLowValue))
                    {
                        // Nothing is changing.
                        return;
                    }

                    analogCommand.HighValue = outputSettings.MonitorOutHighValue;
                    analogCommand.LowValue = outputSettings.MonitorOutLowValue;
                    commandsToExecute.Add(analogCommand.ToScpi());
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the same name command as the local builder in InitializeInputSettingsCommands.
        /// Being static, it needs no monitor instance and reads only the given settings.
        /// </summary>
        internal static Ls346InputNameCommand InitializeInputNameCommand(Ls346TemperatureInputSettings inputSettings)
        {
            return new Ls346InputNameCommand(inputSettings.Input)
            {
                Name = inputSettings.Name
            };
        }

        /// <summary>
        /// Static counterpart of the local curve builder. It seeds CurveNumber from the given
        /// settings.
        /// </summary>
        internal static Ls346InputCurveCommand InitializeInputCurveCommand(Ls346TemperatureInputSettings inputSettings)
        {
            return new Ls346InputCurveCommand(inputSettings.Input)
            {
                CurveNumber = inputSettings.CurveNumber
            };
        }

        /// <summary>
        /// Static counterpart of the local limit builder. It always reads TemperatureLimitInKelvin,
        /// whatever the input's Units.
        /// </summary>
        internal static Ls346TemperatureLimitCommand InitializeTemperatureLimitCommand(Ls346TemperatureInputSettings inputSettings)
        {
            return new Ls346TemperatureLimitCommand(inputSettings.Input)
            {
                TemperatureLimit = inputSettings.TemperatureLimitInKelvin
            };
        }

        /// <summary>
        /// Static counterpart of the local filter builder. It returns one command holding all three
        /// filter fields.
        /// </summary>
        internal static Ls346FilterCommand InitializeFilterCommand(Ls346TemperatureInputSettings inputSettings)
        {
            return new Ls346FilterCommand(inputSettings.Input)
            {
                FilterEnabled = inputSettings.FilterEnabled,
                Points = inputSettings.FilterPoints,
                WindowSize = inputSettings.FilterWindowSize
            };
        }

        /// <summary>
        /// Static counterpart of the local alarm builder. It copies all seven alarm fields into one
        /// command.
        /// </summary>
        internal static Ls346AlarmCommand InitializeAlarmCommand(Ls346TemperatureInputSettings inputSettings)
        {
            return new Ls346AlarmCommand(inputSettings.Input)
            {
                AlarmEnabled = inputSettings.AlarmEnabled,
                HighLimit = inputSettings.AlarmHighLimit,
                LowLimit = inputSettings.AlarmLowLimit,
                Deadband = inputSettings.AlarmDeadband,
                LatchEnabled = inputSettings.AlarmLatchEnabled,
                Audible = inputSettings.AlarmAudible,
                Visible = inputSettings.AlarmVisible
            };
        }
        
        #endregion
    }
}
