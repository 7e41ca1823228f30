/*
 * Wraps a template-to-component reference for display, copying its file name, template type and
 * local flag once, and exposes two change-notifying flags, CanUpdate and Update, for binding.
 */
using EvmeDex.Platform.Utility;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class TemplateReferenceViewModel : BindableBase
	{
		bool _canUpdate;
		bool _update;

		public TemplateReferenceViewModel(TemplateToComponentReference templateToComponentReference)
		{
			TemplateToComponentReference = templateToComponentReference;
			FileName = templateToComponentReference.FileName;
			TemplateType = templateToComponentReference.TemplateType;
			IsLocal = templateToComponentReference.IsLocal;
		}

		public TemplateToComponentReference TemplateToComponentReference { get; }
		public string FileName { get; }
		public FileType TemplateType { get; }
		public bool IsLocal { get; }

		public bool CanUpdate
		{
			get => _canUpdate;
			set
			{
				// PropertyChanged is raised only when the value actually changes, so assigning the
				// same value again notifies no one.
				if (_canUpdate != value)
				{
					_canUpdate = value;
					RaisePropertyChanged(nameof(CanUpdate));
				}
			}
		}

		public bool Update
		{
			get => _update;
			set
			{
				if (_update != value)
				{
					_update = value;
					RaisePropertyChanged(nameof(Update)); 
				}
			}
		}
	}
}
