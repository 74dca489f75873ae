// Stand-in for the host SDK (MCSPlatformCommon.Models, .Interfaces, .Settings): the saved device description and user preferences,
// written from this repo's callers.
using System.IO;
using System.Runtime.Serialization;
using MCSPlatformCommon.Settings;
using Newtonsoft.Json;

namespace MCSPlatformCommon.Interfaces
{
    public interface IUserPreferences : System.ComponentModel.INotifyPropertyChanged
    {
        string PreferredDocumentsFolder { get; }

        int PreferredTemperatureDigits { get; }

        int PreferredResistanceDigits { get; }

        int PreferredVoltageDigits { get; }

        /// <summary>The units the drivers report temperatures in.</summary>
        PrisaDex.MLInfrastructure.Enums.TemperatureUnits PreferredTemperatureUnits { get; }
    }

    /// <summary>The host's user preferences, plain: a documents folder, the display digits and the temperature units.</summary>
    public class UserPreferences : IUserPreferences
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string PreferredDocumentsFolder { get; set; } = Path.GetTempPath();

        public int PreferredTemperatureDigits { get; set; } = 4;

        public int PreferredResistanceDigits { get; set; } = 5;

        public int PreferredVoltageDigits { get; set; } = 5;

        public PrisaDex.MLInfrastructure.Enums.TemperatureUnits PreferredTemperatureUnits { get; set; } = PrisaDex.MLInfrastructure.Enums.TemperatureUnits.Kelvin;
    }
}

namespace MCSPlatformCommon.Models
{
    /// <summary>Names the driver type of a saved device.</summary>
    [DataContract(Namespace = "")]
    public class DriverInfo
    {
        [DataMember]
        public string TypeName { get; set; }

        [DataMember]
        public string DriverName { get; set; }

        [JsonIgnore]
        public Type Type => TypeName == null ? null : Type.GetType(TypeName) ?? AppDomain.CurrentDomain.GetAssemblies()
            .Select(assembly => assembly.GetType(TypeName)).FirstOrDefault(type => type != null);

        public DriverInfo Copy() => new DriverInfo { TypeName = TypeName, DriverName = DriverName };

        public override bool Equals(object obj) => obj is DriverInfo other && TypeName == other.TypeName && DriverName == other.DriverName;

        public override int GetHashCode() => (TypeName ?? string.Empty).GetHashCode();
    }

    /// <summary>A saved device: its name, driver and settings.</summary>
    [DataContract(Namespace = "")]
    public class DeviceInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DriverInfo DriverInfo { get; set; }

        [DataMember]
        public DeviceSettings DeviceSettings { get; set; }

        /// <summary>Set by the host when the saved device is not present (its driver is not registered).</summary>
        public bool Invalid { get; set; }

        public DeviceInfo Copy() => new DeviceInfo { Name = Name, DriverInfo = DriverInfo?.Copy(), DeviceSettings = DeviceSettings?.Copy(), Invalid = Invalid };

        public override bool Equals(object obj) => obj is DeviceInfo other && Name == other.Name && Equals(DriverInfo, other.DriverInfo)
            && Equals(DeviceSettings, other.DeviceSettings);

        public override int GetHashCode() => (Name ?? string.Empty).GetHashCode();
    }
}
