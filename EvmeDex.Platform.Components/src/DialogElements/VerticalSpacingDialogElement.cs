/*
 * Describes blank vertical space in a dialog as a single spacing value, 100 by default. The value
 * is clamped to 1..500 when set through the property, and prompts are ignored.
 */
using System;
using System.Linq;

namespace EvmeDex.Platform.Components.DialogElements
{
	public class VerticalSpacingDialogElement : DialogElement
	{
		#region Construction

		public VerticalSpacingDialogElement() : base()
		{
			_spacing = 100;
		}

		public VerticalSpacingDialogElement(string name) : base(name)
		{
			_spacing = 100;
		}

		/// <summary>
		/// spacing is stored as given; only the Spacing setter applies the clamp.
		/// </summary>
		public VerticalSpacingDialogElement(string name, int spacing) : base(name)
		{
			_spacing = spacing;
		}

		/// <summary>
		/// Copies _spacing directly, so a value outside 1..500 from the two-argument constructor
		/// survives a copy.
		/// </summary>
		public VerticalSpacingDialogElement(VerticalSpacingDialogElement elem, bool readOnly = false) : base(elem, readOnly)
		{
			_spacing = elem._spacing;
		}

		public override Component DeepCopy(bool readOnly = false)
		{
			return new VerticalSpacingDialogElement(this, readOnly);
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
				return DialogItemType.VerticalSpacingDialogElement;
			}
		}

		#endregion

		#region Public Properties

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("Spacing_DisplayName")]
		[LocalizedDescription("Spacing_Description")]
		public int Spacing
		{
			get { return _spacing; }
			// Example: 0 becomes Math.Max(1, 0) = 1, 250 stays 250, and 800 becomes Math.Min(800,
			// 500) = 500.
			set { SetValue(ref _spacing, Math.Max(1, Math.Min(value, 500)), "Spacing"); }
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Satisfies base class requirement.  Nothing is done.
		/// </summary>
		/// <param name="prompt"></param>
		public override void SetPrompt(string prompt)
		{
			// nothing is done
		}

		#endregion

		#region Instance Data

		private int _spacing;

		#endregion Instance Data
	}
}
