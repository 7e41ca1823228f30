using System.ComponentModel;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.ComponentStudio;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// The request behind the "create new component" dialog: the component view model being filled
	/// in, its type, the window icon and the repository that receives the component.
	/// </summary>
	public class CreateNewComponentInteractionRequest : RequestContextBase, INotifyPropertyChanged, INotifyPropertyChanging
	{
		private BaseComponentViewModel _componentVM;

		public CreateNewComponentInteractionRequest(string title)
		{
			Title = title;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		public event PropertyChangingEventHandler PropertyChanging;

		public override string Title { get; }

		public string WindowIcon { get; set; }

		public string Name { get; set; }

		public CompType Type { get; set; }

		public IComponentRepository Repository { get; set; }

		public BaseComponentViewModel ComponentVM
		{
			get => _componentVM;
			set
			{
				PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(nameof(ComponentVM)));
				_componentVM = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ComponentVM)));
			}
		}
	}
}
