/*
 * Sets up the LS346 instrument module under Prism: when the module is initialized it registers
 * factories for the settings service and the curve cache reader, and it registers five views for
 * navigation by their type names. It then registers an Ls346Driver with the driver registry. The
 * container provider is kept in a field because every factory lambda and Ls346DriverFactory
 * resolve from it later, after OnInitialized has returned.
 */
using PrisaDex.Zenneria;
using PrisaDex.Zenneria.Views;
using PrisaDex.MCSPlatform.SensorCurves;
using PrisaDex.MLInfrastructure.PrismExtensions;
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
            // This must be assigned before any factory below can run, since the lambdas and
            // Ls346DriverFactory read this field rather than the parameter.
            container = containerProvider;
            ContainerExtensions.RegisterCustomFactory<ILs346SettingsService>(container, () => container.Resolve<Ls346SettingsService>());
            ContainerExtensions.RegisterCustomFactory<ICurveCacheReader>(container, () => new CurveCacheReader(new CurveFileReader()));
            ContainerExtensions.RegisterForNavigation(container, nameof(Ls346MeasureLinkSettingsView), () => container.Resolve<Ls346MeasureLinkSettingsView>());
            ContainerExtensions.RegisterForNavigation(container, nameof(Ls346DriverInputSettingsView), () => container.Resolve<Ls346DriverInputSettingsView>());
            ContainerExtensions.RegisterForNavigation(container, nameof(Ls346OutputSettingsView), () => container.Resolve<Ls346OutputSettingsView>());
            ContainerExtensions.RegisterForNavigation(container, nameof(Ls346InstrumentAboutView), () => container.Resolve<Ls346InstrumentAboutView>());
            ContainerExtensions.RegisterForNavigation(container, nameof(Ls346OptionCardRibbonSettingsView), () => container.Resolve<Ls346OptionCardRibbonSettingsView>());

            IDriverRegistry registry = containerProvider.Resolve<IDriverRegistry>();
            RegisterLs346Driver(registry);
        }

        private void RegisterLs346Driver(IDriverRegistry registry)
        {
            // The instance handed to the registry is built with null Settings.
            var driver = Ls346DriverFactory(null);
            // Ls346DriverFactory itself is registered as well, so the registry can build further
            // drivers for given DeviceSettings.
            registry.Register(driver, Ls346DriverFactory, null);

        }

        private Ls346Driver Ls346DriverFactory(DeviceSettings settings)
        {
            var driver = container.Resolve<Ls346Driver>();
            // The settings passed in are stored on the driver as they are, null included.
            driver.Settings = settings;
            return driver;
        }
    }
}
