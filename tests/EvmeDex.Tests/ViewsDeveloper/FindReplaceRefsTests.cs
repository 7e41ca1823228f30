/*
 * Tests renaming a component across every text template in a folder. Two .ttx templates use
 * «Client Name»: as a plain field and inside an IF condition. A shared .cmp holds the variables,
 * and each template's properties point to it by base name. For each template a
 * FindReplaceScanParser with autoSave rewrites the file through a read-write repository context.
 * Fields whose names are not renamed, and all text outside fields, must stay byte for byte the
 * same.
 */
using System;
using System.IO;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using Xunit;

namespace EvmeDex.Tests.ViewsDeveloper
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own folder. Dispose deletes
	/// it recursively.
	/// </summary>
	public class FindReplaceRefsTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "evmedex-findreplace-" + Guid.NewGuid().ToString("N"));

		public FindReplaceRefsTests() => Directory.CreateDirectory(_folder);

		public void Dispose() => Directory.Delete(_folder, true);

		[Fact]
		public void RenamingAComponent_ReplacesItsReferencesInEveryTextTemplateOfTheFolder()
		{
			// «Client Name» appears once as a field and once in a condition. «Fee» is a second
			// variable that must not change, and "\r\n" checks that line breaks survive the
			// rewrite.
			File.WriteAllText(Path.Combine(_folder, "Letter.ttx"), "Dear \u00ABClient Name\u00BB,\r\n\u00ABIF Client Name = \"Smith\"\u00BBWelcome back.\u00ABEND IF\u00BB Fee: \u00ABFee\u00BB");
			File.WriteAllText(Path.Combine(_folder, "Notice.ttx"), "Notice for \u00ABClient Name\u00BB.");
			using (var content = new FileSystemContentRepository())
			{
				string cmpPath = Path.Combine(_folder, "Shared.cmp");
				content.CreateComponentRepository(cmpPath);
				// The repository is opened read-write as the primary collection, filled with both
				// variables, saved, and released before the templates are parsed.
				IComponentRepository repository = content.GetComponentRepository(cmpPath, AccessMode.ReadWrite, ComponentCollectionMode.Primary);
				repository.Add(new TextVariable("Client Name"));
				repository.Add(new NumberVariable("Fee"));
				repository.SaveChanges();
				content.ReleaseComponentRepository(repository);
				foreach (string template in Directory.GetFiles(_folder, "*.ttx"))
					content.SaveTemplateProperties(template, new TemplateProperties { PointedToCmp = "Shared" });

				// A single rename pair, from the old name to the new one.
				var renames = new FindReplaceNameList(new[] { ("Client Name", "Customer Name") });
				foreach (string template in Directory.GetFiles(_folder, "*.ttx"))
				{
					// What Composer's text template model runs for a FindReplaceRefs request (PlainTextTemplateModel's parse
					// item, TemplateModelBase.FindReplaceReferences' parser, saving when not read-only).
					using (ITemplateRepositoryContext context = content.GetTemplateRepositoryContext(template, AccessMode.ReadWrite))
					{
						// autoSave true makes the parser write the changed template back itself,
						// so the file asserts below see the result.
						var parser = new FindReplaceScanParser(autoSave: true);
						bool ok = parser.FindReplaceRefs(new TextTmplParseItem(template, context, new CTxtFormProc(template, FormProcMode.TEMPLATE_READ_WRITE)), renames);
						// On failure the parser's error text becomes the assert message.
						Assert.True(ok, parser.GetParseErrorText());
					}
				}
			}

			// Both uses in Letter are renamed, including the one inside the IF condition. The Fee
			// field and the CRLF are unchanged.
			Assert.Equal("Dear \u00ABCustomer Name\u00BB,\r\n\u00ABIF Customer Name = \"Smith\"\u00BBWelcome back.\u00ABEND IF\u00BB Fee: \u00ABFee\u00BB", File.ReadAllText(Path.Combine(_folder, "Letter.ttx")));
			Assert.Equal("Notice for \u00ABCustomer Name\u00BB.", File.ReadAllText(Path.Combine(_folder, "Notice.ttx")));
		}
	}
}
