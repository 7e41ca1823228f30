/*
 * Keeps a bindable list of wrappers in step with a source ObservableCollection, plus one blank
 * wrapper where a user can enter a new value. Initialize builds the wrappers and subscribes to
 * both collections. Source changes are copied into the wrapper list, and wrapper-list moves and
 * removals are copied back. Value edits reach the source through WrappedValueChanged, which moves
 * a valid blank row into the source and appends a fresh one. Each handler detaches the opposite
 * handler while it edits, so a change is not echoed back.
 */
using EvmeDex.Platform.Views.Common.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace EvmeDex.Platform.Views.Common
{
    /// <summary>
    /// Wraps the source collection to make it bindable in UI, also to handle the Add new value intricacy
    /// </summary>
    /// <typeparam name="TValue">The type of the source collection.</typeparam>
    /// <typeparam name="TWrappedValue">The type of the wrapped value.</typeparam>
    public class ValueWrappedObservableCollectionWithAddBehavior<TValue, TWrappedValue> : IDisposable where TWrappedValue : class, IValueWrapper<TValue>
    {
        #region Private Members

        /// <summary>
        /// Holds one wrapper per source item, in source order, plus the blank row created at
        /// Initialize or Reset.
        /// </summary>
        private ObservableCollection<TWrappedValue> _wrappedCollection;
        private ObservableCollection<TValue> _sourceCollection;
        /// <summary>
        /// Cached once so every wrapper gets the same delegate instance.
        /// </summary>
        private Action<IValueWrapper<TValue>> _valueChangedAction;
        /// <summary>
        /// Called with null around each value edit; the returned disposable is disposed after the
        /// source update, so those edits fall in one group. Initialize must set it before any
        /// wrapper value changes.
        /// </summary>
        private Func<string, IDisposable> _getUndoGroup;
        private Func<TWrappedValue> _activator;
        private bool _disposedValue;

        #endregion Private Members

        #region Ctor

        public ValueWrappedObservableCollectionWithAddBehavior()
        {
            _valueChangedAction = WrappedValueChanged;
        }

        #endregion Ctor

        #region Public Methods

        /// <summary>
        /// Initializes the specified source collection.
        /// </summary>
        /// <param name="sourceCollection">The source collection.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void Initialize(ObservableCollection<TValue> sourceCollection, Func<string, IDisposable> getUndoGroup, Func<TWrappedValue> activator)
        {
            // Calling Initialize again detaches from the previous lists before switching, so old
            // collections no longer drive this instance.
            if (_sourceCollection != null)
                _sourceCollection.CollectionChanged -= SourceCollection_CollectionChanged;

            if (_wrappedCollection != null)
            {
                _wrappedCollection.CollectionChanged -= WrappedCollection_CollectionChanged;
            } // If not null assume it subscribed.

            _sourceCollection = sourceCollection;
            // Subscribe to CollectionChanged event
            _sourceCollection.CollectionChanged += SourceCollection_CollectionChanged;
            _getUndoGroup = getUndoGroup;
            _activator = activator ?? throw new ArgumentNullException(nameof(activator));

            // The blank row is added by the collection initializer before the wrapper handler is
            // attached, so building the list sends nothing back to the source; three source items
            // give four wrappers.
            _wrappedCollection = new ObservableCollection<TWrappedValue>(_sourceCollection.Select(x =>
            {
                return CreateWrappedValue(x);
            }))
            {
                // Add the last row
                CreateWrappedValue()
            };

            // Subscribe to CollectionChanged event
            _wrappedCollection.CollectionChanged += WrappedCollection_CollectionChanged;
        }

        public ObservableCollection<TWrappedValue> WrappedCollection
        {
            get { return _wrappedCollection; }
        }

        #endregion Public Methods

        #region Private Methods

        private void WrappedValueChanged(IValueWrapper<TValue> obj)
        {
            TWrappedValue wrapper = obj as TWrappedValue;
            if (wrapper == null)
            {
                throw new ArgumentException("UnexpectedType");
            }

            // Both handlers are detached so the edits below do not echo; without this, the source
            // Add would make the source handler insert a second wrapper for the same value.
            _sourceCollection.CollectionChanged -= SourceCollection_CollectionChanged;
            WrappedCollection.CollectionChanged -= WrappedCollection_CollectionChanged;
            using (_getUndoGroup(null))
            {
                var index = WrappedCollection.IndexOf(wrapper);
                // A wrapper not in the list gives index -1 and changes nothing. The last row joins
                // the source only once IsValid holds: with two source items, a valid edit at index
                // 2 makes the source three items and appends a fresh blank row at index 3. An
                // invalid blank row stays out of the source.
                if (index == WrappedCollection.Count - 1 && wrapper.IsValid())
                {
                    _sourceCollection.Add(wrapper.Value);
                    _wrappedCollection.Add(CreateWrappedValue());
                }
                else if (index >= 0 && index < WrappedCollection.Count - 1)
                {
                    // Rows above the blank row write back only when IsEqualTo reports a
                    // difference, which avoids a Replace on the source for unchanged values.
                    if (!WrappedCollection[index].IsEqualTo(_sourceCollection[index]))
                        _sourceCollection[index] = WrappedCollection[index].Value;
                }
            }

            _sourceCollection.CollectionChanged += SourceCollection_CollectionChanged;
            WrappedCollection.CollectionChanged += WrappedCollection_CollectionChanged;
        }

        private void WrappedCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _sourceCollection.CollectionChanged -= SourceCollection_CollectionChanged;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Move:
                    // Moves and removals involving the blank row, whose index equals the source
                    // count, have no source item and are not copied.
                    if (e.OldStartingIndex < _sourceCollection.Count && e.NewStartingIndex < _sourceCollection.Count)
                        _sourceCollection.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    if (e.OldStartingIndex < _sourceCollection.Count)
                        _sourceCollection.RemoveAt(e.OldStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Add:
                    // A row added through the wrapper list, for instance by a grid, only gets the
                    // change callback; nothing is added to the source here.
                    WrappedCollection[e.NewStartingIndex].ValueChangedAction = _valueChangedAction;
                    break;
            }
            _sourceCollection.CollectionChanged += SourceCollection_CollectionChanged;
        }

        private void SourceCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // At this level we can't have a element in _sourceCollection UI collection. We can always add as many UI Collections
            // as there are in the upper level
            WrappedCollection.CollectionChanged -= WrappedCollection_CollectionChanged;
            switch (e.Action)
            {
                // Mirrored items share indexes in both lists, so moves and removals apply at the
                // same positions.
                case NotifyCollectionChangedAction.Move:
                    WrappedCollection.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    WrappedCollection.RemoveAt(e.OldStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Add:
                    int indexToInsert = e.NewStartingIndex;

                    // With a known index, wrappers are built from the source items now at those
                    // positions, which keeps them ahead of the blank row; an index of -1 appends
                    // them at the end of the wrapper list.
                    if (indexToInsert != -1)
                    {
                        foreach (TValue newItem in e.NewItems)
                        {
                            WrappedCollection.Insert(indexToInsert, CreateWrappedValue(_sourceCollection[indexToInsert]));
                            indexToInsert++;
                        }
                    }
                    else
                    {
                        foreach (TValue newItem in e.NewItems)
                        {
                            WrappedCollection.Add(CreateWrappedValue(newItem));
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    // Each replaced position gets a new wrapper for the current source item; a
                    // Replace without an index is ignored.
                    indexToInsert = e.NewStartingIndex;
                    if (indexToInsert != -1)
                    {
                        foreach (TValue newItem in e.NewItems)
                        {
                            WrappedCollection.RemoveAt(indexToInsert);
                            WrappedCollection.Insert(indexToInsert, CreateWrappedValue(_sourceCollection[indexToInsert]));
                            indexToInsert++;
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Reset carries no item details, so the wrapper list is rebuilt from the whole
                    // source, followed by a new blank row.
                    WrappedCollection.Clear();
                    foreach (TValue item in _sourceCollection)
                    {
                        WrappedCollection.Add(CreateWrappedValue(item));
                    }
                    // Add the last row
                    WrappedCollection.Add(CreateWrappedValue());
                    break;
            }
            WrappedCollection.CollectionChanged += WrappedCollection_CollectionChanged;
        }

        /// <summary>
        /// Creates a wrapped value of <see cref="TWrappedValue"/>
        /// </summary>
        private TWrappedValue CreateWrappedValue()
        {
            // Used for the blank row, which keeps whatever initial Value the activator gives it.
            TWrappedValue item = _activator();
            item.ValueChangedAction = _valueChangedAction;
            return item;
        }

        /// <summary>
        /// Creates a wrapped value of <see cref="TWrappedValue"/> and sets the value of <paramref name="value"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        private TWrappedValue CreateWrappedValue(TValue value)
        {
            TWrappedValue item = _activator();
            item.Value = value;
            item.ValueChangedAction = _valueChangedAction;
            return item;
        }

        #region IDisposable Support

        /// <summary>
        /// Only detaches both CollectionChanged handlers; wrappers keep their callbacks, and later
        /// calls do nothing once _disposedValue is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Unsubscribe from all events
                    if (_sourceCollection != null)
                        _sourceCollection.CollectionChanged -= SourceCollection_CollectionChanged;

                    if (_wrappedCollection != null)
                    {
                        _wrappedCollection.CollectionChanged -= WrappedCollection_CollectionChanged;
                    }
                }
                _disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion IDisposable Support

        #endregion Private Methods
    }
}
