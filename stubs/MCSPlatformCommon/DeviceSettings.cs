// Stand-in for the host SDK (MCSPlatformCommon.Settings.DeviceSettings): the base of a driver's settings, written from this repo's callers.
using System.Runtime.Serialization;
using PrisaDex.MLInfrastructure.Models;

namespace MCSPlatformCommon.Settings
{
    [DataContract(Namespace = "")]
    public abstract class DeviceSettings : ModelBase
    {
        public abstract DeviceSettings Copy();
    }
}
