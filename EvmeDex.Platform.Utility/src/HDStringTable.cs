using System;
using System.Collections.Generic;


namespace EvmeDex.Platform.Utility
{
	/// <summary>
	/// An unordered but fast collection/container of strings like a vector<char*>
	/// This class provides proper copy and destruction semantics and i tries to
	/// be efficient wher ever possible. It also provides space expansion on demand
	/// so you don't need to specify the number of entries at instantiation.
	/// </summary>
	/// <remarks>
	/// There are, however drawbacks to the implementation. It supports string
	/// tables of up to 2**31 entries or character buffers up to 2**31 bytes 
	/// in length, but in 32 bit systems less ram is available to use so less
	/// is possible. In 64 bit systems an overflow is possible. 
	/// </remarks>
	public class HDStringTable : IEquatable<HDStringTable>, IEnumerable<string>
	{
        public const int STRING_TABLE_DEFAULT_SIZE = 10;   // default size of each allocation for entries
        private List<string> _table;

		/// <summary>
		/// Default constructor
		/// </summary>
		public HDStringTable()
		{
			// Capacity only: Count starts at 0, and the indexer pads on demand.
			_table = new List<string>(STRING_TABLE_DEFAULT_SIZE);
		}
		/// <summary>
		/// Constructor shortcut assigns an initial size
		/// </summary>
		/// <param name="initEntries">The number of empty strings to initialize the list with</param>
		/// <remarks>
		/// The Capacity of the list is initialized but the Count is 0, so accessing
		/// an index in the list list will return an empty string until a string is 
		/// set for that index.
		/// </remarks>
		public HDStringTable(int initEntries)
		{
			// Sets capacity, not entries, so Count is 0 whatever initEntries is. A negative value
			// makes List throw ArgumentOutOfRangeException.
			_table = new List<string>(initEntries);
		}

		/// <summary>
		/// Create a string table from items in an enumerable list.
		/// </summary>
		/// <param name="list">The list <see cref="IEnumerable&lt;string&gt;" /> to copy from.</param>
		/// <remarks>The <see cref="IEnumerable&lt;string&gt;" /> can be a <see cref="List&lt;string&gt;" />, an array, or any other enumerable collection</remarks>
		public HDStringTable(IEnumerable<string> list)
		{
			// A null list makes List throw ArgumentNullException. The entries are copied, so later
			// changes to the source do not show here.
			_table = new List<string>(list);
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="other">The object to copy from</param>
		public HDStringTable(HDStringTable other)
		{
			// This goes through the overloaded ==, which ends in Equals(null) and returns false
			// for any non-null other.
			if (other == null)
            {
				throw new ArgumentNullException("other");
            }
			// Presized to the source count so that the AddRange in CopyTable does not regrow the
			// list.
			_table = new List<string>(other.NumEntries());
			// now copy the values from the other one.
			CopyTable(other);
		}

		/// <summary>
		/// Get and set accessor for a string table entry by index.
		/// </summary>
		/// <param name="index">The zero based index representing the entry.</param>
		/// <returns>A copy of iste string contents</returns>
		/// <remarks>Setting an index greater than <see cref="int NumEntries()"/> will
		/// fill the gap with empty strings</remarks>
		public string this[int index]
		{
			get
			{
				// Indexes at or past Count read as empty without growing the table. A negative
				// index passes this check and List throws.
				if (index >= _table.Count)
                {
					return string.Empty;
                }
				return _table[index];
			}

			set
			{
				// Pads up to and including index, then overwrites that slot. With Count 2, setting
				// [5] adds four empties (Count 6) and then replaces slot 5.
				while (index >= _table.Count)
				{
					_table.Add(string.Empty);
				}
				_table[index] = value;
			}
		}

		/// <summary>
		/// Clear and then copy the contents from the other table into this one.
		/// </summary>
		/// <param name="other">The string table to copy from</param>
		public void Assign(HDStringTable other)
		{
			// The clear runs before the copy, so Assign(this) leaves the table empty. A null other
			// fails only after this table is already cleared.
			ClearEntries();
			// now copy the values from the other one.
			CopyTable(other);
		}

		/// <summary>
		/// Compare the values of two string tables for equality
		/// </summary>
		/// <param name="obj">An object to compare with</param>
		/// <returns>True if object is the same type and same value</returns>
		/// <remarks>This means that each table has the same number strings,
		/// and all the strings are equal at the same index</remarks>
		public override bool Equals(object obj)
		{
			return Equals(obj as HDStringTable);
		}
		/// <summary>
		/// Compare the values of two string tables for equality
		/// </summary>
		/// <param name="other">A string table to compare with</param>
		/// <returns>True if the values are the same, false otherwise</returns>
		/// <remarks>This means that each table has the same number strings,
		/// and all the strings are equal at the same index</remarks>
		public bool Equals(HDStringTable other)
		{
			// This uses "is null" rather than "== null", because == is overloaded and ends up back
			// in this method.
			if (other is null)
            {
				return false;
            }
			//check if the refernce are to the same object
			if (ReferenceEquals(this, other))
            {
				return true;
            }
			// check if same size
			if (_table.Count != other._table.Count)
			{ 
				return false;
			}
			// same size, so check each string case insensitive
			for (int x = 0; x < _table.Count; ++x)
			{
				// The comparison is ordinal and case-insensitive, so "ABC" equals "abc". Null
				// entries compare equal only to null.
				if (0 != string.Compare(_table[x], other._table[x], StringComparison.OrdinalIgnoreCase))
                {
					return false;
                }
			}
			// no differences so far, return true
			return true;
		}

		/// <summary>
		/// Required override to Equals(object)
		/// </summary>
		/// <returns>Always 0, so every table shares the same hash code</returns>
		public override int GetHashCode()
		{
			// A constant stays consistent with the case-insensitive Equals. A hash of the raw
			// strings would give equal tables different codes.
			return 0;
		}

		/// <summary>
		/// Static method for comparing two string tables. Handles comparing nulls gracefully.
		/// </summary>
		/// <param name="a">The first string table to check</param>
		/// <param name="b">The second string table to check</param>
		/// <returns>True if the values are the same, false otherwise</returns>
		public static bool Equals(HDStringTable a, HDStringTable b)
        {
			if (a is null)
            {
				return b is null;
            }
			return a.Equals(b);
        }

		/// <summary>
		/// This resolves to the static Equals(HDStringTable, HDStringTable), so two nulls are equal
		/// and one null is unequal.
		/// </summary>
		public static bool operator ==(HDStringTable a, HDStringTable b)
        {
			return Equals(a, b);
        }

		public static bool operator !=(HDStringTable a, HDStringTable b)
		{
			return !Equals(a, b);
		}

		/// <summary>
		/// Add a new string to the end of the list
		/// </summary>
		/// <param name="newStr">The string to add</param>
		/// <returns>True if success, false otherwise</returns>
		/// <remarks>This method increases the numEntries by one.</remarks>
		public bool AppendString(string newStr)
		{
			// Null is stored as given, and the indexer returns it as null rather than as empty.
			_table.Add(newStr);
			return true;
		}

		/// <summary>
		/// Add a new string to the beginning of the list
		/// </summary>
		/// <param name="newStr">The string to add</param>
		/// <returns>True if successful</returns>
		/// <remarks>This method increases the <see cref="int NumEntries()"/> by one.</remarks>
		public bool PrependString(string newStr)
		{
			return InsertString(newStr, 0);
		}

		/// <summary>
		/// Insert a string into the string table at a given index
		/// </summary>
		/// <param name="s">The new string</param>
		/// <param name="at">The index to insert at</param>
		/// <returns>True if successful</returns>
		public bool InsertString(string s, int at)
		{
			// check for gaps and fill beyond the capacity
			while (at > _table.Count)
            {
				//fill any gaps with empty strings
				_table.Add(string.Empty);
            }
			// The loop stops at Count == at, so the insert lands at the end. With Count 1 and at
			// 3, two empties are added and the string becomes entry 3. A negative at makes List
			// throw.
			_table.Insert(at, s);
			return true;
		}

		/// <summary>
		/// Clear out all strings in the table. 
		/// </summary>
		/// <remarks>The Capacity of the list is unchanged. Afterward,
		/// <see cref="NumEntries()"/> is 0 but any string accesses before new strings are added will be empty strings.</remarks>
		public void ClearEntries()
		{
			_table.Clear();
		}

		/// <summary>
		/// Delete an entry and shift the other down by one.
		/// </summary>
		/// <param name="index">The index of the string to remove</param>
		/// <returns>Nothing</returns>
		public void DeleteEntry(int index)
		{
			// An out-of-range index is ignored without an error.
			if (0<= index && index < _table.Count)
			{
				_table.RemoveAt(index);
			}
		}

		/// <summary>
		/// Iterate over the strings contained in the list.
		/// </summary>
		/// <returns>An enumerator to look at each string in turn</returns>
		public IEnumerator<string> GetEnumerator()
        {
			return _table.GetEnumerator();
        }

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
			return _table.GetEnumerator();
        }

		/// <summary>
		/// Convert the instance to an array of strings. 
		/// </summary>
		/// <returns>An array of string copies from the underlying container</returns>
		public string [] ToArray()
		{
			return _table.ToArray();
		}

		/// <summary>
		/// Returns the number of entries (strings) in the table
		/// </summary>
		/// <returns>Non-negative number of entries</returns>
		public int NumEntries()
		{
			return _table.Count;
		}

		/// <summary>
		/// Returns the index of a string in the table
		/// </summary>
		/// <param name="checkString">The string to find in the list</param>
		/// <param name="comparisonType">Defines the case comparison.</param>
		/// <returns>Index of the string or -1 if not found</returns>
		public int Index(string checkString, StringComparison comparisonType = StringComparison.OrdinalIgnoreCase)
		{
			// The default comparison matches Equals. The result is -1 when nothing matches.
			return _table.FindIndex(s => string.Equals(s, checkString, comparisonType));
		}

		/// <summary>
		/// Build a ~ delimited string of all the entries in the table. 
		/// </summary>
		/// <param name="str">String to start with and append to. This string
		/// is the output parameter.</param>
		/// <returns>Nothing</returns>
		public void AppendToString(ref string str)
		{
			// Every entry, including the last, gets a trailing '~'. ["a","b"] appended to "x"
			// gives "xa~b~". An empty table leaves str unchanged. A '~' inside an entry is not
			// escaped.
			for (int x = 0; x < _table.Count; ++x)
			{
				str += _table[x];
				str += '~';
			}
		}
		
		private void CopyTable(HDStringTable fromList)
		{
			// Strings are immutable, so sharing the references with the other table is enough to
			// copy it.
			_table.AddRange(fromList._table);
		}
	}
}
