/*
 * Works out which fields the editor can jump to from the field holding the selection, exposing one
 * command and, for structural jumps, one visibility flag per target. UpdateNavigationButtons must
 * be called whenever the selection moves. It reads fields from the model by zero-based index,
 * stores a target index per command (-1 when there is none), sets the flags and raises
 * CanExecuteChanged. Each command is enabled only while its stored index lies inside the list, and
 * on execution asks the model to move there.
 */
using Prism.Commands;
using Prism.Mvvm;

using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.FieldEditor;


namespace EvmeDex.Platform.Views.Developer
{
	public class NavigateFieldsVM : BindableBase
	{
		public NavigateFieldsVM(IFieldEditorTemplateModel model)
		{
			_model = model;

			// Each lambda reads its backing field when it runs, not when the command is built, so
			// the commands follow whatever the last update stored.
			NavigateToPrevCommand = new DelegateCommand(() => { NavigateToField(_navigateToPrevFieldNumber); }, () => { return IsValidFieldNumber(_navigateToPrevFieldNumber); });
			NavigateToNextCommand = new DelegateCommand(() => { NavigateToField(_navigateToNextFieldNumber); }, () => { return IsValidFieldNumber(_navigateToNextFieldNumber); });

			NavigateToIfCommand = new DelegateCommand(() => { NavigateToField(_navigateToIfFieldNumber); }, () => { return IsValidFieldNumber(_navigateToIfFieldNumber); });
			NavigateToPrevElseIfCommand = new DelegateCommand(() => { NavigateToField(_navigateToPrevElseIfFieldNumber); }, () => { return IsValidFieldNumber(_navigateToPrevElseIfFieldNumber); });
			NavigateToElseIfCommand = new DelegateCommand(() => { NavigateToField(_navigateToElseIfFieldNumber); }, () => { return IsValidFieldNumber(_navigateToElseIfFieldNumber); });
			NavigateToNextElseIfCommand = new DelegateCommand(() => { NavigateToField(_navigateToNextElseIfFieldNumber); }, () => { return IsValidFieldNumber(_navigateToNextElseIfFieldNumber); });
			NavigateToElseCommand = new DelegateCommand(() => { NavigateToField(_navigateToElseFieldNumber); }, () => { return IsValidFieldNumber(_navigateToElseFieldNumber); });
			NavigateToEndIfCommand = new DelegateCommand(() => { NavigateToField(_navigateToEndIfFieldNumber); }, () => { return IsValidFieldNumber(_navigateToEndIfFieldNumber); });

			NavigateToRepeatCommand = new DelegateCommand(() => { NavigateToField(_navigateToRepeatFieldNumber); }, () => { return IsValidFieldNumber(_navigateToRepeatFieldNumber); });
			NavigateToEndRepeatCommand = new DelegateCommand(() => { NavigateToField(_navigateToEndRepeatFieldNumber); }, () => { return IsValidFieldNumber(_navigateToEndRepeatFieldNumber); });
		}

		public DelegateCommand NavigateToPrevCommand { get; }

		public DelegateCommand NavigateToNextCommand { get; }


		public DelegateCommand NavigateToIfCommand { get; }

		public DelegateCommand NavigateToPrevElseIfCommand { get; }

		public DelegateCommand NavigateToElseIfCommand { get; }

		public DelegateCommand NavigateToNextElseIfCommand { get; }

		public DelegateCommand NavigateToElseCommand { get; }

		public DelegateCommand NavigateToEndIfCommand { get; }


		public DelegateCommand NavigateToRepeatCommand { get; }

		public DelegateCommand NavigateToEndRepeatCommand { get; }


		public bool IsSelectionInNavigatableField
		{
			get { return _isSelectionInNavigatableField; }
			set
			{
				if (value != _isSelectionInNavigatableField)
				{
					_isSelectionInNavigatableField = value;
					RaisePropertyChanged(nameof(IsSelectionInNavigatableField));
				}
			}
		}


		/// <summary>
		/// Visibility and enablement are separate. A button can show while its command stays
		/// disabled for lack of a target, as happens for the button of the selected field's own
		/// kind.
		/// </summary>
		public bool NavigateToIfIsVisible
		{
			get { return _navigateToIfIsVisible; }
			set
			{
				if (value != _navigateToIfIsVisible)
				{
					_navigateToIfIsVisible = value;
					RaisePropertyChanged(nameof(NavigateToIfIsVisible));
				}
			}
		}

		public bool NavigateToPrevElseIfIsVisible
		{
			get { return _navigateToPrevElseIfIsVisible; }
			set
			{
				if (value != _navigateToPrevElseIfIsVisible)
				{
					_navigateToPrevElseIfIsVisible = value;
					RaisePropertyChanged(nameof(NavigateToPrevElseIfIsVisible));
				}
			}
		}

		public bool NavigateToElseIfIsVisible
		{
			get { return _navigateToElseIfIsVisible; }
			set
			{
				if (value != _navigateToElseIfIsVisible)
				{
					_navigateToElseIfIsVisible = value;
					RaisePropertyChanged(nameof(NavigateToElseIfIsVisible));
				}
			}
		}

		public bool NavigateToNextElseIfIsVisible
		{
			get { return _navigateToNextElseIfIsVisible; }
			set
			{
				if (value != _navigateToNextElseIfIsVisible)
				{
					_navigateToNextElseIfIsVisible = value;
					RaisePropertyChanged(nameof(NavigateToNextElseIfIsVisible));
				}
			}
		}

		public bool NavigateToElseIsVisible
		{
			get { return _navigateToElseIsVisible; }
			set
			{
				if (value != _navigateToElseIsVisible)
				{
					_navigateToElseIsVisible = value;
					RaisePropertyChanged(nameof(NavigateToElseIsVisible));
				}
			}
		}

		public bool NavigateToEndIfIsVisible
		{
			get { return _navigateToEndIfIsVisible; }
			set
			{
				if (value != _navigateToEndIfIsVisible)
				{
					_navigateToEndIfIsVisible = value;
					RaisePropertyChanged(nameof(NavigateToEndIfIsVisible));
				}
			}
		}


		public bool NavigateToRepeatIsVisible
		{
			get { return _navigateToRepeatIsVisible; }
			set
			{
				if (value != _navigateToRepeatIsVisible)
				{
					_navigateToRepeatIsVisible = value;
					RaisePropertyChanged(nameof(NavigateToRepeatIsVisible));
				}
			}
		}

		public bool NavigateToEndRepeatIsVisible
		{
			get { return _navigateToEndRepeatIsVisible; }
			set
			{
				if (value != _navigateToEndRepeatIsVisible)
				{
					_navigateToEndRepeatIsVisible = value;
					RaisePropertyChanged(nameof(NavigateToEndRepeatIsVisible));
				}
			}
		}


		/// <summary>
		/// A null field, or one whose model index is out of range, leaves every target at -1 and
		/// hides every structural button. Each helper resets its own targets first, so indexes from
		/// an earlier selection never survive.
		/// </summary>
		public void UpdateNavigationButtons(Field curField)
		{
			int curFieldNumber = (curField != null) ? _model.GetFieldIndex(curField) : -1;
			bool showNavigation = (curField != null) && IsValidFieldNumber(curFieldNumber);
			IsSelectionInNavigatableField = showNavigation;

			UpdatePrevNextButtons(curFieldNumber, curField, showNavigation);
			UpdateIfButtons(curFieldNumber, curField, showNavigation);
			UpdateRepeatButtons(curFieldNumber, curField, showNavigation);
		}


		private void UpdatePrevNextButtons(int curFieldNumber, Field curField, bool showNavigation)
		{
			_navigateToPrevFieldNumber = -1;
			_navigateToNextFieldNumber = -1;
			if (showNavigation)
			{
				int fieldNumber = curFieldNumber;

				// With 5 fields, index 0 gives prev -1 and next 1, and index 4 gives prev 3 and
				// next -1.
				if (fieldNumber > 0)
				{
					_navigateToPrevFieldNumber = fieldNumber - 1;
				}
				if (fieldNumber < (_model.GetFieldCount() - 1))
				{
					_navigateToNextFieldNumber = fieldNumber + 1;
				}
			}

			NavigateToPrevCommand.RaiseCanExecuteChanged();
			NavigateToNextCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Finds the selected field's enclosing if-group, using depth to skip nested groups. The
		/// scan first runs right from the selection to the matching EndIf. Unless the selection is
		/// the If itself, it then restarts just left of the selection and runs left to the matching
		/// If.
		/// </summary>
		private void UpdateIfButtons(int curFieldNumber, Field curField, bool showNavigation)
		{
			bool navigateToIfIsVisible = false;
			bool navigateToPrevElseIfIsVisible = false;
			bool navigateToElseIfIsVisible = false;
			bool navigateToNextElseIfIsVisible = false;
			bool navigateToElseIsVisible = false;
			bool navigateToEndIfIsVisible = false;

			_navigateToIfFieldNumber = -1;
			_navigateToPrevElseIfFieldNumber = -1;
			_navigateToElseIfFieldNumber = -1;
			_navigateToNextElseIfFieldNumber = -1;
			_navigateToElseFieldNumber = -1;
			_navigateToEndIfFieldNumber = -1;
			if (showNavigation)
			{
				Field fieldHere = curField;
				int fieldNumber = curFieldNumber;
				int depth = 0;

				// if selection is on if, else, or end if, can navigate to all 
				if (fieldHere is IfExpressionField || fieldHere is ElseIfExpressionField || fieldHere is ElseField || fieldHere is EndIfField)
				{
					navigateToIfIsVisible = true;
					// Else starts visible only when it is the selection; otherwise it turns
					// visible when a same-level Else is found.
					navigateToElseIsVisible = fieldHere is ElseField;
					navigateToEndIfIsVisible = true;

					// atCurField marks the pass over the selection itself, which never becomes a
					// target. searchedLeftForIf is set when the selection is the If, so no left
					// pass is needed. numParallelElseIf counts same-level ElseIf fields, the
					// selected one included.
					bool atCurField = true;
					bool searchRight = true;
					int numParallelElseIf = 0;
					bool searchedLeftForIf = false;
					while (true)
					{
						if (fieldHere is IfExpressionField)
						{
							if (atCurField)
							{
								searchedLeftForIf = true;
							}
							else if (searchRight)
							{
								++depth;
							}
							else if (depth > 0)
							{
								--depth;
							}
							else
							{
								// Going left at depth 0, the first If reached belongs to this
								// group and ends the scan.
								_navigateToIfFieldNumber = fieldNumber;
								break;
							}
						}

						else if (fieldHere is ElseIfExpressionField)
						{
							if (atCurField)
							{
								++numParallelElseIf;
							}
							else if (depth == 0)
							{
								++numParallelElseIf;

								// The first same-level ElseIf met in each direction is the
								// nearest, so the right pass fixes Next and the left pass fixes
								// Prev. The single-ElseIf target keeps the first ElseIf met
								// overall.
								if (searchRight && (_navigateToNextElseIfFieldNumber < 0))
								{
									_navigateToNextElseIfFieldNumber = fieldNumber;
								}
								else if (!searchRight && (_navigateToPrevElseIfFieldNumber < 0))
								{
									_navigateToPrevElseIfFieldNumber = fieldNumber;
								}

								if (_navigateToElseIfFieldNumber < 0)
								{
									_navigateToElseIfFieldNumber = fieldNumber;
								}
							}
						}

						else if (fieldHere is ElseField)
						{
							if (!atCurField && (depth == 0) && (_navigateToElseFieldNumber < 0))
							{
								navigateToElseIsVisible = true;
								_navigateToElseFieldNumber = fieldNumber;
							}
						}

						else if (fieldHere is EndIfField)
						{
							if (atCurField)
							{
								searchRight = false;
							}
							else if (!searchRight)
							{
								++depth;
							}
							else if (depth > 0)
							{
								--depth;
							}
							else if (searchedLeftForIf == false)
							{
								// The matching EndIf was found before any left pass, so it is
								// recorded and the scan restarts from the selection going left;
								// the move below steps to the field just before it.
								_navigateToEndIfFieldNumber = fieldNumber;
								searchRight = false;
								fieldNumber = curFieldNumber;
							}
							else
							{
								_navigateToEndIfFieldNumber = fieldNumber;
								break;
							}
						}

						atCurField = false;

						if (searchRight)
						{
							if (fieldNumber < _model.GetFieldCount() - 1)
							{
								fieldNumber++;
								fieldHere = _model.GetField(fieldNumber);
							}
							else if ((curFieldNumber > 0) && (searchedLeftForIf == false))
							{
								fieldNumber = curFieldNumber - 1;
								fieldHere = _model.GetField(fieldNumber);
								searchRight = false;
							}
							else
							{
								break;
							}
						}
						else
						{
							if (fieldNumber > 0)
							{
								fieldNumber--;
								fieldHere = _model.GetField(fieldNumber);
							}
							else
							{
								break;
							}
						}
					}

					// Example: If 0, ElseIf 1, ElseIf 2, Else 3, EndIf 4, with the selection at 2.
					// The right pass sets Else 3 and EndIf 4. The left pass counts ElseIf 1 (count
					// 2), sets Prev 1 and then If 0. With two ElseIfs the single button hides;
					// Prev targets 1, and Next has no target, so it stays disabled.
					if (numParallelElseIf > 1)
					{
						_navigateToElseIfFieldNumber = -1;
						navigateToPrevElseIfIsVisible = true;
						navigateToNextElseIfIsVisible = true;
					}
					else if (numParallelElseIf == 1)
					{
						// When the only ElseIf is the selection itself, its target stays -1, so
						// the shown button is disabled.
						navigateToElseIfIsVisible = true;
						_navigateToPrevElseIfFieldNumber = -1;
						_navigateToNextElseIfFieldNumber = -1;
					}
				}
			}

			NavigateToIfIsVisible = navigateToIfIsVisible;
			NavigateToPrevElseIfIsVisible = navigateToPrevElseIfIsVisible;
			NavigateToElseIfIsVisible = navigateToElseIfIsVisible;
			NavigateToNextElseIfIsVisible = navigateToNextElseIfIsVisible;
			NavigateToElseIsVisible = navigateToElseIsVisible;
			NavigateToEndIfIsVisible = navigateToEndIfIsVisible;

			NavigateToIfCommand.RaiseCanExecuteChanged();
			NavigateToPrevElseIfCommand.RaiseCanExecuteChanged();
			NavigateToElseIfCommand.RaiseCanExecuteChanged();
			NavigateToNextElseIfCommand.RaiseCanExecuteChanged();
			NavigateToElseCommand.RaiseCanExecuteChanged();
			NavigateToEndIfCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Matches Repeat and EndRepeat like brackets, scanning right from a Repeat or left from an
		/// EndRepeat; each opposite-kind field met on the way raises depth, and the first partner
		/// at depth 0 matches. Both buttons show, but only the partner's command can get a target.
		/// Example: Repeat 0, Repeat 1, EndRepeat 2, EndRepeat 3, with the selection at 0. Field 1
		/// raises depth to 1, field 2 lowers it to 0 and field 3 matches.
		/// </summary>
		private void UpdateRepeatButtons(int curFieldNumber, Field curField, bool showNavigation)
		{
			bool navigateToRepeatIsVisible = false;
			bool navigateToEndRepeatIsVisible = false;

			_navigateToRepeatFieldNumber = -1;
			_navigateToEndRepeatFieldNumber = -1;
			if (showNavigation)
			{
				Field fieldHere = curField;
				int fieldNumber = curFieldNumber;
				int depth = 0;

				// if selection is on repeat or end repeat, can navigate to both 
				if (fieldHere is RepeatField || fieldHere is EndRepeatField)
				{
					navigateToRepeatIsVisible = true;
					navigateToEndRepeatIsVisible = true;

					bool found = false;
					if (fieldHere is RepeatField)
					{
						while (fieldNumber < _model.GetFieldCount() - 1)
						{
							fieldNumber++;
							fieldHere = _model.GetField(fieldNumber);
							if (fieldHere is RepeatField)
							{
								++depth;
							}
							else if (fieldHere is EndRepeatField)
							{
								if (depth <= 0)
								{
									found = true;
									break;
								}
								--depth;
							}
						}
						if (found)
						{
							_navigateToEndRepeatFieldNumber = fieldNumber;
						}
					}
					else
					{
						while (fieldNumber > 0)
						{
							fieldNumber--;
							fieldHere = _model.GetField(fieldNumber);
							if (fieldHere is EndRepeatField)
							{
								++depth;
							}
							else if (fieldHere is RepeatField)
							{
								if (depth <= 0)
								{
									found = true;
									break;
								}
								--depth;
							}
						}
						if (found)
						{
							_navigateToRepeatFieldNumber = fieldNumber;
						}
					}
				}
			}

			NavigateToRepeatIsVisible = navigateToRepeatIsVisible;
			NavigateToEndRepeatIsVisible = navigateToEndRepeatIsVisible;

			NavigateToRepeatCommand.RaiseCanExecuteChanged();
			NavigateToEndRepeatCommand.RaiseCanExecuteChanged();
		}

		private bool IsValidFieldNumber(int fieldNumber)
		{
			// The count is read from the model on every call, so a target stored before the list
			// shrank is rejected rather than passed on.
			return 0 <= fieldNumber && fieldNumber < _model.GetFieldCount();
		}

		private void NavigateToField(int fieldNumber)
		{
			if (IsValidFieldNumber(fieldNumber))
			{
				// The model gets the index plus one and 0; for index 3 it is called with 4 and 0.
				_model.GoToFieldLocation(fieldNumber + 1, 0);
			}
		}

		private IFieldEditorTemplateModel _model;


		private bool _isSelectionInNavigatableField;

		private bool _navigateToIfIsVisible;
		private bool _navigateToPrevElseIfIsVisible;
		private bool _navigateToElseIfIsVisible;
		private bool _navigateToNextElseIfIsVisible;
		private bool _navigateToElseIsVisible;
		private bool _navigateToEndIfIsVisible;

		private bool _navigateToRepeatIsVisible;
		private bool _navigateToEndRepeatIsVisible;

		/// <summary>
		/// Zero-based model indexes of each command's target; -1 means no target and keeps that
		/// command disabled.
		/// </summary>
		private int _navigateToPrevFieldNumber = -1;
		private int _navigateToNextFieldNumber = -1;

		private int _navigateToIfFieldNumber = -1;
		private int _navigateToPrevElseIfFieldNumber = -1;
		private int _navigateToElseIfFieldNumber = -1;
		private int _navigateToNextElseIfFieldNumber = -1;
		private int _navigateToElseFieldNumber = -1;
		private int _navigateToEndIfFieldNumber = -1;

		private int _navigateToRepeatFieldNumber = -1;
		private int _navigateToEndRepeatFieldNumber = -1;
	}
}
