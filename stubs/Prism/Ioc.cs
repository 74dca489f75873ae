// Stand-in for Prism (Prism.Ioc), which is not served here: the container interface and its static locator, written from this repo's callers.
namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider)
        {
            return (T)provider.Resolve(typeof(T));
        }
    }

    public static class ContainerLocator
    {
        public static IContainerProvider Container { get; private set; }

        public static void SetContainer(IContainerProvider container)
        {
            Container = container;
        }
    }
}
