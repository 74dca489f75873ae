// Stand-in for the host application's start-up: the services the host registers in its container before it loads the
// driver modules, each one the plain stand-in of this folder or of stubs/Drivers, stubs/HostUI and stubs/Prism.
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.DataFeed;
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Interfaces;
using PrisaDex.MCSPlatform.Interfaces;
using PrisaDex.MCSPlatform.Sequence;
using PrisaDex.MCSPlatform.Sequence.Interfaces;
using PrisaDex.MCSPlatform.SensorCurves.ViewModels;
using PrisaDex.MLInfrastructure.Interfaces;
using PrisaDex.MLInfrastructure.Services;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;

namespace PrisaDex.MLInfrastructure
{
    public static class HostServices
    {
        /// <summary>A container holding the host's services, not yet built.</summary>
        public static AutofacContainer CreateContainer()
        {
            return new AutofacContainer()
                .RegisterSingleton<IDriverRegistry, DriverRegistry>()
                .RegisterSingleton<IGeneratedSequenceNodeRegistry, SequenceNodeRegistry>()
                .RegisterSingleton<ILoggerFacade, Logger>()
                .RegisterSingleton<IEventAggregator, EventAggregator>()
                .RegisterSingleton<IRegionManager, RegionManager>()
                .RegisterSingleton<IUserPreferences, UserPreferences>()
                .RegisterSingleton<IProduct, Product>()
                .RegisterSingleton<IDataFeedEngine, DataFeedEngine>()
                .RegisterSingleton<IMonitorPaneTemplateService, MonitorPaneTemplateService>()
                .RegisterSingleton<IDispatcherService, DispatcherService>()
                .RegisterSingleton<IGlobalExecutionService, GlobalExecutionService>()
                .RegisterSingleton<IHelpService, HelpService>()
                .RegisterSingleton<ICommonDialogService, CommonDialogService>()
                .RegisterSingleton<ICurveSelectionDialogService, CurveSelectionDialogService>()
                .RegisterSingleton<ICurveMonitorService, CurveMonitorService>()
                .Register<ITimer, SystemTimer>()
                .Register<IWaiter, Waiter>()
                .Register<ICommunicator, ScpiCommunicator>()
                .Register<IScpiCommunicator, ScpiCommunicator>()
                .Register<IScpiQueryBuilder, ScpiQueryBuilder>();
        }
    }
}
