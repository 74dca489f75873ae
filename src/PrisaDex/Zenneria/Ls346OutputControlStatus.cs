/*
 * Holds the runtime control state of one output, namely whether it is ramping and its temperature
 * control state, and sends each change to an optional data channel. CreateDataChannels creates and
 * attaches those two channels; before it runs, the setters only update the fields. The settle and
 * assertion-time properties are plain storage with no behaviour in this class.
 */
using System.Collections.Generic;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Types;
using MCSPlatformCommon.DataFeed;
using MCSPlatformCommon.Drivers;

namespace PrisaDex.Zenneria
{
    public class Ls346OutputControlStatus
    {
        private bool isRamping;
        private TemperatureControlState controlState;

        public Ls346OutputControlStatus()
        {
            // The initial values are never published: the channels do not exist yet, and the
            // setters publish only on a change.
            isRamping = false;
            controlState = TemperatureControlState.EnteringStandby;
        }

        public double SettleBandInDegrees { get; set; }

        public double MinimumAssertionTimeInSeconds { get; set; }

        public double SettleTimeoutInSeconds { get; set; }

        public int SettleTimeoutIterationCount { get; set; }

        public int MinimumAssertionTimeIterationCount { get; set; }

        public double SettleSetPointValue { get; set; }

        public bool IsRamping
        {
            get => isRamping;
            set
            {
                // Publishes only on a real change, so a channel created after the last change
                // shows nothing until the next one.
                if (isRamping == value)
                {
                    return;
                }

                isRamping = value;
                IsRampingDataChannel?.UpdateCurrentValue(isRamping);
            }
        }

        public DataChannel IsRampingDataChannel { get; set; }

        public TemperatureControlState ControlState
        {
            get => controlState;
            set
            {
                if (controlState == value)
                {
                    return;
                }

                controlState = value;
                // Published as the state's description text, which matches the String type of its
                // channel.
                ControlStateDataChannel?.UpdateCurrentValue(controlState.GetDescription());
            }
        }

        public DataChannel ControlStateDataChannel { get; set; }

        /// <summary>
        /// Each call builds new channel instances and replaces both properties, so channels from an
        /// earlier call stop receiving updates. Names are the output name plus a suffix: an output
        /// named Heater gets Heater Ramping and Heater Control state.
        /// </summary>
        public ICollection<DataChannel> CreateDataChannels(string instrumentName, string outputName, double refreshFrequencyInMs)
        {
            // Capacity matches the two channels added below.
            const int maximumChannelCount = 2;
            var createdDataChannels = new List<DataChannel>(maximumChannelCount);

            const string isRampingChannelName = " Ramping";
            const string isRampingChannelDescription = "True if the output is ramping to a new setpoint, false otherwise";
            IsRampingDataChannel = new DataChannel(instrumentName,
                                                    outputName + isRampingChannelName,
                                                    isRampingChannelDescription,
                                                    DataType.Boolean,
                                                    refreshFrequencyInMs);
            createdDataChannels.Add(IsRampingDataChannel);

            const string controlStateChannelName = " Control state";
            const string controlStateChannelDescription = "Current temperature control state of the output channel";
            ControlStateDataChannel = new DataChannel(instrumentName,
                                                      outputName + controlStateChannelName,
                                                      controlStateChannelDescription,
                                                      DataType.String,
                                                      refreshFrequencyInMs);
            createdDataChannels.Add(ControlStateDataChannel);

            return createdDataChannels;
        }
    }
}
