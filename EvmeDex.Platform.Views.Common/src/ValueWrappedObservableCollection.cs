using EvmeDex.Platform.Views.Common.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace EvmeDex.Platform.Views.Common
{
    /// <summary>
    /// Wraps source collection to make it eligible for binding in the UI.
    /// </summary>
    /// <typeparam name="TValue">The type of source collection, the value of which needs to be wrapped.</typeparam>
    /// <typeparam name="TValueWrapper">The type of value that implements <see cref="IValueWrapper{TValue}"/>."/></typeparam>
    public class ValueWrappedObservableCollection<TValue, TValueWrapper> : IDisposable
          where TValueWrapper : class, IValueWrapper<TValue>
    {
        #region Private Members

        private readonly Func<TValueWrapper> _valueWrapperConstructor;
        private ObservableCollection<TValueWrapper> _wrappedCollection;
        private ObservableCollection<TValue> _sourceCollection;
        private TValueWrapper _newRow;
        private bool disposedValue;

        #endregion Private Members

        #region Ctor

        /// <summary>
        /// Initializes a new instance of <see cref="ValueWrappedObservableCollection{TValue, TValueWrapper}"/>.
        /// </summary>
        /// <param name="valueWrapperConstructor">The delegate to the constructor of <see cref="TValueWrapper"/>.</param>
        /// <exception cref="ArgumentNullException">When <paramref name="valueWrapperConstructor"/> is null.</exception>
        public ValueWrappedObservableCollection(Func<TValueWrapper> valueWrapperConstructor)
        {
            _valueWrapperConstructor = valueWrapperConstructor ?? throw new ArgumentNullException(nameof(valueWrapperConstructor));
        }

        #endregion Ctor

        #region Public Properties

        /// <summary>
        /// Provides the caller with a way to add validation. Every time the underlying value is changed and there is any error,
        /// this action should be invoked.
        /// </summary>
        public Action OwnerValidation { private get; set; }

        /// <summary>
        /// Sometimes a different action needs to be performed when adding to source collection.
        /// </summary>
        /// <value>Add to source collection callback.</value>
        public Action<TValue> AddToSourceCollectionCallback { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Initializes the wrapper.
        /// </summary>
        /// <param name="sourceCollection">The source collection, the values from which need to get wrapped.</param>
        /// <param name="ownerValidation">The delegate that can perform owner-specific validation. This is to continue the flow.
        /// Each time the collection or underlying value changes, this action get invoked.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void Initialize(ObservableCollection<TValue> sourceCollection, Action ownerValidation)
        {
            if (sourceCollection == null)
            {
                throw new ArgumentNullException(nameof(sourceCollection));
            }
            OwnerValidation = ownerValidation;

            // Initialize can be called again (a Reset does so), so the old handlers are removed
            // first to avoid double subscriptions.
            if (_sourceCollection != null)
            {
                _sourceCollection.CollectionChanged -= SourceCollection_CollectionChanged;
            } // If not null assume it subscribed

            if (_wrappedCollection != null)
            {
                _wrappedCollection.CollectionChanged -= WrappedCollection_CollectionChanged;
            } // If not null assume it subscribed.

            _sourceCollection = sourceCollection;
            // Subscribe to CollectionChanged event
            _sourceCollection.CollectionChanged += SourceCollection_CollectionChanged;
            // Each source value gets its own wrapper, in the same order, so wrapper index i always
            // maps to source index i.
            _wrappedCollection = new ObservableCollection<TValueWrapper>(_sourceCollection.Select(x =>
            {
                var wrapper = _valueWrapperConstructor();
                wrapper.Value = x;
                wrapper.ValueChangedAction = WrappedValueChanged;
                wrapper.OwnerValidation = OwnerValidation;
                return wrapper;
            }));

            // The trailing blank row is appended after the wrapped rows, so the wrapped list holds
            // one more row than the source.
            AddNewRow();

            OwnerValidation?.Invoke();

            // Subscribe to CollectionChanged event
            _wrappedCollection.CollectionChanged += WrappedCollection_CollectionChanged;
        }

        /// <summary>
        /// Fires on the first property change of a blank row's value; the value joins the source
        /// only then, and the handler removes itself so it is added once.
        /// </summary>
        private void ValueWrappedObservableCollection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is INotifyPropertyChanged)
            {
                ((INotifyPropertyChanged)sender).PropertyChanged -= ValueWrappedObservableCollection_PropertyChanged;
                if (AddToSourceCollectionCallback != null)
                    AddToSourceCollectionCallback((TValue)sender);
                else
                    _sourceCollection.Add((TValue)sender);
            }
        }

        /// <summary>
        /// The collection of wrapped values.
        /// </summary>
        public ObservableCollection<TValueWrapper> WrappedCollection
        {
            get { return _wrappedCollection; }
        }

        #endregion Public Methods

        #region Private Methods

        private void WrappedValueChanged(IValueWrapper<TValue> obj)
        {
            TValueWrapper wrapper = obj as TValueWrapper;
            if (wrapper == null)
            {
                throw new ArgumentException("UnexpectedType");
            }

            // Detached while writing back so the assignment does not come round as a Replace and
            // rebuild the wrapper being edited.
            _sourceCollection.CollectionChanged -= SourceCollection_CollectionChanged;

            // Assumes the edited wrapper sits at the same index as its value in the source; the
            // blank last row has no source entry at that index.
            var index = WrappedCollection.IndexOf(wrapper);

            // Only writes when the wrapper differs, so an unchanged edit raises no change on the
            // source.
            if (index < _sourceCollection.Count && !WrappedCollection[index].IsEqualTo(_sourceCollection[index]))
            {
                _sourceCollection[index] = WrappedCollection[index].Value;
            }

            _sourceCollection.CollectionChanged += SourceCollection_CollectionChanged;

            // The blank row's value joins the source once the handler is back, so the source
            // handler keeps that row and appends a new blank one.
            if (index == _sourceCollection.Count)
                (AddToSourceCollectionCallback ?? _sourceCollection.Add)(wrapper.Value);
        }

        /// <summary>
        /// Mirrors grid edits into the source; the source handler is detached in each branch so the
        /// change is not echoed back.
        /// </summary>
        private void WrappedCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Move:
                    _sourceCollection.CollectionChanged -= SourceCollection_CollectionChanged;
                    _sourceCollection.Move(e.OldStartingIndex, e.NewStartingIndex);
                    _sourceCollection.CollectionChanged += SourceCollection_CollectionChanged;
                    break;

                case NotifyCollectionChangedAction.Remove:
                    _sourceCollection.CollectionChanged -= SourceCollection_CollectionChanged;
                    _sourceCollection.RemoveAt(e.OldStartingIndex);
                    _sourceCollection.CollectionChanged += SourceCollection_CollectionChanged;
                    break;

                case NotifyCollectionChangedAction.Replace:
                    // No detach here, so the source raises Remove and Add, which the source
                    // handler applies back to the wrapped list.
                    _sourceCollection.RemoveAt(e.OldStartingIndex);
                    _sourceCollection.Insert(e.NewStartingIndex, ((TValueWrapper)e.NewItems[0]).Value);
                    break;

                case NotifyCollectionChangedAction.Add:
                    _sourceCollection.CollectionChanged -= SourceCollection_CollectionChanged;
                    // The grid has already inserted the wrappers, so each new wrapper's value is
                    // copied into the source at the same index, then rewired to this collection's
                    // callbacks.
                    int indexToInsert = e.NewStartingIndex;
                    foreach (object newItem in e.NewItems)
                    {
                        var wrappedItem = (TValueWrapper)newItem;
                        var valueItem = _wrappedCollection[indexToInsert];
                        _sourceCollection.Insert(indexToInsert, valueItem.Value);
                        _wrappedCollection[indexToInsert].Value = _sourceCollection[indexToInsert];
                        _wrappedCollection[indexToInsert].ValueChangedAction = WrappedValueChanged;
                        _wrappedCollection[indexToInsert].OwnerValidation = OwnerValidation;
                        indexToInsert++;
                    }
                    _sourceCollection.CollectionChanged += SourceCollection_CollectionChanged;
                    break;
            }

            // Validate after each change - just to populate errors
            OwnerValidation?.Invoke();
        }

        /// <summary>
        /// The blank row is never in the source; it stays in the wrapped list so the grid always
        /// offers a place for a new entry.
        /// </summary>
        private void AddNewRow()
        {
            _newRow = _valueWrapperConstructor();
            _newRow.ValueChangedAction = WrappedValueChanged;
            _newRow.OwnerValidation = OwnerValidation;
            // Do not add these rows to source collection
            if (_newRow.Value is INotifyPropertyChanged)
            {
                // Wait until PropertyChanged is raised then add this row to source collection
                ((INotifyPropertyChanged)_newRow.Value).PropertyChanged += ValueWrappedObservableCollection_PropertyChanged;
            }
            _wrappedCollection.Add(_newRow);
        }

        /// <summary>
        /// Mirrors source changes into the wrapped list; the wrapped handler is detached for the
        /// whole switch so nothing is written back.
        /// </summary>
        private void SourceCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // At this level we can't have a element in _sourceCollection UI collection. We can always add as many UI Collections
            // as there are in the upper level
            WrappedCollection.CollectionChanged -= WrappedCollection_CollectionChanged;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Move:
                    WrappedCollection.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    var value = (INotifyPropertyChanged)WrappedCollection[e.OldStartingIndex];
                    if (value != null) value.PropertyChanged -= ValueWrappedObservableCollection_PropertyChanged;
                    WrappedCollection.RemoveAt(e.OldStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Add:
                    int indexToInsert = e.NewStartingIndex;
                    foreach (TValue newItem in e.NewItems)
                    {
                        // An insert at the blank row's index fills that row with the value instead
                        // of adding a new wrapper.
                        if (indexToInsert == WrappedCollection.Count - 1)
                        {
                            WrappedCollection[indexToInsert].Value = newItem;
                        }
                        else
                        {
                            var wrappedItem = _valueWrapperConstructor();
                            wrappedItem.Value = newItem;
                            wrappedItem.ValueChangedAction = WrappedValueChanged;
                            wrappedItem.OwnerValidation = OwnerValidation;
                            if (indexToInsert < WrappedCollection.Count - 1)
                                WrappedCollection.Insert(indexToInsert, wrappedItem);
                            else
                                WrappedCollection.Add(wrappedItem);
                        }
                        indexToInsert++;
                    }
                    // When the wrapped collection has no spare row left, append a new one so that it always keeps N + 1 rows,
                    // where N is the count of elements in the source collection.
                    if (_sourceCollection.Count == WrappedCollection.Count)
                    {
                        AddNewRow();
                    }

                    break;

                case NotifyCollectionChangedAction.Replace:
                    indexToInsert = e.NewStartingIndex;
                    if (indexToInsert != -1)
                    {
                        foreach (TValue newItem in e.NewItems)
                        {
                            // Each replaced wrapper is rebuilt from the source's current value at
                            // that index, which already holds the new item.
                            WrappedCollection.RemoveAt(indexToInsert);
                            // Add the new item
                            var wrappedItem = _valueWrapperConstructor();
                            wrappedItem.Value = _sourceCollection[indexToInsert];
                            wrappedItem.ValueChangedAction = WrappedValueChanged;
                            wrappedItem.OwnerValidation = OwnerValidation;
                            WrappedCollection.Insert(indexToInsert, wrappedItem);
                            indexToInsert++;
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A Reset carries no item details, so the whole wrapped list is rebuilt from
                    // the source. Initialize subscribes the new list and validates, so the steps
                    // below are not repeated.
                    Initialize(_sourceCollection, OwnerValidation);
                    return;
            }
            // Validate after each change - just to populate errors
            WrappedCollection.CollectionChanged += WrappedCollection_CollectionChanged;
            OwnerValidation?.Invoke();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Unsubscribe from all events
                    if (_sourceCollection != null)
                        _sourceCollection.CollectionChanged -= SourceCollection_CollectionChanged;

                    if (_wrappedCollection != null)
                    {
                        foreach (TValueWrapper wrapper in _wrappedCollection)
                        {
                            // Each wrapper is detached from the add-on-first-change handler and
                            // disposed if it is IDisposable.
                            var notify = (INotifyPropertyChanged)wrapper;
                            if (notify != null)
                                notify.PropertyChanged -= ValueWrappedObservableCollection_PropertyChanged;
                            var disposable = wrapper as IDisposable;
                            if (disposable != null) disposable.Dispose();
                        }
                        _wrappedCollection.CollectionChanged -= WrappedCollection_CollectionChanged;
                        _wrappedCollection.Clear();
                        _wrappedCollection = null;
                    }
                    // The blank row is also held in the wrapped list; it is disposed here as well.
                    var newrowDisposable = _newRow as IDisposable;
                    if (newrowDisposable != null) newrowDisposable.Dispose();
                    _newRow = null;
                    OwnerValidation = null;
                    AddToSourceCollectionCallback = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion Private Methods
    }
}
