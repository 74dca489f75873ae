// Stand-in for the host SDK (MCSPlatformCommon.Drivers): the driver registry, the monitor pane and utility template services and
// the temperature control states, written from this repo's callers. The registry really keeps the drivers and their factories;
// the monitor pane is plain: it keeps the values it is given and the host's dialog service; an error reported with a disconnect
// disconnects its driver, other reported errors go nowhere.
using System.ComponentModel;
using System.Windows;
using MCSPlatformCommon.Settings;
using PrisaDex.MLInfrastructure.Interfaces;
using PrisaDex.MLInfrastructure.Services;

namespace MCSPlatformCommon.Drivers
{
    /// <summary>The host's list of available drivers: a default driver of each kind and the factory that makes one from settings.</summary>
    public interface IDriverRegistry
    {
        IReadOnlyList<InstrumentDriverBase> Drivers { get; }

        void Register(InstrumentDriverBase driver, Func<DeviceSettings, InstrumentDriverBase> factory, object options = null);

        /// <summary>The factory of the driver registered under <paramref name="driverName"/> (its DriverName, case ignored).</summary>
        Func<DeviceSettings, InstrumentDriverBase> GetFactory(string driverName);
    }

    public sealed class DriverRegistry : IDriverRegistry
    {
        private readonly List<(InstrumentDriverBase Driver, Func<DeviceSettings, InstrumentDriverBase> Factory)> registrations =
            new List<(InstrumentDriverBase, Func<DeviceSettings, InstrumentDriverBase>)>();

        public IReadOnlyList<InstrumentDriverBase> Drivers
        {
            get
            {
                lock (registrations)
                {
                    return registrations.Select(registration => registration.Driver).ToList();
                }
            }
        }

        public void Register(InstrumentDriverBase driver, Func<DeviceSettings, InstrumentDriverBase> factory, object options = null)
        {
            ArgumentNullException.ThrowIfNull(driver);
            ArgumentNullException.ThrowIfNull(factory);
            lock (registrations)
            {
                registrations.Add((driver, factory));
            }
        }

        public Func<DeviceSettings, InstrumentDriverBase> GetFactory(string driverName)
        {
            lock (registrations)
            {
                foreach (var registration in registrations)
                {
                    if (string.Equals(registration.Driver.DriverName, driverName, StringComparison.OrdinalIgnoreCase))
                    {
                        return registration.Factory;
                    }
                }
            }

            throw new KeyNotFoundException($"No driver named \"{driverName}\" is registered.");
        }
    }

    /// <summary>A driver's pane in the host's monitor area.</summary>
    public interface IMonitorPaneTemplate
    {
        event EventHandler TemplateClosing;

        object Owner { get; set; }

        PrisaDex.ITimer RefreshTimer { get; }

        ICommonDialogService DialogService { get; }

        string Header { get; set; }

        object EmbeddedView { get; set; }

        bool ValueVisible { get; set; }

        bool StatusVisible { get; set; }

        bool ConnectionSwitchEnabled { get; set; }

        bool AllowConnectionCancel { get; set; }

        string Status { get; set; }

        string Value { get; set; }

        void ReportMonitorPaneOperationException(Exception exception, string message);

        void ReportMonitorPaneOperationExceptionAndDisconnect(Exception exception, string message);

        void SetFault(string message);

        void ClearFault();

        void ShowErrorDialog(string title, string message, MessageBoxImage image);
    }

    public interface IMonitorPaneTemplateService
    {
        /// <summary>Adds a pane for the driver and returns its name.</summary>
        string AddTemplate(InstrumentDriverBase driver);

        IMonitorPaneTemplate GetTemplate(string templateName);
    }

    public interface IUtilityTemplateService
    {
    }

    /// <summary>Plain monitor pane: keeps the values it is given.</summary>
    public sealed class MonitorPaneTemplate : IMonitorPaneTemplate
    {
        private readonly InstrumentDriverBase driver;

        public MonitorPaneTemplate(InstrumentDriverBase driver, ICommonDialogService dialogService)
        {
            this.driver = driver;
            DialogService = dialogService;
        }

        public event EventHandler TemplateClosing;

        public object Owner { get; set; }

        public PrisaDex.ITimer RefreshTimer { get; } = new SystemTimer();

        public ICommonDialogService DialogService { get; }

        public string Header { get; set; }

        public object EmbeddedView { get; set; }

        public bool ValueVisible { get; set; }

        public bool StatusVisible { get; set; }

        public bool ConnectionSwitchEnabled { get; set; }

        public bool AllowConnectionCancel { get; set; }

        public string Status { get; set; }

        public string Value { get; set; }

        public void ReportMonitorPaneOperationException(Exception exception, string message)
        {
        }

        public void ReportMonitorPaneOperationExceptionAndDisconnect(Exception exception, string message)
        {
            driver.Disconnect();
        }

        public void SetFault(string message)
        {
        }

        public void ClearFault()
        {
        }

        public void ShowErrorDialog(string title, string message, MessageBoxImage image)
        {
        }
    }

    public sealed class MonitorPaneTemplateService : IMonitorPaneTemplateService
    {
        private readonly Dictionary<string, MonitorPaneTemplate> templates = new Dictionary<string, MonitorPaneTemplate>();
        private readonly ICommonDialogService dialogService;

        public MonitorPaneTemplateService(ICommonDialogService dialogService)
        {
            this.dialogService = dialogService;
        }

        public string AddTemplate(InstrumentDriverBase driver)
        {
            var templateName = Guid.NewGuid().ToString();
            lock (templates)
            {
                templates.Add(templateName, new MonitorPaneTemplate(driver, dialogService));
            }

            return templateName;
        }

        public IMonitorPaneTemplate GetTemplate(string templateName)
        {
            lock (templates)
            {
                return templates.TryGetValue(templateName, out var template) ? template : null;
            }
        }
    }

    /// <summary>The state of a temperature controller's control loop, as drivers report it.</summary>
    public enum TemperatureControlState
    {
        [Description("Idle")]
        Nothing,

        [Description("Idle")]
        Idle,

        [Description("Not connected")]
        NotConnected,

        [Description("Connected")]
        Connected,

        [Description("Instrument disconnected")]
        InstrumentDisconnected,

        [Description("Not faulted")]
        NotFauled,

        [Description("Entering standby")]
        EnteringStandby,

        [Description("Ramp started")]
        RampStarted,

        [Description("Ramping")]
        Ramping,

        [Description("Ramping setpoint")]
        RampingToSetpoint,

        [Description("Ramping to temperature")]
        RampingToTemperature,

        [Description("Settling")]
        Settling,

        [Description("At setpoint")]
        AtSetpoint,

        [Description("Heater on, valve open, scanning")]
        HeaterOnAndValveOpenAndScanning,

        [Description("Heater on, valve open, not scanning")]
        HeaterOnAndValveOpenAndNotScanning,

        [Description("Heater off, valve open, scanning")]
        HeaterOffAndValveOpenAndScanning,

        [Description("Heater off, valve open, not scanning")]
        HeaterOffAndValveOpenAndNotScanning,

        [Description("Heater on (user), valve closed")]
        UserDrivenHeaterOnAndValveClosed,

        [Description("Heater off (user), valve open")]
        UserDrivenHeaterOffAndValveOpen,
    }
}
