// Stand-in for the host application (PrisaDex.MCSPlatform.Sequence.ViewModels): the base of a sequence step's editor,
// written from this repo's callers.
using PrisaDex.MCSPlatform.Interfaces;
using PrisaDex.MCSPlatform.Models;
using Prism.Mvvm;
using Prism.Regions;

namespace PrisaDex.MCSPlatform.Sequence.ViewModels
{
    /// <summary>What a step editor hands back to the sequence editor when the user leaves it.</summary>
    public class NavigationReturnParameter
    {
        public object ReturnValue { get; set; }
    }

    /// <summary>The editor of one sequence step (node) of type <typeparamref name="T"/>.</summary>
    public abstract class ProfileNodeViewModelBase<T> : BindableBase where T : Node
    {
        private bool isEnabled;

        protected ProfileNodeViewModelBase(IHelpService helpService, IRegionManager regionManager)
        {
            HelpService = helpService;
            RegionManager = regionManager;
        }

        public T Model { get; private set; }

        /// <summary>Whether the step may be edited.</summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set => SetProperty(ref isEnabled, value);
        }

        public virtual string HelpTarget => null;

        public virtual string HelpContext => null;

        protected IHelpService HelpService { get; }

        protected IRegionManager RegionManager { get; }

        /// <summary>Called by the sequence editor with the step to edit.</summary>
        public virtual void SetModel(Node node)
        {
            Model = (T)node;
            RaisePropertyChanged(nameof(Model));
        }

        protected virtual void SetNavigationReturnValue(NavigationReturnParameter navigationReturn)
        {
        }
    }
}
