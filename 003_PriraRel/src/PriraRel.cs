using PrisaDex.Zenneria;
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Settings;
using Prism.Ioc;
using Prism.Modularity;

namespace PrisaDex
{
    public class PriraRel : IModule
    {
        private IContainerProvider container;

        public void OnInitialized(IContainerProvider containerProvider)
        {
            container = containerProvider;
            IDriverRegistry registry = containerProvider.Resolve<IDriverRegistry>();
            RegisterLs346Driver(registry);
        }

        private void RegisterLs346Driver(IDriverRegistry registry)
        {
            var driver = Ls346DriverFactory(null);
            registry.Register(driver, Ls346DriverFactory, null);

        }

        private Ls346Driver Ls346DriverFactory(DeviceSettings settings)
        {
            var driver = container.Resolve<Ls346Driver>();
            driver.Settings = settings;
            return driver;
        }
    }
}
