/*
 * Builds a small dictionary of components and passes its lookup as the finder that ComponentHelper
 * uses to go from a selection variable to the fields of its option table.
 */
using System.Collections.Generic;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Developer.Common;
using Xunit;

namespace EvmeDex.Tests.DeveloperCommon
{
	/// <summary>
	/// The value type a selection variable gives in an expression comes from the key columns of its
	/// option source.
	/// </summary>
	public class ComponentHelperTests
	{
		private readonly Dictionary<string, Component> _components = new Dictionary<string, Component>();

		/// <summary>
		/// The finder ignores the mask and answers null for unknown names.
		/// </summary>
		private Component Find(string name, CompMask mask) => _components.TryGetValue(name, out var c) ? c : null;

		private void AddTable(string name, params RecordFieldDef[] fields)
		{
			var table = new FixedTable(name);
			table.SetFields(fields);
			_components[name] = table;
		}

		[Fact]
		public void SingleSelect_TakesTheNamedColumnOrTheFirstKey()
		{
			// Amount is the only key, so with no column named the Number type is used; Code comes
			// first but is not a key.
			AddTable("Rates", new RecordFieldDef("Code", ValType.Text), new RecordFieldDef("Amount", ValType.Number, isKey: true),
				new RecordFieldDef("Due", ValType.Date));
			_components["Rate"] = new SingleSelectVariable("Rate", "Rates");

			Assert.Equal(ValType.Number, ComponentHelper.GetEffectiveSingleSelectValueType(Find, "Rate", null));
			Assert.Equal(ValType.Date, ComponentHelper.GetEffectiveSingleSelectValueType(Find, "Rate", "Due"));
			// A column name not in the table gives Undefined rather than falling back to the key.
			Assert.Equal(ValType.Undefined, ComponentHelper.GetEffectiveSingleSelectValueType(Find, "Rate", "NoSuchColumn"));
			// Its formats follow its answer type.
			Assert.Equal(CompMask.M_NUMBER_FORMAT, ComponentHelper.GetSingleSelectFormatCompMask(new SingleSelectVariable("Rate", "Rates", ValType.Number)));
		}

		[Fact]
		public void MultiSelect_GivesTheListOfItsKeyType_AndRecordsForSeveralKeys()
		{
			AddTable("Days", new RecordFieldDef("Day", ValType.Date, isKey: true), new RecordFieldDef("Note", ValType.Text));
			// Pairs has two key columns.
			AddTable("Pairs", new RecordFieldDef("A", ValType.Text, isKey: true), new RecordFieldDef("B", ValType.Number, isKey: true));
			_components["Picks"] = new MultiSelectVariable("Picks", "Days");
			_components["Both"] = new MultiSelectVariable("Both", "Pairs");

			// One date key gives DateList; the two keys of Pairs give RecordList.
			Assert.Equal(ValType.DateList, ComponentHelper.GetEffectiveMultiSelectValueType(Find, "Picks"));
			Assert.Equal(ValType.RecordList, ComponentHelper.GetEffectiveMultiSelectValueType(Find, "Both"));
		}
	}
}
