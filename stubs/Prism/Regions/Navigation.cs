// Stand-in for Prism 7 (WPF), which is not available here: navigation parameters, context,
// the navigation-aware interfaces and the region's journal.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Prism.Regions
{
    /// <summary>
    /// Named values passed to the navigation target, enumerated in the order they were added.
    /// </summary>
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value)
        {
            _entries.Add(new KeyValuePair<string, object>(key, value));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, NavigationParameters parameters)
        {
            NavigationService = navigationService;
            Parameters = parameters;
        }

        /// <summary>
        /// The navigation service of the region navigated in; its journal goes back.
        /// </summary>
        public IRegionNavigationService NavigationService { get; }

        public NavigationParameters Parameters { get; }
    }

    /// <summary>
    /// Implemented by a view or its view model to take part in navigation.
    /// </summary>
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        /// <summary>
        /// True lets navigation reuse this view, already in the region, instead of creating one.
        /// </summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IJournalAware
    {
        /// <summary>
        /// False keeps navigations to this view out of the region's journal.
        /// </summary>
        bool PersistInHistory();
    }

    public interface IRegionNavigationService
    {
        RegionNavigationJournal Journal { get; }
    }

    /// <summary>
    /// One recorded navigation: the view name navigated to and the parameters it was given.
    /// </summary>
    public class RegionNavigationJournalEntry
    {
        internal RegionNavigationJournalEntry(string source, NavigationParameters parameters)
        {
            Uri = new Uri(source, UriKind.Relative);
            Parameters = parameters;
        }

        public Uri Uri { get; }

        internal NavigationParameters Parameters { get; }
    }

    /// <summary>
    /// The navigations of one region. CurrentEntry is null until the first navigation, and only
    /// navigation changes it.
    /// </summary>
    public class RegionNavigationJournal
    {
        private readonly Stack<RegionNavigationJournalEntry> _backStack = new Stack<RegionNavigationJournalEntry>();
        private readonly Region _region;

        internal RegionNavigationJournal(Region region)
        {
            _region = region;
        }

        public RegionNavigationJournalEntry CurrentEntry { get; private set; }

        /// <summary>
        /// Navigates again to the previous entry, with that entry's parameters. Does nothing when
        /// there is no previous entry.
        /// </summary>
        public void GoBack()
        {
            if (_backStack.Count > 0)
            {
                _region.Navigate(_backStack.Peek(), true);
            }
        }

        /// <summary>
        /// Called by the region once a navigation has shown its view.
        /// </summary>
        internal void Record(RegionNavigationJournalEntry entry, bool goingBack)
        {
            if (goingBack)
            {
                _backStack.Pop();
            }
            else if (CurrentEntry != null)
            {
                _backStack.Push(CurrentEntry);
            }

            CurrentEntry = entry;
        }
    }
}
