/*
 * Supplies fixed, read-only sample values for the input monitor at design time.
 */
using PrisaDex.Enums;

namespace PrisaDex
{
    public class Ls372InputMonitorDesignViewModel
    {
        //
        // Public design-time values
        //

        public bool IsActive => false;
        public string InputHeader => "INPUT";

        public string TemperatureValue => "1.0";
        public string TemperatureUnits => "K";

        public string SensorValue => "12.1";
        public string SensorWithQuadratureValue => "12.1 - 0.2";
        public string SensorUnits => "Ω";

        public Ls372Units DisplayUnits => Ls372Units.Kelvin;

        public Ls372AssociatedOutput AssociatedOutput => Ls372AssociatedOutput.None;
        /// <summary>
        /// Derived rather than fixed: with AssociatedOutput set to None this yields false, so the
        /// sample shows an input that has no associated output.
        /// </summary>
        public bool HasAssociatedOutput => AssociatedOutput is not (Ls372AssociatedOutput.None);

        public string SetPointLabel => "SP";

        public string SetPointTemperature => "0.0";

        public string HeaterOutput => "31%";

        public string HeaterRange => "ON";
    }
}
