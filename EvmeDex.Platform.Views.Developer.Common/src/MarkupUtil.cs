/*
 * Builds a plain-text interchange block for a computed variable. It writes Name and Type header
 * lines, then an optional Locals section, then the script body. CreateInterchangeText calls
 * ConvertLocalsToScript only when the variable reports locals, and that method calls
 * LocalsValueTypeToStr to spell out each type.
 */
using System;
using System.Text;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public static class MarkupUtil
	{
		const string INTERCHANGE_NAME = "Name";
		const string INTERCHANGE_TYPE = "Type";
		const string INTERCHANGE_LOCALS = "Locals";
		const string INTERCHANGE_SCRIPT = "Script";
		const string INTERCHANGE_COMPUTATION = "Computation";
		const string PARAMETER_TKN_STR = "PARAM";
		const string LOCALVAR_TKN_STR = "VAR";

		public static string CreateInterchangeText(ComputedVariable compVar)
		{
			if (compVar == null)
			{
				throw new ArgumentNullException("compVar");
			}
			StringBuilder txt = new StringBuilder();
			txt.AppendLine("/// Name: " + compVar.Name);
			// The type line joins the enum's own name with the word Computation, so a Number
			// variable gives "/// Type: Number Computation".
			txt.AppendLine(string.Format("/// {0}: {1} {2}", INTERCHANGE_TYPE, compVar.ValType, INTERCHANGE_COMPUTATION));
			if (compVar.HasLocals())
			{
				txt.AppendLine("/// Locals:");
				txt.Append(ConvertLocalsToScript(compVar));
			}
			txt.AppendLine("/// Script:");
			txt.AppendLine(compVar.Script);
			return txt.ToString();
		}

		/// <summary>
		/// Writes parameters first, then local variables, and puts each run of neighbouring entries
		/// of the same type on one line. For example, parameters a:Number, b:Number, c:Text give
		/// "PARAM a, b: NUMBER" and then "PARAM c: TEXT".
		/// </summary>
		static string ConvertLocalsToScript(ComputedVariable var)
		{
			StringBuilder localsScript = new StringBuilder();

			// parameters
			int numParams = var.Parameters.Count;
			for (int i = 0; i < numParams; i++)
			{
				localsScript.Append(PARAMETER_TKN_STR);
				localsScript.Append(" ");
				localsScript.Append(var.Parameters[i].Name);
				ValType varType = var.Parameters[i].Type;
				// The inner loop moves the shared index i forward over the run, so the outer loop
				// carries on after it. Only neighbouring entries are merged; a later entry of the
				// same type starts a new line.
				for (; i + 1 < numParams && varType == var.Parameters[i + 1].Type; i++)
				{
					localsScript.Append(", ");
					localsScript.Append(var.Parameters[i + 1].Name);
				}
				localsScript.Append(": ");
				localsScript.AppendLine(LocalsValueTypeToStr(varType));
			}

			// local variables
			int numLocalVars = var.LocalVars.Count;
			for (int i = 0; i < numLocalVars; i++)
			{
				localsScript.Append(LOCALVAR_TKN_STR);
				localsScript.Append(" ");
				localsScript.Append(var.LocalVars[i].Name);
				ValType varType = var.LocalVars[i].Type;
				for (; i + 1 < numLocalVars && varType == var.LocalVars[i + 1].Type; i++)
				{
					localsScript.Append(", ");
					localsScript.Append(var.LocalVars[i + 1].Name);
				}
				localsScript.Append(": ");
				localsScript.AppendLine(LocalsValueTypeToStr(varType));
			}

			return localsScript.ToString();
		}

		static string LocalsValueTypeToStr(ValType valType)
		{
			switch (valType)
			{
				case ValType.Number:
					return "NUMBER";
				case ValType.Date:
					return "DATE";
				case ValType.TrueFalse:
					return "TRUE_FALSE";
				// Text, Undefined and any other value not listed all fall through to TEXT.
				default:
					return "TEXT";
			}
		}
	}
}
