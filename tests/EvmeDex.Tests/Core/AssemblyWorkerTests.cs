/*
 * Assembles DOCX and plain-text templates built in a temp folder, each with a .cmp component file
 * of the same name, using answers serialized to answer XML. DOCX templates go through
 * AssemblyWorker, which is checked through its AssemblyResult. Plain-text templates run directly
 * through the pipeline CorePipelineFactory picks for the file name, and the merged text is
 * compared. One container, holding BasicAssemblyPipelineModule and an image source that returns no
 * images, is built per test instance and disposed with the folder. The expected strings trace IF
 * branches, REPEAT blocks, LIST formats, record and table fields, computations and unanswered
 * placeholders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EvmeDex.Core;
using EvmeDex.Core.Assembler;
using EvmeDex.Core.Assembler.Autofac;
using EvmeDex.Core.AssemblyTypes;
using EvmeDex.Core.FileStorage;
using EvmeDex.Core.ImageStorage;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.FormProc.OpenXml;
using EvmeDex.Platform.Utility;
using Xunit;
using TrueFalseValue = EvmeDex.Platform.Answers.TrueFalseValue;

namespace EvmeDex.Tests.Core
{
	/// <summary>
	/// Document assembly as WorkspaceServices wires it: the pipeline module in a container and an
	/// AssemblyWorker over a content folder, with templates and answers made here.
	/// </summary>
	public class AssemblyWorkerTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "asm-tests-" + Guid.NewGuid().ToString("N"));
		private readonly IContainer _container;

		public AssemblyWorkerTests()
		{
			Directory.CreateDirectory(_dir);
			var builder = new ContainerBuilder();
			builder.RegisterModule(new BasicAssemblyPipelineModule());
			// Image lookups are supplied separately from the module; NoImages answers null for
			// every id.
			builder.RegisterInstance(new NoImages()).As<IAssemblyImageSource>();
			_container = builder.Build();
		}

		public void Dispose()
		{
			_container.Dispose();
			// Deleting can throw IOException while a file is still in use; cleanup errors are
			// ignored so they do not fail the test.
			try { Directory.Delete(_dir, true); } catch (IOException) { }
		}

		/// <summary>
		/// An empty marker; Folder ignores it and serves one folder for every package.
		/// </summary>
		private sealed class Package : IPackageIdentifier { }

		private sealed class Folder : IContentPathProvider<Package>
		{
			private readonly string _dir;
			public Folder(string dir) { _dir = dir; }
			/// <summary>
			/// Content, assembly and conversion paths all point at the test folder, so templates,
			/// .cmp files and working files sit together.
			/// </summary>
			public Task<string> GetContentFolderAsync(Package packageIdentifier) => Task.FromResult(_dir);
			public string AssemblyWorkingPath => _dir;
			public string ConversionWorkingPath => _dir;
			public Task RemoveUnusedContentFoldersAsync(IEnumerable<Package> inUsePackages) => Task.CompletedTask;
		}

		private sealed class NoImages : IAssemblyImageSource
		{
			public Task<StoredFile> GetImageAsync(Guid id, bool asThumbnail, CancellationToken cancellationToken) => Task.FromResult<StoredFile>(null);
		}

		private AssemblyResult Assemble(string templateName, AnswerCollection answers)
		{
			// GetPipeline is passed as a method group, so the worker gets each pipeline from the
			// container.
			var worker = new AssemblyWorker<Package>(new Folder(_dir), int.MaxValue, int.MaxValue, _container.Resolve<CorePipelineFactory>().GetPipeline);
			// GetAwaiter().GetResult() blocks and rethrows the task's own exception instead of an
			// AggregateException.
			return worker.AssembleDocumentAsync(new Package(), templateName, Xml(answers), new AssemblyOptions(), null).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Runs the pipeline the worker picks for a plain-text template (the worker hands plain-text
		/// results back without the text) and gives the assembled text.
		/// </summary>
		private string AssemblePlainText(string templateName, AnswerCollection answers)
		{
			// ResolveTemplateType picks the type from the file name, so ".ttx" selects the
			// plain-text pipeline; the using disposes the pipeline after the text is read.
			using (var pipeline = _container.Resolve<CorePipelineFactory>().GetPipeline(CorePipelineFactory.ResolveTemplateType(templateName)))
			{
				var result = pipeline.AssembleDocument(Path.Combine(_dir, templateName), AnswerSet.CreateMemAnswerSet(Xml(answers)), new AssemblyOptions(),
					new EvmeDex.Platform.Parser.MarkedVariables(), new List<HDContext>(), new HDStringTable(), null, CancellationToken.None).GetAwaiter().GetResult();
				// On failure the assertion message carries the pipeline's error text.
				Assert.True(result.Succeeded, result.Errors?.Message);
				return new StreamReader(result.AssembledDocument).ReadToEnd();
			}
		}

		private static string Xml(AnswerCollection answers)
		{
			var xml = new StringBuilder();
			// Both the worker and AnswerSet.CreateMemAnswerSet take the answers as this XML text.
			AnswerXmlSerializer.SerializeAnswerCollection(xml, answers, true, true);
			return xml.ToString();
		}

		private static AnswerCollection Answers(params Answer[] items)
		{
			var answers = new AnswerCollection();
			foreach (var a in items)
				answers.Add(a.Key, a);
			return answers;
		}

		/// <summary>The template's component file (same name, .cmp) with the given variables.</summary>
		private void MakeComponents(string templateName, params Component[] components)
		{
			var collection = new ComponentCollection();
			foreach (var c in components)
				collection.AddComponent(c);
			// ChangeExtension turns "letter.docx" into "letter.cmp" in the same folder.
			ComponentXmlSerializer.SerializeComponentCollection(Path.Combine(_dir, Path.ChangeExtension(templateName, ".cmp")), collection);
		}

		/// <summary>A DOCX template whose chevron fields are turned into the fields the assembler reads.</summary>
		private void MakeDocxTemplate(string name, params string[] paragraphs) => WriteDocxTemplate(Path.Combine(_dir, name), paragraphs);

		/// <summary>A DOCX template at the path whose chevron fields are turned into the fields the assembler reads.</summary>
		internal static void WriteDocxTemplate(string path, params string[] paragraphs)
		{
			using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
			{
				var main = doc.AddMainDocumentPart();
				var body = new Body();
				foreach (string p in paragraphs)
					body.AppendChild(new Paragraph(new Run(new Text(p) { Space = SpaceProcessingModeValues.Preserve })));
				main.Document = new Document(body);
				// A settings part is added before the document is closed and reopened by the
				// converter.
				main.AddNewPart<DocumentSettingsPart>().Settings = new Settings();
			}
			// The converter opens the file only after the using above has closed and saved it.
			using (var cv = new DocxConverterFormProc(null, new IdGenerator()))
			{
				Assert.True(cv.Open(path), cv.GetError());
				// Each chevron field found is deleted and inserted again as a field carrying its
				// trimmed text, until none are left; the file is then saved over itself.
				while (cv.GetNextField11())
				{
					Assert.True(cv.GetFieldText11(out string text));
					Assert.True(cv.DeleteField11());
					cv.InsertField(text.Trim(), out IConverterField _);
				}
				Assert.True(cv.SaveAs(path), cv.GetError());
			}
		}

		[Fact]
		public void Docx_FillsFieldsKeepsOnlyTheTakenBranchAndRepeatsPerEntry()
		{
			var children = new Dialog("Children");
			children.AddItem(new DialogItemInfo("Child Name"));
			// Series makes Children a repeat, so answers for Child Name are read as a list of
			// entries.
			children.RepeatType = RepeatType.Series;
			MakeComponents("letter.docx", new TextVariable("Client Name"), new TrueFalseVariable("Married"), new TextVariable("Spouse Name"),
				new NumberVariable("Fee", 0), new TextVariable("Child Name"), children);
			MakeDocxTemplate("letter.docx", "Dear \u00ABClient Name\u00BB,", "\u00ABIF Married\u00BB", "Spouse: \u00ABSpouse Name\u00BB", "\u00ABEND IF\u00BB",
				"\u00ABREPEAT Children\u00BB", "Child: \u00ABChild Name\u00BB", "\u00ABEND REPEAT\u00BB", "Fee: \u00ABFee\u00BB");
			var names = new RepeatValue(ValType.Text);
			names.Add(new TextValue("Amy"));
			names.Add(new TextValue("Ben"));
			// Married is false, so the Spouse line is dropped although Spouse Name is answered;
			// the two Child Name entries repeat the block twice; field-only paragraphs vanish and
			// the body's InnerText joins the rest with no separators.
			var result = Assemble("letter.docx", Answers(
				new Answer("Client Name", ValType.Text, new TextValue("Ann Smith")),
				new Answer("Married", ValType.TrueFalse, new TrueFalseValue(false)),
				new Answer("Spouse Name", ValType.Text, new TextValue("Bob")),
				new Answer("Fee", ValType.Number, new NumberValue(42)),
				new Answer("Child Name", ValType.Text, names)));

			Assert.Null(result.AssemblyError);
			Assert.True(result.HasDocument);
			using (var doc = WordprocessingDocument.Open(result.Document, false))
				Assert.Equal("Dear Ann Smith,Child: AmyChild: BenFee: 42", doc.MainDocumentPart.Document.Body.InnerText);
		}

		[Fact]
		public void Docx_UnansweredVariable_IsReportedAndLeftAsItsPlaceholder()
		{
			MakeComponents("memo.docx", new TextVariable("Client Name"), new TextVariable("Author"));
			MakeDocxTemplate("memo.docx", "To \u00ABClient Name\u00BB from \u00ABAuthor\u00BB");
			// Client Name gets no answer, so it is listed in UnansweredVariables and merged as
			// ***Client Name***.
			var result = Assemble("memo.docx", Answers(new Answer("Author", ValType.Text, new TextValue("Pat"))));

			Assert.Null(result.AssemblyError);
			Assert.Equal(new[] { "Client Name" }, result.UnansweredVariables);
			using (var doc = WordprocessingDocument.Open(result.Document, false))
				Assert.Equal("To ***Client Name*** from Pat", doc.MainDocumentPart.Document.Body.InnerText);
		}

		[Fact]
		public void PlainText_ReadsSelectionAndTableColumnsAfterAPeriod()
		{
			var kids = new TableVariable("Kids");
			kids.Fields.Add(new RecordFieldDef("Id", ValType.Text, true));
			kids.Fields.Add(new RecordFieldDef("Name", ValType.Text));
			MakeComponents("column.ttx", kids, new SingleSelectVariable("Pick", "Kids"));
			// Pick's answer "b" matches the Id of the second row, so Pick.Name merges "Ben";
			// ANSWERED(Kids.Name) is true, adding " of 2".
			File.WriteAllText(Path.Combine(_dir, "column.ttx"), "Picked: \u00ABPick.Name\u00BB\u00ABIF ANSWERED(Kids.Name)\u00BB of 2\u00ABEND IF\u00BB");
			Func<string, string, Value> row = (id, name) => new RecordValue(new[] { new RecordFieldValue("Id", new TextValue(id)), new RecordFieldValue("Name", new TextValue(name)) });
			Assert.Equal("Picked: Ben of 2", AssemblePlainText("column.ttx", Answers(new Answer("Pick", ValType.Text, new TextValue("b")),
				new Answer("Kids", ValType.RecordList, new RecordListValue(new[] { row("a", "Amy"), row("b", "Ben") })))));
		}

		[Fact]
		public void PlainText_MergesExpressionsFormattedListsRecordFieldsAndAComputationThatAddsARecord()
		{
			var kids = new TableVariable("Kids");
			kids.Fields.Add(new RecordFieldDef("Name", ValType.Text));
			kids.Fields.Add(new RecordFieldDef("Grown", ValType.TrueFalse));
			var pets = new TableVariable("Pets");
			pets.Fields.Add(new RecordFieldDef("Name", ValType.Text));
			pets.Fields.Add(new RecordFieldDef("Age", ValType.Number));
			var home = new RecordVariable("Home");
			home.Fields.Add(new RecordFieldDef("City", ValType.Text));
			var work = new RecordVariable("Work");
			work.Fields.Add(new RecordFieldDef("City", ValType.Text));
			var pet = new RecordVariable("Pet");
			pet.Fields.Add(new RecordFieldDef("Name", ValType.Text));
			pet.Fields.Add(new RecordFieldDef("Age", ValType.Number));
			// A computation's result is merged; its script adds an option and a record with an unanswered field to the empty table.
			MakeComponents("merge.ttx", kids, pets, home, work, pet, new MultipleChoiceVariable("Kinds"),
				new ComputedVariable("Adopt", ValType.Text) { Script = "ADD \"Cat\" TO Kinds\r\nADD Pet TO Pets\r\n\", adopted \"" });
			// Trace: COUNT gives 2; "a, b and c" yields "Amy and Ben"; grown/young maps true and
			// false. Pets is still empty at the first LIST, so it merges as its placeholder.
			// Home.City is Oslo, then Rome after SET Home TO Work. Adopt then merges ", adopted "
			// and adds Pet, so the last LIST gives "Rex".
			File.WriteAllText(Path.Combine(_dir, "merge.ttx"), "\u00ABCOUNT(Kids)\u00BB kids (\u00ABLIST Kids.Name::a, b and c\u00BB; \u00ABLIST Kids.Grown:grown/young:a, b and c\u00BB), pets \u00ABLIST Pets.Name:a, b and c\u00BB, in \u00ABHome.City\u00BB"
				+ "\u00ABSET Home TO Work\u00BB, then \u00ABHome.City\u00BB\u00ABAdopt\u00BB\u00ABLIST Pets.Name\u00BB");
			Func<string, string, Value> record = (field, text) => new RecordValue(new[] { new RecordFieldValue(field, new TextValue(text)) });
			Func<string, bool, Value> kid = (name, grown) => new RecordValue(new[] { new RecordFieldValue("Name", new TextValue(name)), new RecordFieldValue("Grown", new TrueFalseValue(grown)) });
			Assert.Equal("2 kids (Amy and Ben; grown and young), pets ***LIST Pets.Name***, in Oslo, then Rome, adopted Rex", AssemblePlainText("merge.ttx", Answers(
				new Answer("Kids", ValType.RecordList, new RecordListValue(new[] { kid("Amy", true), kid("Ben", false) })),
				new Answer("Home", ValType.Record, record("City", "Oslo")), new Answer("Work", ValType.Record, record("City", "Rome")),
				new Answer("Pet", ValType.Record, new RecordValue(new[] { new RecordFieldValue("Name", new TextValue("Rex")), new RecordFieldValue("Age", new UnansweredValue()) })))));
		}

		[Fact]
		public void PlainText_TakesOneBranch_NegatesAddsDaysFiltersARepeatAndKnowsUnanswered()
		{
			var kids = new Dialog("Kids");
			kids.AddItem(new DialogItemInfo("Child"));
			kids.AddItem(new DialogItemInfo("Age"));
			kids.RepeatType = RepeatType.Series;
			MakeComponents("calc.ttx", new NumberVariable("Fee", 0), new TrueFalseVariable("Ok"), new TextVariable("Child"), new NumberVariable("Age", 0), kids, new TextVariable("Names"), new TextVariable("Spouse"), new NumberVariable("Pick", 0),
				new ComputedVariable("Adult", ValType.TrueFalse) { Script = "Age >= 18" },
				new ComputedVariable("Grown", ValType.Text) { Script = "SET Names TO \"\"\r\nREPEAT Kids LIST \"a, b\" FILTER Adult\r\nSET Names TO Names + Child\r\nEND REPEAT\r\nNames" });
			// Trace with Fee 200 and Ok true: 200 > 100 gives "big". NOT Ok is false, so the
			// nested IF is skipped whole. 5 - -200 = 205. DATE OF(3, 6, 1990) is 3 June plus 3
			// days, giving June 6. Grown keeps only ages of 18 or more: Amy 30 and Cy 40, joined
			// as "AmyCy". Spouse is unanswered, so ", wed" is left out.
			File.WriteAllText(Path.Combine(_dir, "calc.ttx"), "\u00ABIF Fee > 100\u00BBbig\u00ABELSE IF Fee > 10\u00BBmid\u00ABELSE\u00BBsmall\u00ABEND IF\u00BB"
				+ "\u00ABIF NOT Ok\u00BB\u00ABIF Ok\u00BBa\u00ABELSE\u00BBb\u00ABEND IF\u00BB\u00ABEND IF\u00BB, \u00AB5 - -Fee\u00BB, \u00ABDATE OF(3, 6, 1990) + 3 DAYS\u00BB, \u00ABGrown\u00BB\u00ABIF ANSWERED(Spouse)\u00BB, wed\u00ABEND IF\u00BB, \u00ABChild[Pick]\u00BB");
			var names = new RepeatValue(ValType.Text);
			var ages = new RepeatValue(ValType.Number);
			foreach (var (name, age) in new[] { ("Amy", 30), ("Ben", 12), ("Dee", -1), ("Cy", 40) })
			{
				names.Add(new TextValue(name));
				// A negative age in the list above stands for an entry with no answer.
				ages.Add(age < 0 ? new UnansweredValue() : (Value)new NumberValue(age));
			}
			// Dee's unanswered age drops her from the filter; an unanswered index leaves the field unanswered.
			Assert.Equal("big, 205, June 6, 1990, AmyCy, ***Child[Pick]***", AssemblePlainText("calc.ttx", Answers(new Answer("Fee", ValType.Number, new NumberValue(200)),
				new Answer("Ok", ValType.TrueFalse, new TrueFalseValue(true)), new Answer("Child", ValType.Text, names), new Answer("Age", ValType.Number, ages))));
		}

		[Fact]
		public void PlainText_SumsAComputationUsedOutsideARepeatOnceNotPerUse()
		{
			// Share is Fee / 2 = 100 with Fee 200.
			MakeComponents("sum.ttx", new NumberVariable("Fee", 0), new ComputedVariable("Share", ValType.Number) { Script = "Fee / 2" });
			File.WriteAllText(Path.Combine(_dir, "sum.ttx"), "\u00ABShare\u00BB, \u00ABShare\u00BB, \u00ABSUM(Share)\u00BB");
			// SUM over the single value outside any repeat stays 100, not 200 or 300 from adding
			// each use.
			Assert.Equal("100, 100, 100", AssemblePlainText("sum.ttx", Answers(new Answer("Fee", ValType.Number, new NumberValue(200)))));
		}

		[Fact]
		public void PlainText_RepeatsTheBlockOncePerEntry()
		{
			var children = new Dialog("Children");
			children.AddItem(new DialogItemInfo("Child Name"));
			children.RepeatType = RepeatType.Series;
			MakeComponents("list.ttx", new TextVariable("Client Name"), new TextVariable("Child Name"), children);
			// The \r\n inside the block repeats with each entry; "End" follows END REPEAT
			// directly, so no blank line appears.
			File.WriteAllText(Path.Combine(_dir, "list.ttx"), "Client: \u00ABClient Name\u00BB\r\n\u00ABREPEAT Children\u00BB- \u00ABChild Name\u00BB\r\n\u00ABEND REPEAT\u00BBEnd");
			var names = new RepeatValue(ValType.Text);
			names.Add(new TextValue("Amy"));
			names.Add(new TextValue("Ben"));
			Assert.Equal("Client: Ann\r\n- Amy\r\n- Ben\r\nEnd", AssemblePlainText("list.ttx",
				Answers(new Answer("Client Name", ValType.Text, new TextValue("Ann")), new Answer("Child Name", ValType.Text, names))));
		}
	}
}
