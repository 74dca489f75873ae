/*
 * Sensor reading units, each with its unit symbol as Description.
 */
using System.ComponentModel;

namespace PrisaDex.Zenneria.Enums;

public enum Ls346SensorUnits
{
    [Description("V")]
    Voltage,

    [Description("Ω")]
    Resistance,
}
