/*
 * Lists the interview setting names. The interview controller writes some JSON keys through nameof
 * on these members, such as OutlineWidth and AnsSumNumCols, so renaming a member changes the key
 * sent to the browser script.
 */
namespace EvmeDex.Platform.Service
{
	internal interface IInterviewOptions
	{

		string Container { get; set; }

		string Width { get; set; }

		string Height { get; set; }

		int FooterHeight { get; set; }

		int OutlineWidth { get; set; }

		int InfoPaneWidth { get; set; }

		bool ProgressBar { get; set; }

		bool SuppressLoader { get; set; }

		bool BrowserWarning { get; set; }

		/// <summary>
		/// The controller writes this key as a literal string, always with the value false.
		/// </summary>
		bool LeaveWarning { get; set; }

		bool FinishWarning { get; set; }

		bool DisableOnSubmit { get; set; }

		bool DisableAnswerSummary { get; set; }

		int AnsSumNumCols { get; set; }

		bool AnsSumIndentPrompts { get; set; }

		bool AnsSumBulletPrompts { get; set; }

		bool AnsSumIndentAnswers { get; set; }

		bool AnsSumBulletAnswers { get; set; }

		bool AnsSumShowBorders { get; set; }

		/// <summary>
		/// Percentage of the summary width; the controller falls back to 30 when no setting is
		/// stored.
		/// </summary>
		int AnsSumPromptWidth { get; set; }

		string Theme { get; set; }

		string TemplateTitleOverride { get; set; }

		object MarkedVariables { get; set; }

		bool RequiredAsterisk { get; set; }

		bool EnableCopyAndPasteIterations { get; set; }

		string Locale { get; set; }

		object LanguageModule { get; set; }

		int LoadingTimeout { get; set; }

		object SplashScreen { get; set; }


		/// <summary>
		/// The controller writes these two keys as literal strings, so their lower-case spelling
		/// must stay matched.
		/// </summary>
		bool enableInterview2 { get; set; }
		string interviewJsLocation { get; set; }
	}
}
