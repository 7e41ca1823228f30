using System.IO;
using System.Linq;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Manifest;
using Xunit;

namespace EvmeDex.Tests.Parser
{
	/// <summary>
	/// Translating component scripts to the browser interview's JavaScript, as the interview service does.
	/// </summary>
	public class TranslationTests
	{
		private static IComponentContext Context(params Component[] components)
		{
			var collection = new ComponentCollection();
			foreach (var c in components)
				collection.AddComponent(c);
			var descriptor = new ComponentCollectionDescriptor(Path.Combine(Path.GetTempPath(), "parser-test.cmp"),
				collection.Snapshot(), ComponentCollectionMode.Primary, null);
			return new ComponentContext(descriptor);
		}

		[Fact]
		public void TextVariable_TranslatesToItsJavaScriptDefinition()
		{
			IComponentContext context = Context(new TextVariable("Client Name", 1, 40));

			TranslatedComponent translated = TranslatePartToJavascriptParser.TranslateComponent(
				context.FindComponent("Client Name"), context, false);

			Assert.False(translated.HasErrors);
			string js = translated.GetEmittedDefinition(new TemplateProperties().Snapshot());
			Assert.Contains("Client Name", js);
			Assert.Contains("VTX", js);
		}

		[Fact]
		public void ComputationScript_WithAnUnknownName_ReportsAnError()
		{
			var computation = new ComputedVariable("Greeting", ValType.Text);
			computation.Script = "\"Dear \" + Nobody Known";
			IComponentContext context = Context(computation);

			TranslatedComponent translated = TranslatePartToJavascriptParser.TranslateComponent(
				context.FindComponent("Greeting"), context, false);

			Assert.True(translated.HasErrors);
		}

		[Fact]
		public void TemplateManifest_WrittenAndRead_KeepsItsDependencies()
		{
			var manifest = new TemplateManifest("13.0", "tpl-1", "Lease.docx", "Lease.cmp", "Lease", "A lease",
				null, null, null,
				Enumerable.Empty<VariableDependency>(),
				new[] { new FileDependency("Schedule.docx", FileDependencyType.TemplateInsert) },
				Enumerable.Empty<FileDependency>(), Enumerable.Empty<DataSource>(), null);
			var text = new StringWriter();
			TemplateManifestXmlSerializer.SerializeManifest(text, manifest);

			TemplateManifest read = TemplateManifestXmlSerializer.DeserializeManifest(new StringReader(text.ToString()),
				ManifestReadFlags.ReadTemplateInfo | ManifestReadFlags.ReadDependencies);

			Assert.Equal("tpl-1", read.TemplateId);
			Assert.Equal("Lease", read.Title);
			var dependency = Assert.Single(read.FileDependencies);
			Assert.Equal("Schedule.docx", dependency.FileName);
			Assert.Equal(FileDependencyType.TemplateInsert, dependency.DependencyType);
		}
	}
}
