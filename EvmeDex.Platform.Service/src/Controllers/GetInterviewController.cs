using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Service.Controllers
{
	public class GetInterviewController : ApiController
	{
		public IOptionsModel Options { get; set; } = OptionsModel.GetStaticInstance();

		private const string TestInterviewTitle = "EvmeDex Test Interview Window";
		private const string InterviewHostID = "hdMainDiv";

		/// <summary>
		/// Returns a complete HTML page that attaches the interview for this session; any failure
		/// outside page building yields a bare 500.
		/// </summary>
		public HttpResponseMessage Get(string sessionID)
		{
			try
			{
				// A blank or whitespace ID counts as missing and falls to the outer catch, so the
				// caller gets 500 rather than a page.
				if (String.IsNullOrWhiteSpace(sessionID))
				{
					throw new ArgumentNullException(nameof(sessionID));
				}

				var maincontent = new StringBuilder();

				// Failures while reading options or building the route link still return 200, with
				// the encoded error message in place of the interview.
				try
				{
					var interviewOptions = GetInterviewOptions(this.Options);
					var globalVariables = GetGlobalVariables(this.Options);

					// The host div must come before the scripts so the wrapper can find it by this
					// ID.
					maincontent.AppendLine($"<div id='{InterviewHostID}'></div>");
					maincontent.AppendLine($"<script type='text/javascript' src='scripts/hd-interview-wrapper.js'></script>");
					maincontent.AppendLine("<script type='text/javascript'>");
					// The IIFE keeps the options variable local, but the global-variable
					// assignments carry no var and so land on window.
					maincontent.AppendLine("(function(){");
					maincontent.AppendLine(globalVariables);
					maincontent.AppendLine($"var options = " + interviewOptions);
					// Needs a route named "InterviewSessionRoute" registered elsewhere; without it
					// Url.Link throws and the error page is shown.
					string requestUrl = Url.Link("InterviewSessionRoute", new
					{
						test = true,
						SessionID = sessionID
					});
					// Session ID and URL go through ToJsString so quotes or markup in them cannot
					// end the string or the script block.
					maincontent.AppendLine($"HD$.AttachSession({ToJsString(sessionID)}, {ToJsString(requestUrl)}, options);");
					maincontent.AppendLine("}());");
					maincontent.AppendLine("</script>");
				}
				catch (Exception e)
				{
					// Drops any half-written script so the page never mixes partial markup with
					// the error.
					maincontent.Clear();
					maincontent.AppendLine("<div style='padding:20px; font-family:Arial;'>");
					maincontent.AppendLine("<span>The following error occurred while requesting the interview.");
					maincontent.AppendLine($"<div style='margin:20px; font-weight:bold; color:red;'>{WebUtility.HtmlEncode(e.Message)}</div>");
					maincontent.AppendLine("</div>");
				}


				StringBuilder sb = new StringBuilder();
				sb.AppendLine("<!DOCTYPE html>");
				sb.AppendLine("<html>");
				sb.AppendLine("<head>");
				sb.AppendLine("<meta http-equiv='X-UA-Compatible' content='IE=edge'>");
				sb.AppendLine($"<title>{TestInterviewTitle}</title>");
				sb.AppendLine("</head>");
				sb.AppendLine($"<body style='margin: 0px; overflow: hidden; display: grid; height: calc(100vh)'>");
				sb.AppendLine(maincontent.ToString());
				sb.AppendLine("</body>");
				sb.AppendLine("</html>");

				return new HttpResponseMessage(HttpStatusCode.OK)
				{
					Content = new StringContent(sb.ToString(), Encoding.UTF8, "text/html")
				};
			}
			catch
			{
				return new HttpResponseMessage(HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		/// JSON-quotes a value for inline script; EscapeHtml also escapes characters such as &lt;
		/// and &gt; so "&lt;/script&gt;" cannot close the tag. Null becomes "".
		/// </summary>
		private static string ToJsString(string value)
		{
			return JsonConvert.SerializeObject(value ?? string.Empty, new JsonSerializerSettings
			{
				StringEscapeHandling = StringEscapeHandling.EscapeHtml
			});
		}

		/// <summary>
		/// Emits one "name = value;" line per non-null entry; strings are quoted, other values
		/// lower-cased, so true becomes "true".
		/// </summary>
		private static string GetGlobalVariables(IOptionsModel model)
		{
			var globalVariables = new Dictionary<string, object>
			{
				{"HDDefUnans", model.GetRegString("Assembly", "Unanswered Variable")}
			};
			// Format global variables
			var temp = new StringBuilder();
			foreach (var variable in globalVariables)
			{
				if (variable.Value != null)
				{
					temp.Append(variable.Key + " = ");
					if (variable.Value is string)
					{
						temp.AppendLine($"{ToJsString((string)variable.Value)};");
					}
					else
					{
						temp.AppendLine(variable.Value.ToString().ToLower() + ";");
					}
				}
			}

			return temp.ToString();
		}

		/// <summary>
		/// Falls back to default.css when the named sheet is missing under the entry assembly's
		/// stylesheets folder. "blue" becomes "blue.css" first.
		/// </summary>
		private static string GetInterviewTheme(IOptionsModel model)
		{
			var result = model.GetRegString("Interview", "Theme", "default.css");
			if (Path.GetExtension(result) != ".css")
			{
				result += ".css";
			}
			// Under IIS there is usually no entry assembly, so the file check is skipped and the
			// stored name is used as is.
			var execAssembly = Assembly.GetEntryAssembly();
			if (execAssembly != null && !File.Exists(Path.Combine(Path.Combine(Path.GetDirectoryName(execAssembly.Location), "stylesheets"), result)))
			{
				result = "default.css";
			}
			return result;
		}

		/// <summary>
		/// Builds a JS object literal by hand. Each entry ends with a comma, including the last,
		/// which JavaScript object literals accept.
		/// </summary>
		private static string GetInterviewOptions(IOptionsModel model)
		{
			var sb = new StringBuilder();
			sb.Append("{");

			// Outline Width: The width (in pixels) of the outline pane displayed at the top of the interview.
			uint val = model.GetRegInt("Interview", "Outline Width", 0);
			// Zero means unset, so the key is left out and the client default applies.
			if (val > 0)
			{
				sb.AppendLine($"\"{nameof(IInterviewOptions.OutlineWidth)}\": {val},");
			}

			// Info Pane Width: The width (in pixels) of the info pane displayed at the right of the interview.
			val = model.GetRegInt("Interview", "Info Pane Width", 0);
			if (val > 0)
			{
				sb.AppendLine($"\"{nameof(IInterviewOptions.InfoPaneWidth)}\": {val},");
			}

			// Leave/Stop warnings - disabled by default
			sb.AppendLine("\"LeaveWarning\": " + "false" + ",");

			//# Finish Warning: option to disable Unanswered Warning confirm dialog
			if (!model.GetRegBool("Interview", "Unanswered Warning", true))
			{
				// Written only when the setting is off; otherwise the client default stays in
				// force.
				sb.AppendLine($"\"{nameof(IInterviewOptions.FinishWarning)}\": false,");
			}



			//# FinishWarning When disabled, the interview will end without any warning, even if there are still unanswered questions.

			//# DisableAnswerSummary Set to true to hide the automatically generated answer summary that is displayed on the last top of the interview
			sb.AppendLine("\"DisableAnswerSummary\": " + model.GetRegBool("Summary", "Disable Answer Summary", false).ToString().ToLower() + ",");

			//# Parameters from Printable Displaying 
			//# AnsSumNumCols Number of columns in the answer summary. When 1, there is one column of prompt and  answers (prompts over answers). When 2 (the default), the answer summary contains two columns (prompts on left, answers on right).
			sb.AppendLine($"\"{nameof(IInterviewOptions.AnsSumNumCols)}\": {(model.GetRegString("Summary", "Format") == "One-Column" ? 1 : 2)},");

			//# AnsSumIndentPrompts - if true, prompts will be indented using the width specified in the AnsSumIndentWidth property (default 20)
			sb.AppendLine("\"AnsSumIndentPrompts\": " + model.GetRegBool("Summary", "Indent Prompts", true).ToString().ToLower() + ",");

			//# AnsSumBulletPrompts - if true, prompts will be bulleted (using the style specified in the AnsSumBulletStyle property)
			sb.AppendLine("\"AnsSumBulletPrompts\": " + model.GetRegBool("Summary", "Bullet Prompts", false).ToString().ToLower() + ",");

			//# AnsSumIndentAnswers - if true, answers will be indented using the width specified in the AnsSumindentWidth property (default 20)
			sb.AppendLine("\"AnsSumIndentAnswers\": " + model.GetRegBool("Summary", "Indent Answers", true).ToString().ToLower() + ",");
			//# AnsSumBulletAnswers - if true, answers will be bulleted (using the style specified in the AnsSumBulletStyle property)
			sb.AppendLine("\"AnsSumBulletAnswers\": " + model.GetRegBool("Summary", "Bullet Answers", false).ToString().ToLower() + ",");

			//# AnsSumShowBorders - if false, borders between prompts and answers will be suppressed
			sb.AppendLine("\"AnsSumShowBorders\": " + model.GetRegBool("Summary", "Borders", false).ToString().ToLower() + ",");

			//# AnsSumPromptWidth - specifies the width of the prompt column as a percentage of the total summary window width (default is 30)
			sb.AppendLine($"\"{nameof(IInterviewOptions.AnsSumPromptWidth)}\": {model.GetRegInt("Summary", "Prompt Percent", 30)},");

			// Theme
			sb.AppendLine("\"Theme\": " + ToJsString(GetInterviewTheme(model)) + ",");


			// RequiredAsterisk
			sb.AppendLine("\"RequiredAsterisk\": " + model.GetRegBool("Interview", "Show Required Asterisk", true).ToString().ToLower() + ",");

			// EnableCopyAndPasteIterations
			sb.AppendLine("\"EnableCopyAndPasteIterations\": " + model.GetRegBool("Interview", "Enable Copy Paste Iterations", false).ToString().ToLower() + ",");



			// Locale
			sb.AppendLine("\"Locale\": " + ToJsString(model.GetRegString("Interview", "Interview Locale", NLS.GetUserDefaultLocaleName() ?? "en-US")) + ",");


			// Uses the lowercase key enableInterview2 to match the interface member of that name.
			sb.AppendLine("\"enableInterview2\": " + model.GetRegBool("Internal", "Use Interview2", false).ToString().ToLower() + ",");
			sb.AppendLine("\"interviewJsLocation\": \"/hd/scripts/interview.js\",");

			sb.Append("}");
			return sb.ToString();
		}
	}
}
