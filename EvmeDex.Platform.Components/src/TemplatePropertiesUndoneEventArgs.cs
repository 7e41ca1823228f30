using System;
using System.Collections.Generic;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Event args package for the TemplateProperties.TemplatePropertiesUndone event
	/// </summary>
	public class TemplatePropertiesUndoneEventArgs : EventArgs
	{
		private readonly UndoneEventArgs _args;

		public TemplatePropertiesUndoneEventArgs(UndoneEventArgs args)
		{
			_args = args;
			// The hint names the recorded action; undoing it does the opposite.
			TemplatePropertiesUndoneKind recorded = (TemplatePropertiesUndoneKind)(args.Hint ?? 0);
			if (args.IsUndone)
				Kind = recorded == TemplatePropertiesUndoneKind.SetProperty ? TemplatePropertiesUndoneKind.RemoveProperty : TemplatePropertiesUndoneKind.SetProperty;
			else
				Kind = recorded;
			if (args.Val is KeyValuePair<string, string>)
				PropName = ((KeyValuePair<string, string>)args.Val).Key;
			else
				PropName = args.Val as string;
		}

		/// <summary>Is this an undo (if false, then it's a redo)</summary>
		public bool IsUndone => _args.IsUndone;

		/// <summary>Kind of change that was undone</summary>
		public TemplatePropertiesUndoneKind Kind { get; private set; }

		/// <summary>Name of the template property that changed</summary>
		public string PropName { get; private set; }

		/// <summary>The undo message</summary>
		public string Message => _args.Message;
	}
}
