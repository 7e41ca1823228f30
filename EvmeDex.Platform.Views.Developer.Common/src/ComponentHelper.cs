using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public class ComponentHelper
	{
		/// <summary>
		/// With no column given, uses the first key column of the option source; a missing variable
		/// or source gives Undefined.
		/// </summary>
		public static ValType GetEffectiveSingleSelectValueType(Func<string, CompMask, Component> findComponent, string variableName, string selVarColumn)
		{
			var svComponent = findComponent(variableName, CompMask.M_SINGLE_SELECT_VAR) as SingleSelectVariable;

			var os = GetSelectionVariableOptionSource(findComponent, svComponent);

			// NOTE: Setting SelectionVariableColumn=null causes the calculation
			// in the next block to determine a default column and return a value.
			string selVarColumnName = selVarColumn;

			if (string.IsNullOrWhiteSpace(selVarColumnName) && os != null)
			{
				selVarColumnName = CalcDefaultColumn(os);
			}

			// Calculate the underlying SelVar value type.
			return GetLocalType(findComponent, os, GetLocalIndex(os, selVarColumnName));
		}

		/// <summary>
		/// The format component mask from the answer value type; any other value type, or a
		/// variable that is not single-select, gets CompMask.M_NULL_MASK.
		/// </summary>
		public static CompMask GetSingleSelectFormatCompMask(SingleSelectVariable v)
		{
			if (v == null) return CompMask.M_NULL_MASK;

			switch (v.ValType)
			{
				case ValType.Text:
					return CompMask.M_TEXT_FORMAT;

				case ValType.Number:
					return CompMask.M_NUMBER_FORMAT;

				case ValType.Date:
					return CompMask.M_DATE_FORMAT;

				case ValType.TrueFalse:
					return CompMask.M_TRUE_FALSE_FORMAT;

				default: return CompMask.M_NULL_MASK;
			}
		}

		/// <summary>
		/// Maps the element type to its set type; more than one key column always gives
		/// RecordList.
		/// </summary>
		public static ValType GetEffectiveMultiSelectValueType(Func<string, CompMask, Component> findComponent, string variableName)
		{
			var msComponent = findComponent(variableName, CompMask.M_MULTI_SELECT_VAR) as MultiSelectVariable;

			var os = GetSelectionVariableOptionSource(findComponent, msComponent);

			var defaultColumn = CalcDefaultColumn(os);

			if (os != null && os.KeyCount > 1)
			{
				return ValType.RecordList;
			}

			// A column type not listed here throws rather than guessing a set type.
			switch (GetLocalType(findComponent, os, GetLocalIndex(os, defaultColumn)))
			{
				case ValType.TrueFalse: return ValType.TrueFalseList;
				case ValType.Text: return ValType.TextList;
				case ValType.Number: return ValType.NumberList;
				case ValType.Date: return ValType.DateList;
				case ValType.Record: return ValType.RecordList;
				case ValType.Undefined: return ValType.Undefined;
				default: throw new Exception("Unsupported column type.");
			}
		}

		/// <summary>
		/// Returns null when there is no variable or OptionSource; the built-in marker name selects
		/// the variable's own table.
		/// </summary>
		private static IOptionSourceComponent GetSelectionVariableOptionSource(Func<string, CompMask, Component> findComponent, SelectionVariable variable)
		{
			if (variable == null) return null;
			if (string.IsNullOrWhiteSpace(variable.OptionSource)) return null;
			if (variable.OptionSource == BuiltInTableComponentDescriptor.InternalName) return variable.BuiltIn;
			return findComponent(variable.OptionSource, CompMask.M_ALL_OPTION_SOURCES) as IOptionSourceComponent;
		}

		/// <summary>
		/// Returns an empty string when there is no source or key, which later resolves to index -1
		/// and Undefined.
		/// </summary>
		private static string CalcDefaultColumn(IOptionSourceComponent optionSource)
		{
			if (optionSource != null && optionSource.HasAnyKey)
			{
				return optionSource.GetLocalName(optionSource.FirstKeyIndex);
			}
			return string.Empty;
		}

		/// <summary>
		/// -1 means the name is not a local column of the source.
		/// </summary>
		private static int GetLocalIndex(IOptionSourceComponent optSrcComp, string name)
		{
			int result = -1;
			if (optSrcComp != null && optSrcComp.IsLocalName(name, out result)) { return result; }
			return -1;
		}

		/// <summary>
		/// Only record components and dialogs can report column types; any other source gives
		/// Undefined.
		/// </summary>
		private static ValType GetLocalType(Func<string, CompMask, Component> findComponent, IOptionSourceComponent optSrcComp, int index)
		{
			if (index == -1) { return ValType.Undefined; }

			var optSrcRecord = optSrcComp as IRecordComponent;
			if (optSrcRecord != null) { return optSrcRecord.GetLocalType(index); }

			var optSrcDialog = optSrcComp as Dialog;
			// Dialogs may look up other components to resolve a column type, so the finder is
			// passed along.
			if (optSrcDialog != null) { return optSrcDialog.GetLocalType(index, (name, mask) => findComponent.Invoke(name, mask)); }

			return ValType.Undefined;
		}
	}
}
