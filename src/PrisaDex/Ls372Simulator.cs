/*
 * Simulates an LS372 instrument in memory. InputSimulators holds input A at index 0, followed by
 * measurement channels 1 to N; N depends on the scanner option. The three heaters are collected in
 * AllHeaters. An injected timer ticks every 100 ms. Each tick counts down the autoscan dwell and
 * moves to the next channel when it expires. It then advances input A and the active input, ramps
 * the sample heater toward its control input, and recomputes each heater's output. Channel-based
 * getters and setters reach the input simulators through GetInputSimulator. Dispose stops the
 * timer and unsubscribes from it.
 */
using System;
using System.Collections.Generic;
using Ivi.Visa;
using System.Linq;
using System.Threading;
using System.Timers;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Interfaces;
using PrisaDex.Enums;

namespace PrisaDex
{
    public class Ls372Simulator
    {
        #region Public Variables
        /// <summary>
        /// Tick period. Ten ticks make one second, which is why SetupNextChannelForScan multiplies
        /// by 10.
        /// </summary>
        public const int UpdateIntervalInMilliseconds = 100;
        #endregion Public Variables

        #region Constructors
        public Ls372Simulator(Ls372Settings settings, ITimer updateTimer, IWaiter channelWaiter)
        {
            this.settings = settings;
            
            //Build Inputs
            var inputCount = GetInputCount();
            // The capacity allows input A plus one simulator per measurement channel. For example,
            // Scanner3708 gives 8 + 1 = 9 entries.
            var inputs = new List<Ls372InputSimulator>(inputCount + 1)
            {
                new Ls372InputSimulator(Ls372Channel.A, channelWaiter)
            };
            BuildInputData(inputs, inputCount, channelWaiter);
            InputSimulators = inputs;
            
            //Build Outputs
            SampleHeater = new Ls372HeaterSimulator(Ls372Heater.Sample);
            WarmupHeater = new Ls372HeaterSimulator(Ls372Heater.Warmup);
            StillHeater = new Ls372HeaterSimulator(Ls372Heater.Still);
            BuildOutputData();

            this.updateTimer = updateTimer;
            updateTimer.Tick += UpdateTimer_Tick;
            updateTimer.Interval = TimeSpan.FromMilliseconds(UpdateIntervalInMilliseconds);

            // Start on channel 1 with autoscan off
            activeChannel = Ls372Channel._2;
            ActiveChannel = Ls372Channel._1;
            Autoscan = false;
            // The timer starts last, so the first tick sees fully initialized inputs, heaters and
            // channel state.
            updateTimer.Start();
        }
        #endregion Constructors

        #region Public Interface
        public IReadOnlyList<Ls372InputSimulator> InputSimulators { get; }

        /// <summary>
        /// Skips input A at index 0, leaving only the numbered measurement inputs.
        /// </summary>
        public IEnumerable<Ls372InputSimulator> MeasurementInputSimulators => InputSimulators.Skip(1);

        public Ls372HeaterSimulator SampleHeater { get; }

        public Ls372HeaterSimulator WarmupHeater { get; }

        public Ls372HeaterSimulator StillHeater { get; }

        public IReadOnlyList<Ls372HeaterSimulator> AllHeaters { get; private set; }

        public Ls372Option Option => settings.Option;

        public bool Autoscan { get; set; }
    
        public Ls372Channel ActiveChannel
        {
            get { return activeChannel; }
            set
            {
                // Only numbered channels can be active.
                if (value == Ls372Channel.None || value == Ls372Channel.A)
                {
                    throw new InvalidOperationException("Invalid active channel");
                }

                // The Scanning flag moves from the old input to the new one. Each index is the
                // channel's integer value, guarded by the list count.
                if (activeChannel != value)
                {
                    //Turn off scanning for the previously active channel
                    if (InputSimulators.Count > (int)activeChannel)
                        InputSimulators[(int)activeChannel].Scanning = false;

                    activeChannel = value;

                    //Turn scanning back on for this newly active channel
                    if (InputSimulators.Count > (int)activeChannel)
                        InputSimulators[(int)activeChannel].Scanning = true;
                }
            }
        }

        public bool CommonModeReduction { get; set; }

        public Ls372InputSimulator GetInputSimulator(Ls372Channel channel)
        {
            if (channel == Ls372Channel.None)
            {
                throw new NotSupportedException();
            }

            // The lookup index is the channel's integer value, and A uses None's value. Since A is
            // stored at index 0, numbered channels line up with list positions by their enum
            // values.
            int index = (int)((channel == Ls372Channel.A) ? Ls372Channel.None : channel);     // '1' is at input 0 (since there is no input 'None')
            if (index >= InputSimulators.Count)
            {
                throw new InvalidOperationException("Channel not configured in simulator.  Are your option settings correct?");
            }
            return InputSimulators[index];
        }

        public Ls372Frequency GetExcitationFrequency(Ls372Channel channel)
        {
            return GetInputSimulator(channel).ExcitationFrequency;
        }
        
        public void SetExcitationFrequency(Ls372Channel channel, Ls372Frequency frequency)
        {
            // None acts as "all channels": the frequency is set on every measurement input, but
            // input A is not changed.
            if (channel == Ls372Channel.None)
            {
                foreach (var measurementSimulator in MeasurementInputSimulators)
                {
                    measurementSimulator.ExcitationFrequency = frequency;
                }
                return;
            }

            GetInputSimulator(channel).ExcitationFrequency = frequency;
        }

        public double GetInputQuadratureInOhms(Ls372Channel channel)
        {
            return GetInputSimulator(channel).QuadratureInOhms;
        }

        public Temperature GetInputTemperature(Ls372Channel channel)
        {
            return Temperature.Kelvin(GetInputSimulator(channel).TemperatureInK);
        }

        public double GetInputExcitationPowerInWatts(Ls372Channel channel)
        {
            return GetInputSimulator(channel).ExcitationPower;
        }

        public double GetInputResistanceInOhms(Ls372Channel channel)
        {
            return GetInputSimulator(channel).ResistanceInOhms;
        }

        public Ls372InputSettleStatus GetInputSettleStatus(Ls372Channel channel)
        {
            return GetInputSimulator(channel).SettleStatus;
        }

        public Temperature GetInputTemperatureLimit(Ls372Channel channel)
        {
            return GetInputSimulator(channel).TemperatureLimit;
        }

        public void SetInputTemperatureLimit(Ls372Channel channel, Temperature limit)
        {
            GetInputSimulator(channel).TemperatureLimit = limit;
        }

        #endregion Public Interface

        #region IDisposable Support
        /// <summary>
        /// Stops the timer before removing the handler, so no further ticks reach this instance.
        /// </summary>
        public void Dispose()
        {
            updateTimer.Stop();
            updateTimer.Tick -= UpdateTimer_Tick;
        }
        #endregion IDisposable Support

        #region Implementation
        private void SetupNextChannelForScan()
        {
            //Determine the actual last channel of the scan range (change dwell time is on the "from" channel)
            var measurementChannels = InputSimulators.Where(sim => sim.Channel != Ls372Channel.A && sim.Channel != Ls372Channel.None).ToList();
            // With Scanner3708 the last channel is _8. Moving on from _8 wraps around to _1, and
            // from _3 it goes to _4.
            var lastChannel = measurementChannels.Last().Channel;

            Ls372Channel nextChannel;
            if (measurementChannels.Count < 1)
            {
                nextChannel = ActiveChannel;
            }
            else if (ActiveChannel == lastChannel)
            {
                nextChannel = measurementChannels.First().Channel;
            }
            else
            {
                // Enum arithmetic gives the next numbered channel. This relies on channel values
                // being consecutive.
                nextChannel = ActiveChannel + 1;
            }

            var nextInputSim = GetInputSimulator(nextChannel);

            //Setup the general dwell + pause
            scanTicksRemaining = 10 * (nextInputSim.ScanDwell + nextInputSim.ChangePause);

            //Now mark the next channel as active
            ActiveChannel = nextChannel;
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            // A tick that arrives while the previous one is still running is dropped instead of
            // being processed on top of it. The finally block always clears the flag, even when
            // the tick throws.
            if (tickLock) { return; }
            try
            {
                //Update “internal” state (scanning, temperatures)
                tickLock = true;    //To ensure we don't overrun with any previous updates that are 
                                    //stuck in lengthy processing, make sure we don't re-enter the update flow

                //If we are scanning, determine if it is time to switch to the next channel
                if (Autoscan)
                {
                    // scanTicksRemaining starts at 0. On the first tick with Autoscan on it drops
                    // to -1, so the simulator moves to the next channel at once.
                    scanTicksRemaining--;
                    if (scanTicksRemaining < 1)
                    {
                        SetupNextChannelForScan();
                    }
                }

                //Tick all possible input channels
                GetInputSimulator(Ls372Channel.A).SimulationTick();
                GetInputSimulator(ActiveChannel).SimulationTick();

                //FAKE PID in place of the actual LS372
                // We always need to generate a control input temperature because we use that for simulating the 
                // temperature of the inputs so that temp change waiters work in the driver
                var controlInput = GetInputSimulator(SampleHeater.ControlInputChannel);
                SampleHeater.SimulationTick(controlInput, Ls372Driver.DefaultTemperatureRampRateInKPerSec);

                //Heater outputs: the manual output in open loop; in closed loop, the gain times how far the input is below its setpoint
                foreach (var heater in AllHeaters)
                {
                    // In closed loop, P = 10 with a setpoint of 4 K and an input of 3.5 K gives 5.
                    // A missing setpoint counts as 0 K, so the result is negative and clamps to 0.
                    // The output always stays within 0 to 100.
                    heater.Output = heater.ControlMode == Ls372OutputControlMode.OpenLoop ? heater.ManualOutput
                        : heater.ControlMode == Ls372OutputControlMode.ClosedLoop ? Math.Clamp(heater.P * (heater.TemperatureSetpoint.Value.GetValueOrDefault() - GetInputSimulator(heater.ControlInputChannel).TemperatureInK), 0, 100)
                        : 0;
                }
            }
            finally
            {
                tickLock = false;
            }
        }

        private int GetInputCount()
        {
            // The counts are 1 measurement input without a scanner, 8 for Scanner3708 and 16 for
            // Scanner3726. Any other option throws.
            switch (settings.Option)
            {
                case Ls372Option.None:
                    return 1;
                case Ls372Option.Scanner3708:
                    return 8;
                case Ls372Option.Scanner3726:
                    return 16;
                default:
                    throw new NotImplementedException("Missing enum value");
            }
        }

        private void BuildInputData(List<Ls372InputSimulator> inputs, int inputCount, IWaiter channelWaiter)
        {
            for (int i = 1; i <= inputCount; i++)
            {
                // Enum.Parse accepts a numeric string and returns the member with that value. So i
                // = 3 yields the channel whose value is 3.
                Ls372Channel channel = (Ls372Channel)Enum.Parse(typeof(Ls372Channel), i.ToString());
                inputs.Add(new Ls372InputSimulator(channel, channelWaiter));
            }
        }

        private void BuildOutputData()
        {
            //Instantiate all heater simulators
            AllHeaters = new List<Ls372HeaterSimulator>() { SampleHeater, WarmupHeater, StillHeater };
        }

        ///////////////////////////////////////////////////////////////////////////////////
        // Member Variables
        ///////////////////////////////////////////////////////////////////////////////////
        private Ls372Channel activeChannel;
        private readonly Ls372Settings settings;
        private readonly ITimer updateTimer;
        /// <summary>
        /// Set for the length of each tick so that UpdateTimer_Tick does not run its update twice
        /// at once.
        /// </summary>
        private bool tickLock = false;
        /// <summary>
        /// Ticks left before autoscan moves on. It is set by SetupNextChannelForScan and
        /// decremented only while Autoscan is on.
        /// </summary>
        private int scanTicksRemaining = 0;
        #endregion Implementation
    }
}
