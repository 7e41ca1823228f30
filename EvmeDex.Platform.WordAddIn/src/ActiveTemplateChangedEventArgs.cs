/*
 * Carries one WordTemplateView as event data for handlers of an active-template change.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvmeDex.Platform.WordAddIn
{
	[SuppressMessage("Microsoft.Maintainability", "CA1509:InvalidSuppressMessageSettings", Justification = "Naming convention.")]
	internal class ActiveTemplateChangedEventArgs : EventArgs
	{
		internal ActiveTemplateChangedEventArgs(WordTemplateView wordTemplateView)
		{
			this.WordTemplateView = wordTemplateView;
		}

		/// <summary>
		/// Get-only, so its value is fixed at construction.
		/// </summary>
		internal WordTemplateView WordTemplateView { get; }
	}
}
