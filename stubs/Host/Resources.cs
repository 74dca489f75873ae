// Stand-in for the host SDK (PrisaDex.MLInfrastructure: Scriptable attribute, ImageResourceLoader), written from this repo's callers.
// The host's images are not here: the image loaders return null.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace PrisaDex.MLInfrastructure
{
    /// <summary>Marks a driver, member or enum that the host's scripting exposes.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ScriptableAttribute : Attribute
    {
    }

    /// <summary>Loads images embedded in the host's and drivers' assemblies (plain here: no images are served).</summary>
    public static class ImageResourceLoader
    {
        public static object LoadImageFromAssembly(string assemblyName, string resourceName)
        {
            return null;
        }

        public static object LoadBitmapFromAssembly(string assemblyName, string resourceName)
        {
            return null;
        }

        public static BitmapImage LoadCallingAssemblyBitmap(string resourceName)
        {
            return null;
        }

        /// <summary>The WPF pack URL of a resource of the calling assembly.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetPackUrlForCallingAssembly(string resourceName)
        {
            var assemblyName = Assembly.GetCallingAssembly().GetName().Name;
            return $"pack://application:,,,/{assemblyName};component/{resourceName}";
        }
    }
}

