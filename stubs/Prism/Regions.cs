// Stand-in for Prism (Prism.Regions), which is not served here: navigation requests and parameters, written from this repo's callers.
// The region manager is plain: a view registered for navigation (RegisterViewForNavigation) is created by name on each navigation, as the host's container does:
// the view's DataContext (its view model) and the view itself get OnNavigatedTo with the parameters; an error goes to the callback.
using System.Collections;
using System.Windows;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        public object this[string key]
        {
            get { return entries.FirstOrDefault(e => e.Key == key).Value; }
        }

        public int Count => entries.Count;

        public void Add(string key, object value)
        {
            entries.Add(new KeyValuePair<string, object>(key, value));
        }

        public bool ContainsKey(string key)
        {
            return entries.Any(e => e.Key == key);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class NavigationContext
    {
        public NavigationContext(string regionName, Uri uri, NavigationParameters parameters)
        {
            Uri = uri;
            Parameters = parameters ?? new NavigationParameters();
        }

        public Uri Uri { get; }

        public NavigationParameters Parameters { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context)
        {
            Context = context;
        }

        public NavigationResult(NavigationContext context, Exception error)
        {
            Context = context;
            Error = error;
        }

        public NavigationContext Context { get; }

        public Exception Error { get; }
    }

    public class RegionManager : IRegionManager
    {
        private readonly Dictionary<string, Func<object>> views = new Dictionary<string, Func<object>>();

        // A factory, so that the registering code names no WPF type until the view is navigated to.
        public void RegisterViewForNavigation(string source, Func<object> createView)
        {
            views[source] = createView;
        }

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var context = new NavigationContext(regionName, new Uri(source, UriKind.RelativeOrAbsolute), navigationParameters);

            NavigationResult result;
            if (views.TryGetValue(source, out var createView))
            {
                try
                {
                    NavigateToView(createView(), context);
                    result = new NavigationResult(context);
                }
                catch (Exception exception)
                {
                    result = new NavigationResult(context, exception);
                }
            }
            else
            {
                result = new NavigationResult(context, new InvalidOperationException($"No view named '{source}' is registered for navigation."));
            }

            navigationCallback?.Invoke(result);
        }

        // Names WPF types: kept apart so that RequestNavigate runs where WPF does not.
        private static void NavigateToView(object view, NavigationContext context)
        {
            (view as INavigationAware)?.OnNavigatedTo(context);
            ((view as FrameworkElement)?.DataContext as INavigationAware)?.OnNavigatedTo(context);
        }
    }
}
