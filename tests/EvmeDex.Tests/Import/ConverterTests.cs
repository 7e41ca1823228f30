/*
 * Runs the import conversion on draft-11 text templates and on component collections, recording
 * output with a Log. The template tests write files into random temp folders that are deleted in
 * finally. They call Converter.ConvertTextTemplateFrom11To12 or
 * ComponentCollectionConverter.Convert, then check the rewritten text or scripts, the warnings,
 * and the FileDependency set the converter fills. The last test runs ComponentAnalyzer.Analyze on
 * a task with a time limit.
 */
using System.Collections.Generic;
using System.IO;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Import;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using Xunit;

namespace EvmeDex.Tests.Import
{
	/// <summary>
	/// Importing a draft-11 text template as the Author's import calls it.
	/// </summary>
	public class ConverterTests
	{
		/// <summary>
		/// Warnings and errors are kept in lists for the asserts, and info entries are dropped.
		/// HasError is true once any error is added.
		/// </summary>
		private class Log : IConversionLog
		{
			public readonly List<string> Warnings = new List<string>();
			public readonly List<string> Errors = new List<string>();
			public void AddInfoEntry(string entry) { }
			public void AddWarningEntry(string entry) { Warnings.Add(entry); }
			public void AddErrorEntry(string entry) { Errors.Add(entry); }
			public bool HasError() { return Errors.Count > 0; }
		}

		[Fact]
		public void ConvertsAnOldTextTemplateAndCommentsOutAskAll()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			try
			{
				string filePath = Path.Combine(folder, "Letter.ttx");
				File.WriteAllText(filePath, "\u00ABASK ALL\u00BB\r\nDear \u00ABClient Name\u00BB,\r\n");
				var log = new Log();

				Converter.ConvertTextTemplateFrom11To12(filePath, new ComponentCollection(), new HashSet<FileDependency>(), folder, log);

				Assert.Empty(log.Errors);
				// Exactly one warning is logged, and it mentions ASKALL. The ASK ALL field becomes
				// an empty string literal followed by a // comment holding the old text. The
				// Client Name field is left as it was.
				Assert.Contains("ASKALL", Assert.Single(log.Warnings));
				string converted = File.ReadAllText(filePath);
				Assert.Contains("\u00AB\"\"//ASK ALL\u00BB", converted);
				Assert.Contains("\u00ABClient Name\u00BB", converted);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void ImportRecordsAnImageDialogElementsImageFileAsADependency()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			try
			{
				// An empty logo.png must exist in the folder. The element names it by relative
				// path, and the dependency records it as an interview image.
				File.WriteAllBytes(Path.Combine(folder, "logo.png"), new byte[0]);
				var components = new ComponentCollection();
				components.AddComponent(new ImageDialogElement("Logo", "logo.png"));
				var dependencies = new HashSet<FileDependency>();

				new ComponentCollectionConverter(components, dependencies, folder, new Log()).Convert();

				var dependency = Assert.Single(dependencies);
				Assert.Equal(FileDependencyType.InterviewImage, dependency.DependencyType);
				Assert.Equal("logo.png", Path.GetFileName(dependency.FileName));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void ImportCommentsOutAskAllInAComputationScript()
		{
			var components = new ComponentCollection();
			// In a computation script the ASK ALL line is commented out with a leading //, and the
			// line after it stays.
			var computation = new ComputedVariable("Compute") { Script = "ASK ALL\r\nSET Total TO Price[1]" };
			components.AddComponent(computation);
			var log = new Log();

			new ComponentCollectionConverter(components, new HashSet<FileDependency>(), Path.GetTempPath(), log).Convert();

			Assert.Empty(log.Errors);
			Assert.Contains(log.Warnings, w => w.Contains("ASKALL"));
			Assert.StartsWith("//ASK ALL", computation.Script);
		}

		[Fact]
		public void ImportResolvesInsertAndAssembleFileReferencesAsDependencies()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			try
			{
				string filePath = Path.Combine(folder, "Letter.ttx");
				// The /ni switch sits inside the ASSEMBLE quotes. The recorded dependency's file
				// name is Other.ttx without it.
				File.WriteAllText(filePath, "\u00ABINSERT \"Sub.ttx\"\u00BB\r\n\u00ABASSEMBLE \"Other.ttx /ni\"\u00BB\r\n");
				var dependencies = new HashSet<FileDependency>();

				Converter.ConvertTextTemplateFrom11To12(filePath, new ComponentCollection(), dependencies, folder, new Log());

				Assert.Contains(dependencies, d => d.DependencyType == FileDependencyType.TemplateInsert && Path.GetFileName(d.FileName) == "Sub.ttx");
				Assert.Contains(dependencies, d => d.DependencyType == FileDependencyType.Assemble && Path.GetFileName(d.FileName) == "Other.ttx");
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void Analyze_MakesANumberGivenToReplaceText_AndEnds()
		{
			var components = new ComponentCollection();
			components.AddComponent(new NumberVariable("Temp"));
			// The number 1.5 is given to REPLACE where text is expected. The analyzer rewrites it
			// as the quoted "1.5".
			var calc = new ComputedVariable("Calc") { Script = "Temp = REPLACE(1.5, \"1\", \"2\")" };
			components.AddComponent(calc);

			// Analyze runs on a task with a 30-second wait, so a pass that never ends fails the
			// test instead of hanging the run.
			var run = System.Threading.Tasks.Task.Run(() => ComponentAnalyzer.Analyze(components, new Log(), Path.GetTempPath()));
			Assert.True(run.Wait(System.TimeSpan.FromSeconds(30)));
			Assert.Equal("Temp = REPLACE(\"1.5\", \"1\", \"2\")", calc.Script);
		}
	}
}
