// Stand-in for the host SDK and application (MCSPlatformCommon.Interfaces, PrisaDex.MCSPlatform.Interfaces, PrisaDex.MLInfrastructure.Services,
// PrisaDex.MCSPlatform.Resources): UI services and resources, written from this repo's callers. The services are plain.
using System.Collections.Concurrent;

namespace MCSPlatformCommon.Interfaces
{
    /// <summary>The host's state of sequence execution, handed to the settings tabs (no member is called by the modules).</summary>
    public interface IGlobalExecutionService
    {
    }

    /// <summary>Plain stand-in of the host's service.</summary>
    public class GlobalExecutionService : IGlobalExecutionService
    {
    }
}

namespace PrisaDex.MCSPlatform.Interfaces
{
    /// <summary>The host's help viewer (no member is called by the modules).</summary>
    public interface IHelpService
    {
    }

    /// <summary>Plain stand-in of the host's help viewer: it shows nothing.</summary>
    public class HelpService : IHelpService
    {
    }
}

namespace PrisaDex.MLInfrastructure.Services
{
    /// <summary>Hands out ids, counted per key from 1.</summary>
    public static class UniqueIdService
    {
        private static readonly ConcurrentDictionary<string, int> LastIds = new ConcurrentDictionary<string, int>();

        public static int GetNextId(string key)
        {
            return LastIds.AddOrUpdate(key ?? string.Empty, 1, (_, last) => last + 1);
        }
    }
}

namespace PrisaDex.MCSPlatform.Resources
{
    /// <summary>The host's message texts.</summary>
    public static class McsPlatformResources
    {
        public static string Instrument_NotSelected => "No instrument is selected.";

        public static string Instrument_NotPresent => "The selected instrument is not present.";
    }
}
