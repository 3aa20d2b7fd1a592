// Stand-in for Prism 7 (WPF), which is not available here: the region manager, its attached
// properties and the region context.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Prism.Common;
using Unity;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        /// <summary>
        /// The regions by name; an unknown name throws KeyNotFoundException.
        /// </summary>
        IReadOnlyDictionary<string, IRegion> Regions { get; }

        /// <summary>
        /// Navigates the region to the view registered under the source name. Does nothing when
        /// there is no such region.
        /// </summary>
        void RequestNavigate(string regionName, string source);

        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);

        /// <summary>
        /// Adds a view of the type, created by the container, to the region as soon as the region
        /// exists: now, or when it is created later.
        /// </summary>
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    /// <summary>
    /// Keeps the regions, one per ContentControl given a RegionManager.RegionName. Hosts created
    /// before the application attaches the region manager (those of the shell) become regions
    /// then; hosts created later become regions at once.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        private static readonly List<ContentControl> _pendingHosts = new List<ContentControl>();
        private static RegionManager _attached;

        private readonly IUnityContainer _container;
        private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();
        private readonly List<KeyValuePair<string, Type>> _registeredViews = new List<KeyValuePair<string, Type>>();

        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(null, RegionNameChanged));

        public static readonly DependencyProperty RegionContextProperty =
            DependencyProperty.RegisterAttached("RegionContext", typeof(object), typeof(RegionManager),
                new PropertyMetadata(null, RegionContextChanged));

        public RegionManager(IUnityContainer container)
        {
            _container = container;
        }

        public IReadOnlyDictionary<string, IRegion> Regions => _regions;

        public static string GetRegionName(DependencyObject obj)
        {
            return (string)obj.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject obj, string value)
        {
            obj.SetValue(RegionNameProperty, value);
        }

        public static object GetRegionContext(DependencyObject obj)
        {
            return obj.GetValue(RegionContextProperty);
        }

        public static void SetRegionContext(DependencyObject obj, object value)
        {
            obj.SetValue(RegionContextProperty, value);
        }

        public void RequestNavigate(string regionName, string source)
        {
            RequestNavigate(regionName, source, new NavigationParameters());
        }

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            if (_regions.TryGetValue(regionName, out var region))
            {
                ((Region)region).Navigate(new RegionNavigationJournalEntry(source, navigationParameters), false);
            }
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            _registeredViews.Add(new KeyValuePair<string, Type>(regionName, viewType));
            if (_regions.TryGetValue(regionName, out var region))
            {
                region.Add(_container.Resolve(viewType));
            }

            return this;
        }

        /// <summary>
        /// Makes regions of the hosts created so far and of every host created from now on.
        /// </summary>
        internal void AttachRegions()
        {
            _attached = this;
            foreach (var host in _pendingHosts)
            {
                CreateRegion(host);
            }

            _pendingHosts.Clear();
        }

        private void CreateRegion(ContentControl host)
        {
            var regionName = GetRegionName(host);
            var region = new Region(host, _container);
            _regions.Add(regionName, region);
            foreach (var registeredView in _registeredViews.Where(v => v.Key == regionName))
            {
                region.Add(_container.Resolve(registeredView.Value));
            }
        }

        private static void RegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (_attached != null)
            {
                _attached.CreateRegion((ContentControl)d);
            }
            else
            {
                _pendingHosts.Add((ContentControl)d);
            }
        }

        private static void RegionContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var region = _attached?._regions.Values.Cast<Region>().FirstOrDefault(r => r.Host == d);
            region?.UpdateContext();
        }
    }

    public static class RegionContext
    {
        private static readonly ConditionalWeakTable<FrameworkElement, ObservableObject<object>> _contexts =
            new ConditionalWeakTable<FrameworkElement, ObservableObject<object>>();

        /// <summary>
        /// The context of the view, set to its region host's RegionManager.RegionContext when the
        /// view is added and whenever that changes.
        /// </summary>
        public static ObservableObject<object> GetObservableContext(FrameworkElement view)
        {
            return _contexts.GetValue(view, _ => new ObservableObject<object>());
        }
    }
}
