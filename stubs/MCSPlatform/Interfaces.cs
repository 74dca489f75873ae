// Stand-in for the host application (PrisaDex.MCSPlatform): its chart recorder configuration and user interface settings store,
// written from this repo's callers.
using System.Runtime.Serialization;

namespace PrisaDex.MCSPlatform.Interfaces
{
    /// <summary>Values the user interface remembers between uses (a file dialog's folder, ...).</summary>
    public interface IUserInterfaceSettings
    {
        object GetValue(string key);

        void SetValue(string key, object value);
    }
}

namespace PrisaDex.MCSPlatform.ChartRecorder.Models
{
    [DataContract(Namespace = "")]
    public class ChartRecorderConfiguration
    {
        public ChartRecorderConfiguration Copy()
        {
            return new ChartRecorderConfiguration();
        }

        public override bool Equals(object obj) => obj is ChartRecorderConfiguration;

        public override int GetHashCode() => 0;
    }
}
