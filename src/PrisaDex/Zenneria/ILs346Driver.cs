/*
 * Scriptable contract for the Ls346 driver, adding per-channel getters and setters on top of the
 * sensor-curve, instrument, temperature-controller and interactive driver interfaces it extends.
 * Inputs are addressed by string channel names and outputs by integer channel numbers, the same
 * key types ILs346MonitorService uses. The driver also hands out its monitor service and settings
 * monitor.
 */
using System.Collections.Generic;
using PrisaDex.Zenneria.Enums;
using PrisaDex.MCSPlatform.SensorCurves;
using MCSPlatformCommon.Drivers;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Zenneria
{
    [Scriptable]
    public interface ILs346Driver : ISensorCurveInstrument, IDriver, IInstrument, ITemperatureController, IInteractiveDriver
    {
        /// <summary>
        /// Keyed by string, like the inputChannel arguments of the methods below.
        /// </summary>
        Dictionary<string, ILs346Input> Inputs { get; }
        ILs346MonitorService MonitorService { get; }
        ILs346SettingsMonitor SettingsMonitor { get; }

        [Scriptable]
        string GetInputName(string inputChannel);

        [Scriptable]
        Ls346InputStatus GetInputStatus(string inputChannel);

        [Scriptable]
        Temperature GetSetPointTemperature(int outputChannel);

        [Scriptable]
        void SetSetPointTemperature(int outputChannel, Temperature setPoint);

        [Scriptable]
        double GetSensorReading(string inputChannel);

        [Scriptable]
        double GetHeaterOutputInPercent(int outputChannel);

        [Scriptable]
        Ls346HeaterRange GetHeaterRange(int outputChannel);

        [Scriptable]
        void SetHeaterRange(int outputChannel, Ls346HeaterRange heaterRange);

        [Scriptable]
        double GetPidGainParameter(int outputChannel);

        [Scriptable]
        double GetPidIntegralParameter(int outputChannel);

        [Scriptable]
        double GetPidDerivativeParameter(int outputChannel);

        [Scriptable]
        double GetAnalogMonitorOutHighValue(int outputChannel);

        [Scriptable]
        double GetAnalogMonitorOutLowValue(int outputChannel);

        /// <summary>
        /// High and low monitor-out values are written together in one call but read back through
        /// two separate getters.
        /// </summary>
        [Scriptable]
        void SetAnalogMonitorOutValues(int outputChannel, double monitorOutHighValue, double monitorOutLowValue);

        /// <summary>
        /// Gain, integral and derivative are written together, and each has its own getter above.
        /// </summary>
        [Scriptable]
        void SetPid(int outputChannel, double gain, double integral, double derivative);

        [Scriptable]
        bool GetSetPointRampingEnabledSetting(int outputChannel);

        [Scriptable]
        double GetRampRateInDegreesPerMinute(int outputChannel);

        /// <summary>
        /// The enable flag and the rate are written in one call and read back through
        /// GetSetPointRampingEnabledSetting and GetRampRateInDegreesPerMinute.
        /// </summary>
        [Scriptable]
        void SetRampRate(int outputChannel, bool enable, double rateInDegreesPerMinute);

        [Scriptable]
        double GetManualOutputPercentage(int outputChannel);

        [Scriptable]
        void SetManualOutputPercentage(int outputChannel, double percentage);
    }
}
