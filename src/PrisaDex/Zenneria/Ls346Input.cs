/*
 * Wraps the settings and data channels of one controller input. Most configurable properties read
 * and write straight through to Settings, and they return early when the new value matches, so the
 * settings object is the single store of configuration. The constructor takes the channel from the
 * settings and then looks up six data channels by names built from that channel. Each assignment
 * of TemperatureReading or SensorReading is pushed to one of those channels. AssociatedOutput
 * links this input and an output to each other.
 */
using System;
using System.Collections.Generic;
using PrisaDex.Zenneria.OptionCards.Settings;
using PrisaDex.MLInfrastructure;
using MCSPlatformCommon.DataFeed;

namespace PrisaDex.Zenneria
{
    public class Ls346Input : ILs346Input
    {
        /// <summary>
        /// Runtime link only: it is held in this object and never written to Settings.
        /// </summary>
        private ILs346Output associatedOutput;
        /// <summary>
        /// Last assigned readings, kept here so the getters return what was most recently
        /// published.
        /// </summary>
        private Temperature temperatureReading;
        private double sensorReading;

        /// <summary>
        /// Settings must be non-null because its Input and ReadingType are read at once. For any
        /// channel other than None, dataChannels must hold every name that MapDataChannels looks
        /// up.
        /// </summary>
        public Ls346Input(ILs346TemperatureInputSettings settings, IReadOnlyDictionary<string, DataChannel> dataChannels)
        {
            Settings = settings;
            // Fixed at construction, so changing Settings.Input later does not move the data
            // channel mapping.
            Channel = settings.Input;
            ReadingType = settings.ReadingType;
            // Runs after Channel is set, because both the None check and the lookup names depend
            // on it.
            MapDataChannels(dataChannels);
        }

        public ILs346TemperatureInputSettings Settings { get; }

        public Ls346InputChannel Channel { get; }

        public string Name
        {
            get => Settings.Name;
            set
            {
                if (Settings.Name == value)
                {
                    return;
                }

                // Double quote characters are stripped and null stays null. The equality check
                // above compares the unstripped value: setting the name Stage wrapped in quotes
                // stores Stage, and setting it again compares the quoted text to Stage, finds them
                // unequal and rewrites Stage.
                Settings.Name = value?.Replace("\"", string.Empty);
            }
        }

        /// <summary>
        /// Same pattern as the other settings-backed properties: Settings is written only when the
        /// value really changes.
        /// </summary>
        public Ls346TemperatureSensorType TemperatureSensorType
        {
            get => Settings.TemperatureSensorType;
            set
            {
                if (Settings.TemperatureSensorType == value)
                {
                    return;
                }

                Settings.TemperatureSensorType = value;
            }
        }

        public bool AutoRangeEnabled
        {
            get => Settings.AutoRangeEnabled;
            set
            {
                if (Settings.AutoRangeEnabled == value)
                {
                    return;
                }

                Settings.AutoRangeEnabled = value;
            }
        }

        public int? Range
        {
            get => Settings.Range;
            set
            {
                if (Settings.Range == value)
                {
                    return;
                }

                Settings.Range = value;
            }
        }

        public bool CompensationEnabled
        {
            get => Settings.CompensationEnabled;
            set
            {
                if (Settings.CompensationEnabled == value)
                {
                    return;
                }

                Settings.CompensationEnabled = value;
            }
        }

        public Ls346InputUnits ConfiguredInputUnits
        {
            get => Settings.Units;
            set
            {
                if (Settings.Units == value)
                {
                    return;
                }

                Settings.Units = value;
            }
        }

        public Ls346ReadingType ReadingType
        {
            get => Settings.ReadingType;
            set
            {
                if (Settings.ReadingType == value)
                {
                    return;
                }

                Settings.ReadingType = value;
            }
        }

        public double TemperatureLimitInKelvin
        {
            get => Settings.TemperatureLimitInKelvin;
            set
            {
                // Doubles are compared with MathHelper.AreEqual instead of ==. The alarm limits
                // and the deadband below are compared the same way.
                if (MathHelper.AreEqual(Settings.TemperatureLimitInKelvin, value))
                {
                    return;
                }

                Settings.TemperatureLimitInKelvin = value;
            }
        }

        public Temperature TemperatureReading
        {
            get => temperatureReading;
            // No equality check, so every assignment is published, even a repeated value.
            // TemperatureDataChannel is set only by MapDataChannels, so this needs Channel to be
            // something other than None.
            set
            {
                temperatureReading = value;
                TemperatureDataChannel.UpdateCurrentValue(value);
            }
        }

        public double SensorReading
        {
            get => sensorReading;
            set
            {
                // Same as TemperatureReading: each assignment goes to SensorDataChannel, which is
                // only mapped for a channel other than None.
                sensorReading = value;
                SensorDataChannel.UpdateCurrentValue(value);
            }
        }

        public ILs346Output AssociatedOutput
        {
            get => associatedOutput;
            set
            {
                // When the output's Input setter assigns this property back, this early return and
                // the Input check below end the exchange.
                if (associatedOutput == value)
                {
                    return;
                }

                associatedOutput = value;
                // Assigning null clears only this side; the output linked before keeps its Input
                // reference to this input.
                if (associatedOutput != null && associatedOutput.Input != this)
                {
                    associatedOutput.Input = this;
                }
            }
        }

        public int CurveNumber
        {
            get => Settings.CurveNumber;
            set
            {
                if (Settings.CurveNumber == value)
                {
                    return;
                }

                Settings.CurveNumber = value;
            }
        }

        public bool FilterEnabled
        {
            get => Settings.FilterEnabled;
            set
            {
                if (Settings.FilterEnabled == value)
                {
                    return;
                }

                Settings.FilterEnabled = value;
            }
        }

        public int FilterPoints
        {
            get => Settings.FilterPoints;
            set
            {
                if (Settings.FilterPoints == value)
                {
                    return;
                }

                Settings.FilterPoints = value;
            }
        }

        public int FilterWindowSize
        {
            get => Settings.FilterWindowSize;
            set
            {
                if (Settings.FilterWindowSize == value)
                {
                    return;
                }

                Settings.FilterWindowSize = value;
            }
        }

        public bool AlarmEnabled
        {
            get => Settings.AlarmEnabled;
            set
            {
                if (Settings.AlarmEnabled == value)
                {
                    return;
                }

                Settings.AlarmEnabled = value;
            }
        }

        public double AlarmHighLimit
        {
            get => Settings.AlarmHighLimit;
            set
            {
                if (MathHelper.AreEqual(Settings.AlarmHighLimit, value))
                {
                    return;
                }

                Settings.AlarmHighLimit = value;
            }
        }

        public double AlarmLowLimit
        {
            get => Settings.AlarmLowLimit;
            set
            {
                if (MathHelper.AreEqual(Settings.AlarmLowLimit, value))
                {
                    return;
                }

                Settings.AlarmLowLimit = value;
            }
        }

        public double AlarmDeadband
        {
            get => Settings.AlarmDeadband;
            set
            {
                if (MathHelper.AreEqual(Settings.AlarmDeadband, value))
                {
                    return;
                }

                Settings.AlarmDeadband = value;
            }
        }

        public bool AlarmLatchEnabled
        {
            get => Settings.AlarmLatchEnabled;
            set
            {
                if (Settings.AlarmLatchEnabled == value)
                {
                    return;
                }

                Settings.AlarmLatchEnabled = value;
            }
        }

        public bool AlarmAudible
        {
            get => Settings.AlarmAudible;
            set
            {
                if (Settings.AlarmAudible == value)
                {
                    return;
                }

                Settings.AlarmAudible = value;
            }
        }

        public bool AlarmVisible
        {
            get => Settings.AlarmVisible;
            set
            {
                if (Settings.AlarmVisible == value)
                {
                    return;
                }

                Settings.AlarmVisible = value;
            }
        }

        /// <summary>
        /// Plain runtime state, with no Settings backing and no channel publishing.
        /// </summary>
        public Ls346InputStatus Status { get; set; }

        public DataChannel TemperatureDataChannel { get; private set; }

        public DataChannel SensorDataChannel { get; private set; }

        /// <summary>
        /// The setpoint, ramp, heater range and heater power channels are only looked up in this
        /// class; nothing here writes to them.
        /// </summary>
        public DataChannel SetpointDataChannel { get; private set; }

        public DataChannel RampSetpointDataChannel { get; private set; }

        public DataChannel HeaterRangeDataChannel { get; private set; }

        public DataChannel HeaterPowerDataChannel { get; private set; }

        /// <summary>
        /// Each key comes from Ls346Driver.FormatDataChannelName, using the channel's enum name and
        /// a per-quantity suffix. For Channel None it returns before any lookup, leaving all six
        /// properties null.
        /// </summary>
        private void MapDataChannels(IReadOnlyDictionary<string, DataChannel> dataChannels)
        {
            if (Channel == Ls346InputChannel.None)
            {
                return;
            }

            // The dictionary indexer throws KeyNotFoundException when a name is absent.
            TemperatureDataChannel = dataChannels[Ls346Driver.FormatDataChannelName(Channel.ToString(), Ls346Driver.TemperatureDataChannelName)];
            SensorDataChannel = dataChannels[Ls346Driver.FormatDataChannelName(Channel.ToString(), Ls346Driver.SensorDataChannelName)];
            SetpointDataChannel = dataChannels[Ls346Driver.FormatDataChannelName(Channel.ToString(), Ls346Driver.SetPointDataChannelName)];
            RampSetpointDataChannel = dataChannels[Ls346Driver.FormatDataChannelName(Channel.ToString(), Ls346Driver.RampSetPointDataChannelName)];
            HeaterRangeDataChannel = dataChannels[Ls346Driver.FormatDataChannelName(Channel.ToString(), Ls346Driver.HeaterRangeDataChannelName)];
            HeaterPowerDataChannel = dataChannels[Ls346Driver.FormatDataChannelName(Channel.ToString(), Ls346Driver.HeaterPowerDataChannelName)];
        }
    }
}
