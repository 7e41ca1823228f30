/*
 * Extends the textual variable field with the name of a merge text component, and is created with
 * the multiple choice variable type. Validation is inherited, so its variable name must still
 * resolve to one of the accepted variable component types.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using static EvmeDex.Platform.Parser.Properties.Resources;

namespace EvmeDex.Platform.Parser.Fields
{
	public class MultipleChoiceField : TextualVariableField
	{
		// instance fields
		private string _mergeTextComponentName = "";

		public MultipleChoiceField(string fieldId) : base(fieldId, FieldType.MultChoiceVariable)
		{
		}

		// methods follow
		protected override void Duplicate(Field src)
		{
			base.Duplicate(src);

			MultipleChoiceField mcf = (MultipleChoiceField)src;
			// This runs after the base copy, which has already copied the variable name.
			MergeTextComponentName = mcf.MergeTextComponentName;
		}

		#region properties

		public string MergeTextComponentName
		{
			get
			{
				return _mergeTextComponentName;
			}
			set
			{
				if (_mergeTextComponentName != value)
				{
					_mergeTextComponentName = value;
					MakeDirty();
				}
			}
		}
		#endregion
	}
}
