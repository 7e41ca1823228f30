/*
 * Holds the name of the span component a span field refers to, and flags the field dirty when the
 * name changes. Validation checks that the name exists among all component types and then that it
 * is a span, before the base checks run.
 */
using static EvmeDex.Platform.Parser.Properties.Resources;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser.Fields
{
	public class SpanField : Field
	{
		private string _componentName = "";

		public SpanField(string fieldId) : base(fieldId, FieldType.Span)
		{
		}

		protected override void Duplicate(Field src)
		{
			base.Duplicate(src);

			SpanField sf = (SpanField)src;
			ComponentName = sf.ComponentName;
		}

		#region Properties

		public string ComponentName
		{
			get
			{
				return _componentName;
			}
			set
			{
				if (_componentName != value)
				{
					_componentName = value;
					MakeDirty();
				}
			}
		}

		#endregion

		#region Validation

		public bool Validate(IFieldComponentCollection collection)
		{
			Component comp = collection.FindComponent(ComponentName, CompMask.M_ALL_COMPONENTS);
			if (comp == null)
			{
				SetLastError(string.Format(Properties.Resources.COMPONENT_NOT_FOUND, ComponentName));

				return false;
			}

			// Keeping the two checks separate gives distinct messages. A missing name reports not
			// found, while an existing component of another type reports that it is not a span.
			if (comp.CompType != CompType.spanType)
			{
				SetLastError(string.Format("The component {0} is not a span component.", ComponentName));

				return false;
			}

			return true;
		}

		public override bool ValidateField(IFieldComponentCollection collection) => Validate(collection) && base.ValidateField(collection);

		#endregion
	}
}
