// Stand-in for the host SDK (PrisaDex.MLInfrastructure.PrismExtensions.ContainerExtensions): registers a factory in
// the Prism container stand-in (AutofacContainer), and a view for navigation by name in the region manager stand-in, written from this repo's callers.
using Prism.Ioc;
using Prism.Regions;

namespace PrisaDex.MLInfrastructure.PrismExtensions
{
    public static class ContainerExtensions
    {
        public static void RegisterCustomFactory<T>(this IContainerProvider container, Func<T> factory) where T : class
        {
            if (container is not AutofacContainer autofacContainer)
            {
                throw new ArgumentException("The container is not the Prism container stand-in.", nameof(container));
            }

            autofacContainer.RegisterFactory(factory);
        }

        // The view is created by createView (typically container.Resolve<TheView>(), whose constructor takes its view model)
        // each time a region is navigated to the name.
        public static void RegisterForNavigation(this IContainerProvider container, string name, Func<object> createView)
        {
            if (container.Resolve<IRegionManager>() is not RegionManager regionManager)
            {
                throw new ArgumentException("The container's region manager is not the region manager stand-in.", nameof(container));
            }

            regionManager.RegisterViewForNavigation(name, createView);
        }
    }
}
