using System;

namespace EvmeDex.Platform.Answers
{
	/// <summary>
	/// Defines an answer in an answer set for purposes of iterating over an answer set.
	/// </summary>
	public sealed class AnswerTableEntry
	{
		#region Constructors

		/// <summary>
		/// Construct an answer table entry given a name and value type.
		/// </summary>
		/// <param name="name">Name of the answer.</param>
		/// <param name="valType">Value type of the answer value.</param>
		public AnswerTableEntry(string name, ValType valType)
		{
			// Null is checked apart from empty so callers get ArgumentNullException rather than
			// ArgumentException.
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentException("Name cannot be empty", "name");
			}

			this.Name = name;
			this.ValueType = valType;
		}

		/// <summary>
		/// Construct an answer table entry, copying from an existing answer table entry.
		/// </summary>
		/// <param name="entry">AnswerTableEntry to copy from.</param>
		public AnswerTableEntry(AnswerTableEntry entry)
		{
			if (entry == null)
			{
				throw new ArgumentNullException("entry");
			}

			// Copies name and type only; both are get-only, so the entry cannot change after
			// construction.
			this.Name = entry.Name;
			this.ValueType = entry.ValueType;
		}

		#endregion

		#region Public properties
		/// <summary>
		/// Gets the answer name.
		/// </summary>
		public string Name
		{
			get;
		}

		/// <summary>
		/// Get the answer value type.
		/// </summary>
		public ValType ValueType
		{
			get;
		}
		#endregion
	}
}
