using System.Collections.Generic;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Import
{
	/// <summary>
	/// Scans a field in a .Net wml document and converts the Ask, Insert, and Assemble instructions.
	/// </summary>
	public class InstructionImporter
	{
		/// <summary>
		/// Closing curly quote that Word can leave at the end of a quoted argument.
		/// </summary>
		private const char WORD_CLOSING_SMART_QUOTE = '”';
		private ISet<FileDependency> _dependencies;
		private string _sourceFolderPath;

		/// <summary>
		/// Constructs an InstructionImporter.
		/// </summary>
		/// <param name="dependencies">A set of all known file dependencies.</param>
		/// <param name="sourceFolderPath">The file path which contains the template currently being processed.</param>
		public InstructionImporter(ISet<FileDependency> dependencies, string sourceFolderPath)
		{
			_dependencies = dependencies;
			_sourceFolderPath = sourceFolderPath;
		}

		/// <summary>
		/// Processes an Assemble isntruction.
		/// </summary>
		/// <param name="scanner">An IScanner object containsing an Assemble instruction.</param>
		/// <param name="report">An instance of IConversionLog, where messages can be appended.</param>
		/// <param name="inField">Indicates text passed in is in a field or not.</param>
		/// <param name="location">Text prepended to the log message.</param>
		public void ConvertAssembleInstruction(IScanner scanner, IConversionLog report, bool inField, string location)
		{
			if (scanner == null)
			{
				throw new System.ArgumentNullException("scanner");
			}
			if (report == null)
			{
				throw new System.ArgumentNullException("report");
			}
			// The scanner must already be positioned on the ASSEMBLE keyword; the next token read
			// is taken as the file argument.
			if (scanner.GetTokenText() != "ASSEMBLE")
			{
				throw new System.InvalidOperationException("The current token is not the beginning of an Assemble instruction.");
			}
			location = UpdateLocation(scanner, inField, location);

			Token tok = scanner.GetToken(false);
			// A string opening with a straight quote and ending with a curly quote is treated as a
			// bare file name with both quote characters removed, e.g. "\"a.anx”" becomes "a.anx".
			string fileRef = scanner.GetTokenText();
			// Word 2004 will read smart quotes at the beginning and end of an Assemble instruction argument as part of the argument.
			if (tok == Token.unknownTkn &&
				fileRef.Length > 0 &&
				fileRef[0] == '\"' &&
				fileRef[fileRef.Length - 1] == WORD_CLOSING_SMART_QUOTE)
			{
				tok = Token.textTkn;
				fileRef = fileRef.Substring(1, fileRef.Length - 2);
			}

			// Any argument other than a text literal, such as an expression, is left unchanged and
			// only logged.
			if (tok != Token.textTkn)
			{
				report.AddWarningEntry(location + ImportReportMessages.UpgradeAssemble_InvalidInstruction);
				return;
			}

			string oldFileRef = fileRef;
			string newFileRef = LegacyFileReference.ResolveAssemble(oldFileRef, location + "ASSEMBLE", _dependencies, _sourceFolderPath, report);
			// The token is rewritten only when resolution changed the text, so unresolved
			// references stay exactly as written.
			if (oldFileRef != newFileRef)
			{
				scanner.SetTokenText(Util.StrToHDScriptLiteral(newFileRef));
			}
		}

		/// <summary>
		/// Processes an Insert instruction.
		/// </summary>
		/// <param name="scanner">An IScanner object containsing an Insert instruction.</param>
		/// <param name="report">An instance of IConversionLog, where messages can be appended.</param>
		/// <param name="inField">Indicates text passed in is in a field or not.</param>
		/// <param name="location">Text prepended to the log message.</param>
		public void ConvertInsertInstruction(IScanner scanner, IConversionLog report, bool inField, string location)
		{
			if (scanner == null)
			{
				throw new System.ArgumentNullException("scanner");
			}
			if (report == null)
			{
				throw new System.ArgumentNullException("report");
			}
			if (scanner.GetTokenText() != "INSERT")
			{
				throw new System.InvalidOperationException("The current token is not the beginning of an Insert instruction.");
			}
			location = UpdateLocation(scanner, inField, location);

			Token tok = scanner.GetToken(false);
			if (tok == Token.dollarTkn)
			{
				// Update like /NO_WELCOME requires NOT scanning any messages as
				//  StringExpressions.  Dollar is a special token on updates, so
				//  scan without messages to avoid it.
				tok = scanner.GetToken(true);
			}

			string fileRef = scanner.GetTokenText();
			// Word 2004 will read smart quotes at the beginning and end of an Insert instruction argument as part of the argument.
			if (tok == Token.unknownTkn &&
				fileRef.Length > 0 &&
				fileRef[0] == '\"' &&
				fileRef[fileRef.Length - 1] == WORD_CLOSING_SMART_QUOTE)
			{
				tok = Token.textTkn;
				fileRef = fileRef.Substring(1, fileRef.Length - 2);
			}

			switch (tok)
			{
				case Token.decimalTkn:
				case Token.textTkn:
					//If file reference is using the Answer Template Construct or it is a variable name return
					//The variable check is fragile, but all the info we have at this point is the text.
					//fileName looks like a ref to Answer Template Construct
					if (fileRef.Length > 1 && fileRef[0] == '<' && fileRef[fileRef.Length - 1] == '>')
					{
						return;
					}
					// A bare number without a dot is taken as a variable or value, not a file
					// name.
					if (tok == Token.decimalTkn && !(fileRef.Contains(".")))
					{
						return;
					}

					string oldFileRef = fileRef;
					// Looks one token ahead to see if a period follows, which marks a component
					// reference, then rewinds so the file name token is current again for
					// SetTokenText.
					int curFileNameEnd = scanner.GetTokenStart();
					tok = scanner.GetToken(true);
					bool isComponent = (tok == Token.periodTkn);
					FileDependencyType dependencyType = (isComponent) ? FileDependencyType.PointedToCmpFile : FileDependencyType.TemplateInsert;
					scanner.SetScanPosition(curFileNameEnd);
					tok = scanner.GetToken(false);

					string newFileRef = LegacyFileReference.ResolveWithoutSwitches(oldFileRef, location + "INSERT", dependencyType, _dependencies, _sourceFolderPath, report);
					if (oldFileRef != newFileRef)
					{
						scanner.SetTokenText(Util.StrToHDScriptLiteral(newFileRef));
					}
					if (isComponent)
					{
						// For a component reference, moves past the period so scanning continues
						// after it.
						tok = scanner.GetToken(true);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Processes an Ask isntruction.
		/// </summary>
		/// <param name="scanner">An IScanner object containsing an Ask instruction.</param>
		/// <param name="report">An instance of IConversionLog, where messages can be appended.</param>
		/// <param name="inField">Indicates text passed in is in a field or not.</param>
		/// <param name="location">Text prepended to the log message.</param>
		public static void ConvertAskInstruction(IScanner scanner, IConversionLog report, bool inField, string location)
		{
			if (scanner == null)
			{
				throw new System.ArgumentNullException("scanner");
			}
			if (report == null)
			{
				throw new System.ArgumentNullException("report");
			}
			if (scanner.GetTokenText() != "ASK")
			{
				throw new System.InvalidOperationException("The current token is not the beginning of an Ask instruction.");
			}
			location = UpdateLocation(scanner, inField, location);

			//Token before arguments, to support the ASK /A "Question..."
			int curPos = scanner.GetTokenStart();
			Token token = scanner.GetToken(true);

			//Process details of some switches/instructions/sections of unsupported parts of the ask instructions
			bool found = false;
			switch (token)
			{
				case Token.allTkn:
					report.AddWarningEntry(location + ImportReportMessages.AskAllInstructionWarning);
					found = true;
					break;
				case Token.noneTkn:
					report.AddWarningEntry(location + ImportReportMessages.AskNoneInstructionWarning);
					found = true;
					break;
				case Token.unansweredTkn:
					report.AddWarningEntry(location + ImportReportMessages.AskUnansweredInstructionWarning);
					found = true;
					break;
				case Token.defaultTkn:
					report.AddWarningEntry(location + ImportReportMessages.AskDefaultInstructionWarning);
					found = true;
					break;
			}
			//These are all processed the same; comment out the instruction / switch + arg
			if (found)
			{
				// Consumes the switch argument before rewinding to the ASK token.
				token = scanner.GetToken(true);

				if (inField)
				{
					scanner.SetScanPosition(curPos);
					token = scanner.GetToken(true);//Make sure we are at start of ASK
					// Inside a field an empty string literal is placed before the comment marker,
					// presumably so the field still holds an expression.
					scanner.SetTokenText("\"\"//" + scanner.GetTokenText());
					token = scanner.GetToken(true);//Start new token after 
				}
				else
				{
					scanner.SetScanPosition(curPos);
					token = scanner.GetToken(true);//Make sure we are at start of ASK
					scanner.SetTokenText("//" + scanner.GetTokenText());
					token = scanner.GetToken(true);//Start new token after 
				}
			}
		}

		private static string UpdateLocation(IScanner scanner, bool inField, string location)
		{
			if (!string.IsNullOrEmpty(location))
			{
				if (!inField)
				{
					// Line numbers are only added outside fields; the scanner gives a zero-based
					// line, hence the +1.
					location += string.Format(", line {0}", (Util.GetLineNumber(scanner.GetSourceText(), scanner.GetTokenStart())) + 1);
				}
				return location + ": ";
			}

			// With no location, messages carry no prefix at all.
			return string.Empty;
		}
	}
}
