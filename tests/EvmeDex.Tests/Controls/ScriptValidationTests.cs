/*
 * Checks that ValidationScanParser accepts or rejects component script text given to it as a
 * ScriptParseItem. Each test builds a fresh item with ParseItem, whose snapshot always holds the
 * text variable Client Name and the Text computation Greeting, plus any extra components the test
 * passes. It then runs Validate on a new parser and reads the result type, the error text or the
 * error location.
 */
using System.IO;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Parser;
using Xunit;

namespace EvmeDex.Tests.Controls
{
	/// <summary>
	/// The script editor validating the text of a component script, as HDScriptEditor.ValidateScriptItem does.
	/// </summary>
	public class ScriptValidationTests
	{
		private static ScriptParseItem ParseItem(string editorText, params Component[] more)
		{
			var collection = new ComponentCollection();
			collection.AddComponent(new TextVariable("Client Name"));
			foreach (var c in more)
				collection.AddComponent(c);
			var greeting = new ComputedVariable("Greeting", ValType.Text);
			collection.AddComponent(greeting);
			string path = Path.Combine(Path.GetTempPath(), "editor-test.cmp");
			// The path only names the collection in the descriptor. Nothing in this method writes
			// a file there.
			var descriptor = new ComponentCollectionDescriptor(path,
				collection.Snapshot(), ComponentCollectionMode.Primary, null);
			IComponentContext context = new ComponentContext(descriptor);
			// As ComponentScriptEditContext.GetParseItem builds it: the editor's text, the component from the snapshot.
			var item = new ScriptParseItem(path, context, editorText, CompType.compVarType);
			// Greeting is fetched through the context built from the snapshot, not taken from the
			// local object, so the item refers to the component as that context holds it.
			item.SetScriptComponent((IScriptComponent)context.FindComponent("Greeting"));
			return item;
		}

		[Fact]
		public void ComputationScript_IsValidated_AndAnUnclosedParenthesisIsReportedAtItsPlace()
		{
			var parser = new ValidationScanParser();
			// Greeting is a Text computation, so joining a text literal and a text variable
			// validates with result type Text. The parser's error text is the assertion's failure
			// message.
			Assert.True(parser.Validate(ParseItem("\"Dear \" + Client Name"), out ValType resultType), parser.GetParseErrorText());
			Assert.Equal(ValType.Text, resultType);

			parser = new ValidationScanParser();
			// A bare number does not fit a Text computation, so validation fails and the error
			// text names both the Number and Text types.
			Assert.False(parser.Validate(ParseItem("12"), out _));
			Assert.Contains("Number, Text", parser.GetParseErrorText());

			const string bad = "(\"Dear \" + Client Name";
			parser = new ValidationScanParser();
			Assert.False(parser.Validate(ParseItem(bad), out _));
			Assert.False(string.IsNullOrEmpty(parser.GetParseErrorText()));
			// The error comes back as position, field and field position. DetermineScriptPosition
			// maps these onto the script text. For the unclosed parenthesis that place is the end
			// of the text: bad.Length, which is 22.
			parser.GetErrorLocation(out int position, out int field, out int fieldPosition);
			Assert.Equal(bad.Length, CParser.DetermineScriptPosition(position, field, fieldPosition, bad));
		}

		[Fact]
		public void ComputationScript_FormattingANumber_IsValidAndGivesText()
		{
			var parser = new ValidationScanParser();
			// Fee is passed in as an extra NumberVariable. FORMAT of a number with a picture
			// string gives Text.
			Assert.True(parser.Validate(ParseItem("FORMAT(Fee, \"9,999.00\")", new NumberVariable("Fee", 0)), out ValType resultType), parser.GetParseErrorText());
			Assert.Equal(ValType.Text, resultType);
		}

		[Fact]
		public void ComputationScript_SettingRecordsClearingErasingAskingAClauseFilteringARepeatAndAFormattedMerge_IsValid()
		{
			// Both records need a City field: SET Client Name TO Home.City reads one, and SET Home
			// TO Work copies one whole record onto the other.
			var home = new RecordVariable("Home");
			home.Fields.Add(new RecordFieldDef("City", ValType.Text));
			var work = new RecordVariable("Work");
			work.Fields.Add(new RecordFieldDef("City", ValType.Text));
			var parser = new ValidationScanParser();
			// Every name the script uses is added with the kind its statement needs: a table to
			// CLEAR, a number to ERASE, a clause to ASK, a series dialog to REPEAT, and a
			// TrueFalse computation as its FILTER.
			Assert.True(parser.Validate(ParseItem("SET Client Name TO Home.City\r\nSET Home TO Work\r\nCLEAR Kids\r\nERASE Fee\r\nASK Will\r\n"
				+ "REPEAT Family FILTER Adult\r\nEND REPEAT\r\n\"\u00ABClient Name:LOWER\u00BB\"", home, work, new TableVariable("Kids"), new NumberVariable("Fee", 0),
				new ClauseVariable("Will"), new Dialog("Family") { RepeatType = RepeatType.Series }, new ComputedVariable("Adult", ValType.TrueFalse)), out _), parser.GetParseErrorText());
		}
	}
}
