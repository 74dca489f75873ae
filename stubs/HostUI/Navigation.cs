// Stand-in for the host SDK (PrisaDex.MLInfrastructure.PrismExtensions): the callback the modules hand to region navigation,
// written from this repo's callers.
using System.Diagnostics;
using Prism.Regions;

namespace PrisaDex.MLInfrastructure.PrismExtensions
{
    public static class NavigationUtility
    {
        /// <summary>Reports a failed navigation on the trace output; a navigation that succeeded needs nothing.</summary>
        public static void Callback(NavigationResult result)
        {
            if (result?.Error != null)
            {
                Trace.WriteLine($"Navigation to '{result.Context?.Uri}' failed: {result.Error.Message}");
            }
        }
    }
}
