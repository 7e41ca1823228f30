/*
 * Adapts the Word tools SaveEventArgs to IBeforeSaveEventArgs. Cancel and ShowSaveAsDialog read
 * and write the wrapped args directly, so a handler's changes reach the save that raised the
 * event. A null argument throws ArgumentNullException.
 */
using System;

using EvmeDex.Platform.Views.Developer.Common.Interfaces;

using Microsoft.Office.Tools.Word;

namespace EvmeDex.Platform.WordAddIn
{
	class WordBeforeSaveArgs : IBeforeSaveEventArgs
	{
		#region constructor

		internal WordBeforeSaveArgs(SaveEventArgs saveEventArgs)
		{
			SaveEventArgs = saveEventArgs ?? throw new ArgumentNullException(nameof(saveEventArgs));
		}

		#endregion

		#region internally-defined properties

		SaveEventArgs SaveEventArgs { get; }

		#endregion

		#region methods

		public bool Cancel
		{
			get => SaveEventArgs.Cancel;
			set => SaveEventArgs.Cancel = value;
		}

		public bool ShowSaveAsDialog
		{
			get => SaveEventArgs.ShowSaveAsDialog;
			set => SaveEventArgs.ShowSaveAsDialog = value;
		}

		#endregion
	}
}
