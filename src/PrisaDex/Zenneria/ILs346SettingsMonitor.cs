/*
 * Exposes per-input and per-output command dictionaries, plus start, stop and a pause flag for the
 * settings monitor.
 */
using PrisaDex.Zenneria.Commands;

namespace PrisaDex.Zenneria
{
    public interface ILs346SettingsMonitor
    {
        bool PauseSettingsMonitor { get; set; }

        InputCommandDictionary InputCommands { get; }

        OutputCommandDictionary OutputCommands { get; }

        void StartSettingsMonitor();

        void StopSettingsMonitor();
    }
}
