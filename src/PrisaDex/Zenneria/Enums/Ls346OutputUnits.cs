/*
 * Whether an output is expressed as power (0) or current (1).
 */
using System.ComponentModel;

namespace PrisaDex.Zenneria.Enums
{
    public enum Ls346OutputUnits
    {
        [Description("Power")]
        Power = 0,

        [Description("Current")]
        Current = 1
    }
}
