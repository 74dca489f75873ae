/*
 * Simulates one controller input. A settable true temperature becomes a noisy reading, and for
 * voltage or resistance reading types a sensor value is derived from it. Each SimulationTick
 * publishes both values to the two channels looked up at construction, unless the settings mark
 * the sensor disabled. Every read of Temperature draws fresh noise, so the published temperature
 * and sensor values come from separate draws.
 */
using System;
using System.Collections.Generic;
using PrisaDex.Zenneria.OptionCards.Settings;
using PrisaDex.MLInfrastructure;
using MCSPlatformCommon.DataFeed;

namespace PrisaDex.Zenneria
{
    public class Ls346InputSimulator
    {
        public const double DefaultActualTemperature = 77.7;

        private const double DefaultMaxTemperature = 1273;
        private const double DefaultTemperatureLimit = 0;

        private readonly DataChannel temperatureDataChannel;
        private readonly DataChannel sensorDataChannel;

        private Ls346OutputSimulator associatedOutput;

        /// <summary>
        /// The reading type comes from the parameter, which defaults to Temperature, and not from
        /// the settings.
        /// </summary>
        public Ls346InputSimulator(Ls346TemperatureInputSettings settings, IReadOnlyDictionary<string, DataChannel> dataChannels, Ls346ReadingType readingType = Ls346ReadingType.Temperature)
        {
            Settings = settings;
            InputChannel = settings.Input;
            ReadingType = readingType;
            ActualTemperature = DefaultActualTemperature;
            // The limit starts at zero, in the units named by the settings.
            TemperatureLimit = new Temperature(DefaultTemperatureLimit, settings.Units.ToTemperatureUnits());

            string temperatureChannelName = Ls346Driver.FormatDataChannelName(InputChannel.ToString(), Ls346Driver.TemperatureDataChannelName);
            temperatureDataChannel = dataChannels[temperatureChannelName];

            string sensorChannelName = Ls346Driver.FormatDataChannelName(InputChannel.ToString(), Ls346Driver.SensorDataChannelName);
            sensorDataChannel = dataChannels[sensorChannelName];
        }

        public ILs346TemperatureInputSettings Settings { get; }

        public Ls346InputChannel InputChannel { get; }

        public Ls346ReadingType ReadingType { get; }

        public double? Temperature => AddRandomTemperatureNoise(ActualTemperature);

        public double SensorReading
        {
            get
            {
                // Voltage is the temperature divided by 25, so 77.7 gives about 3.108. Resistance
                // is the temperature times 2.5, about 194.25. With the Temperature reading type
                // the sensor value is NaN.
                switch (ReadingType)
                {
                    case Ls346ReadingType.Temperature:
                        return double.NaN;
                    case Ls346ReadingType.SensorVoltage:
                        return Temperature.HasValue ? Temperature.Value / 25.0 : double.NaN;
                    case Ls346ReadingType.SensorResistance:
                        return Temperature.HasValue ? Temperature.Value * 2.5 : double.NaN;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public double ActualTemperature { get; set; }

        /// <summary>
        /// Falls back to Input followed by the channel name when the name is null or is the
        /// two-character string of two double quotes.
        /// </summary>
        public string InputName => Settings.Name == null || Settings.Name == "\"\"" ? $"Input {InputChannel}" : Settings.Name;

        public double? MaxTemperature => DefaultMaxTemperature;

        public Temperature TemperatureLimit { get; set; }

        public Ls346OutputSimulator AssociatedOutput
        {
            get => associatedOutput;
            set
            {
                associatedOutput = value;
                // Sets the output's back-reference to this input on every assignment, which needs
                // a non-null value.
                associatedOutput.AssociatedInput = this;
            }
        }

        public void SimulationTick()
        {
            if (Settings.TemperatureSensorType == Ls346TemperatureSensorType.Disabled)
            {
                return;
            }

            // Uses the units configured at tick time. Changing Settings.Units between ticks
            // changes the published unit without rescaling ActualTemperature.
            var temperatureValue = new Temperature(Temperature, Settings.Units.ToTemperatureUnits());

            temperatureDataChannel.UpdateCurrentValue(temperatureValue);
            sensorDataChannel.UpdateCurrentValue(SensorReading);
        }

        private double AddRandomTemperatureNoise(double temperatureValue)
        {
            var maxError = 1;
            // Adds (RandomNumber - 0.5) * 2 * 1 / 1000: a RandomNumber of 0.75 adds 0.0005, and
            // one of 0.25 subtracts 0.0005.
            return temperatureValue + ((Ls346Simulator.RandomNumber - .5) * 2 * maxError / 1000);
        }
    }
}
