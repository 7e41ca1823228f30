/*
 * Request data for the field appearance dialog: a title, a model that must not be null (a null
 * model throws ArgumentNullException), and a ForceFieldUpdate flag that can be set and starts as
 * false.
 */
using System;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Addtional data required to show a Field Appearance dialog.
	/// </summary>
	public class EditFieldAppearanceRequestContext : RequestContextBase
	{
		public EditFieldAppearanceRequestContext(string title, IFieldAppearanceModel fieldAppearanceModel)
		{
			FieldAppearanceModel = fieldAppearanceModel ?? throw new ArgumentNullException(nameof(fieldAppearanceModel));
			ForceFieldUpdate = false;
			Title = title;
		}

		public override string Title { get; }
		public IFieldAppearanceModel FieldAppearanceModel { get; }
		public bool ForceFieldUpdate { get; set; }
	}
}
