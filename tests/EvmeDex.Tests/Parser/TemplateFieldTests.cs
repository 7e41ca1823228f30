/*
 * Translates single template fields against a small template context and checks what the
 * translator, the field reader and the field writer produce. Template builds that context from a
 * text variable and a true/false variable, with an empty properties set. Both are wrapped in
 * descriptors whose paths in the temp folder only name a template and its files; nothing is
 * written there. TranslateTemplateField takes the field text, the context, a flag, the field
 * number and a null argument. It returns a TranslatedTemplateField whose HasError, Error,
 * MissingFiles, FieldKind and EmittedInterviewFunctionPart the tests read.
 */
using System.IO;
using System.Linq;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using Xunit;

namespace EvmeDex.Tests.Parser
{
	/// <summary>
	/// Template fields parsed and translated one at a time, as a partially translated template does.
	/// </summary>
	public class TemplateFieldTests
	{
		private static ITemplateContext Template()
		{
			var collection = new ComponentCollection();
			collection.AddComponent(new TextVariable("Client Name"));
			collection.AddComponent(new TrueFalseVariable("Signed"));
			string dir = Path.GetTempPath();
			var components = new ComponentCollectionDescriptor(Path.Combine(dir, "Lease.cmp"), collection.Snapshot(), ComponentCollectionMode.Primary, null);
			var properties = new TemplatePropertiesDescriptor(Path.Combine(dir, "Lease.rtf.cfg"), new TemplateProperties().Snapshot(), null);
			return new TemplateContext(Path.Combine(dir, "Lease.rtf"), properties, components);
		}

		[Fact]
		public void MergeAndIfFields_Translate_AndAnInsertOfAMissingFileIsReported()
		{
			ITemplateContext template = Template();

			TranslatedTemplateField merge = TranslatePartToJavascriptParser.TranslateTemplateField("Client Name", template, false, 1, null);
			TranslatedTemplateField condition = TranslatePartToJavascriptParser.TranslateTemplateField("IF Signed", template, false, 2, null);
			// No such schedule file exists, so the translation reports an error and lists the file
			// once in MissingFiles.
			TranslatedTemplateField insert = TranslatePartToJavascriptParser.TranslateTemplateField("INSERT \"No Such Schedule.rtf\"", template, false, 3, null);

			Assert.False(merge.HasError, merge.Error?.Message);
			Assert.Contains("Client Name", merge.EmittedInterviewFunctionPart);
			Assert.False(condition.HasError, condition.Error?.Message);
			Assert.Equal(FieldKind.If, condition.FieldKind);
			Assert.Contains("Signed", condition.EmittedInterviewFunctionPart);
			Assert.True(insert.HasError);
			Assert.Single(insert.MissingFiles);
		}

		[Fact]
		public void LanguageField_OfACultureName_SetsThatCultureWithItsSeparators()
		{
			TranslatedTemplateField field = TranslatePartToJavascriptParser.TranslateTemplateField("LANGUAGE \"en-AU\"", Template(), false, 5, null);

			Assert.False(field.HasError, field.Error?.Message);
			// The emitted call names the culture and then two separators; for en-AU the expected
			// text gives a comma first and a period second.
			Assert.Contains("$.SetLng(\"en-AU\", \",\", \".\"", field.EmittedInterviewFunctionPart);
		}

		[Fact]
		public void IfWithAnUnclosedParenthesis_IsReportedAtItsField()
		{
			TranslatedTemplateField field = TranslatePartToJavascriptParser.TranslateTemplateField("IF (Signed", Template(), false, 4, null);

			Assert.True(field.HasError);
			// The error carries the field number passed in, 4, so a report can point at that field
			// in the template.
			Assert.Equal(4, field.Error.FieldNumber);
			Assert.False(string.IsNullOrEmpty(field.Error.Message));
		}

		[Fact]
		public void ExclamationAndImageMarkerFields_ReadBackAsTheMarkersTheWriterWrites()
		{
			var collection = new ComponentCollection();
			collection.AddComponent(new TrueFalseVariable("Signed"));
			var reader = new FieldReader(new FieldComponentCollection(collection));

			Assert.True(reader.TryParseField("!", "1", out Field exclamation));
			Assert.Equal(FieldType.Exclamation, exclamation.FieldType);
			// Writing a parsed marker field back yields the same text it was read from, so both
			// markers survive a read and a write.
			Assert.Equal("!", FieldWriter.Write(exclamation));
			Assert.True(reader.TryParseField(".img", "2", out Field image));
			Assert.Equal(FieldType.Image, image.FieldType);
			Assert.Equal(".img", FieldWriter.Write(image));
			Assert.True(reader.TryParseField("NOT Signed", "3", out Field expression));
			Assert.Equal(FieldType.Expression, expression.FieldType);
		}
	}
}
