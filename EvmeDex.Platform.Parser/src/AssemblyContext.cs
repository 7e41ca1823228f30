/*
 * Answers queries about a template's components. Each method resolves the template through the
 * abstract GetTemplateContext, then searches its component context by name and CompMask. Merge
 * text is built only for multiple-choice and true/false variables and passes through EscapeChars,
 * which escapes backslashes and, in choice lists, slashes.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using System.Text;

namespace EvmeDex.Platform.Parser {
	public abstract class AssemblyContext : IAssembly {
		public abstract ITemplateContext GetTemplateContext(string templateFilePath);

		// Gets a component from within a specified template
		private Component GetComponent(string templateFilePath, string compName, CompMask compMask) {
			ITemplateContext pAccessor = GetTemplateContext(templateFilePath);
			return pAccessor.ComponentContext.FindComponent(compName, compMask);
		}

		/// <summary>
		/// Only the name part from Util.SplitField is used; the result is -1 when no component
		/// matches, otherwise the CompType value cast to int.
		/// </summary>
		public virtual int GetFillerComponentInfo(string tmplFilePath, string fieldText) {
			Util.SplitField(fieldText, out string szName, out string szArg1);
			Component pCmp = GetComponent(tmplFilePath, szName, CompMask.M_ALL_COMPONENTS);

			if (pCmp == null)
				return -1;

			return (int)pCmp.CompType;
		}

		public virtual void GetVarDefFmt(string tmplFilePath, string varName, out string defFmt) {
			Util.SplitField(varName, out string szName, out string szArg1);
			defFmt = string.Empty;
			// Personal-info components are masked out; a missing match or a non-Variable leaves
			// defFmt empty.
			if (!(GetComponent(tmplFilePath, szName, CompMask.M_ALL_COMPONENTS & ~CompMask.M_PERSONAL_INFO) is Variable pVar))
				return;
			defFmt = pVar.DefFormat;
		}

		public void GetVarMergeText(string tmplFilePath, string fieldText, out string mergeText) {
			mergeText = string.Empty;

			// An empty path or field returns empty text before any template is loaded.
			if (string.IsNullOrEmpty(tmplFilePath) || string.IsNullOrEmpty(fieldText))
				return;

			ITemplateContext pAccessor = GetTemplateContext(tmplFilePath);
			mergeText = GetVarMergeText(tmplFilePath, fieldText, pAccessor);
		}

		public void GetIntvwName(string tmplFilePath, out string intvwName) {
			intvwName = string.Empty;
			ITemplateContext pAccessor = GetTemplateContext(tmplFilePath);
			// The name stays empty unless the template uses interview computation.
			if (pAccessor.TemplateProperties.UseInterviewComputation)
				intvwName = pAccessor.TemplateProperties.CustomInterviewOrINTERVIEW;
		}

		public bool GetDfltIntvw(string tmplFilePath) {
			ITemplateContext pAccessor = GetTemplateContext(tmplFilePath);
			return pAccessor.TemplateProperties.GenerateDefaultInterview;
		}

		private static string GetVarMergeText(string tmplFilePath, string fieldText, ITemplateContext pAccessor) {
			if (string.IsNullOrEmpty(tmplFilePath) || string.IsNullOrEmpty(fieldText))
				return string.Empty;

			Util.SplitField(fieldText, out string varName, out string mergeText);
			Variable pVar = pAccessor.ComponentContext.FindComponent(varName, CompMask.M_ALL_VARIABLES) as Variable;
			if (pVar == null)
				return string.Empty;

			// Variables have default merge formats for default merge fields: <#Var Name#>
			// If the merge field contains any text <#Var Name/100%/0#>, it has a merge format
			if (pVar.CompType == CompType.multChoiceVarType) {
				return GetMCMergeText((MultipleChoiceVariable)pVar, mergeText, pAccessor);
			} else if (pVar.CompType == CompType.trueFalseVarType) {
				return GetTFMergeText((TrueFalseVariable)pVar, mergeText, pAccessor);
			}

			// Other variable types have no merge text.
			return string.Empty;
		}

		private static string GetMCMergeText(MultipleChoiceVariable pMCVar, string mergeText, ITemplateContext pAccessor) {
			// Find the effective merge list, if it exists
			MultipleChoiceFormat pMCFmt = pAccessor.ComponentContext.FindComponent(mergeText.Length > 0 ? mergeText : pMCVar.DefaultMergeList, CompMask.M_MULT_CHOICE_FORMAT) as MultipleChoiceFormat;

			// The list name is mergeText or, when that is empty, the variable's DefaultMergeList;
			// a found format yields its choices joined by slashes, with slash and backslash
			// escaped inside each choice, so choices a/b and c give a\/b/c.
			if (pMCFmt != null) {// merge format used
				string szListText = string.Empty;
				int num = pMCFmt.GetNumChoices();
				for (int i = 0; i < num; i++) {
					string szTemp = EscapeChars(pMCFmt.GetChoice(i), "/", '\\');
					szListText += szTemp;
					if (i < num - 1)
						szListText += "/";
				}

				return szListText;
			}

			// Convert to internal merge format
			StringBuilder sb = new StringBuilder();

			// Without a named format, only the first character of each slash-separated segment is
			// kept, plus the slashes: Yes/No gives Y/N, and an empty segment adds no character.
			int s = 0;
			for (int e = 0; e != -1 && s < mergeText.Length; s = e + 1) {
				e = mergeText.IndexOf("/", s);
				if (s != e && s < mergeText.Length)
					sb.Append(mergeText.Substring(s, 1));
				if (e != -1)
					sb.Append("/");
			}

			return EscapeChars(sb.ToString(), "", '\\');
		}

		private static string GetTFMergeText(TrueFalseVariable pTFVar, string mergeText, ITemplateContext pAccessor) {
			// Find the effective merge list, if it exists
			TrueFalseFormat pTFFmt = null;

			// An empty format falls back to the variable's DefFormat.
			if (string.IsNullOrEmpty(mergeText))
				mergeText = pTFVar.DefFormat;

			// Named formats are looked up only when FileVersion is below 12; otherwise, or when
			// none matches, the text is used literally.
			if ((mergeText.Length > 0) && (pAccessor.ComponentContext.GetEffectiveCollection().FileVersion < 12))
				pTFFmt = pAccessor.ComponentContext.FindComponent(mergeText, CompMask.M_TRUE_FALSE_FORMAT) as TrueFalseFormat;
			if (pTFFmt != null) // merge format used
				mergeText = pTFFmt.Text;

			return EscapeChars(mergeText, "", '\\');
		}

		/// <summary>
		/// Inserts cEscChar before every character in szCharsToEsc and before each existing
		/// cEscChar; with an empty set only the escape character is doubled, so a\b becomes a\\b.
		/// </summary>
		private static string EscapeChars(string psText, string szCharsToEsc, char cEscChar) {
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < psText.Length; i++) {
				bool bNeedsEscape = false;

				int j = 0;
				// The empty-bodied loop stops at the first match, so j below the set length marks
				// a character to escape.
				for (; j < szCharsToEsc.Length && szCharsToEsc[j] != psText[i]; j++) {
				}

				if (j < szCharsToEsc.Length || psText[i] == cEscChar)
					bNeedsEscape = true;

				if (bNeedsEscape)
					sb.Append(cEscChar);

				sb.Append(psText[i]);
			}

			return sb.ToString();
		}
	}
}
