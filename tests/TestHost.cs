using System.Globalization;
using MCSPlatformCommon.Drivers;
using PrisaDex.MLInfrastructure;
using Prism.Ioc;

namespace PrisaDex.Tests
{
    /// <summary>The host's part for the tests: the host's services, then both modules started as the host starts them.</summary>
    internal static class TestHost
    {
        public static AutofacContainer Start()
        {
            // Both modules are initialized against the built container, in the same order the host
            // uses.
            var container = HostServices.CreateContainer().Build();
            new Ls372Module().OnInitialized(container);
            new PriraRel().OnInitialized(container);
            return container;
        }

        /// <summary>A driver from the registry's factory with its default settings, as the host makes one.</summary>
        public static InstrumentDriverBase CreateDriver(IContainerProvider container, string driverName)
        {
            return ((DriverRegistry)container.Resolve<IDriverRegistry>()).GetFactory(driverName)(null);
        }

        /// <summary>Runs <paramref name="action"/> under a culture whose decimal separator is a comma.</summary>
        public static void InCommaDecimalCulture(Action action)
        {
            var culture = CultureInfo.CurrentCulture;
            // Only CurrentCulture changes; CurrentUICulture is left as it is.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // Restoring the culture in finally keeps a failing action from leaving the comma
            // culture on this thread for later tests.
            try { action(); }
            finally { CultureInfo.CurrentCulture = culture; }
        }
    }

    /// <summary>A timer that ticks when the test says so.</summary>
    internal sealed class ManualTimer : ITimer
    {
        public event EventHandler Tick;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get; private set; }

        public void Start() => IsEnabled = true;

        public void Stop() => IsEnabled = false;

        /// <summary>
        /// Tick is raised synchronously whether or not IsEnabled is set. A count of zero or less
        /// raises nothing.
        /// </summary>
        public void Fire(int times)
        {
            for (var i = 0; i < times; i++)
            {
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
