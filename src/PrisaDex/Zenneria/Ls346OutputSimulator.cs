using System;
using System.Collections.Generic;
using System.Windows.Threading;
using PrisaDex.Zenneria.Enums;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;
using MCSPlatformCommon.DataFeed;

namespace PrisaDex.Zenneria
{
    /// <summary>
    /// Represents methods and properties to mimic a LS 346 physical channel output
    /// </summary>
    public class Ls346OutputSimulator
    {
        #region Constants

        /// <summary>
        /// Step by which the simulated heater output rises or falls each tick when it is not near
        /// the setpoint. Going from 0 to 100 percent takes about 44 ticks.
        /// </summary>
        private const double HeaterPercentIncrement = 2.3;

        /// <summary>
        /// Applied as degrees per second, because SimulationTick multiplies it by the timer
        /// interval in seconds. The heater branch also uses this constant unscaled, as a
        /// near-setpoint band of 0.1 K.
        /// </summary>
        private const double DefaultTemperatureRampRateInDegreesPerTimerInterval = 1.0 / 10;
        private const Ls346OutputMode DefaultOutputMode = Ls346OutputMode.ClosedLoopPid;
        private const Ls346HeaterRange DefaultHeaterRange = Ls346HeaterRange.High;
        /// <summary>
        /// Besides being the default gain, SimulationTick uses this value as a 20 percent heater
        /// threshold and as a band of 20 temperature steps. Changing it also reshapes the heater
        /// curve.
        /// </summary>
        private const double DefaultPidGain = 20;
        private const double DefaultPidIntegral = 10;
        private const double DefaultPidDerivative = 0;
        /// <summary>
        /// Heater output around which the simulated value fluctuates once the temperature is within
        /// 0.1 K of the setpoint.
        /// </summary>
        private const double BaseHeaterOutputInPercent = 10;

        //temperature after cool down
        private const double BaseTemperatureInKelvin = 10;

        #endregion

        #region Fields

        /// <summary>
        /// Floor for the simulated temperature. Cooling steps never take it below this value.
        /// </summary>
        private readonly double baseTemperature;
        private DataChannel setpointDataChannel;
        private DataChannel rampSetpointDataChannel;
        private DataChannel heaterRangeDataChannel;
        private DataChannel heaterPowerDataChannel;
        private double temperatureSetPoint;
        private double actualHeaterOutputInPercent;
        /// <summary>
        /// Re-entry guard for SimulationTick. It is reset in finally, so an exception does not
        /// block later ticks.
        /// </summary>
        private bool tickLock;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Ls346OutputSimulator"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="associatedInput">The associated input.</param>
        /// <param name="dataChannels">The data channels.</param>
        public Ls346OutputSimulator(Ls346OutputSettings settings, Ls346InputSimulator associatedInput, IReadOnlyDictionary<string, DataChannel> dataChannels)
        {
            OutputChannel = settings.Output;
            AssociatedInput = associatedInput;
            // This must come after the AssociatedInput assignment, because channel names are built
            // from its InputChannel. It must also come before the TemperatureSetPoint assignment,
            // whose setter writes to the ramp setpoint channel. A channel name missing from the
            // dictionary throws KeyNotFoundException.
            MapDataChannels(dataChannels);

            baseTemperature = BaseTemperatureInKelvin;
            // Ramping is still false at this point, so this sets both the working setpoint and the
            // ramp target to 10 K.
            TemperatureSetPoint = baseTemperature;
            TemperatureRampRateInDegreesPerTimerInterval = DefaultTemperatureRampRateInDegreesPerTimerInterval;
            OutputMode = DefaultOutputMode;
            HeaterRange = DefaultHeaterRange;
            GainParameter = DefaultPidGain;
            IntegralParameter = DefaultPidIntegral;
            DerivativeParameter = DefaultPidDerivative;
            IsSetPointRampingEnabled = false;
            actualHeaterOutputInPercent = 0;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the output channel.
        /// </summary>
        /// <value>The output channel.</value>
        public Ls346OutputChannel OutputChannel { get; }

        /// <summary>
        /// Gets or sets the target setpoint temperature of the corresponding input.
        /// </summary>
        /// <value>The current temperature.</value>
        public double TemperatureSetPoint
        {
            get => temperatureSetPoint;
            set
            {
                // A value that AreEqual judges equal to the current one is ignored and publishes
                // nothing.
                if (
                    value.AreEqual(temperatureSetPoint))
                    return;

                // With ramping on, only the target changes and the getter keeps returning the
                // working value. SimulationTick then walks the working value toward the target.
                if (!IsSetPointRampingEnabled)
                    temperatureSetPoint = value;

                TemperatureRampSetPoint = value;
                rampSetpointDataChannel.UpdateCurrentValue(new Temperature(TemperatureRampSetPoint, TemperatureUnits.Kelvin));
            }


        }

        /// <summary>
        /// Gets or sets the temperature ramp SetPoint.
        /// </summary>
        /// <value>
        /// The temperature ramp SetPoint.
        /// </value>
        public double TemperatureRampSetPoint { get; private set; }

        /// <summary>
        /// Gets or sets the temperature ramp rate in degrees per timer interval.
        /// </summary>
        /// <value>
        /// The temperature ramp rate in degrees per timer interval.
        /// </value>
        public double TemperatureRampRateInDegreesPerTimerInterval { get; set; }

        /// <summary>
        /// Gets a value indicating whether the temperature setpoint value is ramped to the setpoint temperature.
        /// </summary>
        /// <value>
        /// <c>true</c> if the setpoint value is ramped; otherwise, <c>false</c>.
        /// </value>
        public bool IsSetPointRampCompleted => TemperatureSetPoint.Equals(TemperatureRampSetPoint);

        /// <summary>
        /// Gets or sets the ramping rate.
        /// </summary>
        /// <value>
        /// The ramping rate.
        /// </value>
        public double SetPointRampRateInDegreesPerMinute { get; set; }

        /// <summary>
        /// Gets or sets the output heater mode of the corresponding input.
        /// </summary>
        /// <value>The output heater mode.</value>
        public Ls346OutputMode OutputMode { get; set; }

        /// <summary>
        /// Gets or sets the heater range of the corresponding input.
        /// </summary>
        /// <value>The heater range.</value>
        public Ls346HeaterRange HeaterRange { get; set; }

        /// <summary>
        /// Gets or sets the gain parameter of the corresponding input.
        /// </summary>
        /// <value>The gain parameter.</value>
        public double GainParameter { get; set; }

        /// <summary>
        /// Gets or sets the integral parameter of the corresponding input.
        /// </summary>
        /// <value>The integral parameter.</value>
        public double IntegralParameter { get; set; }

        /// <summary>
        /// Gets or sets the derivative parameter of the corresponding input.
        /// </summary>
        /// <value>The derivative parameter.</value>
        public double DerivativeParameter { get; set; }

        /// <summary>
        /// Gets or sets the monitor out high value.
        /// </summary>
        /// <value>The monitor out high value.</value>
        public double MonitorOutHighValue { get; set; }

        /// <summary>
        /// Gets or sets the monitor out low value.
        /// </summary>
        /// <value>The monitor out low value.</value>
        public double MonitorOutLowValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [short open protection enabled].
        /// </summary>
        /// <value><c>true</c> if [short open protection enabled]; otherwise, <c>false</c>.</value>
        public bool ShortOpenProtectionEnabled { get; set; }

        /// <summary>
        /// Gets or sets the short resistance limit.
        /// </summary>
        /// <value>The short resistance limit.</value>
        public double ShortResistanceLimit { get; set; }

        /// <summary>
        /// Gets or sets the open resistance limit.
        /// </summary>
        /// <value>The open resistance limit.</value>
        public double OpenResistanceLimit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Ls346OutputSimulator"/> is setpoint ramping enabled.
        /// </summary>
        /// <value><c>true</c> if setpoint ramping enabled; otherwise, <c>false</c>.</value>
        public bool IsSetPointRampingEnabled { get; set; }

        /// <summary>
        /// Gets or sets the manual output percentage.
        /// </summary>
        /// <value>The manual output value.</value>
        public double ManualOutputPercentage { get; set; }

        /// <summary>
        /// Gets or sets the associated input.
        /// </summary>
        /// <value>The associated input.</value>
        public Ls346InputSimulator AssociatedInput { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the output mode.
        /// </summary>
        /// <value>The output mode response.</value>
        public string GetOutputMode => $"{(int) OutputMode},{AssociatedInput.InputChannel},0";

        /// <summary>
        /// Gets the heater status.
        /// </summary>
        /// <value>The status of the heater.</value>
        public Ls346HeaterStatus HeaterStatus => Ls346HeaterStatus.OK;

        /// <summary>
        /// Gets a value indicating whether this instance is actively controlling the temperature.
        /// </summary>
        /// <value><c>true</c> if this instance is actively controlling the temperature; otherwise, <c>false</c>.</value>
        public bool IsActivelyControlling => (OutputMode == Ls346OutputMode.ClosedLoopPid
                                                           || OutputMode == Ls346OutputMode.Zone)
                                                           && HeaterRange != Ls346HeaterRange.Off
                                                           && GainParameter >= 0;

        /// <summary>
        /// Gets the heater output percentage.
        /// </summary>
        /// <returns>The heater output percentage of the corresponding input.</returns>
        public double GetHeaterOutputInPercent()
        {
            return actualHeaterOutputInPercent;
        }

        /// <summary>
        /// This is the simulation for a physical tick for each timer interval which could be bound to a <see cref="DispatcherTimer"/>.
        /// </summary>
        public void SimulationTick()
        {
            // A tick that arrives while another is still running is dropped, not queued.
            if (tickLock) return;

            try
            {
                tickLock = true;

                // Scales the property by the interval in seconds. For example, 0.1 with a 500 ms
                // interval gives 0.05 K per tick.
                var temperatureRampRateInDegreesPerTimerInterval =
                    TemperatureRampRateInDegreesPerTimerInterval * Ls346Simulator.TimerIntervalInMilliseconds / 1000;


                // Converts degrees per minute to degrees per tick. For example, 6 K/min with a 500
                // ms interval gives 6 * 500 / 60000 = 0.05 K.
                var ramprate = SetPointRampRateInDegreesPerMinute * Ls346Simulator.TimerIntervalInMilliseconds / 60000;

                // Read once, before the temperature moves, so the heater branches below use the
                // temperature from the start of the tick.
                var currentActualTemperature = AssociatedInput.ActualTemperature;

                // Ramped temperatures
                if (IsSetPointRampingEnabled)
                {
                    // Moves the working setpoint toward the ramp target by at most ramprate,
                    // snapping onto the target rather than overshooting it. When the two are
                    // already equal, the else branch snaps at once.
                    if (temperatureSetPoint > TemperatureRampSetPoint)
                    {
                        if (temperatureSetPoint - ramprate < TemperatureRampSetPoint)
                            temperatureSetPoint = TemperatureRampSetPoint;
                        else
                            temperatureSetPoint -= ramprate;
                    }
                    else
                    {
                        if (temperatureSetPoint + ramprate > TemperatureRampSetPoint)
                            temperatureSetPoint = TemperatureRampSetPoint;
                        else
                            temperatureSetPoint += ramprate;
                    }

                }

                // Actual Temperature
                if (IsActivelyControlling &&
                    Math.Abs(currentActualTemperature - TemperatureSetPoint) <= temperatureRampRateInDegreesPerTimerInterval)
                {
                    // Within one step of the setpoint, the temperature snaps onto it so it does
                    // not oscillate around it.
                    AssociatedInput.ActualTemperature = temperatureSetPoint;
                }
                else
                {
                    // The temperature rises only while controlling and below the setpoint. In
                    // every other case, including being above the setpoint, it falls one step.
                    var temperatureStep = IsActivelyControlling && currentActualTemperature < temperatureSetPoint
                        ? temperatureRampRateInDegreesPerTimerInterval
                        : -temperatureRampRateInDegreesPerTimerInterval;

                    var nextTemperature = currentActualTemperature + temperatureStep;

                    // ensure don't go below base temperature
                    AssociatedInput.ActualTemperature = nextTemperature >= baseTemperature ? nextTemperature : baseTemperature;
                }

                // Heater percentage
                if (!IsActivelyControlling || TemperatureSetPoint < currentActualTemperature)
                {
                    // don't control if setpoint temperature is less than current temperature
                    actualHeaterOutputInPercent = 0;
                }
                else if (Math.Abs(currentActualTemperature - TemperatureSetPoint) <
                         DefaultTemperatureRampRateInDegreesPerTimerInterval)
                {
                    // close to temperature setpoint: add random 3% fluctuation
                    actualHeaterOutputInPercent = BaseHeaterOutputInPercent +
                                                  (Ls346Simulator.RandomNumber * 6 - 3);
                }
                else if (actualHeaterOutputInPercent > Ls346OutputSimulator.DefaultPidGain &&
                         Math.Abs(currentActualTemperature - TemperatureSetPoint) <
                         Ls346OutputSimulator.DefaultPidGain * temperatureRampRateInDegreesPerTimerInterval &&
                         actualHeaterOutputInPercent > Ls346OutputSimulator.HeaterPercentIncrement)
                {
                    // Above 20 percent and within 20 temperature steps of the setpoint, the output
                    // backs off by 2.3 per tick. This eases it down as the temperature closes in.
                    actualHeaterOutputInPercent -= Ls346OutputSimulator.HeaterPercentIncrement;
                }
                else if (actualHeaterOutputInPercent + Ls346OutputSimulator.HeaterPercentIncrement > 100)
                {
                    // The output never exceeds 100 percent.
                    actualHeaterOutputInPercent = 100;
                }
                else
                {
                    // Far from the setpoint, the output climbs 2.3 per tick.
                    actualHeaterOutputInPercent += Ls346OutputSimulator.HeaterPercentIncrement;
                }

                // All three channels are published on every tick, even when nothing changed.
                // Heater range is sent as its integer value.
                setpointDataChannel.UpdateCurrentValue(new Temperature(temperatureSetPoint, TemperatureUnits.Kelvin));
                heaterPowerDataChannel.UpdateCurrentValue(actualHeaterOutputInPercent);
                heaterRangeDataChannel.UpdateCurrentValue((int)HeaterRange);
            }
            finally
            {
                tickLock = false;
            }
        }

        /// <summary>
        /// Maps the data channels.
        /// </summary>
        /// <param name="dataChannels">The data channels.</param>
        private void MapDataChannels(IReadOnlyDictionary<string, DataChannel> dataChannels)
        {
            // All four channels are keyed by the associated input's channel, not by OutputChannel.
            var dataChannelName = Ls346Driver.FormatDataChannelName(AssociatedInput.InputChannel.ToString(), Ls346Driver.SetPointDataChannelName);
            setpointDataChannel = dataChannels[dataChannelName];
            dataChannelName = Ls346Driver.FormatDataChannelName(AssociatedInput.InputChannel.ToString(), Ls346Driver.RampSetPointDataChannelName);
            rampSetpointDataChannel = dataChannels[dataChannelName];
            dataChannelName = Ls346Driver.FormatDataChannelName(AssociatedInput.InputChannel.ToString(), Ls346Driver.HeaterRangeDataChannelName);
            heaterRangeDataChannel = dataChannels[dataChannelName];
            dataChannelName = Ls346Driver.FormatDataChannelName(AssociatedInput.InputChannel.ToString(), Ls346Driver.HeaterPowerDataChannelName);
            heaterPowerDataChannel = dataChannels[dataChannelName];
        }

        #endregion
    }
}
