// Stand-in for Prism 7 (WPF), which is not available here: a region on a ContentControl and its
// navigation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace Prism.Regions
{
    public interface IRegion
    {
        IEnumerable<object> Views { get; }

        IEnumerable<object> ActiveViews { get; }

        IRegionNavigationService NavigationService { get; }

        /// <summary>
        /// Adds the view; the first view added to a region without an active view is activated.
        /// </summary>
        void Add(object view);

        void Activate(object view);

        void Deactivate(object view);

        void Remove(object view);
    }

    /// <summary>
    /// A region hosted by a ContentControl: it holds views and shows its one active view as the
    /// host's Content. Deactivated views stay in Views. IActiveAware.IsActive is set on a view and
    /// on its DataContext as they become active or inactive.
    /// </summary>
    internal class Region : IRegion, IRegionNavigationService
    {
        private readonly List<object> _views = new List<object>();
        private readonly IUnityContainer _container;
        private object _activeView;

        public Region(ContentControl host, IUnityContainer container)
        {
            Host = host;
            _container = container;
            Journal = new RegionNavigationJournal(this);
        }

        public ContentControl Host { get; }

        public IEnumerable<object> Views => _views.ToArray();

        public IEnumerable<object> ActiveViews => _activeView == null ? new object[0] : new[] { _activeView };

        public IRegionNavigationService NavigationService => this;

        public RegionNavigationJournal Journal { get; }

        public void Add(object view)
        {
            _views.Add(view);
            UpdateContext(view);
            if (_activeView == null)
            {
                Activate(view);
            }
        }

        public void Activate(object view)
        {
            if (_activeView == view)
            {
                return;
            }

            var oldView = _activeView;
            _activeView = view;
            Host.Content = view;
            if (oldView != null)
            {
                SetIsActive(oldView, false);
            }

            SetIsActive(view, true);
        }

        public void Deactivate(object view)
        {
            if (_activeView != view)
            {
                return;
            }

            _activeView = null;
            Host.Content = null;
            SetIsActive(view, false);
        }

        public void Remove(object view)
        {
            Deactivate(view);
            _views.Remove(view);
        }

        /// <summary>
        /// Gives each view the host's RegionManager.RegionContext as its observable context.
        /// </summary>
        internal void UpdateContext()
        {
            foreach (var view in _views)
            {
                UpdateContext(view);
            }
        }

        /// <summary>
        /// Navigates to the view named by the source: OnNavigatedFrom on the active view, then a
        /// view of that type name already in the region that is a navigation target (one whose
        /// view and DataContext are not INavigationAware counts as one), or else a new one
        /// registered for navigation under that name; it is activated, recorded in the journal
        /// unless IJournalAware says not to, and gets OnNavigatedTo. An exception stops the
        /// navigation and does not escape: Prism reports it only to a callback, which the program
        /// never passes.
        /// </summary>
        internal void Navigate(RegionNavigationJournalEntry entry, bool goingBack)
        {
            try
            {
                var source = entry.Uri.OriginalString;
                var context = new NavigationContext(this, entry.Parameters);
                foreach (var activeView in ActiveViews)
                {
                    foreach (var part in Parts<INavigationAware>(activeView))
                    {
                        part.OnNavigatedFrom(context);
                    }
                }

                var view = _views.FirstOrDefault(v => (v.GetType().Name == source || v.GetType().FullName == source)
                    && Parts<INavigationAware>(v).Select(p => p.IsNavigationTarget(context)).DefaultIfEmpty(true).First());
                if (view == null)
                {
                    if (!_container.IsRegistered(typeof(object), source))
                    {
                        throw new KeyNotFoundException("No view is registered for navigation as " + source);
                    }

                    view = _container.Resolve<object>(source);
                    Add(view);
                }

                Activate(view);
                if (Parts<IJournalAware>(view).Select(p => p.PersistInHistory()).DefaultIfEmpty(true).First())
                {
                    Journal.Record(entry, goingBack);
                }

                foreach (var part in Parts<INavigationAware>(view))
                {
                    part.OnNavigatedTo(context);
                }
            }
            catch (Exception)
            {
            }
        }

        private void UpdateContext(object view)
        {
            if (view is FrameworkElement element)
            {
                RegionContext.GetObservableContext(element).Value = RegionManager.GetRegionContext(Host);
            }
        }

        private static void SetIsActive(object view, bool isActive)
        {
            foreach (var part in Parts<IActiveAware>(view))
            {
                part.IsActive = isActive;
            }
        }

        /// <summary>
        /// The view and then its DataContext, each where it implements T.
        /// </summary>
        private static IEnumerable<T> Parts<T>(object view) where T : class
        {
            if (view is T viewPart)
            {
                yield return viewPart;
            }

            if (view is FrameworkElement element && element.DataContext is T dataContextPart)
            {
                yield return dataContextPart;
            }
        }
    }
}
