#region

using System;
using System.Collections.Generic;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.Common;

#endregion

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Generic over the variable type and constrained to Variable, so Variable is typed as the
	/// concrete kind without casts.
	/// </summary>
	public interface IVariableOptionSourceVM<VarType> : IComponentNameSelector, IDisposable
		where VarType : Variable
	{
		#region properties
		/// <summary>
		/// Settable, so one view model can be pointed at a different variable.
		/// </summary>
		VarType Variable { get; set; }
		
		/// <summary>
		/// Shortcut property that checks if there are no errors discovered when validating the proper option source.
		/// </summary>
		bool HasNoErrors { get; }

		/// <summary>
		/// Returns the text of the error if OptionSourceName is not found.
		/// </summary>
		string OptionSourceError { get; }

		/// <summary>
		/// Contains a request to set focus to the option source error.
		/// </summary>
		SetFocusToOptionSourceRequest SetFocusToOptionSourceRequest { get; }

		/// <summary>
		/// Context-sensitive component actions (based on what variables are in the current selection).
		/// </summary>
		IEnumerable<ComponentActionItem> ComponentActions { get; }
		#endregion properties


	}
}
