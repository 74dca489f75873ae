// Stand-in for the host SDK (MCSPlatformCommon.Drivers): the instrument driver base and the driver interfaces, written from this
// repo's callers. Connecting opens the communicator on the settings' current interface and checks the instrument's *IDN? answer
// against the settings' signature; on a real interface the stand-in communicator reports that no instrument answers.
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.DataFeed;
using MCSPlatformCommon.Settings;
using PrisaDex.MLInfrastructure;
using Prism.Mvvm;
using Prism.Regions;

namespace MCSPlatformCommon.Drivers
{
    public enum DriverCategory
    {
        None,
        LockIn,
        TemperatureSensor,
    }

    /// <summary>How an input is excited.</summary>
    public enum SourceMode
    {
        [System.ComponentModel.Description("Voltage")]
        Voltage = 0,

        [System.ComponentModel.Description("Current")]
        Current = 1,
    }

    /// <summary>Settings that are written to the instrument as soon as they change while the driver is connected.</summary>
    public interface ISynchronousSettings
    {
        bool SynchronousSettingsEnabled { get; set; }

        bool IsDriverConnected { get; set; }
    }

    public interface IDriver
    {
        string Name { get; set; }

        string DriverName { get; }

        DeviceSettings Settings { get; set; }

        Dictionary<string, DataChannel> DataChannels { get; }

        DeviceSettings GetDefaultSettings();

        void Disconnect();
    }

    public interface IInstrument
    {
        bool Connected { get; set; }

        bool IsSimulated { get; set; }

        void Write(string command);

        string Read();

        string Query(string query);
    }

    public interface IInteractiveDriver
    {
    }

    public interface ITemperatureController
    {
        Temperature Temperature { get; }

        Temperature MaxTemperature { get; }

        Temperature SetPointTemperature { get; }

        bool IsTemperatureRamping { get; }

        TemperatureControlState ControlState { get; }

        IReadOnlyCollection<string> TemperatureSensors { get; }

        IReadOnlyCollection<string> TemperatureControls { get; }

        string DefaultTemperatureSensor { get; }

        string DefaultTemperatureControl { get; }

        string GetTemperatureSensorFriendlyName(string inputChannel);

        double GetTemperatureInSensorUnits(string sensorName);

        Temperature GetTemperature(string sensorName);

        Temperature GetMaxTemperature(string controlName);

        Temperature GetSetPointTemperature(string controlName);

        bool GetIsTemperatureRamping(string controlName);

        TemperatureControlState GetControlState(string controlName);

        void GoToTemperature(Temperature temperature);

        void GoToTemperature(string controlName, Temperature temperature);

        void StartGoToTemperature(Temperature temperature);

        void StartGoToTemperature(Temperature temperature, double rampRateInDegreesPerMinute);

        void StartGoToTemperature(string controlName, Temperature temperature);

        void StartGoToTemperature(string controlName, Temperature temperature, double rampRateInDegreesPerMinute);
    }

    public static class TemperatureControllerExtensions
    {
        public static void ThrowIfSensorNameNotValid(this ITemperatureController controller, string sensorName)
        {
            ThrowIfNotOneOf(controller.TemperatureSensors, sensorName, "temperature sensor", nameof(sensorName));
        }

        public static void ThrowIfControlNameNotValid(this ITemperatureController controller, string controlName)
        {
            ThrowIfNotOneOf(controller.TemperatureControls, controlName, "temperature control", nameof(controlName));
        }

        private static void ThrowIfNotOneOf(IReadOnlyCollection<string> names, string name, string kind, string parameterName)
        {
            names ??= Array.Empty<string>();
            if (name == null || !names.Contains(name))
            {
                throw new ArgumentException($"\"{name}\" is not a {kind} of this instrument (valid: {string.Join(", ", names)}).", parameterName);
            }
        }
    }

    /// <summary>What a driver does to its instrument when a measurement sequence finishes.</summary>
    public class InstrumentFinishOperation
    {
        public InstrumentFinishOperation(string description, Action operation)
        {
            Description = description;
            Operation = operation;
        }

        public string Description { get; }

        public Action Operation { get; }

        public bool IsEnabled { get; set; }

        public string InstrumentName { get; set; }
    }

    public abstract class InstrumentDriverBase : BindableBase, IDriver, IInstrument, IInteractiveDriver
    {
        private readonly List<Action> disconnectCallbacks = new List<Action>();
        private DeviceSettings settings;
        private bool connected;
        private string name;

        protected InstrumentDriverBase(ICommunicator communicator)
        {
            Communicator = communicator;
        }

        /// <summary>Raised by <see cref="OnConnectedComplete"/> when the driver has finished connecting.</summary>
        public event EventHandler ConnectionComplete;

        public abstract string DriverName { get; }

        public virtual string FriendlyName => DriverName;

        /// <summary>The device's name; the driver's name until one is given.</summary>
        public string Name
        {
            get => name ?? DriverName;
            set => SetProperty(ref name, value);
        }

        public string Description { get; set; }

        public string Version { get; set; }

        public virtual string InstrumentImagePackUrl => null;

        public ICommunicator Communicator { get; protected set; }

        /// <summary>The instrument's answer to *IDN? when it was last connected.</summary>
        public string LastIdQueryResponse { get; private set; }

        /// <summary>The device's settings; until some are set (or after null is set), the driver's default settings.</summary>
        public DeviceSettings Settings
        {
            get
            {
                if (settings == null)
                {
                    settings = GetDefaultSettings();
                }

                return settings;
            }
            set => SetProperty(ref settings, value);
        }

        /// <summary>The driver's data channels by channel name; null until the driver sets them up.</summary>
        public Dictionary<string, DataChannel> DataChannels { get; protected set; }

        public IMonitorPaneTemplate MonitorPaneTemplate { get; protected set; }

        /// <summary>True when the settings' current interface is the simulator.</summary>
        public virtual bool IsSimulated
        {
            get => Settings?.CurrentInterfaceSettings is SimulatorSettings;
            set
            {
                if (value == IsSimulated || Settings == null)
                {
                    return;
                }

                var target = Settings.SupportedInterfaces.FirstOrDefault(supported => (supported is SimulatorSettings) == value);
                if (target != null)
                {
                    Settings.CurrentInterface = target.Name;
                }
            }
        }

        /// <summary>
        /// Connecting opens the communicator on the current interface and checks the *IDN? answer against the settings'
        /// instrument signature (throws <see cref="InstrumentCommunicationException"/>); disconnecting closes the communicator
        /// and calls the registered disconnect callbacks.
        /// </summary>
        public virtual bool Connected
        {
            get => connected;
            set
            {
                if (connected == value)
                {
                    return;
                }

                if (value)
                {
                    var interfaceSettings = Settings?.CurrentInterfaceSettings
                                            ?? throw new InstrumentCommunicationException(Name, $"{Name}: no communication interface is selected.");
                    Communicator.Connect(interfaceSettings);
                    CheckInstrumentSignature();
                    SetProperty(ref connected, true);
                    return;
                }

                SetProperty(ref connected, false);
                Communicator?.Disconnect();
                foreach (var callback in disconnectCallbacks.ToList())
                {
                    callback();
                }
            }
        }

        public virtual void Initialize()
        {
        }

        public virtual void AddToMonitorPane(IMonitorPaneTemplateService templateService)
        {
        }

        public virtual void AddToUtilities(IUtilityTemplateService templateService)
        {
        }

        public virtual void AddInstrumentAboutView(IRegionManager regionManager)
        {
        }

        public virtual string GetCustomSimulatorRibbonSettingsViewName()
        {
            return null;
        }

        public virtual void CancelLongRunningProcesses()
        {
        }

        public abstract DeviceSettings GetDefaultSettings();

        public virtual InstrumentFinishOperation GetFinishOperation()
        {
            return null;
        }

        public virtual void ImportSettings(DeviceSettings settingsToImport)
        {
            throw new NotSupportedException($"{DriverName} does not import settings.");
        }

        public virtual void Disconnect()
        {
            Connected = false;
        }

        public void RegisterDisconnectCallback(Action callback)
        {
            disconnectCallbacks.Add(callback);
        }

        public virtual void Write(string command)
        {
            ThrowIfNotConnected();
            Communicator.Write(command);
        }

        public virtual string Read()
        {
            ThrowIfNotConnected();
            return Communicator.Read();
        }

        public virtual string Query(string query)
        {
            ThrowIfNotConnected();
            return Communicator.Query(query);
        }

        public T Query<T>(string query)
        {
            return Query(query).ScpiConvert<T>();
        }

        protected void OnConnectedComplete()
        {
            ConnectionComplete?.Invoke(this, EventArgs.Empty);
        }

        protected void ThrowIfNotConnected()
        {
            if (!Connected)
            {
                throw new InvalidOperationException($"{Name} is not connected.");
            }
        }

        private void CheckInstrumentSignature()
        {
            var signature = Settings.InstrumentSignature;
            var identity = Communicator.Query("*IDN?")?.Trim() ?? string.Empty;
            LastIdQueryResponse = identity;
            if (!string.IsNullOrEmpty(signature) && !identity.StartsWith(signature, StringComparison.OrdinalIgnoreCase))
            {
                throw new InstrumentCommunicationException(Name, $"The instrument answered \"{identity}\" to *IDN?; expected \"{signature}\".");
            }
        }
    }
}

// The callers import these namespaces without naming a type from them; one empty type each keeps the namespace in existence.
namespace MCSPlatformCommon.Commands
{
    public static class NamespaceAnchor
    {
    }
}

namespace MCSPlatformCommon.Enums
{
    public static class NamespaceAnchor
    {
    }
}
