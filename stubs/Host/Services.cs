// Stand-in for the host SDK (PrisaDex.MLInfrastructure.Interfaces, .Enums, .Services; ITimer: see the note at it): the host's timer,
// waiter, dispatcher, logger and product services, written from this repo's callers. The timer is a real System.Timers timer; the
// waiter really waits.
using System.IO;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.Interfaces;

namespace PrisaDex.MLInfrastructure.Enums
{
    public enum Category
    {
        Debug,
        Info,
        Exception,
    }

    public enum Priority
    {
        None,
    }
}

namespace PrisaDex
{
    // The host declares ITimer in PrisaDex.MLInfrastructure.Interfaces. Here it stands in namespace PrisaDex, which holds every caller:
    // since .NET 8, System.Threading.ITimer (imported by ImplicitUsings and by the callers' own "using System.Threading;") would make
    // the name ambiguous beside "using PrisaDex.MLInfrastructure.Interfaces;"; a type of the caller's enclosing namespace is found first.
    /// <summary>A repeating timer: raises <see cref="Tick"/> every <see cref="Interval"/> while enabled.</summary>
    public interface ITimer
    {
        event EventHandler Tick;

        TimeSpan Interval { get; set; }

        bool IsEnabled { get; }

        void Start();

        void Stop();
    }
}

namespace PrisaDex.MLInfrastructure.Interfaces
{
    public interface IWaiter
    {
        /// <summary>Blocks for the given time in seconds; throws <see cref="OperationCanceledException"/> if the token is cancelled first.</summary>
        void WaitUntilWaitTimeElapsed(double seconds, CancellationToken cancellationToken);
    }

    /// <summary>Marshals work to the user interface thread.</summary>
    public interface IDispatcherService
    {
        void Invoke(Action action);
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority = Priority.None);
    }

    /// <summary>The host application (its name and folders).</summary>
    public interface IProduct
    {
        string ApplicationName { get; }

        string PreInstalledTemperaturePlatformConfigurationsDirectory { get; }
    }
}

namespace PrisaDex.MLInfrastructure.Services
{
    /// <summary>
    /// <see cref="PrisaDex.ITimer"/> on a <see cref="System.Timers.Timer"/>. Ticks do not overlap (like the host's dispatcher timer): the next
    /// interval starts when a tick's handlers have returned. Ticks are raised on a thread-pool thread.
    /// </summary>
    public sealed class SystemTimer : PrisaDex.ITimer, IDisposable
    {
        private readonly System.Timers.Timer timer;
        private readonly object gate = new object();
        private bool enabled;

        public SystemTimer()
        {
            timer = new System.Timers.Timer { AutoReset = false };
            timer.Elapsed += OnElapsed;
        }

        public event EventHandler Tick;

        public TimeSpan Interval
        {
            get => TimeSpan.FromMilliseconds(timer.Interval);
            set => timer.Interval = Math.Max(1.0, value.TotalMilliseconds);
        }

        public bool IsEnabled => enabled;

        public void Start()
        {
            lock (gate)
            {
                enabled = true;
                timer.Start();
            }
        }

        public void Stop()
        {
            lock (gate)
            {
                enabled = false;
                timer.Stop();
            }
        }

        public void Dispose()
        {
            Stop();
            timer.Dispose();
        }

        private void OnElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (enabled)
                {
                    Tick?.Invoke(this, EventArgs.Empty);
                }
            }
            finally
            {
                lock (gate)
                {
                    if (enabled)
                    {
                        timer.Start();
                    }
                }
            }
        }
    }

    public sealed class Waiter : IWaiter
    {
        public void WaitUntilWaitTimeElapsed(double seconds, CancellationToken cancellationToken)
        {
            var time = TimeSpan.FromSeconds(Math.Max(0.0, seconds));
            if (cancellationToken.WaitHandle.WaitOne(time))
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
        }
    }

    /// <summary>There is no user interface thread here: runs the action at once on the calling thread.</summary>
    public sealed class DispatcherService : IDispatcherService
    {
        public void Invoke(Action action)
        {
            action();
        }
    }

    /// <summary>Writes each entry to the trace listeners.</summary>
    public sealed class Logger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority = Priority.None)
        {
            System.Diagnostics.Trace.WriteLine($"[{category}] {message}");
        }
    }

    public sealed class Product : IProduct
    {
        public string ApplicationName { get; set; } = string.Empty;

        public string PreInstalledTemperaturePlatformConfigurationsDirectory { get; set; } = string.Empty;
    }
}
