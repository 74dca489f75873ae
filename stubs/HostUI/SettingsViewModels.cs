// Stand-in for the host application (PrisaDex.MCSPlatform.Utilities.ViewModels, .Models, .Commands): the bases of the driver
// settings screens and their tab header, written from this repo's callers.
using System.Windows.Media;
using MCSPlatformCommon.Interfaces;
using MCSPlatformCommon.Settings;
using PrisaDex.MLInfrastructure.Models;
using PrisaDex.MLInfrastructure.ViewModels;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PrisaDex.MCSPlatform.Utilities.ViewModels
{
    /// <summary>The title and image of a settings tab.</summary>
    public class TabHeaderTracker : BindableBase
    {
        private string tabTitle;
        private ImageSource headerImage;

        public string TabTitle
        {
            get => tabTitle;
            set => SetProperty(ref tabTitle, value);
        }

        public ImageSource HeaderImage
        {
            get => headerImage;
            set => SetProperty(ref headerImage, value);
        }
    }

    /// <summary>A settings screen over one model that the host navigates to.</summary>
    public abstract class SettingViewModelBase<T> : ModelBaseViewModel<T>, INavigationAware where T : ModelBase
    {
        protected SettingViewModelBase(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }

        protected IEventAggregator EventAggregator { get; }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }

    /// <summary>A tab of a driver's settings: navigated to with the driver's settings as the "DeviceSettings" parameter.</summary>
    public abstract class DeviceSettingsTabViewModelBase : SettingViewModelBase<DeviceSettings>
    {
        public const string DeviceSettingsParameter = "DeviceSettings";

        protected DeviceSettingsTabViewModelBase(IEventAggregator eventAggregator, IGlobalExecutionService globalExecutionService)
            : base(eventAggregator)
        {
            GlobalExecutionService = globalExecutionService;
        }

        public TabHeaderTracker TabHeaderTracker { get; } = new TabHeaderTracker();

        public string Title
        {
            get => TabHeaderTracker.TabTitle;
            set
            {
                if (TabHeaderTracker.TabTitle == value)
                {
                    return;
                }

                TabHeaderTracker.TabTitle = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        protected IGlobalExecutionService GlobalExecutionService { get; }

        /// <summary>Takes the settings handed over in the navigation parameters as <see cref="ModelBaseViewModel{T}.Model"/>.</summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            if (navigationContext?.Parameters[DeviceSettingsParameter] is DeviceSettings settings)
            {
                Model = settings;
            }
        }
    }
}

// The callers import these namespaces without naming a type from them; one empty type each keeps the namespace in existence.
namespace PrisaDex.MCSPlatform.Utilities.Models
{
    public static class NamespaceAnchor
    {
    }
}

namespace PrisaDex.MCSPlatform.Utilities.Commands
{
    public static class NamespaceAnchor
    {
    }
}
