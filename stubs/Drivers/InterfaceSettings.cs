// Stand-in for the host SDK (MCSPlatformCommon.Settings): the communication interface settings a device offers (simulator, serial,
// GPIB, TCP/IP socket), written from this repo's callers. The simulator interface answers from its table of simulated commands.
using Ivi.Visa;
using Newtonsoft.Json;

namespace MCSPlatformCommon.Settings
{
    public abstract class InterfaceSettings
    {
        /// <summary>The interface's name, unique within a device (DeviceSettings.CurrentInterface names one).</summary>
        public string Name { get; set; }

        public int TimeoutInMilliseconds { get; set; } = 2000;

        public int RecoveryTimeInMilliseconds { get; set; }

        public string CommunicationLoggerName { get; set; }

        /// <summary>The address of the instrument on this interface, e.g. GPIB0::12::INSTR.</summary>
        [JsonIgnore]
        public abstract string ResourceName { get; }

        public virtual InterfaceSettings Copy()
        {
            return (InterfaceSettings)MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            return obj is InterfaceSettings other && other.GetType() == GetType()
                && JsonConvert.SerializeObject(this) == JsonConvert.SerializeObject(other);
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return $"{Name} ({ResourceName})";
        }
    }

    /// <summary>The simulator interface: no instrument, the driver's own simulator stands in.</summary>
    public class SimulatorSettings : InterfaceSettings
    {
        public const string SimulatorName = "Simulator";

        public SimulatorSettings()
        {
            Name = SimulatorName;
        }

        /// <summary>Answers of the simulated instrument, by query (e.g. "*IDN?").</summary>
        public Dictionary<string, string> SimulatedCommands { get; set; } = new Dictionary<string, string>();

        public override string ResourceName => "SIM::INSTR";

        public override InterfaceSettings Copy()
        {
            var copy = (SimulatorSettings)base.Copy();
            copy.SimulatedCommands = SimulatedCommands == null ? null : new Dictionary<string, string>(SimulatedCommands);
            return copy;
        }
    }

    /// <summary>An interface that reaches a real instrument.</summary>
    public abstract class RealInterfaceSettings : InterfaceSettings
    {
        public byte TerminationCharacter { get; set; } = 10;

        public bool TerminationCharacterEnabled { get; set; }

        public bool DisableTerminationSettingsChanges { get; set; }
    }

    public class SerialSettings : RealInterfaceSettings
    {
        public SerialSettings()
        {
            Name = "Serial";
        }

        public string Port { get; set; } = "ASRL1";

        public int BaudRate { get; set; } = 9600;

        public short DataBits { get; set; } = 8;

        public SerialParity Parity { get; set; }

        public SerialStopBitsMode StopBits { get; set; } = SerialStopBitsMode.One;

        public SerialFlowControlModes FlowControl { get; set; }

        public bool DisableSerialSettingsChanges { get; set; }

        public override string ResourceName => $"{Port}::INSTR";
    }

    /// <summary>A serial port opened by the host itself rather than through VISA; starts from the given serial settings.</summary>
    public class NativeSerialSettings : SerialSettings
    {
        [JsonConstructor]
        private NativeSerialSettings()
        {
            Name = "Native Serial";
        }

        public NativeSerialSettings(SerialSettings serialSettings)
            : this()
        {
            Port = serialSettings.Port;
            BaudRate = serialSettings.BaudRate;
            DataBits = serialSettings.DataBits;
            Parity = serialSettings.Parity;
            StopBits = serialSettings.StopBits;
            FlowControl = serialSettings.FlowControl;
            DisableSerialSettingsChanges = serialSettings.DisableSerialSettingsChanges;
            TerminationCharacter = serialSettings.TerminationCharacter;
            TerminationCharacterEnabled = serialSettings.TerminationCharacterEnabled;
            DisableTerminationSettingsChanges = serialSettings.DisableTerminationSettingsChanges;
            TimeoutInMilliseconds = serialSettings.TimeoutInMilliseconds;
            RecoveryTimeInMilliseconds = serialSettings.RecoveryTimeInMilliseconds;
            CommunicationLoggerName = serialSettings.CommunicationLoggerName;
        }
    }

    public class GpibSettings : RealInterfaceSettings
    {
        public GpibSettings()
        {
            Name = "GPIB";
        }

        public int Board { get; set; }

        public int Address { get; set; }

        public override string ResourceName => $"GPIB{Board}::{Address}::INSTR";
    }

    public class TcpipSocketSettings : RealInterfaceSettings
    {
        public TcpipSocketSettings()
        {
            Name = "TCP/IP Socket";
        }

        public int Board { get; set; }

        public string IpAddress { get; set; } = "192.168.0.1";

        public int Port { get; set; }

        public override string ResourceName => $"TCPIP{Board}::{IpAddress}::{Port}::SOCKET";
    }

    /// <summary>A TCP/IP socket opened by the host itself rather than through VISA; starts from the given socket settings.</summary>
    public class NativeTcpipSocketSettings : TcpipSocketSettings
    {
        [JsonConstructor]
        private NativeTcpipSocketSettings()
        {
            Name = "Native TCP/IP Socket";
        }

        public NativeTcpipSocketSettings(TcpipSocketSettings socketSettings)
            : this()
        {
            Board = socketSettings.Board;
            IpAddress = socketSettings.IpAddress;
            Port = socketSettings.Port;
            TerminationCharacter = socketSettings.TerminationCharacter;
            TerminationCharacterEnabled = socketSettings.TerminationCharacterEnabled;
            DisableTerminationSettingsChanges = socketSettings.DisableTerminationSettingsChanges;
            TimeoutInMilliseconds = socketSettings.TimeoutInMilliseconds;
            RecoveryTimeInMilliseconds = socketSettings.RecoveryTimeInMilliseconds;
            CommunicationLoggerName = socketSettings.CommunicationLoggerName;
        }
    }
}
