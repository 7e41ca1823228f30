using EvmeDex.Platform.Components;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer.Services
{
	/// <summary>
	/// A dialog of a component context with the components it holds and the dialogs that hold it
	/// (Parents) or that it holds (Children); built by ComponentRelativesService.
	/// </summary>
	internal class DialogNode
	{
		public DialogNode(Dialog dlg)
		{
			Dlg = dlg;
		}

		public Dialog Dlg { get; }

		public string Name => Dlg.Name;

		public List<Component> Items { get; } = new List<Component>();

		public List<DialogNode> Parents { get; } = new List<DialogNode>();

		public List<DialogNode> Children { get; } = new List<DialogNode>();
	}
}
