using System;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// View model for a templatable text property control.
	/// </summary>
	public interface ITemplatableTextPropertyViewModel : IDisposable
	{
		#region methods
		/// <summary>
		/// Pushes the view model's current text into the underlying property.
		/// </summary>
		void SynchronizeToProperty();
		#endregion methods
	}
}
