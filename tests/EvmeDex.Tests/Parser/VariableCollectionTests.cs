/*
 * Checks the variable collection from DummyVarCollection.Create. Items added with AddItem come
 * back from AllVariables in insertion order, each answer type id mapped to its ValType. GetItem
 * past the last index returns false, empties its out values and records VCE_INDEX_OUT_OF_RANGE for
 * GetError.
 */
using System.Linq;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Parser;
using Xunit;

namespace EvmeDex.Tests.Parser
{
	/// <summary>
	/// The variable collection a translation fills is what the template manifest lists as the template's variables.
	/// </summary>
	public class VariableCollectionTests
	{
		[Fact]
		public void RecordedVariables_BecomeDependenciesWithTheirAnswerTypes_InOrder()
		{
			IVarCollection vc = DummyVarCollection.Create();
			Assert.True(vc.AddItem("Tenant", "Tenant", IVarCollection.AnswerTypeID.TEXT_TYPE));
			Assert.True(vc.AddItem("Rent", "Rent", IVarCollection.AnswerTypeID.NUMBER_TYPE));
			Assert.True(vc.AddItem("Children", "Children", IVarCollection.AnswerTypeID.RECORD_LIST_TYPE));

			var vars = vc.AllVariables.ToList();

			Assert.Equal(new[] { "Tenant", "Rent", "Children" }, vars.Select(v => v.Name).ToArray());
			Assert.Equal(new[] { ValType.Text, ValType.Number, ValType.RecordList }, vars.Select(v => v.Type).ToArray());
		}

		[Fact]
		public void ReadingPastTheEnd_FailsWithAnError_AndClearingEmptiesTheCollection()
		{
			IVarCollection vc = DummyVarCollection.Create();
			vc.AddItem("Tenant", "Tenant", IVarCollection.AnswerTypeID.TEXT_TYPE);

			// With one item, index 1 is out of range, so indexing starts at zero.
			Assert.False(vc.GetItem(1, out string name, out _, out var type));
			Assert.Equal(string.Empty, name);
			Assert.Equal(IVarCollection.AnswerTypeID.NO_TYPE, type);
			Assert.Equal(IVarCollection.VarCollError.VCE_INDEX_OUT_OF_RANGE, vc.GetError());

			// After DeleteAllItems, AllVariables is empty rather than null.
			vc.DeleteAllItems();
			Assert.Empty(vc.AllVariables);
		}
	}
}
