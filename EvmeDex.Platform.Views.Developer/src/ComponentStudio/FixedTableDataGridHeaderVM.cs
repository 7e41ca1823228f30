/*
 * Header view model for one fixed-table column, tied to a RecordFieldDef. It listens to
 * ColumnRenameEvent from construction until UnSubscribeFromEvents is called. It switches InRename
 * on when the event names its own definition.
 */
using EvmeDex.Platform.Components;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class FixedTableDataGridHeaderVM : ManagedEventsBaseViewModel
    {
        private bool _inRename;
        private int _columnIndex;

        public FixedTableDataGridHeaderVM(RecordFieldDef def, IEventAggregator eventAggregator) : base(eventAggregator)
        {
            Definition = def;
            SubscribeToEvents();
        }

        private void StartColumnRename(RecordFieldDef source)
        {
            // Every header receives the event, but only the one whose Definition equals the
            // payload under == enters rename mode. Nothing here switches rename mode off again.
            if (source == Definition)
                InRename = true;
        }

        /// <summary>
        /// Sealed so that the call from the constructor cannot reach a further override in a
        /// subclass.
        /// </summary>
        public sealed override void SubscribeToEvents()
        {
            _eventAggregator.SubscribeToEvent<ColumnRenameEvent, RecordFieldDef>(StartColumnRename, ref _refCount);
        }

        public override void UnSubscribeFromEvents()
        {
            _eventAggregator.UnSubscribeFromEvent<ColumnRenameEvent, RecordFieldDef>(StartColumnRename, ref _refCount);
        }

        public RecordFieldDef Definition { get; }

        public int ColumnIndex
        {
            get => _columnIndex;
	        set
            {
                if(value != _columnIndex)
                {
                    _columnIndex = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool InRename
        {
            get => _inRename;
	        set
            {
                if(value != _inRename)
                {
                    _inRename = value;
                    RaisePropertyChanged();
                }
            }
        }
    }
}
