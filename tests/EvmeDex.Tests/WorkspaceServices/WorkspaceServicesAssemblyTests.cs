/*
 * Drives one test assembly from start to finish: it writes a DOCX template with its component file
 * and manifest, builds answer XML for the template's single text variable, and takes the container
 * that the WorkspaceServices Program builds, found by reflection. It then serves the interview API
 * from that container in memory. The TemplateService is created in a build callback, so it gets
 * the same session manager that the API controllers resolve; it is null until InterviewApi builds
 * the container. Finishing the interview over HTTP makes the program assemble the document, and
 * the downloaded document's text shows the answer merged into the field.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using DocumentFormat.OpenXml.Packaging;
using EvmeDex.Core;
using EvmeDex.Platform;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Manifest;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.WorkspaceServices;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvmeDex.Tests.WorkspaceServices
{
	/// <summary>
	/// A test interview finished over the interview API, assembled by the program's own container (Program.InitializeContainer:
	/// AssemblyWorker, the pipeline module, TestDocumentAssembly), and its document downloaded.
	/// </summary>
	public class WorkspaceServicesAssemblyTests : IDisposable
	{
		/// <summary>
		/// Same layout as the other workspace tests: a Sales folder inside a unique temp folder, so
		/// Dispose removes everything.
		/// </summary>
		private readonly string _workspace = Path.Combine(Path.GetTempPath(), "wsa-" + Guid.NewGuid().ToString("N"), "Sales");

		public WorkspaceServicesAssemblyTests()
		{
			Directory.CreateDirectory(_workspace);
			// The empty config file marks the folder as a workspace.
			File.WriteAllText(Path.Combine(_workspace, AuthorWorkspaceUtilities.WorkspaceConfigFileName), "");
		}

		public void Dispose()
		{
			Directory.Delete(Path.GetDirectoryName(_workspace), true);
		}

		/// <summary>A DOCX template with one field, its component file and its manifest, as the workspace holds them.</summary>
		private void MakeTemplate(string name, string text)
		{
			var components = new ComponentCollection();
			// The variable's name matches the «Client Name» field in the template text, so
			// assembly has something to fill.
			components.AddComponent(new TextVariable("Client Name"));
			// The component file takes the template's name with .cmp, e.g. Letter.docx gives
			// Letter.cmp.
			ComponentXmlSerializer.SerializeComponentCollection(Path.Combine(_workspace, Path.ChangeExtension(name, ".cmp")), components);
			EvmeDex.Tests.Core.AssemblyWorkerTests.WriteDocxTemplate(Path.Combine(_workspace, name), text);
			string manifestPath = AuthorWorkspaceUtilities.GetTemplateManifestFilePath(_workspace, name);
			// The manifest's folder may not exist yet in a fresh workspace, so it is created
			// before writing.
			Directory.CreateDirectory(Path.GetDirectoryName(manifestPath));
			// The manifest names the template and its component file, uses template id "tpl-1" and
			// title "Letter", and has empty dependency and data source lists.
			using (var writer = new StreamWriter(manifestPath))
				TemplateManifestXmlSerializer.SerializeManifest(writer, new TemplateManifest("13.0", "tpl-1", name, Path.ChangeExtension(name, ".cmp"), "Letter", "",
					null, null, null, Enumerable.Empty<VariableDependency>(), Enumerable.Empty<FileDependency>(),
					Enumerable.Empty<FileDependency>(), Enumerable.Empty<DataSource>(), null));
		}

		[Fact]
		public async Task Finishing_the_interview_assembles_the_template_and_its_document_downloads()
		{
			MakeTemplate("Letter.docx", "Dear \u00ABClient Name\u00BB,");
			var answers = new AnswerCollection();
			// The answer is keyed by the variable's name, the same key under which it is added to
			// the collection.
			var answer = new Answer("Client Name", ValType.Text, new TextValue("Ann Smith"));
			answers.Add(answer.Key, answer);
			var xml = new StringBuilder();
			AnswerXmlSerializer.SerializeAnswerCollection(xml, answers, true, true);
			// Program and its InitializeContainer are not public, so they are reached by
			// reflection; GetType with true throws if the type is missing.
			var builder = (ContainerBuilder)typeof(TemplateService).Assembly.GetType("EvmeDex.Platform.WorkspaceServices.Program", true)
				.GetMethod("InitializeContainer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			TemplateService service = null;
			// The callback runs when InterviewApi builds the container, which gives the service
			// the same IAssemblySessionManager instance as the controllers.
			builder.RegisterBuildCallback(c => service = new TemplateService(c.Resolve<IAssemblySessionManager<TestMainTemplatePath>>(), WorkspaceServicesTests.BaseUrl));

			using (var http = WorkspaceServicesTests.InterviewApi(builder))
			{
				// presentInterview is true, so the session has an interview that the API can
				// finish.
				var session = await service.CreateAssemblySessionAsync(_workspace, "Letter.docx", xml.ToString(), presentInterview: true);
				// Finishing the interview, with no request body, is what makes the server assemble
				// the document.
				var finish = await http.PostAsync($"ipi/session/{session.SessionID}/finishcurrentinterview", null);
				var finished = JObject.Parse(await finish.Content.ReadAsStringAsync());
				// Single throws unless exactly one document is offered; its Url is fetched over
				// the same in-memory client.
				var documentUrl = (string)finished["AvailableDocuments"].Single()["Url"];
				var document = await http.GetAsync(documentUrl);
				// The session is destroyed before the assertions, so a failing assertion does not
				// skip this step.
				await service.DestroyAssemblySessionAsync(session.SessionID);

				Assert.Equal(HttpStatusCode.OK, finish.StatusCode);
				Assert.Equal(HttpStatusCode.OK, document.StatusCode);
				// The downloaded stream opens read-only; the body's InnerText joins the runs, so
				// "Dear Ann Smith," shows that the field was replaced.
				using (var doc = WordprocessingDocument.Open(await document.Content.ReadAsStreamAsync(), false))
					Assert.Equal("Dear Ann Smith,", doc.MainDocumentPart.Document.Body.InnerText);
			}
		}
	}
}
