/*
 * Stores a paragraph number field's level, format name and nonbreaking flag. Each setter calls
 * MakeDirty only when the new value differs, so Duplicate copying equal values leaves the dirty
 * state unchanged.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using static EvmeDex.Platform.Parser.Properties.Resources;

namespace EvmeDex.Platform.Parser.Fields
{
	public class ParagraphNumberField : Field
	{
		private int _level;
		private string _formatName = "";
		private bool _isNonbreaking;

		public ParagraphNumberField(string fieldID) : base(fieldID, FieldType.ParagraphNumber)
		{
		}

		protected override void Duplicate(Field src)
		{
			base.Duplicate(src);

			ParagraphNumberField pnf = (ParagraphNumberField)src;
			Level = pnf.Level;
			FormatName = pnf.FormatName;
			IsNonbreaking = pnf.IsNonbreaking;
		}

		/// <summary>
		/// No range check is applied, so any int, including zero or a negative value, is stored as
		/// given.
		/// </summary>
		public int Level
		{
			get
			{
				return _level;
			}
			set
			{
				if (_level != value)
				{
					_level = value;
					MakeDirty();
				}
			}
		}

		public string FormatName
		{
			get
			{
				return _formatName;
			}
			set
			{
				if (_formatName != value)
				{
					_formatName = value;
					MakeDirty();
				}
			}
		}

		public bool IsNonbreaking
		{
			get
			{
				return _isNonbreaking;
			}
			set
			{
				if (_isNonbreaking != value)
				{
					_isNonbreaking = value;
					MakeDirty();
				}
			}
		}
	}
}
