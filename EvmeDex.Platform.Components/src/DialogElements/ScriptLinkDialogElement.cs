/*
 * Describes a link dialog element that refers to a computed variable by name, stored as a string
 * that starts as the literal "NONE". Copies keep the source's name, and a prompt becomes the
 * inherited link caption.
 */
using System;

using EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Components.DialogElements
{
	public class ScriptLinkDialogElement : LinkDialogElement
	{
		#region Construction

		public ScriptLinkDialogElement() : base()
		{
			_computedVariableName = "NONE";
		}

		public ScriptLinkDialogElement(string name) : base(name)
		{
			_computedVariableName = "NONE";
		}

		/// <summary>
		/// Copies only the computed variable name here; all link display settings come across
		/// through the LinkDialogElement copy constructor.
		/// </summary>
		public ScriptLinkDialogElement(ScriptLinkDialogElement elem, bool readOnly = false) : base(elem, readOnly)
		{
			_computedVariableName = elem._computedVariableName;
		}

		public override Component DeepCopy(bool readOnly = false)
		{
			return new ScriptLinkDialogElement(this, readOnly);
		}


		#endregion

		#region Component Members

		public override CompType CompType
		{
			get { return CompType.staticTextType; }
		}

		#endregion Component Members

		#region DialogElement Members

		public override DialogItemType Type
		{
			get
			{
				return DialogItemType.ScriptLinkDialogElement;
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Tagged with the "General_Category" key, while the inherited link settings carry
		/// "Display_Category".
		/// </summary>
		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("DE_ComputedVariableName_DisplayName")]
		[LocalizedDescription("DE_ComputedVariableName_Description")]
		public string ComputedVariableName
		{
			get { return _computedVariableName; }
			set { SetValue(ref _computedVariableName, value, "ComputedVariableName"); }
		}

		#endregion Public Properties

		#region Public Methods

		public override void SetPrompt(string prompt)
		{
			Caption = prompt;
		}

		#endregion

		#region Instance Data

		private string _computedVariableName;

		#endregion Instance Data
	}
}
