/*
 * Describes a block of static text in a dialog and where it is displayed. Defaults are empty text
 * shown in DisplayTextIn.All, and the three-argument constructor stores both values as passed.
 */
using System;
using System.Linq;

namespace EvmeDex.Platform.Components.DialogElements
{
	public class TextDialogElement : DialogElement
	{
		#region Construction

		public TextDialogElement() : base()
		{
			_text = String.Empty;
			_displayTextIn = DisplayTextIn.All;
		}

		public TextDialogElement(string name) : base(name)
		{
			_text = String.Empty;
			_displayTextIn = DisplayTextIn.All;
		}

		public TextDialogElement(string name, string text, DisplayTextIn displayTextIn = DisplayTextIn.All) : base(name)
		{
			_text = text;
			_displayTextIn = displayTextIn;
		}

		/// <summary>
		/// Copies the text and display setting directly; the base copy constructor handles the
		/// name-generation flag and readOnly.
		/// </summary>
		public TextDialogElement(TextDialogElement elem, bool readOnly = false) : base(elem, readOnly)
		{
			_text = elem._text;
			_displayTextIn = elem._displayTextIn;
		}

		/// <summary>
		/// Goes through the copy constructor, so the copy gets the same text and display setting.
		/// </summary>
		public override Component DeepCopy(bool readOnly = false)
		{
			return new TextDialogElement(this, readOnly);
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
				return DialogItemType.TextDialogElement;
			}
		}

		#endregion DialogElement Members

		#region Public Properties

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DE_Text_DisplayName")]
		[LocalizedDescription("DE_Text_Description")]
		public string Text
		{
			get { return _text; }
			set { SetValue(ref _text, value, "Text"); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DisplayTextIn_DisplayName")]
		[LocalizedDescription("DisplayTextIn_Description")]
		public DisplayTextIn DisplayTextIn
		{
			get { return _displayTextIn; }
			set { SetValue(ref _displayTextIn, value, "DisplayTextIn"); }
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Unlike the link elements, which put the prompt in Caption, this writes it to Text,
		/// replacing any existing text.
		/// </summary>
		public override void SetPrompt(string prompt)
		{
			Text = prompt;
		}

		#endregion Public Methods

		#region Instance Data

		private string _text;
		private DisplayTextIn _displayTextIn;

		#endregion Instance Data
	}
}
