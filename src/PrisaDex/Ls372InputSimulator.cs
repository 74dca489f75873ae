/*
 * Simulates one Ls372 input channel: it holds the channel's settings, with defaults chosen per
 * channel, and a set of drifting readings. SimulationTick adds random noise to the readings unless
 * the input is in hardware settling. Turning Scanning on starts a background settle run that moves
 * SettleStatus through hardware settling, then filter settling when filtering is enabled, and then
 * back to valid; any later assignment cancels the previous run. With auto-range on, Range is
 * derived from the current resistance instead of the stored setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Interfaces;
using MCSPlatformCommon.Drivers;
using Prism.Mvvm;

namespace PrisaDex
{
    public class Ls372InputSimulator : BindableBase
    {
        /// <summary>
        /// One generator is shared by every instance, for all random readings and settle times.
        /// </summary>
        private static readonly Random Random = new Random();

        /// <summary>
        /// Range limits in ohms in ascending order; position i maps to measurement range enum value
        /// i + 1 in the Range getter, so the order must not change.
        /// </summary>
        private readonly List<double> validResistanceRanges;

        private readonly IWaiter waiter;

        private string name;

        private Ls372ResistanceMeasurementRange range;

        private bool scanning;

        /// <summary>
        /// Set while a tick runs, so an overlapping call returns at once instead of adding noise
        /// twice.
        /// </summary>
        private bool tickLock;

        /// <summary>
        /// Belongs to the latest settle run; that run's continuation clears it unless a newer run
        /// has already replaced it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        private Ls372InputSettleStatus settleStatus;

        public Ls372InputSimulator(Ls372Channel channel, IWaiter waiter)
        {
            validResistanceRanges = new List<double>
            {
                2e-3,
                6.32e-3,
                0.02,
                0.0632,
                0.2,
                0.632,
                2,
                6.32,
                20,
                63.2,
                200,
                632,
                2000,
                6320,
                20000,
                63200,
                200000,
                632000,
                2e+6,
                6.32e+6,
                2e+7,
                6.32e+7
            };

            Channel = channel;

            var channelIndex = (int)channel;
            // Channel A is named "A"; other channels use their enum value as two digits, e.g.
            // value 5 gives "Channel 05".
            var channelDescription = channel == Ls372Channel.A ? "A" : channelIndex.ToString("D2");
            Name = $"Channel {channelDescription}";
            // Set while waiter is still unassigned; false starts no settle run, so the waiter is
            // not needed yet.
            Scanning = false;
            ScanDwell = 1;
            ChangePause = 3;
            CurveNumber = 0;
            TemperatureLimit = Temperature.Kelvin(0);
            ExcitationEnabled = true;
            // Channel A defaults to current excitation at range 4; every other channel defaults to
            // voltage excitation at range 5.
            ExcitationMode = channel == Ls372Channel.A ? SourceMode.Current : SourceMode.Voltage;
            ExcitationRange = channel == Ls372Channel.A ? 4 : 5;
            // AutoRange is set to Off before Range because the Range setter ignores values while
            // auto-range is on.
            AutoRange = Ls372AutoRange.Off;
            Range = Ls372ResistanceMeasurementRange.R200kOhm;
            CurrentSourceShuntOn = false;
            Units = Ls372Units.Ohms;
            FilterEnable = false;
            FilterSettleTimeInSeconds = 18;
            FilterWindowResetPercentage = 10;
            ExcitationFrequency = Ls372Frequency.F13_7Hz;

            Status = Ls372InputReadingStatus.Valid;
            SettleStatus = Ls372InputSettleStatus.Valid;

            this.waiter = waiter;

            TemperatureInK = GetRandomDouble(300, 350);
            // The range 100 to 100 always gives 100, so the starting resistance is 100 ohms plus
            // noise of at most 0.005.
            ResistanceInOhms = GetRandomDouble(100, 100) + GetNoise();
            QuadratureInOhms = GetRandomDouble(-1, 1);
            ExcitationPower = GetRandomDouble(0.01, 5);
        }

        public Ls372Channel Channel { get; }

        public string Name
        {
            get => name;
            set
            {
                // Strips surrounding double quotes and keeps at most 15 characters, e.g. a
                // 20-character name keeps only its first 15.
                var settingValue = value.Trim('\"');
                if (settingValue.Length > 15)
                {
                    settingValue = settingValue.Substring(0, 15);
                }

                name = settingValue;
            }
        }

        public bool Enabled { get; set; }

        public double TemperatureInK { get; set; }
        public double ResistanceInOhms { get; set; }
        public double QuadratureInOhms { get; set; }
        public double ExcitationPower { get; set; }
        public Ls372InputReadingStatus Status { get; set; }

        /// <summary>
        /// The only simulated property that raises change notification, so views can follow the
        /// settle sequence.
        /// </summary>
        public Ls372InputSettleStatus SettleStatus
        {
            get => settleStatus;
            set => SetProperty(ref settleStatus, value);
        }

        public Temperature TemperatureLimit { get; set; }

        public bool Scanning
        {
            get => scanning;
            set
            {
                scanning = value;

                // Every assignment, true or false, cancels the running settle, so a new run
                // replaces the previous one.
                cancellationTokenSource?.Cancel();
                if (value)
                {
                    // The local source lets the continuation check whether the field still refers
                    // to this run before clearing it.
                    var source = cancellationTokenSource = new CancellationTokenSource();
                    CancellationToken cancelToken = cancellationTokenSource.Token;
                    // ContinueWith runs whether the task completes, faults or is cancelled, so the
                    // source is disposed in each case.
                    Task.Run(() => SettleReadings(cancelToken), cancelToken)
                        .ContinueWith(task =>
                        {
                            if (cancellationTokenSource == source)
                                cancellationTokenSource = null;
                            source.Dispose();
                        });
                }
            }
        }

        public int ScanDwell { get; set; }

        public int ChangePause { get; set; }

        public int CurveNumber { get; set; }

        public bool ExcitationEnabled { get; set; }

        public SourceMode ExcitationMode { get; set; }

        public int ExcitationRange { get; set; }

        public Ls372AutoRange AutoRange { get; set; }

        /// <summary>
        /// With auto-range on, the getter picks the smallest limit not below the resistance and
        /// stores it; e.g. 150 ohms gives 200 at index 10, so range value 11. A resistance at or
        /// above the largest limit takes the last range. With auto-range off it returns the stored
        /// setting.
        /// </summary>
        public Ls372ResistanceMeasurementRange Range
        {
            get
            {
                if (AutoRange != Ls372AutoRange.Off)
                {
                    var resistanceReading = ResistanceInOhms;
                    var range = validResistanceRanges.Last();
                    if (resistanceReading < range)
                    {
                        range = validResistanceRanges.FirstOrDefault(r => r >= resistanceReading);
                    }

                    this.range = (Ls372ResistanceMeasurementRange)(validResistanceRanges.IndexOf(range) + 1);
                }

                return this.range;
            }
            set
            {
                if (AutoRange != Ls372AutoRange.Off)
                {
                    return;
                }

                this.range = value;
            }
        }

        public bool CurrentSourceShuntOn { get; set; }

        public Ls372Units Units { get; set; }

        public bool FilterEnable { get; set; }

        public int FilterSettleTimeInSeconds { get; set; }

        public int FilterWindowResetPercentage { get; set; }

        public Ls372Frequency ExcitationFrequency { get; set; }

        public Ls372TemperatureCoefficient TemperatureCoefficient { get; set; }

        /// <summary>
        /// Readings stay still during hardware settling; otherwise temperature drifts by up to 0.5
        /// per tick, and resistance and quadrature by up to 0.005.
        /// </summary>
        public void SimulationTick()
        {
            if (tickLock)
            {
                return;
            }

            try
            {
                tickLock = true;

                if (SettleStatus != Ls372InputSettleStatus.Hardware)
                {
                    TemperatureInK += GetNoise(-0.5, 0.5);
                    ResistanceInOhms += GetNoise();
                    QuadratureInOhms += GetNoise();
                }
            }
            finally
            {
                tickLock = false;
            }
        }

        /// <summary>
        /// Runs on a background task: hardware settling for a random wait of 1.0 to 3.0, then
        /// filter settling for FilterSettleTimeInSeconds if filtering is enabled, then Valid. Both
        /// waits receive this run's cancellation token.
        /// </summary>
        private void SettleReadings(CancellationToken cancelToken)
        {
            SettleStatus = Ls372InputSettleStatus.Hardware;

            var hardwareSettleTime = GetRandomDouble(1.0, 3.0);
            waiter.WaitUntilWaitTimeElapsed(hardwareSettleTime, cancelToken);

            if (FilterEnable)
            {
                SettleStatus = Ls372InputSettleStatus.FirmwareFilter;
                waiter.WaitUntilWaitTimeElapsed(FilterSettleTimeInSeconds, cancelToken);
            }

            SettleStatus = Ls372InputSettleStatus.Valid;
        }

        /// <summary>
        /// Scales NextDouble from [0, 1) onto [minValue, maxValue); e.g. 300 to 350 gives 300 + 50
        /// × r.
        /// </summary>
        private double GetRandomDouble(double minValue = 0, double maxValue = 10)
        {
            return Random.NextDouble() * (maxValue - minValue) + minValue;
        }

        /// <summary>
        /// Symmetric noise, within ±0.005 by default.
        /// </summary>
        private double GetNoise(double lowerLimit = -0.005, double upperLimit = 0.005)
        {
            return GetRandomDouble(lowerLimit, upperLimit);
        }
    }
}
