/*
 * Keeps an observable list of the dialogs that can be linked. The whole list is reloaded from the
 * repository helper each time a component collection change event is published, and lookups by
 * name check against that list.
 */
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    public class LinkableDialogsCache : ILinkableDialogsCache
    {
        private ILinkableDialogsRepositoryHelper _repositoryHelper;
        private ObservableCollection<IComponentDescriptor> _linkableDialogs = new ObservableCollection<IComponentDescriptor>();

        public LinkableDialogsCache(ILinkableDialogsRepositoryHelper helper, IEventAggregator eventAggregator)
        {
            _repositoryHelper = helper;
            eventAggregator.GetEvent<ComponentCollectionChangedEvent>().Subscribe(_repositoryHelper_RepositoryChanged);
        }

        private async void _repositoryHelper_RepositoryChanged(EventArgs e)
        {
            await UpdateLinkedDialogsAsync();
        }

        public ObservableCollection<IComponentDescriptor> LinkableDialogs
        {
            get { return _linkableDialogs; }
        }

        public async Task UpdateLinkedDialogsAsync()
        {
            var linkables = (await _repositoryHelper.GetLinkableDialogsAsync(null))?.Items;
            // The collection is cleared and refilled in place, so views bound to this same
            // instance see the new contents without rebinding.
            _linkableDialogs.Clear();
            _linkableDialogs.AddRange(linkables);
        }

        public bool IsLinkableDialog(string dialogName)
        {
            // String equality here is ordinal and case-sensitive; a name that has not been loaded
            // yet reports false.
            return _linkableDialogs.FirstOrDefault(d => d.Name == dialogName) != null;
        }
    }
}
