using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// This object lets us control the list of options for objects containing a collection of options.
	/// It supports adding and removing options from the list and moving options around.
	/// </summary>
	/// <typeparam name="T">The type of the options in the collection.</typeparam>
	public class OptionCollectionViewModel<T> : BindableBase
	{
		private Int32 _selectedIndex;
		private Boolean _isReadOnly;

		private IOptionCollectionOwner<T> _owner { get; }

		/// <summary>
		/// The currently selected option.
		/// </summary>
		public Int32 SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				_selectedIndex = value;
				RaisePropertyChanged("SelectedIndex");

				MoveOptionUpCommand.RaiseCanExecuteChanged();
				MoveOptionDownCommand.RaiseCanExecuteChanged();
				InsertOptionCommand.RaiseCanExecuteChanged();
				RemoveOptionCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// Creates a new option collection.
		/// </summary>
		/// <param name="owner">The object that owns the option collection.</param>
		public OptionCollectionViewModel(IOptionCollectionOwner<T> owner)
		{
			_owner = owner;

			_isReadOnly = owner.IsReadOnly;

			InsertOptionCommand = new DelegateCommand(InsertOption, CanInsertOption);
			RemoveOptionCommand = new DelegateCommand(RemoveOption, CanRemoveOption);
			MoveOptionUpCommand = new DelegateCommand(MoveOptionUp, CanMoveOptionUp);
			MoveOptionDownCommand = new DelegateCommand(MoveOptionDown, CanMoveOptionDown);
		}

		/// <summary>
		/// The list of options.
		/// </summary>
		public ObservableCollection<T> Options => _owner.OptionCollection;

		/// <summary>
		/// Determines if the option collection is read-only or if it supports adding or removing options.
		/// </summary>
		public Boolean IsReadOnly
		{
			get { return _isReadOnly; }
			set {
				_isReadOnly = value;
				RaisePropertyChanged("IsReadOnly");

				InsertOptionCommand.RaiseCanExecuteChanged();
				RemoveOptionCommand.RaiseCanExecuteChanged();
				MoveOptionUpCommand.RaiseCanExecuteChanged();
				MoveOptionDownCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// Command to insert a new item at the position of the currently selected item.
		/// </summary>
		public DelegateCommand InsertOptionCommand { get; private set; }

		/// <summary>
		/// Command to remove the currently selected item.
		/// </summary>
		public DelegateCommand RemoveOptionCommand { get; private set; }

		/// <summary>
		/// Command to move the currently selected option up.
		/// </summary>
		public DelegateCommand MoveOptionUpCommand { get; private set; }

		/// <summary>
		/// Command to move the option down
		/// </summary>
		public DelegateCommand MoveOptionDownCommand { get; private set; }

		/// <summary>
		/// Returns True if a new option can be inserted.
		/// </summary>
		public Boolean CanInsertOption()
		{
			// SelectedIndex may be -1 and can still insert; InsertOption then uses position 0.
			// An index equal to Count is allowed, so an empty list can still receive an option.
			return !IsReadOnly && SelectedIndex <= Options.Count;
		}

		/// <summary>
		/// Inserts a new option at the position of the currently selected option.
		/// </summary>
		private void InsertOption()
		{
			if (SelectedIndex < 0)
			{
				SelectedIndex = 0;
			}

			T newOption = _owner.CreateNewOption();

			Int32 insertIndex = SelectedIndex;
			Options.Insert(insertIndex, newOption);
		}

		/// <summary>
		/// Returns true if the currently selected option can be moved up.
		/// </summary>
		public Boolean CanMoveOptionUp()
		{
			return !IsReadOnly && SelectedIndex > 0 && SelectedIndex < Options.Count;
		}

		/// <summary>
		/// Moves the currently selected item up one spot.
		/// </summary>
		public void MoveOptionUp()
		{
			MoveOption(-1);
		}

		/// <summary>
		/// Returns true if the currently selected option can be moved down.
		/// </summary>
		public Boolean CanMoveOptionDown()
		{
			// The selected item must have at least one item below it. With 3 options the largest
			// index that can move down is 1.
			return !IsReadOnly && SelectedIndex >= 0 && SelectedIndex <= Options.Count() -2;
		}

		/// <summary>
		/// Moves the currently selected item down one spot.
		/// </summary>
		private void MoveOptionDown()
		{
			MoveOption(1);
		}

		/// <summary>
		/// Moves the currently selected choice up or down the list.
		/// </summary>
		/// <param name="delta">If positive, the currently selected choice is moved down. If negative it's moved up.</param>
		public void MoveOption(Int32 delta)
		{
			if (delta == 0)
			{
				return;
			}

			// No bounds check is made here; callers rely on CanMoveOptionUp or CanMoveOptionDown.
			Options.Move(SelectedIndex, SelectedIndex + delta);
		}

		/// <summary>
		/// Returns True if the currently selected option can be removed.
		/// </summary>
		public Boolean CanRemoveOption()
		{
			// A negative index counts as removable here, but RemoveOption does nothing then.
			return !IsReadOnly && (SelectedIndex < 0 || SelectedIndex < Options.Count);
		}

		/// <summary>
		/// Remove the currently selected choice.
		/// </summary>
		public void RemoveOption()
		{
			if (SelectedIndex < 0 || SelectedIndex >= Options.Count)
			{
				return;
			}

			Int32 removeIndex = this.SelectedIndex;
			Options.RemoveAt(removeIndex);
			// The index is set again even though its value stays the same, so the command states
			// are refreshed. After the last item is removed it equals Count, which turns off
			// remove and move.
			this.SelectedIndex = removeIndex;

			// The owner gets the selection index after the removal, which is also the index that
			// was removed.
			_owner.RemoveOptionCallBack(this.SelectedIndex);
		}
	}
}
