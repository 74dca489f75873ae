/*
 * Heater fault states with fixed values 0 to 2; unlike the two faults, OK has no Description
 * attribute.
 */
using System.ComponentModel;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Zenneria.Enums
{
    [Scriptable]
    public enum Ls346HeaterStatus
    {
        OK = 0,

        [Description("Heater open")]
        HeaterOpen = 1,

        [Description("Heater short")]
        HeaterShort = 2
    }
}
