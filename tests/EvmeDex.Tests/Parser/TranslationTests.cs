/*
 * Builds small in-memory component contexts and checks what
 * TranslatePartToJavascriptParser.TranslateComponent produces for them. Each translation test
 * makes its components, wraps them with Context and looks up the component under test by name. It
 * then checks HasErrors, the definition text from GetEmittedDefinition, and the method text in
 * EmittedMethods. The checks are substring matches, so they pin fragments of the JavaScript rather
 * than its whole layout. The last two tests do something else: they write a TemplateManifest with
 * TemplateManifestXmlSerializer to a StringWriter and read it back with chosen ManifestReadFlags.
 */
using System.IO;
using System.Linq;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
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
		/// <summary>
		/// Each call builds a fresh collection, so no test sees another's components. The
		/// components are added in argument order and snapshotted into a Primary descriptor. The
		/// descriptor is given a .cmp path under the temporary folder, but these tests never create
		/// that file. Calling it with one computation only gives a context that holds nothing but
		/// that computation.
		/// </summary>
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
			// Only the name and the VTX literal are checked in the definition below, so how the
			// two numeric arguments show up in the JavaScript is not pinned.
			IComponentContext context = Context(new TextVariable("Client Name", 1, 40));

			// Every call in this file passes false as the third argument, so only that setting of
			// the translator is covered here.
			TranslatedComponent translated = TranslatePartToJavascriptParser.TranslateComponent(
				context.FindComponent("Client Name"), context, false);

			Assert.False(translated.HasErrors);
			// GetEmittedDefinition takes template properties; a snapshot of a freshly constructed
			// TemplateProperties is used wherever the definition is read.
			string js = translated.GetEmittedDefinition(new TemplateProperties().Snapshot());
			Assert.Contains("Client Name", js);
			// Definition output and method output are separate: the type literal is looked for in
			// the definition, while script code is looked for in EmittedMethods.
			Assert.Contains("VTX", js);
		}

		[Fact]
		public void ComputationScript_TranslatesToJavaScript()
		{
			var computation = new ComputedVariable("Greeting", ValType.Text);
			// The script names Client Name, so that variable is put in the same context. The next
			// test removes it and shows the translator then reports an error.
			computation.Script = "\"Dear \" + Client Name";
			IComponentContext context = Context(new TextVariable("Client Name"), computation);

			TranslatedComponent translated = TranslatePartToJavascriptParser.TranslateComponent(
				context.FindComponent("Greeting"), context, false);

			// The failure message joins every reported error, so a failing run shows what the
			// translator complained about.
			Assert.False(translated.HasErrors, string.Join("; ", translated.Errors.Select(e => e.ToString())));
			string js = translated.GetEmittedDefinition(new TemplateProperties().Snapshot());
			Assert.Contains("VCO", js);
			// The script's string literal appears in the emitted methods, not in the definition,
			// which holds the VCO literal instead.
			Assert.Contains("\"Dear \"", translated.EmittedMethods);
		}

		[Fact]
		public void ComputationScript_WithAnUnknownName_ReportsAnError()
		{
			var computation = new ComputedVariable("Greeting", ValType.Text);
			computation.Script = "\"Dear \" + Nobody Known";
			// The context holds only the computation, so Nobody Known resolves to no component.
			IComponentContext context = Context(computation);

			TranslatedComponent translated = TranslatePartToJavascriptParser.TranslateComponent(
				context.FindComponent("Greeting"), context, false);

			// Only the presence of an error is checked; its wording and position are not pinned.
			Assert.True(translated.HasErrors);
		}

		[Fact]
		public void ComputationScript_FormattingANumber_Translates()
		{
			var computation = new ComputedVariable("Amount", ValType.Text);
			computation.Script = "FORMAT(Fee, \"9,999.00\")";
			// Fee is a NumberVariable, so FORMAT here applies a picture string to a number. The
			// translation is expected to call Fmt in its methods.
			IComponentContext context = Context(new NumberVariable("Fee", 0), computation);

			TranslatedComponent translated = TranslatePartToJavascriptParser.TranslateComponent(
				context.FindComponent("Amount"), context, false);

			Assert.False(translated.HasErrors, string.Join("; ", translated.Errors.Select(e => e.ToString())));
			Assert.Contains("Fmt", translated.EmittedMethods);
		}

		[Fact]
		public void ComputationScript_ReadingSelectionColumns_TranslatesToColumnReads()
		{
			// ".X" after a name scans as the strike dot command, which the parser takes as the column X;
			// ".Y" scans as a period and the name Y, in an expression and as a reference parameter.
			var points = new TableVariable("Points");
			points.Fields.Add(new RecordFieldDef("X", ValType.Number));
			points.Fields.Add(new RecordFieldDef("Y", ValType.Number));
			var computation = new ComputedVariable("Sum", ValType.Number);
			computation.Script = "Point.X + Point.Y + COUNT(Points.Y)";
			// Point is a SingleSelectVariable over the table Points, so X and Y resolve through
			// the table's two number fields.
			IComponentContext context = Context(points, new SingleSelectVariable("Point", "Points"), computation);

			TranslatedComponent translated = TranslatePartToJavascriptParser.TranslateComponent(
				context.FindComponent("Sum"), context, false);

			Assert.False(translated.HasErrors, string.Join("; ", translated.Errors.Select(e => e.ToString())));
			// Both column reads have the same shape: the selection name, the selection's current
			// value read through $.GV, and the column name. COUNT over the table passes an empty
			// array in that middle position.
			Assert.Contains("$.GAF(\"Point\",$.GV(\"Point\"),\"X\")", translated.EmittedMethods);
			Assert.Contains("$.GAF(\"Point\",$.GV(\"Point\"),\"Y\")", translated.EmittedMethods);
			Assert.Contains("$.Cnt(\"Points\",[],\"Y\")", translated.EmittedMethods);
		}

		[Fact]
		public void ComputationScript_UsingItsParameters_TranslatesToLocalReads()
		{
			var computation = new ComputedVariable("Total", ValType.Number);
			computation.AddParameter("Amount", ValType.Number);
			computation.AddParameter("Name", ValType.Text);
			// The script lines are joined with CRLF. The two statements act on the parameters, and
			// the last line names Amount again.
			computation.Script = "INCREMENT Amount\r\nINSERT Name\r\nAmount";
			IComponentContext context = Context(computation);

			TranslatedComponent translated = TranslatePartToJavascriptParser.TranslateComponent(
				context.FindComponent("Total"), context, false);

			Assert.False(translated.HasErrors, string.Join("; ", translated.Errors.Select(e => e.ToString())));
			// Parameters become locals numbered in the order AddParameter was called. Amount was
			// added first, so it is p0; Name is p1, which INSERT passes with true.
			Assert.Contains("++p0;", translated.EmittedMethods);
			Assert.Contains("$.InV(p1,true);", translated.EmittedMethods);
		}

		[Fact]
		public void RecordVariable_SetInAScriptAndMergedInAText_Translates()
		{
			var home = new RecordVariable("Home");
			home.Fields.Add(new RecordFieldDef("City", ValType.Text));
			var move = new ComputedVariable("Move", ValType.Text);
			move.Script = "SET Home TO Work\r\n\"moved\"";
			// Only Home has a City field; Work has none, yet SET copies Work into Home as a whole.
			// The text element merges Home.City between the U+00AB and U+00BB chevrons.
			IComponentContext context = Context(home, new RecordVariable("Work"), move, new TextDialogElement("Intro", "From \u00ABHome.City\u00BB"));

			// Both components come from the same context. The conditional picks the fragment each
			// must emit: the assignment through $.SV for Move, and the merge call for Intro.
			foreach (string name in new[] { "Move", "Intro" })
			{
				TranslatedComponent translated = TranslatePartToJavascriptParser.TranslateComponent(context.FindComponent(name), context, false);
				Assert.False(translated.HasErrors, string.Join("; ", translated.Errors.Select(e => e.ToString())));
				Assert.Contains(name == "Move" ? "$.SV(\"Home\",$.GV(\"Work\"))" : "$.Mrg(\"Home\")", translated.EmittedMethods);
			}
		}

		[Fact]
		public void ComputationScript_AddingAnOptionClearingErasingANumberAndFilteringARepeat_Translates()
		{
			var kids = new TableVariable("Kids");
			kids.Fields.Add(new RecordFieldDef("Grown", ValType.TrueFalse));
			var tidy = new ComputedVariable("Tidy", ValType.Text);
			// The six lines are: an ADD to the multiple-choice Kinds, a CLEAR of it, an ERASE of
			// the number Fee, an empty REPEAT over Family filtered by Grown Up, and a closing text
			// literal.
			tidy.Script = "ADD \"Cat\" TO Kinds\r\nCLEAR Kinds\r\nERASE Fee\r\nREPEAT Family FILTER Grown Up\r\nEND REPEAT\r\n\"done\"";
			// Family is a Dialog with RepeatType.Series, so REPEAT can name it. Grown Up is a
			// TrueFalse selection over Kids, whose only column Grown is TrueFalse.
			IComponentContext context = Context(kids, new MultipleChoiceVariable("Kinds"), new NumberVariable("Fee", 0), new Dialog("Family") { RepeatType = RepeatType.Series },
				new SingleSelectVariable("Grown Up", "Kids", ValType.TrueFalse), tidy);

			TranslatedComponent translated = TranslatePartToJavascriptParser.TranslateComponent(context.FindComponent("Tidy"), context, false);

			Assert.False(translated.HasErrors, string.Join("; ", translated.Errors.Select(e => e.ToString())));
			// For ADD only the end of the call, the quoted Kinds and its closing, is pinned. CLEAR
			// and ERASE are matched as whole statements.
			Assert.Contains("\"Kinds\");", translated.EmittedMethods);
			Assert.Contains("$.Clr(\"Kinds\");", translated.EmittedMethods);
			Assert.Contains("$.Ers(\"Fee\");", translated.EmittedMethods);
		}

		[Fact]
		public void Dialog_WithElementsATableAndALocal_TranslatesEachItem()
		{
			var kids = new TableVariable("Kids");
			kids.Fields.Add(new RecordFieldDef("Name", ValType.Text));
			var dialog = new Dialog("Family");
			// Dialog items are added by name only; the components those names refer to are added
			// to the context separately.
			foreach (string item in new[] { "Intro", "Kids", "Launch" })
				dialog.AddItem(new DialogItemInfo(item));
			// Seen is a dialog local rather than a component. As the dialog's first local, the
			// script reaches it as l0, as the ANSWERED check below expects.
			dialog.AddLocalVar(new LocalVarDef("Seen", ValType.Text));
			dialog.Script = "IF ANSWERED(Seen) HIDE Kids END IF";
			IComponentContext context = Context(new TextDialogElement("Intro"), kids, new ApplicationLinkDialogElement("Launch"), dialog);
			var properties = new TemplateProperties().Snapshot();

			TranslatedComponent translated = TranslatePartToJavascriptParser.TranslateComponent(context.FindComponent("Family"), context, false);
			Assert.False(translated.HasErrors, string.Join("; ", translated.Errors.Select(e => e.ToString())));
			// The dialog's definition refers to its items by name through compDict.
			Assert.Contains("compDict[\"Intro\"]", translated.GetEmittedDefinition(properties));
			Assert.Contains("$.Ans(l0)", translated.EmittedMethods);
			// The table and the application link are translated on their own from the same
			// context, and their definitions are checked for the t fragments given.
			Assert.Contains("t:\"VTB\"", TranslatePartToJavascriptParser.TranslateComponent(context.FindComponent("Kids"), context, false).GetEmittedDefinition(properties));
			Assert.Contains("t:\"LVS\",s:0", TranslatePartToJavascriptParser.TranslateComponent(context.FindComponent("Launch"), context, false).GetEmittedDefinition(properties));
		}

		[Fact]
		public void TemplateManifest_WrittenAndRead_KeepsItsDependencies()
		{
			// Only one file dependency is supplied, of type TemplateInsert. The nulls and empty
			// sequences leave every other dependency list and optional part unset.
			var manifest = new TemplateManifest("13.0", "tpl-1", "Lease.docx", "Lease.cmp", "Lease", "A lease",
				null, null, null,
				Enumerable.Empty<VariableDependency>(),
				new[] { new FileDependency("Schedule.docx", FileDependencyType.TemplateInsert) },
				Enumerable.Empty<FileDependency>(), Enumerable.Empty<DataSource>(), null);
			var text = new StringWriter();
			TemplateManifestXmlSerializer.SerializeManifest(text, manifest);

			// The flags ask for template info and dependencies, the two parts the assertions below
			// read.
			TemplateManifest read = TemplateManifestXmlSerializer.DeserializeManifest(new StringReader(text.ToString()),
				ManifestReadFlags.ReadTemplateInfo | ManifestReadFlags.ReadDependencies);

			Assert.Equal("tpl-1", read.TemplateId);
			Assert.Equal("Lease", read.Title);
			var dependency = Assert.Single(read.FileDependencies);
			Assert.Equal("Schedule.docx", dependency.FileName);
			Assert.Equal(FileDependencyType.TemplateInsert, dependency.DependencyType);
		}

		[Fact]
		public void TemplateManifest_ADataSourceWithoutFields_KeepsTheNextDataSourceAndItsFields()
		{
			// The first data source has an empty field list and the second has one field. This
			// checks that reading past an empty source still yields the next source with its
			// field.
			var dataSources = new[]
			{
				new DataSource("ds-1", "Answers", DataSourceType.CurrentAnswerFile, Enumerable.Empty<DataSourceField>()),
				new DataSource("ds-2", "Clients", DataSourceType.AnswerFile, new[] { new DataSourceField("Client Name", ValType.Text, BackfillType.BackfillNever, true) }),
			};
			var manifest = new TemplateManifest("13.0", "tpl-1", "Lease.docx", "Lease.cmp", "Lease", "A lease",
				null, null, null, Enumerable.Empty<VariableDependency>(), Enumerable.Empty<FileDependency>(),
				Enumerable.Empty<FileDependency>(), dataSources, null);
			var text = new StringWriter();
			TemplateManifestXmlSerializer.SerializeManifest(text, manifest);

			// Only ReadDataSources is set, since only data sources are checked.
			TemplateManifest read = TemplateManifestXmlSerializer.DeserializeManifest(new StringReader(text.ToString()), ManifestReadFlags.ReadDataSources);

			Assert.Equal(2, read.DataSourceDependencies.Count);
			// The sources are looked up by name, so the assertions do not depend on the order they
			// are read back in.
			Assert.Empty(read.DataSourceDependencies.Single(d => d.Name == "Answers").GetFields());
			Assert.Equal("Client Name", Assert.Single(read.DataSourceDependencies.Single(d => d.Name == "Clients").GetFields()).Name);
		}
	}
}
