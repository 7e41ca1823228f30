/*
 * Checks the plain-text processors. PlainTextConverterFormProc finds and replaces guillemet fields
 * in text set on it directly. PlainTextCoreFormProc copies its text into another processor.
 * TextFormProcBase throws for AssociateDataWithField.
 */
using System.Collections.Generic;
using EvmeDex.Platform.FormProc;
using Xunit;

namespace EvmeDex.Tests.FormProc
{
	/// <summary>
	/// The plain-text template processor as the import converter uses it.
	/// </summary>
	public class PlainTextFormProcTests
	{
		[Fact]
		public void FindsTheFieldsOfATextTemplate()
		{
			using (var fp = new PlainTextConverterFormProc())
			{
				// CRLF line ends do not split anything, and field texts come back without their
				// guillemets.
				fp.SetText("Dear \u00ABClient Name\u00BB,\r\nyou owe \u00ABAmount\u00BB.\r\n");
				var fields = new List<string>();
				while (fp.GetNextField11())
				{
					string text;
					Assert.True(fp.GetFieldText11(out text));
					fields.Add(text);
				}
				Assert.Equal(new[] { "Client Name", "Amount" }, fields);
			}
		}

		[Fact]
		public void ReplacesAFieldWithAConvertedOne()
		{
			using (var fp = new PlainTextConverterFormProc())
			{
				fp.SetText("Total: \u00ABAMOUNT\u00BB due");
				Assert.True(fp.GetNextField11());
				Assert.True(fp.DeleteField11());
				IConverterField field;
				// The new text is wrapped in guillemets where the deleted field was, so AMOUNT
				// becomes Amount in the text.
				fp.InsertField("Amount", out field);
				Assert.Equal("Amount", field.FieldText);
				Assert.Equal("Total: \u00ABAmount\u00BB due", fp.GetText());
			}
		}

		[Fact]
		public void TextFollowedByAnUnhandledCode_IsStillInsertedIntoAnotherProcessor()
		{
			var inserted = new PlainTextCoreFormProc(FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY);
			Assert.True(inserted.Insert("Hello"));
			// Inserting the _ASC code returns false, but "Hello" is kept. InsertFormProc then
			// still copies it and reports that content was inserted.
			Assert.False(inserted.Insert(TEXT_CODE._ASC));

			var target = new PlainTextCoreFormProc(FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY);
			bool insertedContent;
			Assert.True(target.InsertFormProc(null, inserted, out insertedContent));
			Assert.True(insertedContent);
			// The position is moved back to 0 so StripFile reads the copied text from the start.
			target.SetTCharPos(0);
			string text;
			target.StripFile(out text);
			Assert.Equal("Hello", text);
		}

		[Fact]
		public void AProcessorThatDoesNotOverrideAssociateDataWithField_SaysSo()
		{
			var fp = new TextFormProcBase(EvmeDex.Platform.Utility.FileType.PlainTextTemplate);
			Assert.Throws<System.NotImplementedException>(() => fp.AssociateDataWithField("Smith"));
		}
	}
}
