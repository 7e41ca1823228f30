/*
 * Base for models built on an IWordRange, which must be non-null at construction. Start, End,
 * Select and Delete pass straight to the range, and Text turns a null range text into an empty
 * string.
 */
using System;

namespace EvmeDex.Platform.WordInterface
{
	abstract class RangeModelBase
	{
		#region constructor

		protected internal RangeModelBase(IWordRange range)
		{
			_range = range ?? throw new ArgumentNullException(nameof(range));
		}

		#endregion

		#region properties

		IWordRange _range;

		protected internal IWordRange Range => _range;

		#endregion

		#region methods

		public int Start => _range.Start;

		public int End => _range.End;

		public void Select()
		{
			_range.Select();
		}

		public void Delete()
		{
			_range.Delete();
		}

		public string Text => _range.Text ?? string.Empty;

		#endregion
	}
}
