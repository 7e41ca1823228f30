using System;
using System.IO;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using Xunit;

namespace EvmeDex.Tests.ViewsDeveloper
{
	public class IfFieldEditorTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "evmedex-iffield-" + Guid.NewGuid().ToString("N"));

		public IfFieldEditorTests() => Directory.CreateDirectory(_folder);

		public void Dispose() => Directory.Delete(_folder, true);

		private async Task<IComponentRepositoryContext> CreateComponentsAsync(FileSystemContentRepository content)
		{
			string cmpPath = Path.Combine(_folder, "Letter.cmp");
			await content.CreateComponentRepositoryAsync(cmpPath);
			return await content.GetComponentRepositoryContextAsync(cmpPath, AccessMode.ReadWrite);
		}

		[Fact]
		public async Task IfField_BuiltFromAComparison_IsWrittenAndReadBackIntoTheSameTree()
		{
			using (var content = new FileSystemContentRepository())
			{
				IComponentRepositoryContext context = await CreateComponentsAsync(content);
				context.Repository.Add(new TextVariable("Client Name"));
				// The field editor's component context, as FieldEditorViewModel.Create makes it.
				var components = new FieldEditorComponentContext(new EditorComponentContext(context));

				var editor = new FieldSpecification(components, new FieldEditorRegistry());
				editor.TopFieldType.Choice = TopFieldType.ConditionalRegion;
				var ifSpec = editor.IfFieldSpec;
				ifSpec.IfConditionType.Choice = ExpressionValueFieldType.textVarType;
				ifSpec.VariableName.Choice = "Client Name";
				ifSpec.Operator.Choice = ComparisonOperator.NotEqual;
				ifSpec.CompareToValue.Choice = "Smith \"Jr\"";

				string text = FieldWriter.Write(editor.CreateField("1"));
				Assert.Equal("IF Client Name != \"Smith \"\"Jr\"\"\"", text);

				Assert.True(new FieldReader(components).TryParseField(text, "2", out Field field));
				var readBack = new FieldSpecification(components, new FieldEditorRegistry());
				readBack.WriteFieldToDecisionTree(field);

				Assert.Equal(TopFieldType.ConditionalRegion, readBack.TopFieldType.ResolvedChoice);
				Assert.Equal(IfFieldTypes.If, readBack.IfFieldSpec.IfFieldType.ResolvedChoice);
				Assert.Equal(ExpressionValueFieldType.textVarType, readBack.IfFieldSpec.IfConditionType.ResolvedChoice);
				Assert.Equal("Client Name", readBack.IfFieldSpec.VariableName.ResolvedChoice);
				Assert.Equal(ComparisonOperator.NotEqual, readBack.IfFieldSpec.Operator.ResolvedChoice);
				Assert.Equal("Smith \"Jr\"", readBack.IfFieldSpec.CompareToValue.ResolvedChoice);
			}
		}

		[Fact]
		public async Task EndIfField_EnteredInTheEditor_LoadsAsAnEndIf()
		{
			using (var content = new FileSystemContentRepository())
			{
				var components = new FieldEditorComponentContext(new EditorComponentContext(await CreateComponentsAsync(content)));
				Assert.True(new FieldReader(components).TryParseField("END IF", "1", out Field field));

				var editor = new FieldSpecification(components, new FieldEditorRegistry());
				editor.WriteFieldToDecisionTree(field);

				Assert.Equal(TopFieldType.ModifyConditionalRegion, editor.TopFieldType.ResolvedChoice);
				Assert.Equal(IfFieldTypes.EndIf, editor.IfFieldSpec.IfFieldType.ResolvedChoice);
				Assert.Equal("END IF", FieldWriter.Write(editor.CreateField("2")));
			}
		}

		[Fact]
		public async Task TrueFalseMergeField_EnteredInTheEditor_LoadsAsATrueFalseMerge()
		{
			using (var content = new FileSystemContentRepository())
			{
				IComponentRepositoryContext context = await CreateComponentsAsync(content);
				context.Repository.Add(new TrueFalseVariable("Flag"));
				var components = new FieldEditorComponentContext(new EditorComponentContext(context));
				Assert.True(new FieldReader(components).TryParseField("Flag:yes/no", "1", out Field field));

				var editor = new FieldSpecification(components, new FieldEditorRegistry());
				editor.WriteFieldToDecisionTree(field);

				Assert.Equal(ExpressionValueFieldType.trueFalseVarType, editor.MergeValueFieldType.ResolvedChoice);
				Assert.Equal("Flag:yes/no", FieldWriter.Write(editor.CreateField("2")));
			}
		}
	}
}
