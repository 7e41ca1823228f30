/*
 * Drives a save-changes dialog with three outcomes, recording Save, DontSave or Cancel on the
 * shared Context before handing off to the base class's proceed or cancel handling; the prompt
 * text is built when the dialog opens.
 */
using System;
using EvmeDex.Platform.Views.Common;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class SaveComponentsViewModel : DialogViewModelBase<SaveComponentsInteractionRequest>
	{
		private static ResourceAccessor s_resourceAccessor = new ResourceAccessor("ComponentManagerViewResources");


		public SaveComponentsViewModel()
		{
			// Calls base.Proceed rather than this.Proceed, because the override would overwrite
			// DontSave with Save.
			this.DontSaveCommand = new DelegateCommand(() =>
			{
				base.Context.Confirmed = true;
				base.Context.SaveComponentsResult = Common.SaveComponentsResult.DontSave;
				base.Proceed();
			});

		}

		
		protected override void Proceed()
		{
			base.Context.SaveComponentsResult = Common.SaveComponentsResult.Save;
			base.Proceed();
		}


		protected override void Cancel()
		{
			base.Context.SaveComponentsResult = Common.SaveComponentsResult.Cancel;
			base.Cancel();
		}


        public DelegateCommand DontSaveCommand { get; private set; }


        private string _saveChangesPrompt;
        public string SaveChangesPrompt
        {
            get {
                return _saveChangesPrompt;
            }
            private set {
                // Ordinal comparison means only an actual text change raises PropertyChanged;
                // assigning the same string again is silent.
                if (!string.Equals(value, _saveChangesPrompt, StringComparison.Ordinal))
                {
                    _saveChangesPrompt = value;
                    RaisePropertyChanged(nameof(SaveChangesPrompt));
                }
            }
        }


        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);

            // The component file name fills placeholder {0} of the localized format string.
            this.SaveChangesPrompt = string.Format(s_resourceAccessor.GetLocalizedString("SaveChangesPrompt"), base.Context.ComponentFileName);
        }
    }
}
