using PrisaDex.MLInfrastructure;
using Prism.Ioc;

namespace PrisaDex.Tests
{
    /// <summary>The host's part for the tests: the host's services, then both modules started as the host starts them.</summary>
    internal static class TestHost
    {
        public static AutofacContainer Start()
        {
            var container = HostServices.CreateContainer().Build();
            new Ls372Module().OnInitialized(container);
            new PriraRel().OnInitialized(container);
            return container;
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

        public void Fire(int times)
        {
            for (var i = 0; i < times; i++)
            {
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
