/*
 * Exposes the HTTP endpoints that an interview front end uses to drive an automation session under
 * the ipi/session route prefix. Every action hands the real work to the injected
 * IInterviewSessionManager, which loads sessions, definitions and template content and advances
 * the processing queue; the controller only checks requests and shapes responses. GetSession gives
 * the client a set of links back to the other actions, built with Url.Link from the route names
 * declared here, so renaming a route name changes those links. The finish, continue and return
 * actions share QueueResultToFinishResponse, and GetSessionState builds the same response shape
 * when a session is at the end of an interview or complete. Failures are logged and turned into
 * 400, 404 or 500 responses rather than rethrown.
 */
using EvmeDex.Core.Exceptions;
using EvmeDex.Core.FileStorage;
using EvmeDex.Core.InterviewService.Models;
using EvmeDex.Core.InterviewService.Models.Responses;
using EvmeDex.Core.Sessions;
using EvmeDex.Core.Types;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Metrics;
using EvmeDex.Platform.Parser.Manifest;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using LogEventProperty = System.ValueTuple<string, object>;

namespace EvmeDex.Core.InterviewService.Controllers
{
	/// <summary>
	/// InterviewService REST API controller
	/// </summary>
	[ApiExplorerSettings(IgnoreApi = true)]
	[RoutePrefix("ipi/session")]
	public class InterviewController : ApiController
	{
		#region fields

		/// <summary>
		/// Route name for interview session
		/// </summary>
		public const string InterviewSessionRouteName = "InterviewSessionRoute";

		/// <summary>
		/// Route name for session state
		/// </summary>
		public const string AssemblySessionStateRouteName = "AssemblySessionStateRoute";

		/// <summary>
		/// Route name for interview definitions.
		/// </summary>
		public const string InterviewDefinitionRouteName = "InterviewDefinitionRoute";

		/// <summary>
		/// Route name for template images
		/// </summary>
		public const string TemplateImageRouteName = "TemplateImageRoute";

		/// <summary>
		/// Route name for answer images
		/// </summary>
		public const string AnswerImageRouteName = "AnswerImageRoute";

		/// <summary>
		/// Route name for finish interview controller action
		/// </summary>
		public const string FinishCurrentInterviewRouteName = "FinishCurrentInterviewRoute";

		/// <summary>
		/// Route name for uploading images.
		/// </summary>
		public const string UploadImageRouteName = "UploadImageRoute";

		/// <summary>
		/// Route name for continue to next interview controller action
		/// </summary>
		public const string ContinueNextInterviewRouteName = "ContinueNextInterviewRoute";

		/// <summary>
		/// Route name for resolving post-assembly review
		/// </summary>
		public const string ReturnToInterviewRouteName = "ReturnToInterviewRoute";

		/// <summary>
		/// Source of every session, interview definition, template provider and queue operation
		/// used by the actions. It is set once in the constructor and is not null afterwards.
		/// </summary>
		private readonly IInterviewSessionManager _interviewSessionManager;

		//Max file size for images.
		private readonly double _maxImageFileSize;

		#endregion fields

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="interviewSessionManager">the session manager</param>
		public InterviewController(IInterviewSessionManager interviewSessionManager)
		{
			// Fails at construction, so no action needs its own guard against a missing manager.
			_interviewSessionManager = interviewSessionManager ?? throw new ArgumentNullException(nameof(interviewSessionManager));
			// Reads the MaxImageFileSize app setting as a byte count that PostImage compares with
			// Content-Length. When the setting is absent or not a number, TryParse fails and the
			// default below applies.
			if (!double.TryParse(ConfigurationManager.AppSettings.Get("MaxImageFileSize"), out _maxImageFileSize))
			{
				// Example: with no MaxImageFileSize setting, an upload declaring more than
				// 10000000 bytes is refused with 413.
				_maxImageFileSize = 10000000;//Default to 10Mb
			}
		}

		#region REST API methods

		/// <summary>
		/// Gets the URLs to all resources related to an automation session.
		/// </summary>
		/// <param name="sessionID">interview session ID</param>
		/// <returns>session resource urls</returns>
		[Route("{sessionID}", Name = InterviewSessionRouteName)]
		[ResponseType(typeof(AssemblySessionMetadata))]
		public async Task<IHttpActionResult> GetSession(string sessionID)
		{
			// Builds session metadata in which every URL the client needs comes from a route name
			// or from the session manager, so the client does not have to build paths itself.
			try
			{
				// The product version also works as an existence check: a null result gets a 404
				// before any link is built.
				var productVersion = await _interviewSessionManager.GetProductVersionAsync(sessionID);
				if (productVersion == null)
				{
					Logger.Log.Error(SubSystem.InterviewService, "GetSession: calling GetProductVersionAsync returned null.");
					return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "GetSession: calling GetProductVersionAsync returned null."));
				}

				Logger.Log.Event(SubSystem.InterviewService, "GetSession", new[]
				{
					new LogEventProperty("SessionID", sessionID),
					new LogEventProperty("ProductVersion", productVersion)
				});

				// A placeholder value of "/" is supplied so a link can be generated without a real
				// template name; the result is then used as a base URL.
				var interviewDefinitionUrl = Url.Link(InterviewDefinitionRouteName, new { sessionid = sessionID, templateName = "/" });

				// Example: a generated link ending in "//" loses its last character and ends in a
				// single "/"; a link with one trailing slash is left as it is. The two image links
				// below are handled the same way.
				if (interviewDefinitionUrl.EndsWith("//"))
				{
					interviewDefinitionUrl = interviewDefinitionUrl.Remove(interviewDefinitionUrl.Length - 1, 1);//Trim trailing slash which will confuse the router.
				}

				// Base link for template images, using "/" as the placeholder file name.
				var templateImagesUrl = Url.Link(TemplateImageRouteName, new { sessionid = sessionID, imageFileName = "/" });

				if (templateImagesUrl.EndsWith("//"))
				{
					templateImagesUrl = templateImagesUrl.Remove(templateImagesUrl.Length - 1, 1);//Trim trailing slash which will confuse the router.
				}

				// Base link for uploaded answer images, using "/" as the placeholder image id.
				var answerImagesUrl = Url.Link(AnswerImageRouteName, new { sessionid = sessionID, imageId = "/" });

				if (answerImagesUrl.EndsWith("//"))
				{
					answerImagesUrl = answerImagesUrl.Remove(answerImagesUrl.Length - 1, 1);//Trim trailing slash which will confuse the router.
				}

				// The preview link uses a literal route name rather than one of the constants
				// above, and it needs only the session id.
				var previewUrl = Url.Link("PreviewDocumentRoute", new { sessionID });

				if (!previewUrl.EndsWith("/"))
				{
					previewUrl += '/'; //SRS expects this as a directory.
				}

				// A missing runtime URL is treated as an unexpected error: the exception thrown
				// below is caught by the generic handler and gives 500, not 404.
				var runtimeJsUrl = await _interviewSessionManager.GetRuntimeUrlAsync(sessionID);

				if (runtimeJsUrl == null)
				{
					throw new InvalidOperationException("Unable to find the runtime Url needed for this session.");
				}

				// A relative runtime URL is made absolute against the current request's host,
				// because the Uri(base, relative) constructors used below need an absolute base.
				if (!runtimeJsUrl.IsAbsoluteUri)
				{
					runtimeJsUrl = ResolveApplicationUri(runtimeJsUrl);
				}

				// Read through GetValueOrDefault below, so a null interview version is reported as
				// the type's default value instead of causing a failure.
				var targetInterviewVersion = await _interviewSessionManager.GetInterviewVersionAsync(sessionID);

				var assemblySessionMetadata = new AssemblySessionMetadata
				{
					SessionID = sessionID,
					State = Url.Link(AssemblySessionStateRouteName, new { sessionID }),
					DefinitionUrl = interviewDefinitionUrl,
					ProductVersion = productVersion.Value,
					RuntimeUrl = new Uri(runtimeJsUrl, "scripts/").AbsoluteUri,
					RuntimeImagesUrl = new Uri(runtimeJsUrl, "stylesheets/").AbsoluteUri,
					TemplateImagesUrl = templateImagesUrl,
					AnswerImagesUrl = answerImagesUrl,
					ImageUploadUrl = Url.Link(UploadImageRouteName, new { sessionID }),
					PreviewUrl = previewUrl,
					FinishInterviewUrl = Url.Link(FinishCurrentInterviewRouteName, new { sessionID }),
					TargetInterviewVersion = targetInterviewVersion.GetValueOrDefault()
				};

				// Returns 200 through Ok; GetSessionState instead returns its state through
				// NoCacheOkResult.
				return Ok(assemblySessionMetadata);
			}
			catch (InvalidStateException ex)
			{
				// The exception's FriendlyMessage becomes the body of a 400 response; any other
				// exception goes on to the 500 handler below.
				Logger.Log.Error(SubSystem.InterviewService, ex, "Received a request for an invalid session: {SessionId}", sessionID);
				return BadRequest(ex.FriendlyMessage);
			}
			catch (Exception ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, ex, "Unexpected error occurred while trying to get session with Id {sessionID}", sessionID);
				// The 500 response carries the exception message in its text, and the exception
				// itself is passed to CreateErrorResponse. How much of it reaches the client
				// depends on the Web API error detail policy.
				return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unexpected error occurred while trying to get session with Id " + sessionID + " : " + ex.Message, ex));
			}
		}

		/// <summary>
		/// Gets the current state of an automation session.
		/// </summary>
		/// <param name="sessionID">interview session ID</param>
		/// <param name="cancellationToken">provides for cancelling the task</param>
		/// <returns>session state</returns>
		[Route("{sessionID}/state", Name = AssemblySessionStateRouteName)]
		[ResponseType(typeof(AssemblySessionState))]
		public async Task<IHttpActionResult> GetSessionState(string sessionID, CancellationToken cancellationToken)
		{
			// Reports status, position, timezone offset, the answers of active variables and, at
			// the end of an interview or a completed session, the same payload the finish actions
			// return.
			try
			{
				// Loaded with the one-argument overload, without the SessionLock.LockWithWait
				// option that PutSessionState passes.
				var session = await _interviewSessionManager.GetSessionAsync(sessionID);
				if (session == null)
				{
					Logger.Log.Error(SubSystem.InterviewService, "GetSessionState: calling GetSessionAsync returned null.");
					return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "GetSessionState: calling GetSessionAsync returned null."));
				}

				// Logged before the using block, so the status is recorded even when a later step
				// fails.
				Logger.Log.Event(SubSystem.InterviewService, "GetSessionState", new[]
				{
					new LogEventProperty("SessionID", sessionID),
					new LogEventProperty("SessionStatus", session.Status)
				});

				// Disposing the session at the end of this block covers every return inside it,
				// including the 404 for a missing template provider.
				using (session)
				{
					// The provider is only used to visit manifests, yet a null provider gets a 404
					// even when the session has no current template.
					var templateContentProvider = await _interviewSessionManager.GetTemplateContentProviderAsync(sessionID);
					if (templateContentProvider == null)
					{
						Logger.Log.Error(SubSystem.InterviewService, "GetSessionState: calling GetTemplateContentProviderAsync returned null.");
						return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "GetSessionState: calling GetTemplateContentProviderAsync returned null."));
					}
					// Starts with an empty answer list and no end-of-interview payload; the steps
					// below fill these in only when the session's template or status calls for it.
					var assemblySessionState = new AssemblySessionState
					{
						SessionID = sessionID,
						Status = session.Status,
						CurrentDialog = session.CurrentInterviewPosition,
						CurrentInterview = session.CurrentInterviewTemplate,
						InterviewTimezoneOffset = session.InterviewTimezoneOffset,
						Answers = Enumerable.Empty<string>(),
						PendingEndOfInterview = null
					};

					// With no current template there are no manifests to visit, so Answers stays
					// empty.
					if (!string.IsNullOrEmpty(session.CurrentInterviewTemplate))
					{
						// Populate UnansweredVariables and Answers with active variables and associated answers used by the current interview template

						// Visit template manifests visiting current template and dependent subtemplates
						var manifestVisitor = new TemplateManifestVisitor(templateContentProvider, ManifestReadFlags.ReadVariables | ManifestReadFlags.ReadDependencies);
						// The request's cancellation token is passed on, so an aborted request can
						// stop the manifest walk.
						var manifests = await manifestVisitor.VisitManifestsRecursiveAsync(session.CurrentInterviewTemplate, cancellationToken);

						// Deserialize answers and order visiting templates topologically
						AnswerCollection aggregateAnswers;
						// Stored answers are XML text. An empty or whitespace string means there
						// are no answers yet and gives an empty collection instead of a parse
						// error. Malformed XML throws AnswerXmlSerializationException, which the
						// handler below turns into a 400.
						if (!string.IsNullOrWhiteSpace(session.Answers))
						{
							using (var answersReader = new StringReader(session.Answers))
							{
								aggregateAnswers = AnswerXmlSerializer.DeserializeAnswerCollection(answersReader);
							}
						}
						else
						{
							aggregateAnswers = new AnswerCollection();
						}

						// Emit JSON describing ordered answers of active variables
						var answers = aggregateAnswers.EmitJsonAnswersInVariableList(manifests, session.UnansweredVariables);
						// Which answers are emitted, and in what order, depends on the visited
						// manifests and the session's unanswered variables, not on the whole
						// stored collection.
						assemblySessionState.Answers = answers;
					}

					//If we are on pending end of interview, include a response so the client doesn't have to make another call
					if (session.Status == ProcessQueueState.EndOfInterview)
					{
						// Matches what QueueResultToFinishResponse builds for EndOfInterview, but
						// uses the session's pending fields: PendingAssemblyErrors and
						// PendingAssembledDocuments. A continue link is included only when
						// ShowContinueLink is set, while the return link is always present.
						assemblySessionState.PendingEndOfInterview = new FinishInterviewResponse()
						{
							Status = Models.Responses.FinishInterviewStatus.CurrentInterviewComplete,
							AssemblyErrors = session.PendingAssemblyErrors,
							UnansweredVariables = session.UnansweredVariables.Count(),
							HasPendingItems = session.HasPendingAssemblies,
							AvailableDocuments = session.PendingAssembledDocuments.Select(doc => new Models.Responses.DocumentInfo
							{
								Title = doc.Title,
								Url = Url.Link("AssembledDocumentRoute", new { sessionID, documentName = doc.FileName })
							}),
							ContinueNextInterviewUrl = session.ShowContinueLink ? Url.Link(ContinueNextInterviewRouteName, new { sessionID }) : string.Empty,
							ReturnToInterviewUrl = Url.Link(ReturnToInterviewRouteName, new { sessionID })
						};
					}
					else if (session.Status == ProcessQueueState.IsComplete)
					{
						// The completed case uses the final AssemblyErrors and AssembledDocuments,
						// leaves both navigation URLs empty, and adds the download expiry time.
						assemblySessionState.PendingEndOfInterview = new FinishInterviewResponse()
						{
							Status = Models.Responses.FinishInterviewStatus.SessionCompleted,
							AssemblyErrors = session.AssemblyErrors,
							UnansweredVariables = session.UnansweredVariables.Count(),
							HasPendingItems = session.HasPendingAssemblies,
							AvailableDocuments = session.AssembledDocuments.Select(doc => new Models.Responses.DocumentInfo
							{
								Title = doc.Title,
								Url = Url.Link("AssembledDocumentRoute", new { sessionID, documentName = doc.FileName })
							}),
							ContinueNextInterviewUrl = string.Empty,
							ReturnToInterviewUrl = string.Empty,
							DownloadExpireTime = session.DownloadExpireTime
						};
					}

					// The state is returned through NoCacheOkResult rather than the Ok helper that
					// the other JSON actions here use.
					return new NoCacheOkResult<AssemblySessionState>(assemblySessionState, this);
				}
			}
			catch (InvalidStateException ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, ex, "InvalidStateException occurred while trying to get session state with Id {sessionID}", sessionID);
				return BadRequest(ex.FriendlyMessage);
			}
			catch (AnswerXmlSerializationException ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, ex, "AnswerXmlSerializationException occurred while trying to get session state with Id {sessionID}", sessionID);
				// Stored answer XML that cannot be read is reported as a 400 with the serializer's
				// message.
				return BadRequest(ex.Message);
			}
			catch (Exception ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, ex, "Unexpected error occurred while trying to get session state with Id {sessionID}", sessionID);
				// Any other failure gives a 500 that includes the session id and the exception
				// message.
				return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unexpected error occurred while trying to get session state with Id " + sessionID + " : " + ex.Message, ex));
			}
		}

		/// <summary>
		/// Sets the state of an interview session
		/// </summary>
		/// <param name="sessionID">interview session ID</param>
		/// <param name="sessionState">session state to set</param>
		/// <returns>no result</returns>
		[Route("{sessionID}/state")]
		public async Task<IHttpActionResult> PutSessionState(string sessionID, [FromBody] AssemblySessionState sessionState)
		{
			// Handles a read-modify-write of the stored answers: load, merge, serialize, store,
			// then remove images. The order matters, because the image cleanup relies on the
			// merged answers.
			try
			{
				// This is the only action here that passes a lock option, and the sequence below
				// reads and rewrites the answers while holding the session obtained this way.
				var session = await _interviewSessionManager.GetSessionAsync(sessionID, SessionLock.LockWithWait);
				if (session == null)
				{
					Logger.Log.Error(SubSystem.InterviewService, "PutSessionState: calling GetSessionAsync returned null.");
					return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "PutSessionState: calling GetSessionAsync returned null."));
				}

				Logger.Log.Event(SubSystem.InterviewService, "PutSessionState", new[]
				{
					new LogEventProperty("SessionID", sessionID),
					new LogEventProperty("SessionStatus", session.Status)
				});

				using (session)
				{
					// Only a session with status PendingInterview accepts new state. For example,
					// a session at EndOfInterview or IsComplete gets a 400 that names its status,
					// and nothing is written.
					if (session.Status != ProcessQueueState.PendingInterview)
					{
						return BadRequest(string.Format("The session {0} has status {1} and cannot be modified.", sessionID, session.Status));
					}

					// Overlay new answers on existing answers
					AnswerCollection existingAnswers;
					// Same XML handling as in GetSessionState: blank means an empty collection,
					// and malformed XML becomes a 400 through the handler below.
					if (!string.IsNullOrWhiteSpace(session.Answers))
					{
						using (var answersReader = new StringReader(session.Answers))
						{
							existingAnswers = AnswerXmlSerializer.DeserializeAnswerCollection(answersReader);
						}
					}
					else
					{
						existingAnswers = new AnswerCollection();
					}
					// sessionState.Answers is merged into the collection loaded above. The merged
					// collection, not the client's list alone, is what gets stored and what
					// decides which images are kept.
					existingAnswers.OverlayJsonAnswers(sessionState.Answers);
					// The merged collection is serialized back to XML in memory because the
					// session stores its answers as a string.
					var sb = new System.Text.StringBuilder();
					using (var answersWriter = new StringWriter(sb))
					{
						AnswerXmlSerializer.SerializeAnswerCollection(answersWriter, existingAnswers);
					}
					// The answers must be assigned before UpdateAsync, or the merge would not be
					// persisted.
					session.Answers = sb.ToString();

					// Set remaining session properties
					session.CurrentInterviewPosition = sessionState.CurrentDialog;
					// Only the answers, the dialog position and the timezone offset are taken from
					// the request body; its Status, CurrentInterview and other fields are not
					// applied.
					session.InterviewTimezoneOffset = sessionState.InterviewTimezoneOffset;

					// Persist updated session state back to session store
					await session.UpdateAsync();

					// Remove images that are no longer referenced by the interview answers
					await session.RemoveUnusedImages(existingAnswers.GetImageIdentifiers());
				}

				// Return 204 No Content
				return StatusCode(HttpStatusCode.NoContent);
			}
			catch (AnswerXmlSerializationException ex)
			{
				// A 400 here can come from reading the stored answers or from writing the merged
				// ones.
				Logger.Log.Error(SubSystem.InterviewService, ex, "AnswerXmlSerializationException occurred while trying to update session state with Id {sessionID}", sessionID);
				return BadRequest(ex.Message);
			}
			catch (InvalidStateException ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, ex, "InvalidStateException occurred while trying to update session state with Id {sessionID}", sessionID);
				return BadRequest(ex.FriendlyMessage);
			}
			catch (Exception ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, ex, "Unexpected error occurred while trying to update session with Id {sessionID}", sessionID);
				// Any other failure, including one from UpdateAsync or image removal, gives a 500.
				return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unexpected error occurred while trying to update session with Id " + sessionID + " : " + ex.Message, ex));
			}
		}

		/// <summary>
		/// Upload an image to the interview session document accessor.
		/// </summary>
		/// <param name="sessionID">interview session ID</param>
		/// <returns>New image Id</returns>
		[Route("{sessionID}/image", Name = UploadImageRouteName)]
		public async Task<IHttpActionResult> PostImage(string sessionID)
		{
			// Filled in after the size check, from the Content-Type header.
			string requestMediaType;
			// Accepted upload types, compared without regard to case, so IMAGE/PNG also passes.
			// Both image/jpg and image/jpeg are listed.
			var allowedMediaTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{
				"image/png",
				"image/jpg",
				"image/jpeg"
			};

			//Verify that we are within our max file size.
			var contentLength = Request.Content.Headers.ContentLength;
			// A request without a Content-Length header skips this check. Example: with the
			// default limit, a declared size of 12000000 bytes is refused.
			if (contentLength.HasValue && contentLength > _maxImageFileSize)
			{
				Logger.Log.Debug(SubSystem.InterviewService, "Image too large: Requested {0}, Max: {1}", contentLength, _maxImageFileSize);
				// The limit is reported in units of 1000000 bytes, so the default 10000000 is sent
				// as {"MaxFileSize":10.0}.
				var response = new { MaxFileSize = _maxImageFileSize / 1000000.0 };

				Logger.Log.Event(SubSystem.InterviewService, "PostImage_TooLarge", new[]
				{
					new LogEventProperty("SessionID", sessionID),
					new LogEventProperty("RequestSize", contentLength)
				});

				//Return data which tells the caller what max file size is to avoid this error.
				return ResponseMessage(new HttpResponseMessage(HttpStatusCode.RequestEntityTooLarge)
				{
					Content = new StringContent(JsonConvert.SerializeObject(response, Formatting.None), System.Text.Encoding.UTF8, "application/json")
				});
			}

			// The media type is checked after the size, so an oversized upload of any type gets
			// 413 rather than 415. Parameters such as charset are not part of MediaType and do not
			// affect the match.
			requestMediaType = Request.Content.Headers.ContentType.MediaType;
			if (!allowedMediaTypes.Contains(requestMediaType))
			{
				Logger.Log.Event(SubSystem.InterviewService, "PostImage_Unsupported", new[]
				{
					new LogEventProperty("SessionID", sessionID),
					new LogEventProperty("MediaType", requestMediaType)
				});
				// Refused with 415 and no body; the session is never loaded.
				return StatusCode(HttpStatusCode.UnsupportedMediaType);
			}

			// The checks and logging above run outside the try block, before any session lookup.
			Logger.Log.Event(SubSystem.InterviewService, "PostImage", new[]
			{
				new LogEventProperty("SessionID", sessionID),
				new LogEventProperty("MediaType", requestMediaType),
				new LogEventProperty("RequestSize", contentLength)
			});

			try
			{
				// The session is loaded without a lock option, as in the other read paths.
				var session = await _interviewSessionManager.GetSessionAsync(sessionID);
				if (session == null)
				{
					Logger.Log.Error(SubSystem.InterviewService, "PostImage: calling GetSessionAsync returned null.");
					return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "PostImage: calling GetSessionAsync returned null."));
				}

				using (session)
				{
					// The body stream is passed straight to the session together with the
					// validated media type.
					var contentStream = await Request.Content.ReadAsStreamAsync();
					// The id returned here is the 200 body. PutSessionState later removes stored
					// images whose ids are no longer among the answers' image identifiers.
					var id = await session.AddImageAsync(requestMediaType, contentStream);
					return Ok(id);
				}
			}
			catch (InvalidStateException ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, ex, "InvalidStateException occurred while trying to post image for session with Id {sessionID}", sessionID);
				return BadRequest(ex.FriendlyMessage);
			}
			catch (System.Exception ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, ex, "Unexpected error occurred while trying to post image for session with Id {sessionID}", sessionID);
				return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unexpected error occurred while trying to post image for session with Id " + sessionID + " : " + ex.Message, ex));
			}
		}

		/// <summary>
		/// Causes the interview session to finish the current interview and compute subsequent Interview Questions using the supplied interview answers.
		/// </summary>
		/// <param name="sessionID">interview session ID</param>
		/// <returns>Information about progress of the automation session after processing the interview answers.</returns>
		[Route("{sessionID}/finishcurrentinterview", Name = FinishCurrentInterviewRouteName)]
		[ResponseType(typeof(FinishInterviewResponse))]
		public async Task<IHttpActionResult> PostFinishCurrentInterview(string sessionID)
		{
			// Debug lines mark each step so a stalled finish can be traced to the call in
			// progress.
			Logger.Log.Debug(SubSystem.InterviewService, "PostFinishCurrentInterview: started");
			// The timed event covers the whole call; Complete is called only on the success path,
			// with the resulting queue state.
			using (var timedEvent = Logger.Log.StartTimedEvent(SubSystem.InterviewService, "PostFinishCurrentInterview", new LogEventProperty("SessionID", sessionID)))
			{
				try
				{
					Logger.Log.Debug(SubSystem.InterviewService, "PostFinishCurrentInterview: calling FinishCurrentInterviewAsync");
					// All of the finishing work happens in the session manager; a null result gets
					// a 404.
					var queueResult = await _interviewSessionManager.FinishCurrentInterviewAsync(sessionID);

					if (queueResult == null)
					{
						Logger.Log.Debug(SubSystem.InterviewService, "PostFinishCurrentInterview: calling FinishCurrentInterviewAsync returned null");
						return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "PostFinishCurrentInterview: calling FinishCurrentInterviewAsync returned null"));
					}

					Logger.Log.Debug(SubSystem.InterviewService, "PostFinishCurrentInterview: queueing response");
					// Converts the queue state into the client-facing status and links.
					var finishInterviewResponse = QueueResultToFinishResponse(sessionID, queueResult);
					Logger.Log.Debug(SubSystem.InterviewService, "PostFinishCurrentInterview: okay");
					timedEvent.Complete(new LogEventProperty("QueueState", queueResult.QueueState));
					// Metrics are tracked after the response is built but before it is returned,
					// so an exception here is caught below and the reply becomes an error.
					await Metrics.Tracker.TrackEventAsync(Request, "post_ipi/session/{sessionID}/finishcurrentinterview", AssembledDocumentFormat.Unknown.ToString(), queueResult.QueueState.ToString());
					return Ok(finishInterviewResponse);
				}
				catch (InvalidStateException ex)
				{
					Logger.Log.Error(SubSystem.InterviewService, "PostFinishCurrentInterview: calling FinishCurrentInterviewAsync threw InvalidStateException: {Message}", ex.FriendlyMessage);
					// The friendly message is logged without the exception object, then returned
					// as the 400 body.
					return BadRequest(ex.FriendlyMessage);
				}
				catch (AnswerXmlSerializationException ex)
				{
					Logger.Log.Error(SubSystem.InterviewService, "PostFinishCurrentInterview: calling FinishCurrentInterviewAsync threw AnswerXmlSerializationException: {Message}", ex.Message);
					// Answer XML problems met while finishing are treated as client errors.
					return BadRequest(ex.Message);
				}
				catch (Exception ex)
				{
					Logger.Log.Error(SubSystem.InterviewService, ex, "PostFinishCurrentInterview: Unexpected error occurred while trying to finish interview with session with Id {sessionID}", sessionID);
					return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unexpected error occurred while trying to finish interview with session with Id " + sessionID + " : " + ex.Message, ex));
				}
			}
		}

		/// <summary>
		/// Causes the interview session to evaluate and/or assemble the next pending interview automation.
		/// </summary>
		/// <param name="sessionID">interview session ID</param>
		/// <returns>Information about progress of the automation session after processing the interview answers.</returns>
		[Route("{sessionID}/continuenextinterview", Name = ContinueNextInterviewRouteName)]
		[ResponseType(typeof(FinishInterviewResponse))]
		public async Task<IHttpActionResult> PostContinueNextInterview(string sessionID)
		{
			// Logged once per call, before any work, whether or not it succeeds.
			Logger.Log.Event(SubSystem.InterviewService, "PostContinueNextInterview", new LogEventProperty("SessionID", sessionID));
			try
			{
				// The result goes through the same mapping as the finish action, so clients can
				// handle both replies the same way.
				var queueResult = await _interviewSessionManager.ContinueNextInterviewAsync(sessionID);

				if (queueResult == null)
				{
					Logger.Log.Error(SubSystem.InterviewService, "PostContinueNextInterview: calling ContinueNextInterviewAsync returned null.");
					return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "PostContinueNextInterview: calling ContinueNextInterviewAsync returned null."));
				}

				var finishInterviewResponse = QueueResultToFinishResponse(sessionID, queueResult);

				// Tracked under this action's own route template, with the resulting queue state.
				await Metrics.Tracker.TrackEventAsync(Request, "post_ipi/session/{sessionID}/continuenextinterview", AssembledDocumentFormat.Unknown.ToString(), queueResult.QueueState.ToString());
				return Ok(finishInterviewResponse);
			}
			catch (InvalidStateException ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, "PostContinueNextInterview threw InvalidStateException: {Message}", ex.FriendlyMessage);
				return BadRequest(ex.FriendlyMessage);
			}
			catch (AnswerXmlSerializationException ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, "PostContinueNextInterview threw AnswerXmlSerializationException: {Message}", ex.Message);
				return BadRequest(ex.Message);
			}
			catch (Exception ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, ex, "PostContinueNextInterview: Unexpected error occurred while trying to continue to next interview with session with Id {sessionID}", sessionID);
				return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unexpected error occurred while trying to continue to next interview with session with Id " + sessionID + " : " + ex.Message, ex));
			}
		}

		/// <summary>
		/// Resolves a post-assembly review issue in the interview session.
		/// </summary>
		/// <param name="sessionID">interview session ID</param>
		/// <returns>Information about the current state of the session</returns>
		[Route("{sessionID}/returntointerview", Name = ReturnToInterviewRouteName)]
		[ResponseType(typeof(FinishInterviewResponse))]
		public async Task<IHttpActionResult> PostReturnToInterview(string sessionID)
		{
			Logger.Log.Event(SubSystem.InterviewService, "PostReturnToInterview", new LogEventProperty("SessionID", sessionID));
			try
			{
				// The reset result is shaped like the finish reply. Unlike finish and continue, an
				// AnswerXmlSerializationException here is not handled separately and gives a 500.
				var queueResult = await _interviewSessionManager.ResetInterviewState(sessionID);

				if (queueResult == null)
				{
					Logger.Log.Error(SubSystem.InterviewService, "PostReturnToInterview: calling ResetInterviewState returned null.");
					return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "PostReturnToInterview: calling ResetInterviewState returned null."));
				}

				var finishInterviewResponse = QueueResultToFinishResponse(sessionID, queueResult);

				// Tracked under this action's route template, with the queue state after the
				// reset.
				await Metrics.Tracker.TrackEventAsync(Request, "post_ipi/session/{sessionID}/returntointerview", AssembledDocumentFormat.Unknown.ToString(), queueResult.QueueState.ToString());
				return Ok(finishInterviewResponse);
			}
			catch (InvalidStateException ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, "PostReturnToInterview threw InvalidStateException: {Message}", ex.FriendlyMessage);
				return BadRequest(ex.FriendlyMessage);
			}
			catch (Exception ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, ex, "PostReturnToInterview: Unexpected error occurred while trying to return to interview with session with Id {sessionID}", sessionID);
				return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unexpected error occurred while trying to return to interview with session with Id " + sessionID + " : " + ex.Message, ex));
			}
		}

		/// <summary>
		/// This method is deprecated.
		/// </summary>
		/// <param name="sessionID">session ID</param>
		/// <param name="templateName">template name</param>
		/// <returns>interview definition</returns>
		[Route("{sessionID}/idefs/{templateName}")]
		[Obsolete("This method is deprecated.")]
		public async Task<HttpResponseMessage> GetInterviewDefDeprecated(string sessionID, string templateName)
		{
			// Records each use of the old route, which carries the template name as a path
			// segment, then returns exactly what GetInterviewDef returns.
			Logger.Log.Event(SubSystem.InterviewService, "DeprecatedApi", new LogEventProperty("Controller", "InterviewController"), new LogEventProperty("ApiMethod", "GetInterviewDef"));
			return await GetInterviewDef(sessionID, templateName);
		}

		/// <summary>
		/// Gets interview definition data, which provides instructions for how the front end
		/// displays an interview through the automation session.
		/// </summary>
		/// <param name="sessionID">A session ID returned from CreateSession()</param>
		/// <param name="templateName">interview definition template name</param>
		/// <returns>the document content as an HttpResponseMessage</returns>
		[Route("{sessionID}/idefs", Name = InterviewDefinitionRouteName)]
		public async Task<HttpResponseMessage> GetInterviewDef(string sessionID, string templateName)
		{
			// Only an explicit gzip entry in Accept-Encoding is recognised; a header that lists
			// only deflate or br gets uncompressed content.
			var acceptEncoding = Request.Headers.AcceptEncoding.FirstOrDefault(x => x.Value.Equals("gzip", StringComparison.OrdinalIgnoreCase))?.Value;

			using (var timedEvent = Logger.Log.StartTimedEvent(SubSystem.InterviewService, "GetInterviewDef"))
			{
				try
				{
					// A null definition gives a 404, and so does a definition whose Content is
					// null.
					var interviewDef = await _interviewSessionManager.GetInterviewDefinitionAsync(sessionID, templateName);
					if (interviewDef == null)
					{
						Logger.Log.Error(SubSystem.InterviewService, "GetInterviewDef: calling GetInterviewDefinitionAsync returned null.");
						return Request.CreateErrorResponse(HttpStatusCode.NotFound, "GetInterviewDef: calling GetInterviewDefinitionAsync returned null.");
					}
					using (interviewDef)
					{
						if (interviewDef.Content == null)
						{
							return Request.CreateResponse(HttpStatusCode.NotFound);
						}
						var result = Request.CreateResponse(HttpStatusCode.OK);

						// Only the gzip branch rewrites script references and compresses; the
						// other branch sends Content unchanged.
						if (acceptEncoding == "gzip")
						{
							// Length of the content as stored, taken before the rewrite below may
							// replace Content with a new stream.
							var originalLength = interviewDef.Content.Length;

							//Loop through and update all scripts that will use the single form loader.
							if (interviewDef.Version >= InterviewDef.SessionAwareInterviewDefinitionsVersion)
							{
								var s = new System.IO.StreamReader(interviewDef.Content);
								var x = s.ReadToEnd();
								// Rewrites each reference of the form scripts/<name>.js followed
								// by a quote, semicolon or closing parenthesis to
								// scripts/bes-loader-base.js, keeping that last character.
								// Example: scripts/page1.js" becomes scripts/bes-loader-base.js",
								// while scripts/jquery.min.js" is left alone because the name part
								// may not contain a dot.
								var xx = System.Text.RegularExpressions.Regex.Replace(x, @"(?<index>scripts/)(?<name>([^\.\\/:*?""\'\'<>|]+|loader)\.js)(?<quote>["";\)])", "${index}bes-loader-base.js${quote}", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

								// Disposing the reader also disposes the original content stream.
								// Content is then replaced with a UTF-8 memory stream of the
								// rewritten text.
								s.Dispose();
								var buffer = System.Text.Encoding.UTF8.GetBytes(xx);
								interviewDef.Content = new System.IO.MemoryStream(buffer);
							}

							// The source stream, either original or rewritten, is disposed when
							// compression finishes.
							using (var sourceStream = interviewDef.Content)
							using (var compressedStream = new MemoryStream())
							using (var compressionStream = new System.IO.Compression.GZipStream(compressedStream, System.IO.Compression.CompressionMode.Compress))
							{
								await sourceStream.CopyToAsync(compressionStream);
								await compressionStream.FlushAsync();
								// Closing the GZipStream writes the final compressed block and
								// footer into compressedStream, so reading the bytes before this
								// would give an incomplete archive. MemoryStream.ToArray still
								// works after the GZipStream has closed it.
								compressionStream.Close();
								result.Content = new ByteArrayContent(compressedStream.ToArray());
								// The content type is the definition's own type; only
								// Content-Encoding marks the body as gzip.
								result.Content.Headers.ContentType = new MediaTypeHeaderValue(interviewDef.ContentType);
								result.Content.Headers.ContentEncoding.Add("gzip");
								var compressionRatio = result.Content.Headers.ContentLength / originalLength;
								timedEvent.Complete(new LogEventProperty("CompressionRatio", compressionRatio.Value));
							}
						}
						else
						{
							// Without gzip, Content is sent as a stream with no script rewriting.
							result.Content = new StreamContent(interviewDef.Content);
							result.Content.Headers.ContentType = new MediaTypeHeaderValue(interviewDef.ContentType);
						}
						return result;
					}
				}
				catch (Exception ex)
				{
					// Every failure in this action gives a 500; there is no separate 400 for
					// InvalidStateException here.
					Logger.Log.Error(SubSystem.InterviewService, ex, "GetInterviewDef threw Exception: {Message}", ex.Message);
					return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "GetInterviewDef: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Gets a package image.
		/// </summary>
		/// <param name="sessionID">interview session ID</param>
		/// <param name="imageFileName">image file name</param>
		/// <returns>HTTP response</returns>
		[Route("{sessionID}/package/images/{imageFileName}", Name = TemplateImageRouteName)]
		public async Task<HttpResponseMessage> GetPackageImage(string sessionID, string imageFileName)
		{
			// There is no try block here, so an exception from the provider or the image lookup is
			// not caught in this method.
			var templateContentProvider = await _interviewSessionManager.GetTemplateContentProviderAsync(sessionID);
			if (templateContentProvider == null)
			{
				Logger.Log.Error(SubSystem.InterviewService, "GetPackageImage: calling GetTemplateContentProviderAsync returned null.");
				return Request.CreateErrorResponse(HttpStatusCode.NotFound, "GetPackageImage: calling GetTemplateContentProviderAsync returned null.");
			}
			// A null stream gives a 404.
			var stream = await templateContentProvider.GetImageAsync(imageFileName);
			if (stream == null)
			{
				return Request.CreateErrorResponse(HttpStatusCode.NotFound, "Image not found.");
			}
			var result = new HttpResponseMessage(HttpStatusCode.OK);
			result.Content = new StreamContent(stream);
			// Path.GetExtension returns the extension with its dot, for example ".png" for
			// logo.png, and that string is looked up in MimeTypes to set the content type.
			var imageType = EvmeDex.Core.MimeTypes.GetMimeType(Path.GetExtension(imageFileName));
			result.Content.Headers.ContentType = new MediaTypeHeaderValue(imageType);
			return result;
		}

		/// <summary>
		/// Gets an answer image.
		/// </summary>
		/// <param name="sessionID">interview session ID</param>
		/// <param name="imageId">image Id</param>
		/// <param name="thumbnail">whether or not the thumbnail is requested</param>
		/// <returns>HTTP response</returns>
		[Route("{sessionID}/answers/images/{imageId}", Name = AnswerImageRouteName)]
		public async Task<HttpResponseMessage> GetAnswerImage(string sessionID, Guid imageId, bool? thumbnail = null)
		{
			try
			{
				// A using block skips Dispose when the value is null, so a missing session reaches
				// the null check below safely.
				using (var session = await _interviewSessionManager.GetSessionAsync(sessionID))
				{
					if (session == null)
					{
						Logger.Log.Error(SubSystem.InterviewService, "GetAnswerImage: calling GetSessionAsync returned null.");
						return Request.CreateErrorResponse(HttpStatusCode.NotFound, "GetAnswerImage: calling GetSessionAsync returned null.");
					}
					var result = new HttpResponseMessage(HttpStatusCode.OK);
					StoredFile imageStoredFile;

					// A missing thumbnail query parameter counts as false.
					if (thumbnail ?? false)
					{
						// CancellationToken.None is passed, so these lookups run to completion
						// whatever happens to the request.
						imageStoredFile = await session.GetImageAsync(imageId, true, System.Threading.CancellationToken.None);
						if (imageStoredFile == null)
						{
							//We couldn't find or generate a thumbnail so fallback to the main image.
							Logger.Log.Warning(SubSystem.InterviewService, $"GetAnswerImage: Creating or finding thumbnail, failed.  Falling back to full size image session {sessionID} image {imageId}");
							imageStoredFile = await session.GetImageAsync(imageId, false, System.Threading.CancellationToken.None);
						}
					}
					else
					{
						imageStoredFile = await session.GetImageAsync(imageId, false, System.Threading.CancellationToken.None);
					}

					// Reached when the full-size lookup also returns null, in either branch.
					if (imageStoredFile == null)
					{
						return Request.CreateErrorResponse(HttpStatusCode.NotFound, "Image not found.");
					}

					using (imageStoredFile)
					{
						result.Content = new StreamContent(imageStoredFile.File);
						// The content type comes from the stored file's metadata, not from the
						// request.
						result.Content.Headers.ContentType = new MediaTypeHeaderValue(imageStoredFile.MetaInfo.MimeType);
						return result;
					}
				}
			}
			catch (InvalidStateException ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, ex, "InvalidStateException occurred while trying to retrieve image for session with Id {sessionID}", sessionID);
				// Unlike the other actions, an InvalidStateException is reported here as a 500
				// that carries its FriendlyMessage.
				return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.FriendlyMessage);
			}
			catch (System.Exception ex)
			{
				Logger.Log.Error(SubSystem.InterviewService, ex, "Unexpected error occurred while trying to retrieve image for session with Id {sessionID}", sessionID);
				return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unexpected error occurred while trying to retrieve image for session with Id " + sessionID + " : " + ex.Message, ex);
			}
		}

		#endregion REST API methods

		/// <summary>
		/// Maps a queue result onto the response shared by the finish, continue and return actions.
		/// The status and navigation links depend on the queue state, while documents, errors,
		/// unanswered count and pending flag are copied for every state.
		/// </summary>
		private FinishInterviewResponse QueueResultToFinishResponse(string sessionID, ProcessQueueResult result)
		{
			var response = new FinishInterviewResponse();
			// For any queue state other than the three cases below, Status and both URLs keep
			// their default values.
			switch (result.QueueState)
			{
				// A completed session offers no navigation and reports when downloads expire.
				case ProcessQueueState.IsComplete:
					response.Status = Models.Responses.FinishInterviewStatus.SessionCompleted;
					response.ContinueNextInterviewUrl = string.Empty;
					response.ReturnToInterviewUrl = string.Empty;
					response.DownloadExpireTime = result.DownloadExpireTime;
					break;
				// Another interview is waiting, so the client loads it instead of following a
				// link.
				case ProcessQueueState.PendingInterview:
					response.Status = Models.Responses.FinishInterviewStatus.AdditionalInterview;
					response.ContinueNextInterviewUrl = string.Empty;
					response.ReturnToInterviewUrl = string.Empty;
					break;
				case ProcessQueueState.EndOfInterview:
					response.Status = Models.Responses.FinishInterviewStatus.CurrentInterviewComplete;
					// Example: for EndOfInterview with ShowContinueLink false, the client gets an
					// empty continue URL but still gets a return URL.
					if (result.ShowContinueLink)
					{
						response.ContinueNextInterviewUrl = Url.Link(ContinueNextInterviewRouteName, new { sessionID });
					}
					else
					{
						response.ContinueNextInterviewUrl = string.Empty;
					}

					response.ReturnToInterviewUrl = Url.Link(ReturnToInterviewRouteName, new { sessionID });
					break;
			}
			// Document links use the literal AssembledDocumentRoute name with each document's file
			// name. Select is deferred, so the links are produced when the response is enumerated
			// during serialization.
			response.AvailableDocuments = result.AssembledDocuments.Select(doc => new Models.Responses.DocumentInfo()
			{
				Title = doc.Title,
				Url = Url.Link("AssembledDocumentRoute", new { sessionID, documentName = doc.FileName })
			});
			response.AssemblyErrors = result.AssemblyErrors;
			// The count is taken directly from the result here, while GetSessionState counts the
			// session's own list.
			response.UnansweredVariables = result.UnansweredVariables;
			response.HasPendingItems = result.HasPendingAssemblies;
			return response;
		}

		private Uri ResolveApplicationUri(Uri relativeUri)
		{
			return new Uri(new Uri(Request.RequestUri.GetLeftPart(UriPartial.Authority)), relativeUri);
		}
	}
}
