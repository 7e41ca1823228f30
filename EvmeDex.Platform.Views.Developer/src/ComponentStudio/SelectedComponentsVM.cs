/*
 * Presents a docking-window view model over the checked subset of a shared descriptor collection.
 * A filtered, custom-sorted collection view shows only descriptors whose IsChecked is true. Each
 * change to that view rebuilds SelectedComponents from the full list and re-raises the derived
 * properties and command availability. The rename, duplicate and delete commands edit nothing
 * themselves: they publish the visible descriptors through the event aggregator for subscribers to
 * handle. Property edits are grouped for undo between BeginPropertyChangesCommand and
 * EndPropertyChangesCommand, and Dispose closes any group still open.
 */
using ActiproSoftware.Windows.Controls.Docking;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.LocalResources;

using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class SelectedComponentsVM : BindableBase, IComponentStudioDockingWindow, IDisposable
    {
        /// <summary>
        /// SelectionVariableAnswerTypes returns these answer value types when the first selected
        /// component is a MultiSelectVariable. The static instance itself is returned, so every
        /// caller receives the same list.
        /// </summary>
        private static readonly List<ValType> _allowedListAnswerValTypes = new List<ValType>() {
                ValType.RecordList,
                ValType.NumberList,
                ValType.TextList,
                ValType.DateList,
                ValType.TrueFalseList,
            };

        /// <summary>
        /// These are the scalar counterparts, returned when the first selected component is a
        /// SingleSelectVariable.
        /// </summary>
        private static readonly List<ValType> _allowedAnswerValTypes = new List<ValType>() {
                ValType.Number,
                ValType.Text,
                ValType.Date,
                ValType.TrueFalse,
                ValType.Record,
            };


        private bool _isActive;
		private bool _isOpen;
		private bool _isSelected;
		private TabLayoutKind _tabbedKind = TabLayoutKind.Horizontal;

        private IEventAggregator _eventAggregator;
        private IComponentRepository _componentRepository;
        private ObservableCollection<Component> _selectedComponents = new ObservableCollection<Component>();
        /// <summary>
        /// Holds the repository's open undo group. It is non-null only between BeginUndo and
        /// EndUndo, and InUndoGroup reports exactly that.
        /// </summary>
        private IDisposable _undoGroup;
        private bool _disposedValue = false;

        /// <summary>
        /// componentRepository is stored as given and is first used when an undo group is begun.
        /// </summary>
        public SelectedComponentsVM(Collection<IComponentDescriptorEx> componentList, IEventAggregator eventAggregator, IComponentRepository componentRepository)
        {
            if (componentList == null) throw new ArgumentNullException(nameof(componentList));
            if (eventAggregator == null) throw new ArgumentNullException(nameof(eventAggregator));

            _eventAggregator = eventAggregator;
            _componentRepository = componentRepository;

            ComponentList = componentList;

            // The filter keeps only checked descriptors. Live filtering starts off and is switched
            // by IsOpen. IsChecked is registered as the watched property, so toggling a checkbox
            // refilters the view while live filtering is on.
            ListCollectionView viewTemp = new ListCollectionView(ComponentList)
            {
                Filter = ComponentListFilter,
                IsLiveFiltering = false,
                CustomSort = new ComponentDescriptorExComparer()
            };
            viewTemp.LiveFilteringProperties.Add("IsChecked");
            ComponentListView = viewTemp;

            RenameComponentsCommand = new DelegateCommand(RenameComponents, CanRenameComponents);
            DuplicateComponentsCommand = new DelegateCommand(DuplicateComponents, CanDuplicateComponents);
            DeleteComponentsCommand = new DelegateCommand(DeleteComponents, CanDeleteComponents);
            RemoveComponentFromSelectionCommand = new DelegateCommand<IComponentDescriptorEx>(RemoveComponentFromSelection);
            BeginPropertyChangesCommand = new DelegateCommand(BeginPropertyChanges);
            EndPropertyChangesCommand = new DelegateCommand(EndPropertyChanges);

            // The view raises CollectionChanged when filtering adds or removes a descriptor, which
            // keeps SelectedComponents in step with check state. The explicit call below fills it
            // for descriptors already checked at construction.
            ComponentListView.CollectionChanged += ComponentListView_CollectionChanged;

            UpdateSelectedComponents();
        }

        private void ComponentListView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateSelectedComponents();
        }

        public DelegateCommand RenameComponentsCommand { get; private set; }
        /// <summary>
        /// These commands act on the filtered view, so a read-only window or an empty view (nothing
        /// checked) disables them. Setting IsReadOnly raises nothing, so availability is re-queried
        /// only on the next UpdateSelectedComponents.
        /// </summary>
        bool CanRenameComponents()
        {
            return !IsReadOnly && !ComponentListView.IsEmpty;
        }
        void RenameComponents()
        {
            // The condition is re-checked at execution time, not only through the command's
            // CanExecute.
            if (CanRenameComponents())
            {
                // Publishes the descriptors currently visible in the view, which are the checked
                // ones in the view's sort order; a subscriber does the renaming.
                _eventAggregator.GetEvent<RenameComponentsEvent>().Publish(new RenameComponentsEventParam(ComponentListView.Cast<IComponentDescriptor>()));
            }
        }

        public DelegateCommand DuplicateComponentsCommand { get; private set; }
        bool CanDuplicateComponents()
        {
            // Duplication is blocked if any selected descriptor is an ImageVariable, even when the
            // rest could be duplicated.
            return (!IsReadOnly && !ComponentListView.IsEmpty && !ComponentListView.Cast<IComponentDescriptorEx>().Any(d => d.DialogItemType.Equals(DialogItemType.ImageVariable)));
        }
        void DuplicateComponents()
        {
            if (CanDuplicateComponents())
            {
                _eventAggregator.GetEvent<DuplicateComponentsEvent>().Publish(ComponentListView.Cast<IComponentDescriptorEx>());
            }
        }

		
		#region DockingWindow members

		private const string EditableIcon = "/EvmeDex.Platform.Views.Developer;component/ComponentStudio/Images/properties.png";
		private static Uri PropertiesImageUri = new Uri(EditableIcon, UriKind.Relative);

		public bool InUndoGroup
        {
            get
            {
                return (_undoGroup != null);
            }
        }

		public bool IsActive
		{
			get
			{
				return _isActive;
			}
			set
			{
				if (_isActive != value)
				{
					_isActive = value;
					RaisePropertyChanged("IsActive");
				}
			}
		}

		public bool IsOpen
		{
			get
			{
				return _isOpen;
			}
			set
			{
				if (_isOpen != value)
				{
					_isOpen = value;
					RaisePropertyChanged("IsOpen");
					// Only while the window is open does toggling IsChecked move descriptors in or
					// out of the view and, through CollectionChanged, rebuild SelectedComponents.
					if (_isOpen)
						((ListCollectionView)ComponentListView).IsLiveFiltering = true;
					else
						((ListCollectionView)ComponentListView).IsLiveFiltering = false;
				}
			}
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				// Unlike the other setters, this one raises IsSelected even when the value is
				// unchanged.
				_isSelected = value;
				RaisePropertyChanged("IsSelected");
			}
		}

		public bool IsReadOnly { get; set; }
        
		public TabLayoutKind TabKind
        {
			get
			{
				return _tabbedKind;
			}
			set
			{
				if (value != _tabbedKind)
				{
					_tabbedKind = value;
					RaisePropertyChanged("TabKind");
				}
			}
		}

		public string TabTitle
		{
			get
			{
				return ComponentManagerViewResources.SelectedComponentsTabTitle;
			}
		}

		public Uri TabImage
		{
			get
			{
				return PropertiesImageUri;
			}
		}

        /// <summary>
        /// The result is decided by the first selected component alone. A SingleSelectVariable
        /// gives the five scalar types, a MultiSelectVariable gives the five list types, and
        /// anything else or an empty selection gives null.
        /// </summary>
        public List<ValType> SelectionVariableAnswerTypes
        {
            get
            {
                var firstSelectedComponent = SelectedComponents.FirstOrDefault();
                if (firstSelectedComponent is SingleSelectVariable)
                {
                    return _allowedAnswerValTypes;
                }
                else if (firstSelectedComponent is MultiSelectVariable)
                {
                    return _allowedListAnswerValTypes;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Every component's CompType is compared with the first one's; an empty selection counts
        /// as all the same type.
        /// </summary>
        public bool AreSelectedComponentsAllSameType
        {
            get
            {
                var firstComponent = this.SelectedComponents.FirstOrDefault();
                if (firstComponent == null)
                    return true;
                else
                    return this.SelectedComponents.All(c => c.CompType == firstComponent.CompType);
            }
        }
        #endregion

        #region Public properties

        public DelegateCommand DeleteComponentsCommand { get; private set; }

        bool CanDeleteComponents()
        {

            return (!IsReadOnly && ComponentListView.IsEmpty == false);
        }

        void DeleteComponents()
        {
            if (CanDeleteComponents())
            {
                // The argument is a deferred Cast over the live view, not a copy. It reflects the
                // view as it stands when a subscriber enumerates it.
                _eventAggregator.GetEvent<DeleteComponentsEvent>().Publish(ComponentListView.Cast<IComponentDescriptorEx>());
            }
        }

		public DelegateCommand<IComponentDescriptorEx> RemoveComponentFromSelectionCommand { get; private set; }

		/// <summary>
		/// Unchecking the descriptor is the whole removal. With live filtering on, the view then
		/// drops it and SelectedComponents is rebuilt. A null argument is ignored.
		/// </summary>
		void RemoveComponentFromSelection(IComponentDescriptorEx descriptor)
		{
			if (descriptor != null)
			{
				descriptor.IsChecked = false;
			}
		}

		public DelegateCommand BeginPropertyChangesCommand { get; private set; }
        void BeginPropertyChanges()
        {
            BeginUndo();
        }

        public DelegateCommand EndPropertyChangesCommand { get; private set; }
        void EndPropertyChanges()
        {
            EndUndo();
        }

        #endregion
        void BeginUndo()
        {
            // The IDisposable returned by the repository stands for the open group, and the group
            // ends when it is disposed in EndUndo.
            _undoGroup = _componentRepository.UndoGroup(ComponentManagerViewResources.MultiplePropertiesModified);
        }
        void EndUndo()
        {
            if (_undoGroup != null)
            {
                // The field is cleared before Dispose, so InUndoGroup already reads false while
                // the group closes, and a repeated EndUndo does nothing even if Dispose throws.
                var undoGroup = _undoGroup;
                _undoGroup = null;
                undoGroup.Dispose();
            }
        }
        /// <summary>
        /// Only the disposing path ends an open undo group. The flag makes any later Dispose call
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    EndUndo();
                }
                _disposedValue = true;
            }
        }
        #region IDisposable Support
        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
        /// <summary>
        /// Replacing the instance raises both this property and AreSelectedComponentsAllSameType.
        /// UpdateSelectedComponents never replaces it; it refills the same collection.
        /// </summary>
        public ObservableCollection<Component> SelectedComponents
        {
            get
            {
                return _selectedComponents;
            }
            set
            {
                if (_selectedComponents != value)
                {
                    _selectedComponents = value;
                    RaisePropertyChanged(nameof(AreSelectedComponentsAllSameType));
                    RaisePropertyChanged(nameof(SelectedComponents));
                }
            }
        }

        void UpdateSelectedComponents()
        {
            // Reads the full list rather than the view, so SelectedComponents follows the list's
            // order, not the view's sort. A null IsChecked counts as unchecked, and
            // GetComponent(true) maps each checked descriptor to its component.
            var selComponents = ComponentList
                .Where(c => c.IsChecked.HasValue && c.IsChecked.Value)
                .Select(c => c.GetComponent(true));

            // The collection instance is kept and refilled rather than replaced, so bindings to
            // SelectedComponents see the change through collection notifications;
            // the dependent properties are raised after the refill.
            SelectedComponents.Clear();
            foreach (var comp in selComponents)
            {
                SelectedComponents.Add(comp);
            }
            RaisePropertyChanged(nameof(AreSelectedComponentsAllSameType));
            RaisePropertyChanged(nameof(SelectionVariableAnswerTypes));
            // Command availability depends on what the view contains, so each rebuild re-queries
            // all three guarded commands.
            RenameComponentsCommand.RaiseCanExecuteChanged();
            DuplicateComponentsCommand.RaiseCanExecuteChanged();
            DeleteComponentsCommand.RaiseCanExecuteChanged();

        }

        Collection<IComponentDescriptorEx> ComponentList { get; set; }

		public ICollectionView ComponentListView { get; private set; }

        /// <summary>
        /// A null item casts to null and is excluded, and a null IsChecked is treated as unchecked.
        /// </summary>
        private bool ComponentListFilter(object component) {
            var props = (ICheckableListItem)(IComponentDescriptorEx)component;
            if (props == null) return false;
            return props.IsChecked.GetValueOrDefault() == true;
        }
    }
}
