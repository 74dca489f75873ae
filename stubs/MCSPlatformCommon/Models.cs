// Stand-in for the host SDK (MCSPlatformCommon.Models, .Interfaces, .Settings): the saved device description and user preferences,
// written from this repo's callers.
using System.Runtime.Serialization;
using MCSPlatformCommon.Settings;
using Newtonsoft.Json;

namespace MCSPlatformCommon.Interfaces
{
    public interface IUserPreferences
    {
        string PreferredDocumentsFolder { get; }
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

        public DeviceInfo Copy() => new DeviceInfo { Name = Name, DriverInfo = DriverInfo?.Copy(), DeviceSettings = DeviceSettings?.Copy() };

        public override bool Equals(object obj) => obj is DeviceInfo other && Name == other.Name && Equals(DriverInfo, other.DriverInfo)
            && Equals(DeviceSettings, other.DeviceSettings);

        public override int GetHashCode() => (Name ?? string.Empty).GetHashCode();
    }
}
