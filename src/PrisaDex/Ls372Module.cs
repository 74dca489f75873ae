/*
 * Wires the Ls372 device into the application when the module starts. It registers a simulator
 * factory and two views with the container, and it makes the serializer aware of the configuration
 * node. It also registers a driver and its factory with the driver registry, and adds the
 * configuration node to the sequence node catalogue. OnInitialized stores the container provider
 * in a field first, because the simulator factory, the driver factory and the navigation callbacks
 * all resolve from that field later. The ModuleDependency attribute asks Prism to load
 * SequenceModule before this module.
 */
namespace PrisaDex;

using System;
using global::PrisaDex.MCSPlatform.Models;
using global::PrisaDex.MCSPlatform.Sequence.Enums;
using global::PrisaDex.MCSPlatform.Sequence.Interfaces;
using global::PrisaDex.MCSPlatform.Sequence.Models;
using global::PrisaDex.MeasurementSteps;
using global::PrisaDex.MeasurementSteps.Views;
using global::PrisaDex.MLInfrastructure;
using global::PrisaDex.MLInfrastructure.Interfaces;
using global::PrisaDex.MLInfrastructure.PrismExtensions;
using MCSPlatformCommon.Drivers;
using Prism.Ioc;
using Prism.Modularity;

[ModuleDependency("SequenceModule")]
public sealed class Ls372Module : IModule
{
  public const string TemperatureGroupName = "Temperature";

  private IContainerProvider container;

  public void OnInitialized(IContainerProvider containerProvider)
  {
    container = containerProvider;
    // The outer lambda runs when the factory is requested. Each call of the returned Func then
    // resolves ITimer and IWaiter from the container again and passes them, with the given
    // settings, to a new simulator.
    ContainerExtensions.RegisterCustomFactory<Func<Ls372Settings, Ls372Simulator>>(
      container,
      () => new Func<Ls372Settings, Ls372Simulator>(settings => new Ls372Simulator(
        settings,
        this.container.Resolve<ITimer>(),
        this.container.Resolve<IWaiter>())));

    ContainerExtensions.RegisterForNavigation(container, nameof(Ls372SettingsView), () => this.container.Resolve<Ls372SettingsView>());

    // ProfileSequence and NodeList each get Ls372ConfigurationNode as a known type, so the
    // serializer can handle that node inside either of them.
    SerializerKnownTypes.RegisterType(
      typeof(ProfileSequence),
      typeof(Ls372ConfigurationNode));
    SerializerKnownTypes.RegisterType(
      typeof(NodeList),
      typeof(Ls372ConfigurationNode));

    // These registrations must follow the assignment of the container field, because
    // Ls372DriverFactory reads that field.
    var driverRegistry = containerProvider.Resolve<IDriverRegistry>();
    RegisterLs372Driver(driverRegistry);
    var nodeRegistry = containerProvider.Resolve<IGeneratedSequenceNodeRegistry>();
    RegisterNodes(nodeRegistry);
  }

  private void RegisterLs372Driver(IDriverRegistry registry)
  {
    // The default driver is built with null settings, and the factory method is registered beside
    // it so the registry can build drivers for given settings.
    var defaultDriver = Ls372DriverFactory(null);
    registry.Register(defaultDriver, Ls372DriverFactory);
  }

  private Ls372Driver Ls372DriverFactory(MCSPlatformCommon.Settings.DeviceSettings settings)
  {
    // Settings are assigned after resolution, so the returned driver carries whatever the caller
    // passed, null included.
    var driver = container.Resolve<Ls372Driver>();
    driver.Settings = settings;
    return driver;
  }

  private void RegisterNodes(IGeneratedSequenceNodeRegistry nodeRegistry)
  {
    var image = ImageResourceLoader.LoadImageFromAssembly(
      "MCSPlatform.Sequence",
      "ConfigurationNode.png");
    var ls372Description = "Changes the settings on a PrisaDex 372 AC Resistance Bridge";

    // The node is listed in the Maintenance category under the Temperature group, with the title
    // from Ls372ConfigurationNode and the image loaded above. Its editing view is registered for
    // navigation right after.
    var ls372Info = new StepNodeInfo(
      typeof(Ls372ConfigurationNode),
      NodeCategory.Maintenance,
      Ls372ConfigurationNode.TitleText,
      ls372Description,
      TemperatureGroupName,
      null,
      image);
    nodeRegistry.Register(ls372Info);
    ContainerExtensions.RegisterForNavigation(container, nameof(Ls372ConfigurationNodeView), () => this.container.Resolve<Ls372ConfigurationNodeView>());
  }
}
