/*
 * Dialog view model that keeps the OK button in step with the component being created. OK is
 * allowed only when the context's ComponentVM exists and reports IsValid. Opening the dialog hooks
 * the context's changing and changed events, the component's PropertyChanged and, for a selection
 * variable whose option source is a SelectionVariableOptionSourceVM, that source's
 * PropertyChanged. Closing unhooks the same handlers. When the context swaps its ComponentVM, the
 * old one is unhooked just before the change and the new one hooked just after. Then the view
 * re-reads ComponentVM and OK is re-checked.
 */
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.Behaviors;
using System;
using System.Windows;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class CreateNewComponentViewModel : DialogViewModelBase<CreateNewComponentInteractionRequest>
	{
		private bool _canCreateNewLocalVariables;
		public BaseComponentViewModel ComponentVM => Context?.ComponentVM;

		protected override bool CanProceed()
		{
			if (ComponentVM == null)
				return false;
			// The out value from IsValid is discarded; only the true or false result decides OK.
			return ComponentVM.IsValid(out _);
		}
		protected override void Proceed() => base.Proceed();

		public bool CanCreateNewLocalVariables
		{
			get
			{
				return _canCreateNewLocalVariables;
			}
			set
			{
				// The flag raises no change notice, so bindings see a new value only when they
				// next read it.
				if (_canCreateNewLocalVariables != value)
				{
					_canCreateNewLocalVariables = value;
				}
			}
		}


		public override void OnDialogOpened(Prism.Services.Dialogs.IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);
			// The dialog cannot open without a component, and the exception is thrown before any
			// handler is hooked.
			if (ComponentVM == null)
				throw new Exception("componentVM cannot be null");
			Context.PropertyChanging += Context_PropertyChanging;
			Context.PropertyChanged += Context_PropertyChanged;
			ComponentVM.PropertyChanged += ComponentVM_PropertyChanged;
			if(ComponentVM is SelectionVariableVM svm)
			{
				if(svm.OptionSource is SelectionVariableOptionSourceVM osvm)
				{
					osvm.PropertyChanged += ComponentVM_OptionSource_PropertyChanged;
				}
			}
			// Tells the view to read the component from the newly set context and re-evaluates OK
			// for it.
			RaisePropertyChanged(nameof(ComponentVM));
			OkCommand.RaiseCanExecuteChanged();
		}

		public override void OnDialogClosed()
		{
			if (Context != null)
			{
				Context.PropertyChanging -= Context_PropertyChanging;
				Context.PropertyChanged -= Context_PropertyChanged;
				if (ComponentVM != null)
				{
					ComponentVM.PropertyChanged -= ComponentVM_PropertyChanged;
				}
				if (ComponentVM is SelectionVariableVM svm)
				{
					if (svm.OptionSource is SelectionVariableOptionSourceVM osvm)
					{
						osvm.PropertyChanged -= ComponentVM_OptionSource_PropertyChanged;
					}
				}
			}
		}

		private void Context_PropertyChanging(object sender, System.ComponentModel.PropertyChangingEventArgs e)
		{
			if(e.PropertyName == nameof(Context.ComponentVM) && ComponentVM != null)
			{
				ComponentVM.PropertyChanged -= ComponentVM_PropertyChanged;
			}
		}
		private void Context_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Context.ComponentVM) )
			{
				if (ComponentVM != null)
				{
					// Removing before adding keeps exactly one subscription even if this component
					// was already hooked.
					ComponentVM.PropertyChanged -= ComponentVM_PropertyChanged;
					ComponentVM.PropertyChanged += ComponentVM_PropertyChanged;
				}
				RaisePropertyChanged(nameof(ComponentVM));
				OkCommand.RaiseCanExecuteChanged();
			}
		}
		private void ComponentVM_OptionSource_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Re-checks OK only when HasNoErrors changes and is now true.
			if (e.PropertyName == nameof(SelectionVariableOptionSourceVM.HasNoErrors))
			{
				if (ComponentVM is SelectionVariableVM svm)
				{
					if (svm.OptionSource is SelectionVariableOptionSourceVM osvm)
					{
						if (osvm.HasNoErrors)
						{
							OkCommand.RaiseCanExecuteChanged();
						}
					}
				}

			}
		}

		private void ComponentVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Any property change of the component, whatever its name, re-checks OK.
			OkCommand.RaiseCanExecuteChanged();
		}
	}
}
