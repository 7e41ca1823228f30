/*
 * Adapts a CancelEventArgs to IBeforeCloseEventArgs. Cancel reads and writes the wrapped args
 * directly, so setting it here cancels the original close. A null argument throws
 * ArgumentNullException.
 */
using System;
using System.ComponentModel;

using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.WordAddIn
{
	class WordBeforeCloseArgs : IBeforeCloseEventArgs
	{
		#region constructor

		internal WordBeforeCloseArgs(CancelEventArgs cancelEventArgs)
		{
			CancelEventArgs = cancelEventArgs ?? throw new ArgumentNullException(nameof(cancelEventArgs));
		}

		#endregion

		#region internally-defined properties

		CancelEventArgs CancelEventArgs { get; }

		#endregion

		#region methods

		public bool Cancel
		{
			get => CancelEventArgs.Cancel;
			set => CancelEventArgs.Cancel = value;
		}

		#endregion
	}
}
