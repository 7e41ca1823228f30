/*
 * Describes a component reference located at the scanner's current token. The constructor works
 * out the site type and name once from the parse context. Template, graphic and clause contexts
 * report the template file path, the two component contexts report their component name, and a
 * null or any other context reports Unknown with an empty name. GetCompName prefers an explicitly
 * supplied name and otherwise reads the token text, unescaping it for escaped references.
 * SetCompName writes a new token back into the scanner, so the scanner must still be positioned on
 * the same token.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
	public class ScannerCompRefSite : CompRefSite
	{
		private RefSiteType		_refSiteType;
		private string				_refSiteName;
		private IScanner		_scanner;
		private string				_compName;
		private string				_preRefText;
		private string				_postRefText;
		private bool				_isEscaped = false;


		#region Constructors

		/// <summary>
		/// The name, the text before and after the reference, and the escaping flag are all
		/// optional; a null name means the name is read from the token.
		/// </summary>
		public ScannerCompRefSite(ParseContext parseContext, IScanner scanner, string compName = null, string preRefText = null, string postRefText = null, bool isEscaped = false)
		{
			if (parseContext == null)
			{
				_refSiteType = RefSiteType.Unknown;
				_refSiteName = string.Empty;
			}
			else
			{
				switch (parseContext.ContextType)
				{
					case ParseContextType.GraphicTmpl:
					case ParseContextType.TextTmpl:
					case ParseContextType.Clause:
						_refSiteType = RefSiteType.Template;
						_refSiteName = ((TmplParseContext)parseContext).TmplFilePath;
						break;

					case ParseContextType.ComponentScript:
						_refSiteType = RefSiteType.ComponentScript;
						_refSiteName = ((CompScriptParseContext)parseContext).GetCompName();
						break;

					case ParseContextType.ComponentText:
						_refSiteType = RefSiteType.ComponentText;
						_refSiteName = ((CompTextParseContext)parseContext).GetCompName();
						break;

					default:
						_refSiteType = RefSiteType.Unknown;
						_refSiteName = string.Empty;
						break;
				}
			}

			_scanner = scanner;
			_compName = compName;
			_preRefText = preRefText;
			_postRefText = postRefText;
			_isEscaped = isEscaped;
		}

		#endregion
		#region CompRefSite implementation

		public override RefSiteType RefSiteType
		{
			get
			{
				return _refSiteType;
			}
		}

		public override string RefSiteName
		{
			get
			{
				return _refSiteName;
			}
		}

		public override string GetCompName()
		{
			string compName = _compName;

			// Only when no name was supplied is the scanner read, so a supplied name never
			// reflects a later SetCompName.
			if (compName == null)
			{
				if (_isEscaped)
				{
					compName = FormatUtil.UnescapeFormatString(_scanner.GetTokenText());
				}
				else
				{
					compName = _scanner.GetTokenText();
				}
			}
			return compName;
		}

		/// <summary>
		/// Builds the token as the text before the reference, then the name, then the text after
		/// it. For example, "[" + "Total" + "]" gives "[Total]". A null name adds nothing.
		/// </summary>
		public override void SetCompName(string compName)
		{
			string	tokenText = string.Empty;

			if (_preRefText != null)
			{
				tokenText += _preRefText;
			}
			tokenText += compName;
			if (_postRefText != null)
			{
				tokenText += _postRefText;
			}
			// Escapes the whole rebuilt token, including the text around the reference, for
			// escaped sites.
			_scanner.SetTokenText(_isEscaped ? FormatUtil.EscapeFormatString(tokenText) : tokenText);
		}

		#endregion
	}
}
