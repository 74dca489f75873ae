/*
 * Value-type bundle of an output's setpoint, heater range, PID terms and ramp settings; because it
 * is a struct, assigning it copies every field.
 */
using PrisaDex.Zenneria.Enums;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Zenneria
{
    public struct Ls346ControlParameters
    {
        public Temperature SetPointTemperature;

        public Ls346HeaterRange HeaterRange;

        public double Gain;

        public double Integral;

        public double Derivative;

        public bool EnableSetPointRamping;

        public double RampRateInDegreesPerMinute;
    }
}
