/*
 * Tests DocumentController against a session manager stub defined in the test. The stub records
 * the file name and PDF flag it is asked for and returns the bytes of "document". It throws a
 * configured error from AssembleForOngoingInterview and throws NotSupportedException from every
 * other member, so an unexpected call fails the test. Each controller gets a request whose
 * HttpConfiguration is also set on the controller itself.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Results;
using EvmeDex.Core;
using EvmeDex.Core.Exceptions;
using EvmeDex.Core.InterviewService.Controllers;
using EvmeDex.Core.Sessions;
using EvmeDex.Core.Types;
using Xunit;
using TargetInterviewVersion = EvmeDex.Platform.Components.TargetInterviewVersion;

namespace EvmeDex.Tests.Core
{
	/// <summary>The interview service's document API, as WorkspaceServices hosts it, over a session manager made in the test.</summary>
	public class DocumentControllerTests
	{
		private sealed class Sessions : IInterviewSessionManager
		{
			public string AskedName;
			/// <summary>
			/// Nullable so a test can tell "never asked" (null) from a false request for the stored
			/// format.
			/// </summary>
			public bool? AskedPdf;
			/// <summary>
			/// When set, AssembleForOngoingInterview throws it; when null, it returns an empty
			/// result.
			/// </summary>
			public Exception AssembleError;

			public Task<Stream> GetDocumentStreamAsync(string sessionId, string documentFileName, bool convertToPdf)
			{
				AskedName = documentFileName;
				AskedPdf = convertToPdf;
				return Task.FromResult<Stream>(new MemoryStream(Encoding.UTF8.GetBytes("document")));
			}

			public Task<AssemblePendingInterviewQueueResult> AssembleForOngoingInterview(string sessionId, string templateName, FormatType formatType) =>
				AssembleError != null ? throw AssembleError : Task.FromResult(new AssemblePendingInterviewQueueResult());

			public Task<IInterviewSession> GetSessionAsync(string sessionId, SessionLock lockType = SessionLock.NoLock) => throw new NotSupportedException();
			public Task<ProductVersion?> GetProductVersionAsync(string sessionId) => throw new NotSupportedException();
			public Task<TargetInterviewVersion?> GetInterviewVersionAsync(string sessionId) => throw new NotSupportedException();
			public Task<ITemplateContentProvider> GetTemplateContentProviderAsync(string sessionId) => throw new NotSupportedException();
			public Task<InterviewDef> GetInterviewDefinitionAsync(string sessionId, string templateName) => throw new NotSupportedException();
			public Task<Stream> GetPreviewStreamAsync(string sessionId, string templateName, PreviewFormatType previewType, bool convertToPdf) => throw new NotSupportedException();
			public string GetPreviewParserErrorPage(string errorDetails) => throw new NotSupportedException();
			public string GetPreviewErrorPage(string errorDetails) => throw new NotSupportedException();
			public Task<ProcessQueueResult> FinishCurrentInterviewAsync(string sessionId) => throw new NotSupportedException();
			public Task<ProcessQueueResult> ContinueNextInterviewAsync(string sessionId) => throw new NotSupportedException();
			public Task<ProcessQueueResult> ResetInterviewState(string sessionId) => throw new NotSupportedException();
			public Task<Uri> GetRuntimeUrlAsync(string sessionId) => throw new NotSupportedException();
			public Task<Stream> GetOngoingDocumentStreamAsync(string sessionId, string documentFileName) => throw new NotSupportedException();
		}

		private static DocumentController Controller(Sessions sessions)
		{
			var configuration = new HttpConfiguration();
			var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/ipi/session/s1/docs");
			// The configuration is attached to the request as well as the controller so the
			// controller can build responses and action results.
			request.SetConfiguration(configuration);
			return new DocumentController(sessions) { Request = request, Configuration = configuration };
		}

		[Fact]
		public async Task GetDocument_ConvertsAWordDocumentOnlyWhenPdfIsAskedFor()
		{
			var sessions = new Sessions();
			// The "pdf" format turns on conversion, and the download name keeps the base name with
			// a .pdf extension.
			var asPdf = await Controller(sessions).GetDocument("s1", "Letter.docx", "pdf");
			Assert.True(sessions.AskedPdf);
			Assert.Equal("application/pdf", asPdf.Content.Headers.ContentType.MediaType);
			Assert.Equal("Letter.pdf", asPdf.Content.Headers.ContentDisposition.FileNameStar);

			// With no format, the stored Word file is sent under its DOCX media type and the
			// stub's bytes come back unchanged.
			var asStored = await Controller(sessions).GetDocument("s1", "Letter.docx");
			Assert.False(sessions.AskedPdf);
			Assert.Equal("application/vnd.openxmlformats-officedocument.wordprocessingml.document", asStored.Content.Headers.ContentType.MediaType);
			Assert.Equal("document", await asStored.Content.ReadAsStringAsync());
		}

		[Fact]
		public async Task GetDocument_RefusesFormatsItCannotMake()
		{
			var sessions = new Sessions();
			// A PDF cannot be turned into DOCX, nor a DOCX into HTML; both are refused before the
			// stream is asked for, so AskedPdf stays null.
			await Assert.ThrowsAsync<NotImplementedException>(() => Controller(sessions).GetDocument("s1", "Letter.pdf", "docx"));
			await Assert.ThrowsAsync<NotImplementedException>(() => Controller(sessions).GetDocument("s1", "Letter.docx", "html"));
			Assert.Null(sessions.AskedPdf);
		}

		[Fact]
		public async Task AssembleForOngoingInterview_AnswersAStateErrorWithItsFriendlyMessage()
		{
			// The first message is the technical one; the controller answers Bad Request with the
			// second, user-facing one.
			var sessions = new Sessions { AssembleError = new InvalidStateException("session s1 is complete", "The interview has already finished.") };
			var result = await Controller(sessions).AssembleForOngoingInterview("s1", null);
			var badRequest = Assert.IsType<BadRequestErrorMessageResult>(result);
			Assert.Equal("The interview has already finished.", badRequest.Message);
		}
	}
}
