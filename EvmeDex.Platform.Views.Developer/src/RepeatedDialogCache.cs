/*
 * Caches the repeated dialog descriptors loaded from the repository helper and raises
 * RepeatedDialogsChanged only when the loaded list differs from the cached one. The cache starts
 * as an empty list. Initialize, and every ComponentCollectionChangedEvent published through the
 * aggregator, call GetRepeatedDialogs, which loads asynchronously and passes the result to
 * UpdateRepeatedDialogs. isNonRepeatedDialog reads whatever the last completed load left in the
 * cache.
 */
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Views.Developer
{
    public class RepeatedDialogCache : IRepeatedDialogCache
    {
        private IRepeatFieldRepositoryHelper _repositoryHelper;
        private IUserNotification _exceptionNotifier;
        private IEventAggregator _eventAggregator;

        private IEnumerable<IComponentDescriptor> _repeatedDialogs;
        public RepeatedDialogCache(IRepeatFieldRepositoryHelper repositoryHelper, IEventAggregator eventAggregator, IUserNotification exceptionNotifier)
        {
            _repositoryHelper = repositoryHelper;
            _exceptionNotifier = exceptionNotifier;
            _repeatedDialogs = new List<IComponentDescriptor>();

            _eventAggregator = eventAggregator;
            // The subscription is made in the constructor, so refreshes on collection changes can
            // start even before Initialize is called.
            _eventAggregator.GetEvent<ComponentCollectionChangedEvent>().Subscribe(repositoryHelper_RefreshComponents);
        }

        public void Initialize()
        {
            GetRepeatedDialogs();
        }

        private void repositoryHelper_RefreshComponents(EvmeDex.Platform.Components.ComponentCollectionChangedEventArgs events)
        {
            GetRepeatedDialogs();
        }

        public event EventHandler RepeatedDialogsChanged;

        public IEnumerable<IComponentDescriptor> RepeatedDialogs
        {
            get { return _repeatedDialogs; }
            private set
            {
                _repeatedDialogs = value;
                // The setter raises the event on every assignment, so UpdateRepeatedDialogs is
                // what prevents notifications when nothing changed.
                this.RepeatedDialogsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool isNonRepeatedDialog(string dlgName)
        {
            var comparer = new ComparerOfIComponentDescriptor();
            // Takes every M_VARIABLE_LIST descriptor and removes those the comparer matches in the
            // cache. For example, if lists A, B and C exist and B is cached as repeated, then A
            // and C count as non-repeated.
            var nonRepeatedDlgs = _repositoryHelper.GetComponentDescriptorsByType(EvmeDex.Platform.Components.CompMask.M_VARIABLE_LIST, "Name").Items.Except(RepeatedDialogs, comparer);

            // The name is compared with ==, so the match is exact and case-sensitive.
            return nonRepeatedDlgs.Any(x => x.Name == dlgName);
        }

        /// <summary>
        /// Callers cannot await this method, so the cache may still hold the old list right after
        /// Initialize returns. Load failures are caught here and passed to the notifier instead of
        /// being thrown.
        /// </summary>
        public async void GetRepeatedDialogs()
        {
            try
            {
                var repeatedDlgs = await _repositoryHelper.GetRepeatedDialogsAsync();
                // A null result leaves the cache unchanged. ToList fixes the sequence so that the
                // Count and Zip calls below enumerate it only once.
                if (repeatedDlgs != null)
                { UpdateRepeatedDialogs(repeatedDlgs.ToList()); }
            }
            catch (Exception ex)
            {
                _exceptionNotifier.RaiseNotificationRequestOfException(ex);
            }
        }

        public void UpdateRepeatedDialogs(IEnumerable<IComponentDescriptor> newRepeatedDlgs)
        {
            ComparerOfIComponentDescriptor comparer = new ComparerOfIComponentDescriptor();
            bool isToUpdate = false;

            if (this.RepeatedDialogs.Count() != newRepeatedDlgs.Count())
            { isToUpdate = true; }
            else
            {
                // With equal lengths, items are compared pairwise in order, so a reordering also
                // counts as a change. For example, [A,B] against [B,A] fails at the first pair and
                // replaces the cache.
                isToUpdate = this.RepeatedDialogs.Zip(newRepeatedDlgs, (first, second) => comparer.Equals(first, second)).Any(x => x == false);
            }

            if (isToUpdate)
            { this.RepeatedDialogs = newRepeatedDlgs; }
        }
    }
}
