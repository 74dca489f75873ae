/*
 * Tracks inputs by name and outputs by number; monitoring starts with a cancellation token and can
 * be paused, stopped or refreshed on demand.
 */
using System.Collections.Generic;
using System.Threading;

namespace PrisaDex.Zenneria
{
    public interface ILs346MonitorService
    {
        Dictionary<string, ILs346Input> Inputs { get; }
        Dictionary<int, ILs346Output> Outputs { get; }
        bool MonitorServicePaused { get; set; }

        void StartMonitoring(CancellationToken cancellationToken);

        void StopMonitoring();

        void RefreshDataFromInstrument();
    }
}
