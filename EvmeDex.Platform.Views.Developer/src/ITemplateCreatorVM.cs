#region

using System.ComponentModel;
using System.Threading.Tasks;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Base class interface for a view model used to create a template.
	/// </summary>
	public interface ITemplateCreatorVM : INotifyPropertyChanged
	{
		#region Properties

		/// <summary>
		/// Name of the current template.
		/// </summary>
		string TemplateName { get; set; }

		bool CanCreateTemplate { get; }

		#endregion

		#region Methods

		/// <summary>
		/// The selection bounds are passed with the call, so the view model needs no reference to
		/// the view.
		/// </summary>
		Task CreateTemplateAsync(int selectionStart, int selectionEnd);

		#endregion
	}
}
