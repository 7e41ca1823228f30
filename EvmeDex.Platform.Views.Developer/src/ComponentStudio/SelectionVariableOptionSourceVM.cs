/*
 * Adapts the shared option-source view model to a selection variable, whose OptionSource names
 * either a component or the built-in table. The editable OptionSourceName is kept in step with the
 * base class's ComponentName in both directions. The setter pushes a new name into ComponentName,
 * and a change to the variable's OptionSource pulls ComponentName back into the name field. An
 * empty name stands for the built-in table, which is placed first in the components list. Writes
 * to the variable go through IsNewOptionSource, so equivalent values are not stored again.
 */
using System;
using System.ComponentModel;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.LocalResources;
using Prism.Events;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class SelectionVariableOptionSourceVM : VariableOptionSourceVM, ISelectionVariableOptionSourceVM
	{
		/// <summary>
		/// Created once in the constructor and put back at the head of the list on each rebuild.
		/// </summary>
		BuiltInTableComponentDescriptor _builtInDescriptor;
		string _optionSourceName;

		public SelectionVariableOptionSourceVM(SelectionVariable selectionVariable, IDialogService dialogService, IEventAggregator eventAggregator, IComponentRepositoryContext context, bool isNewComponent) :
			base(selectionVariable, dialogService, eventAggregator, context, isNewComponent)
		{
			_builtInDescriptor = new BuiltInTableComponentDescriptor(context.Repository, selectionVariable);

			// Both the built-in internal name and a null or empty source give an empty name; any
			// other source is shown as stored.
			if (BuiltInTableComponentDescriptor.InternalName.Equals(selectionVariable.OptionSource, StringComparison.InvariantCulture) || String.IsNullOrEmpty(selectionVariable.OptionSource))
			{
				_optionSourceName = String.Empty;
			}
			else
			{
				_optionSourceName = selectionVariable.OptionSource;
			}
		}

		// hook up to base class members
		protected override string GetOptionSourceFromVariable(Variable variable)
		{
			SelectionVariable selectionVariable = variable as SelectionVariable;
			if (selectionVariable == null)
			{
				return null;
			}

			return selectionVariable.OptionSource;
		}

		protected override void SetVariableOptionSource(Variable variable, string optionSource)
		{
			// Writes only when the value differs, so an equivalent value, such as an empty string
			// over the built-in internal name, is not written.
			if (IsNewOptionSource(variable, optionSource))
			{
				((SelectionVariable)variable).OptionSource = optionSource;
			}
		}

		// public members
		public string OptionSourceName
		{
			get
			{
				return _optionSourceName;
			}
			set
			{
				// While IsComponentsChanging is true, incoming values are dropped and no change is
				// raised.
				if (!IsComponentsChanging && _optionSourceName != value)
				{
					if (value == null)
					{
						value = String.Empty;
					}

					_optionSourceName = value;
					RaisePropertyChanged(nameof(OptionSourceName));

					if (String.IsNullOrEmpty(_optionSourceName))
					{
						// An empty name selects the built-in table, but ComponentName is left
						// alone when it already names that table or is empty.
						if (!BuiltInTableComponentDescriptor.InternalName.Equals(ComponentName, StringComparison.InvariantCulture) &&
							!String.IsNullOrEmpty(ComponentName))
						{
							ComponentName = BuiltInTableComponentDescriptor.InternalName;
						}
					}
					else if (!ComponentName.Equals(_optionSourceName, StringComparison.InvariantCulture))
					{
						ComponentName = _optionSourceName;
					}
				}
			}
		}

		public string DefaultOptionSourceName => ComponentManagerViewResources.BuiltIn;

		protected override void OnVariablePropertyChanged(object sender, PropertyChangedEventArgs e) // overrides, doesn't replace OnVariablePopertyChanged
		{
			// Only option source changes matter here. The field is set directly rather than
			// through the setter, so this handler never writes ComponentName back.
			if (e.PropertyName == GetOptionSourcePropertyName())
			{
				if (BuiltInTableComponentDescriptor.InternalName.Equals(ComponentName, StringComparison.InvariantCulture) || String.IsNullOrEmpty(ComponentName))
				{
					if (!String.IsNullOrEmpty(_optionSourceName))
					{
						_optionSourceName = String.Empty;
						RaisePropertyChanged(nameof(OptionSourceName));
					}
				}
				else if (!ComponentName.Equals(_optionSourceName, StringComparison.InvariantCulture))
				{
					_optionSourceName = ComponentName;
					RaisePropertyChanged(nameof(OptionSourceName));
				}
			}
			base.OnVariablePropertyChanged(sender, e);
		}

		protected override bool IsNewOptionSource(Variable variable, string newOptionSource)
		{
			string existingOptionSource = ((SelectionVariable)variable).OptionSource;

			// A null OptionSource is not the built-in table's internal name here.
			if (BuiltInTableComponentDescriptor.InternalName.Equals(existingOptionSource, StringComparison.InvariantCulture))
			{
				// An empty value and the internal name both mean the built-in table, so either one
				// leaves the source as it is; any other value counts as new without further
				// comparison.
				if (String.IsNullOrEmpty(newOptionSource))
				{
					return false;
				}
				if (BuiltInTableComponentDescriptor.InternalName.Equals(newOptionSource, StringComparison.InvariantCulture))
				{
					return false;
				}
			}
			else if (CmpUtil.AreComponentStringsEquivalent(newOptionSource, existingOptionSource))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// For a multi-select variable, an array answer type maps to its element type, e.g.
		/// TextList becomes Text; every other type passes through unchanged.
		/// </summary>
		ValType GetKeyType(ValType answerType)
		{
			if (Variable is MultiSelectVariable)
			{
				switch (answerType)
				{
				case ValType.TrueFalseList: return ValType.TrueFalse;
				case ValType.DateList: return ValType.Date;
				case ValType.NumberList: return ValType.Number;
				case ValType.RecordList: return ValType.Record;
				case ValType.TextList: return ValType.Text;
				}
			}
			return answerType;
		}

		protected override string GetOptionSourcePropertyName()
		{
			return nameof(SelectionVariable.OptionSource);
		}

		public new SelectionVariable Variable
		{
			get => (SelectionVariable)GetVariable();
			set => SetVariable(value);
		}

		protected override void RebuildComponentsList()
		{
			base.RebuildComponentsList();
			// Index 0 puts the built-in table ahead of every component the base list holds.
			Components.Insert(0, _builtInDescriptor);
		}
	}
}
