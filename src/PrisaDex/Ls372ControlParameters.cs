/*
 * Carries a heater and its setpoint settings; the dialog view model copies the three setpoint
 * fields, not Heater.
 */
using PrisaDex.MLInfrastructure;

namespace PrisaDex
{
    public class Ls372ControlParameters
    {
        public Ls372Heater Heater { get; set; }
        public Temperature SetpointTemperature { get; set; }
        public bool SetpointRampingEnabled { get; set; }
        public Temperature SetpointRampRateInKPerMinute { get; set; }
    }
}
