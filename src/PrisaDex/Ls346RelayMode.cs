/*
 * Relay modes; their numeric values fill the mode field of RELAY commands.
 */
using PrisaDex.MLInfrastructure;
using System.ComponentModel;

namespace PrisaDex;

[Scriptable]
public enum Ls346RelayMode
{
    Off = 0,

    On = 1,

    Alarm = 2,

    [Description("Output stability")]
    Stability = 3,

    [Description("All warm")]
    AllWarm = 4,
}
