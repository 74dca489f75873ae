/*
 * Simulates one LS372 heater output. It stores configuration values that callers read and write.
 * On each SimulationTick it first moves the working TemperatureSetpoint one step toward
 * finalTemperatureSetpoint when ramping is enabled, then moves the associated input's temperature
 * one step toward the setpoint. The two setpoints are shared state: setting
 * FinalTemperatureSetpoint copies the value into TemperatureSetpoint only while ramping is off, so
 * SetpointRampingEnabled has to be set before the target if a ramp is wanted. Step sizes are
 * computed per decisecond, so the configured rates hold only when ticks arrive every 100 ms.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PrisaDex.MLInfrastructure;


namespace PrisaDex
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class Ls372HeaterSimulator
    {
        /// <summary>
        /// Set for the duration of a tick; a SimulationTick call that arrives while another is
        /// still running returns without doing anything.
        /// </summary>
        private bool tickLock;
        
        /// <summary>
        /// Backing field for FinalTemperatureSetpoint; SimulationTick reads it directly when
        /// clamping the ramp.
        /// </summary>
        private Temperature finalTemperatureSetpoint;

        private Ls372Channel controlInputChannel;


        /// <summary>
        /// Starts with heater range and control mode off, zero setpoints, ramping disabled and
        /// channel A as the control input. Ramping is still off when FinalTemperatureSetpoint is
        /// assigned, so that assignment also writes TemperatureSetpoint.
        /// </summary>
        public Ls372HeaterSimulator(Ls372Heater heater)
        {
            Heater = heater;
            MaxCurrent = Ls372WarmupHeaterMaxCurrent.I0_45A;
            MaxUserCurrentInAmps = 0.45;
            P = 10;
            I = 20;
            D = 0;
            ControlInputChannel = Ls372Channel.A;
            TemperatureSetpoint = Temperature.Kelvin(0);
            FinalTemperatureSetpoint = Temperature.Kelvin(0);
            HeaterRange = Ls372SampleHeaterRange.Off;
            ControlMode = Ls372OutputControlMode.Off;
            SetpointRampingEnabled = false;
            SetpointRampRateInKPerMinute = 20;
            WarmupMode = Ls372WarmupMode.AutoOff;
            WarmupHeaterPercentage = 0;
            StillOutputPercentage = 0;
        }

        public Ls372Heater Heater { get; }

        public double HeaterResistance { get; set; }

        public Ls372WarmupHeaterMaxCurrent MaxCurrent { get; set; }

        public double MaxUserCurrentInAmps { get; set; }

        public Ls372HeaterOutputDisplay Display { get; set; }

        public double Output { get; set; }
        
        public double ManualOutput { get; set; }

        public Ls372SampleHeaterRange HeaterRange { get; set; }

        public double P { get; set; }

        public int I { get; set; }

        public int D { get; set; }

        public Temperature TemperatureSetpoint { get; set; }

        /// <summary>
        /// With ramping off, the working setpoint jumps to the new value at once; with ramping on,
        /// only the target changes and SimulationTick walks TemperatureSetpoint toward it.
        /// </summary>
        public Temperature FinalTemperatureSetpoint
        {
            get => finalTemperatureSetpoint;
            set
            {
                finalTemperatureSetpoint = value;

                if (!SetpointRampingEnabled)
                {
                    TemperatureSetpoint = value;
                }
            }
        }

        public Ls372OutputControlMode ControlMode { get; set; }

        public Ls372Channel ControlInputChannel
        {
            get => controlInputChannel;
            // Ls372Channel.None is rejected with NotSupportedException; any other channel is
            // stored.
            set => controlInputChannel = value != Ls372Channel.None
                ? value
                : throw new NotSupportedException("Channel 'All' is not a valid control channel");
        }

        public double SetpointRampRateInKPerMinute { get; set; }

        public bool SetpointRampingEnabled { get; set; }

        public bool PowerupEnable { get; set; }

        public Ls372Polarity Polarity { get; set; }

        public bool UseFilteredReadings { get; set; }

        public int AutoscanDelay { get; set; }

        public Ls372WarmupMode WarmupMode { get; set; }

        public double WarmupHeaterPercentage { get; set; }

        public double StillOutputPercentage { get; set; }

        public void SimulationTick(Ls372InputSimulator associatedInput, double rampRateInDegreesPerSec)
        {
            if (tickLock)
            {
                return;
            }

            try
            {
                tickLock = true;

                // Converts the ramp rate to kelvin per 100 ms tick: 20 K/min gives 20 * 100 /
                // 60000 ≈ 0.0333 K per tick.
                double heaterSetpointRampUpdateRateInKPerDeciSecond = SetpointRampRateInKPerMinute * 100 / 60000; // per decisec
                // Converts the sensor slew rate to kelvin per tick: 1 K/s gives 1 * 100 / 1000 =
                // 0.1 K per tick.
                double temperatureRampUpdateRateInKPerDeciSecond = rampRateInDegreesPerSec * 100 / 1000;            // per decisec

                // ReSharper disable PossibleInvalidOperationException

                double heaterSetpointTemperature = TemperatureSetpoint.Value.GetValueOrDefault();
                // A setpoint with no value is treated as 0.
                double heaterSetpointFinal = finalTemperatureSetpoint.Value.GetValueOrDefault();
                double sensorTemperature = associatedInput.TemperatureInK;

                if (SetpointRampingEnabled)
                {
                    // Steps down toward the target and clamps to it rather than stepping past it.
                    // With a setpoint of 10 K, a target of 9.98 K and 0.0333 K per tick, 10 −
                    // 0.0333 = 9.9667 falls below 9.98, so the setpoint becomes exactly 9.98 K.
                    if (heaterSetpointTemperature > heaterSetpointFinal)
                    {
                        if (heaterSetpointTemperature - heaterSetpointRampUpdateRateInKPerDeciSecond < heaterSetpointFinal)
                        {
                            TemperatureSetpoint = finalTemperatureSetpoint;
                        }
                        else
                        {
                            // The new setpoint keeps the units of the current one.
                            TemperatureSetpoint = new Temperature(heaterSetpointTemperature - heaterSetpointRampUpdateRateInKPerDeciSecond, TemperatureSetpoint.Units);
                        }
                    }
                    else
                    {
                        // Also covers the equal case: when the setpoint already equals the target,
                        // any positive step overshoots, so the setpoint is reassigned the target
                        // and stays put.
                        if (heaterSetpointTemperature + heaterSetpointRampUpdateRateInKPerDeciSecond > heaterSetpointFinal)
                        {
                            TemperatureSetpoint = finalTemperatureSetpoint;
                        }
                        else
                        {
                            TemperatureSetpoint = new Temperature(heaterSetpointTemperature + heaterSetpointRampUpdateRateInKPerDeciSecond, TemperatureSetpoint.Units);
                        }
                    }
                }

                // The sensor follows heaterSetpointTemperature, which was read before this tick's
                // ramp step, so it trails the ramped setpoint by one tick. Within one step it
                // snaps exactly: with the sensor at 4.95 K, the setpoint at 5.0 K and a 0.1 K
                // step, |−0.05| ≤ 0.1, so the sensor is set to 5.0 K.
                if (Math.Abs(sensorTemperature - heaterSetpointTemperature) <= temperatureRampUpdateRateInKPerDeciSecond)
                {
                    associatedInput.TemperatureInK = heaterSetpointTemperature;
                }
                else
                {
                    // Otherwise the sensor moves one full step toward the setpoint, either up or
                    // down.
                    double rampDeltaTemperatureInKPerTick = sensorTemperature < heaterSetpointTemperature
                        ? temperatureRampUpdateRateInKPerDeciSecond
                        : -temperatureRampUpdateRateInKPerDeciSecond;

                    associatedInput.TemperatureInK = sensorTemperature + rampDeltaTemperatureInKPerTick;
                }

                // ReSharper restore PossibleInvalidOperationException
            }
            finally
            {
                // Released in finally so that an exception during a tick cannot leave every later
                // tick skipped.
                tickLock = false;
            }
        }
    }
}
