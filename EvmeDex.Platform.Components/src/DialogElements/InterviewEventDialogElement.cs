/*
 * Describes a link dialog element tied to a variable by name. The name starts as the literal
 * "NONE" until set, copies keep the source's name, and a prompt becomes the inherited link
 * caption.
 */
using System;
using System.ComponentModel;

using EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Components.DialogElements
{
	/// <summary>
	/// This class represents an InterviewEventDialogElement.
	/// </summary>
	public class InterviewEventDialogElement : LinkDialogElement
	{
		#region Construction

		public InterviewEventDialogElement() : base()
		{
			_variableName = "NONE";
		}

		public InterviewEventDialogElement(string name) : base(name)
		{
			_variableName = "NONE";
		}

		public InterviewEventDialogElement(InterviewEventDialogElement elem, bool readOnly = false) : base(elem, readOnly)
		{
			_variableName = elem._variableName;
		}

		#endregion Construction

		#region Public Properties

		/// <summary>
		/// Changes are stored through SetValue under the name "VariableName"; the value is not
		/// checked against any variable list here.
		/// </summary>
		public string VariableName
		{
			get { return _variableName; }
			set { SetValue(ref _variableName, value, "VariableName"); }
		}

		#endregion Public Properties

		#region Component Members

		public override CompType CompType
		{
			get { return CompType.staticTextType; }
		}

		#endregion Component Members

		#region DialogElement Members

		public override DialogItemType Type
		{
			get { return DialogItemType.InterviewEventDialogElement; }
		}

		/// <summary>
		/// Returns a new element built by the copy constructor, so the copy's readOnly state comes
		/// from the argument, not from this element.
		/// </summary>
		public override Component DeepCopy(bool readOnly = false)
		{
			return new InterviewEventDialogElement(this, readOnly);
		}

		#endregion DialogElement Members

		#region Public Methods

		public override void SetPrompt(string prompt)
		{
			Caption = prompt;
		}

		#endregion Public Methods

		#region Instance Data

		private string _variableName;

		#endregion Instance Data
	}
}
