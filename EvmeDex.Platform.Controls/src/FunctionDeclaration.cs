/*
 * Describes a script function for editor lists: its name, tooltip, paste text, category and an
 * ordered list of parameter names paired with parameter definitions. ParametersString turns the
 * non-optional parameters into a bracketed placeholder list by calling
 * GetParameterExtendedPlaceHolderString for each one. Parameters exposes just the names.
 * RawParameters is where the pair list is created and filled, while Parameters takes a snapshot of
 * the names on its first read.
 */
using System.Collections.Generic;
using System.Text;
using ActiproSoftware.Text.Parsing.Implementation;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using System;
using EvmeDex.Platform.Parser;

namespace EvmeDex.Platform.Controls
{
	public class FunctionDeclaration : AstNodeBase, IScriptItem {

		/// <summary>
		/// Defaults to Any until a caller sets RestrictionFlags.
		/// </summary>
		ScriptEditorListRestriction _restrictionFlags = ScriptEditorListRestriction.Any;
		private string _name;
		private IList<Tuple<string, ParameterDef>> _parameters;
		private IList<string> _displayParameters;
		/// <summary>
		/// Every instance reports the same Id of 0.
		/// </summary>
		public override int Id { get { return 0; } }

		private ValType? _valueResultType;

		/// <summary>
		/// Sorts by Name, so a null Name gives a null sort key.
		/// </summary>
		public string PrimarySort
		{
			get
			{
				return this.Name;
			}
		}

		public string Name {
			get { return _name; }
			set { _name = value; }
		}

		public IList<Tuple<string, ParameterDef>> RawParameters
		{
			get
			{
				// The list is created on first access so callers can add to it directly;
				// HasParameters stays false until an item is actually added.
				if (_parameters == null)
				{
					_parameters = new List<Tuple<string, ParameterDef>>();
				}
				return this._parameters;
			}
		}

		public string ParametersString
		{
			get
			{
				StringBuilder bldr = new StringBuilder();
				// With no parameters the result is an empty string, not "()".
				if(this.HasParameters)
				{
					bldr.Append("(");
					for (int idx = 0; idx < this.RawParameters.Count; idx++)
					{
						ValueParamDef vp = this.RawParameters[idx].Item2 as ValueParamDef;
						// Only value parameters marked optional are left out; reference parameters
						// and any other definition type are always listed. For example, a required
						// number parameter x followed by an optional one gives "(⟦x:NUM⟧)".
						if (vp == null || !vp.IsOptional()) 
						{
							if (idx > 0)
							{
								bldr.Append(", ");
							}
							string extendedPlaceHolder = FunctionDeclaration.GetParameterExtendedPlaceHolderString(this.RawParameters[idx].Item1, this.RawParameters[idx].Item2);
							bldr.Append(extendedPlaceHolder);                            
						}
					}
					bldr.Append(")");
				}
				return bldr.ToString();				
			}
		}

		public static string GetParameterExtendedPlaceHolderString(string name, ParameterDef pd)
		{
			// The output is the name (if any) plus a colon, then a type word, inside the markers.
			// For name "count" with a number value type this gives "⟦count:NUM⟧", and with no name
			// it gives "⟦NUM⟧".
			StringBuilder bldr = new StringBuilder();
			// Begin marker for placeholder
			bldr.Append('⟦');

			// Type if value type
			ValueParamDef vp = pd as ValueParamDef;

			// name
			if (!string.IsNullOrEmpty(name))
			{
				bldr.Append(name);
				bldr.Append(":");
			}

			if (vp != null)
			{
				// A value type not listed here adds no type word, leaving for example "⟦count:⟧".
				switch (vp.GetParamType())
				{
					case ValType.Date:
						bldr.Append("DATE");
						break;
					case ValType.Number:
						bldr.Append("NUM");
						break;
					case ValType.Text:
						bldr.Append("TEXT");
						break;
					case ValType.TrueFalse:
						bldr.Append("TRUE_FALSE");
						break;
					case ValType.MultipleChoice:
						bldr.Append("MULT_CHOICE");
						break;
					case ValType.List:
						bldr.Append("LIST");
						break;
					case ValType.Undefined:
						bldr.Append("EXPRESSION");
						break;
                    default:
                        break;
				}
			}

			// Type if reference type
			ReferenceParamDef rp = pd as ReferenceParamDef;
			// When pd is neither a value nor a reference definition, or is null, only the name
			// appears between the markers.
			if (rp != null)
			{
				// The mask must equal one of these combinations exactly; any other mix of flags
				// adds no type word. Several combinations share the same text from the Strings
				// resources.
				switch (rp.ValidVarMask())
				{
					case CompMask.M_MULT_CHOICE_VAR:
						bldr.Append("MULT_CHOICE_VAR");
						break;
					case (CompMask.M_TEXT_VAR | CompMask.M_NUMBER_VAR | CompMask.M_DATE_VAR | CompMask.M_TRUE_FALSE_VAR | CompMask.M_COMPUTED_VAR):
						bldr.Append("VAR");
						break;
					case (CompMask.M_TEXT_VAR | CompMask.M_NUMBER_VAR | CompMask.M_DATE_VAR | CompMask.M_TRUE_FALSE_VAR | CompMask.M_MULT_CHOICE_VAR | CompMask.M_COMPUTED_VAR):
						bldr.Append("VAR");
						break;
					case (CompMask.M_NUMBER_VAR | CompMask.M_COMPUTED_VAR):
						bldr.Append(Strings.NumericOrComputedVar);
						break;
					case CompMask.M_VARIABLE_LIST:
						bldr.Append("DIALOG");
						break;
					case (CompMask.M_VARIABLE_LIST | CompMask.M_MULT_CHOICE_VAR):
						bldr.Append(Strings.DialogString);
						break;
					case CompMask.M_TEXT_VAR:
					case (CompMask.M_TEXT_VAR | CompMask.M_MULT_CHOICE_VAR):
						bldr.Append(Strings.TextString);
						break;
					case (CompMask.M_TABLE_VAR | CompMask.M_LIST_VAR):
					case (CompMask.M_TABLE_VAR | CompMask.M_LIST_VAR | CompMask.M_MULT_CHOICE_VAR):
						bldr.Append(Strings.TblOrMSString);
						break;
					case (CompMask.M_VARIABLE_LIST | CompMask.M_TABLE_VAR | CompMask.M_LIST_VAR):
					case (CompMask.M_VARIABLE_LIST | CompMask.M_TABLE_VAR | CompMask.M_LIST_VAR | CompMask.M_MULT_CHOICE_VAR):
						bldr.Append(Strings.DialogOrTblOrMSString);
						break;
					case (CompMask.M_VARIABLE_LIST | CompMask.M_TEXT_VAR | CompMask.M_NUMBER_VAR | CompMask.M_DATE_VAR | CompMask.M_TRUE_FALSE_VAR | CompMask.M_COMPUTED_VAR):
						bldr.Append(Strings.VarOrDialog);
						break;
					case (CompMask.M_VARIABLE_LIST | CompMask.M_TEXT_VAR | CompMask.M_NUMBER_VAR | CompMask.M_DATE_VAR | CompMask.M_TRUE_FALSE_VAR | CompMask.M_MULT_CHOICE_VAR | CompMask.M_COMPUTED_VAR):
						bldr.Append(Strings.VarOrDialog);
						break;
					case (CompMask.M_VARIABLE_LIST | CompMask.M_TABLE_VAR | CompMask.M_LIST_VAR | CompMask.M_MULTI_SELECT_VAR | CompMask.M_TEXT_VAR | CompMask.M_NUMBER_VAR | CompMask.M_DATE_VAR | CompMask.M_TRUE_FALSE_VAR | CompMask.M_COMPUTED_VAR):
						bldr.Append(Strings.VarOrDialog);
						break;
					case (CompMask.M_VARIABLE_LIST | CompMask.M_TABLE_VAR | CompMask.M_LIST_VAR | CompMask.M_MULTI_SELECT_VAR | CompMask.M_TEXT_VAR | CompMask.M_NUMBER_VAR | CompMask.M_DATE_VAR | CompMask.M_TRUE_FALSE_VAR | CompMask.M_MULT_CHOICE_VAR | CompMask.M_COMPUTED_VAR):
						bldr.Append(Strings.VarOrDialog);
						break;
                    default:
                        break;
                }
			}
			
			// End marker for placeholder
			bldr.Append('⟧');
			return bldr.ToString();
		}

		public IList<string> Parameters
		{
			get
			{
				if (this._displayParameters == null)
				{
					// The names are copied once and cached, so parameters added through
					// RawParameters after this first read do not show up in this list.
					if (this._parameters == null)
					{
						this._displayParameters = new List<string>();
					}
					else
					{
						this._displayParameters = new List<string>();
						foreach (var tplp in this._parameters)
						{
							this._displayParameters.Add(tplp.Item1);
						}
					}
				}
				return this._displayParameters;
			}
		}

		public bool HasParameters
		{
			get
			{
				// Checks the field rather than RawParameters so that reading this does not create
				// an empty list.
				if (this._parameters != null && this._parameters.Count > 0)
				{
					return true;
				}
				return false;
			}
		}

		public ScriptItemCategory Category { get; set; }

		/// <summary>
		/// Null means no value result type has been assigned.
		/// </summary>
		public ValType? ValueResultType {
			get { return _valueResultType; }
			set { _valueResultType = value; }
		}

		public string ToolTip { 
			get; 
			set; 
		}

		public string PasteText {
			get; 
			set;
		}

		public CompType? ResultType { 
			// Always null here, whatever ValueResultType holds.
			get { return null; } 
		}

		public ScriptEditorListRestriction RestrictionFlags {
			get { return this._restrictionFlags; }
			set { this._restrictionFlags = value; }
		}
	}
}
