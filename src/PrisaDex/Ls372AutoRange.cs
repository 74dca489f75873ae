using System.ComponentModel;
using PrisaDex.MLInfrastructure;

namespace PrisaDex
{
    /// <summary>
    /// Device autorange modes.
    /// </summary>
    /// <example>To set these values in a script, first enable scripting by enclosing the code in the Scriptable attribute...
    /// <code><![CDATA[[Scriptable]
    /// public enum Ls372AutoRange]]></code>
    /// ...then set values in a script...
    /// <code><![CDATA[Ls372AutoRange = PrisaDex.Ls372AutoRange.Off;
    /// Ls372AutoRange = PrisaDex.Ls372AutoRange.Current;
    /// Ls372AutoRange = PrisaDex.Ls372AutoRange.ROX102B;]]></code>
    /// </example>
    [Scriptable]
    public enum Ls372AutoRange
    {
        /// <summary>
        /// Auto range off.
        /// </summary>
        [Description("Off")]
        Off = 0x00,

        /// <summary>
        /// Current excitation auto range on.
        /// </summary>
        [Description("Current")]
        Current = 0x01,

        /// <summary>
        /// Current and voltage excitation for a ROX 102B sensor.
        /// </summary>
        [Description("ROX 102B")]
        ROX102B = 0x02,
    }
}
