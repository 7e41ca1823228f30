/*
 * Describes a horizontal divider with an optional caption, a font size and a justification.
 * Defaults are an empty caption, size 100 and left justification, and SetPrompt routes a prompt
 * into the caption.
 */
using System;
using System.Linq;

namespace EvmeDex.Platform.Components.DialogElements
{
	public class HorizontalDividerDialogElement : DialogElement
	{
		#region Construction

		public HorizontalDividerDialogElement() : base()
		{
			_caption = String.Empty;
			_fontSize = 100;
			_justification = Justification.Left;
		}

		public HorizontalDividerDialogElement(string name) : base(name)
		{
			_caption = String.Empty;
			_fontSize = 100;
			_justification = Justification.Left;
		}

		/// <summary>
		/// Stores fontSize as passed; the 1 to 500 clamp applies only when FontSize is set through
		/// its property.
		/// </summary>
		public HorizontalDividerDialogElement(string name, string caption, int fontSize = 100, Justification justification = Justification.Left) : base(name)
		{
			_caption = caption;
			_fontSize = fontSize;
			_justification = justification;
		}

		/// <summary>
		/// Fields are copied directly, so the copy carries the source's values without passing
		/// through SetValue or the font size clamp.
		/// </summary>
		public HorizontalDividerDialogElement(HorizontalDividerDialogElement elem, bool readOnly = false) : base(elem, readOnly)
		{
			_caption = elem._caption;
			_fontSize = elem._fontSize;
			_justification = elem._justification;
		}

		public override Component DeepCopy(bool readOnly = false)
		{
			return new HorizontalDividerDialogElement(this, readOnly);
		}

		#endregion

		#region Component Members

		public override CompType CompType
		{
			get { return CompType.staticTextType; }
		}

		#endregion Component Members

		#region DialogElement Members

		/// <summary>
		/// Identifies the item as HorizontalDividerDialogElement even though CompType reports
		/// static text.
		/// </summary>
		public override DialogItemType Type
		{
			get
			{
				return DialogItemType.HorizontalDividerDialogElement;
			}
		}

		#endregion

		#region Public Properties

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DE_Caption_DisplayName")]
		[LocalizedDescription("DE_Caption_Description")]
		public string Caption
		{
			get { return _caption; }
			set { SetValue(ref _caption, value, "Caption"); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DE_FontSize_DisplayName")]
		[LocalizedDescription("DE_FontSize_Description")]
		public int FontSize
		{
			get { return _fontSize; }
			// Clamps to 1..500 before storing. For 0, Math.Min(0, 500) = 0 and then Math.Max(1, 0)
			// = 1; 900 gives 500.
			set { SetValue(ref _fontSize, Math.Max(1, Math.Min(value, 500)), "FontSize"); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DE_Justification_DisplayName")]
		[LocalizedDescription("DE_Justification_Description")]
		public Justification Justification
		{
			get { return _justification; }
			set { SetValue(ref _justification, value, "Justification"); }
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Goes through the Caption setter, so the change is made via SetValue like any other
		/// caption edit.
		/// </summary>
		public override void SetPrompt(string prompt)
		{
			Caption = prompt;
		}

		#endregion

		#region Instance Data

		private string _caption;
		private int _fontSize;
		private Justification _justification;

		#endregion Instance Data
	}
}
