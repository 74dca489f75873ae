using System.Collections.Generic;

namespace PrisaDex
{
    /// <summary>
    /// Turns the LS372 Input Reading Status Byte into the separate condition flags it carries.
    /// </summary>
    public static class Ls372InputReadingStatusExtensions
    {
        /// <summary>
        /// Gets the individual flags set in an LS372 Input Reading Status Byte.
        /// </summary>
        /// <param name="status">The Input Reading Status Byte returned by the LS372.</param>
        /// <returns>The set of error conditions in the Input Reading Status Byte or empty if there are no flags set.</returns>
        internal static Ls372InputReadingStatus[] GetFlags(this Ls372InputReadingStatus status)
        {
            // Each flag is tested on its own, so several conditions can be reported together. The
            // result keeps the fixed order of the checks below. Bits outside these eight are
            // ignored, and a status of zero gives an empty array.
            var flags = new List<Ls372InputReadingStatus>();

            // Current source overload
            if ((status & Ls372InputReadingStatus.CS_OVL) == Ls372InputReadingStatus.CS_OVL)
                flags.Add(Ls372InputReadingStatus.CS_OVL);

            // Voltage exceeded range on input
            if ((status & Ls372InputReadingStatus.VCM_OVL) == Ls372InputReadingStatus.VCM_OVL)
                flags.Add(Ls372InputReadingStatus.VCM_OVL);

            // Voltage loading error
            if ((status & Ls372InputReadingStatus.VMIX_OVL) == Ls372InputReadingStatus.VMIX_OVL)
                flags.Add(Ls372InputReadingStatus.VMIX_OVL);
            
            // Voltage exceeded differential reading maximum
            if ((status & Ls372InputReadingStatus.VDIF_OVL) == Ls372InputReadingStatus.VDIF_OVL)
                flags.Add(Ls372InputReadingStatus.VDIF_OVL);

            // Resistance over range
            if ((status & Ls372InputReadingStatus.R_OVER) == Ls372InputReadingStatus.R_OVER)
                flags.Add(Ls372InputReadingStatus.R_OVER);
            
            // Resistance under range
            if ((status & Ls372InputReadingStatus.R_UNDER) == Ls372InputReadingStatus.R_UNDER)
                flags.Add(Ls372InputReadingStatus.R_UNDER);

            // Temperature over range
            if ((status & Ls372InputReadingStatus.T_OVER) == Ls372InputReadingStatus.T_OVER)
                flags.Add(Ls372InputReadingStatus.T_OVER);

            // Temperature under range
            if ((status & Ls372InputReadingStatus.T_UNDER) == Ls372InputReadingStatus.T_UNDER)
                flags.Add(Ls372InputReadingStatus.T_UNDER);

            // Every call returns a new array, so callers may change it without touching other
            // results.
            return flags.ToArray();
        }
    }
}
