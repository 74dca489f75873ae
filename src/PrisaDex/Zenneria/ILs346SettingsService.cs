/*
 * Reads instrument settings into an Ls346Settings through a driver, returning a bool.
 */
using MCSPlatformCommon.Drivers;

namespace PrisaDex.Zenneria
{
    public interface ILs346SettingsService
    {
        IMonitorPaneTemplate MonitorPaneTemplate { get; set; }

        bool ReadSettingsFromInstrument(Ls346Settings settings, ILs346Driver driver);
    }
}
