using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{
	public class ClauseLibValue : Value
	{
		private LibFolder _folder;

		public ClauseLibValue()
			: base()
		{
			_folder = new LibFolder("ClauseLibVal", string.Empty);
		
			return;
		}

		/// <summary>
		/// The folder tree is deep copied, so the two values never share folder entries.
		/// </summary>
		public ClauseLibValue(ClauseLibValue other) : base(other)
		{
			_folder = new LibFolder(other.GetFolder());

			return;
		}

		public override ValType Type()
		{
			return ValType.ClauseLibrary;
		}

		public override string TypeName()
		{
			return ValueName(Type());
		}

		public override Value ValueCopy()
		{
			return new ClauseLibValue(this);
		}

		public LibFolder GetFolder()
		{
			return _folder;
		}

		// Set up a value to determine if it is equals to operand;
		// This is used to evaluate an expression.
		public override Value Equal(Value operand)
		{
			// Both must be clause library values.
			if (operand.Type() != ValType.ClauseLibrary)
				return new UnansweredValue();

			ClauseLibValue clause = (ClauseLibValue)operand;
			return new TrueFalseValue(CompareClauseFolders(_folder, clause._folder) == 0);
		}

		// Set up a value to determine if it is not equals to operand;
		// This is used to evaluate an expession.
		public override Value NotEqual(Value operand)
		{
			// Both must be clause library values.
			if (operand.Type() != ValType.ClauseLibrary)
				return new UnansweredValue();

			ClauseLibValue clause = (ClauseLibValue)operand;
			return new TrueFalseValue(CompareClauseFolders(_folder, clause._folder) != 0);
		}

		/// <summary>
		/// This always returns 0, so Equal always yields true and NotEqual false for two clause
		/// library values.
		/// </summary>
		private static int CompareClauseFolders(LibFolder fldrLeft, LibFolder fldrRight)
		{
			Util.NotImplemented();
			return 0;
		}
	}

	/// <summary>
	/// This class represents the XML value of a database column name.
	/// </summary>
	public class DatabaseColumnValue
	{
		private string _colName;
		private Value _colValue;

		/// <summary>
		/// Constructor for DatabaseColumnValue
		/// </summary>
		public DatabaseColumnValue()
		{
			_colName = string.Empty;
			_colValue = null;
		}

		/// <summary>
		/// Constructor for DatabaseColumnValue
		/// </summary>
		public DatabaseColumnValue(string columnName, Value columnValue)
		{
			_colName = columnName;
			// The column keeps its own copy of the value, so later changes to the argument do not
			// reach this column.
			_colValue = columnValue != null ? columnValue.ValueCopy() : null;
		}

		public string GetColName()
		{
			return _colName;
		}

		public Value GetColValue()
		{
			return _colValue;
		}
	}

	/// <summary>
	/// This class represents a data base value in the XML. It is an interesting value class in
	/// that there is no logical "format" function because it can get
	/// passed to the server, which can format it. So there is no format
	/// method NOR a value method.
	/// </summary>
	public class DatabaseValue : Value
	{
		/// <summary>
		/// This is a suggested capacity for the constructor that takes a column count. It does not
		/// limit how many columns can be added.
		/// </summary>
		public const int DB_NUM_DEFAULT_COLUMNS = 2;
		private List<DatabaseColumnValue> _cols;

		/// <summary>
		/// Constructor for DatabaseValue
		/// </summary>
		public DatabaseValue()
		{
			_cols = new List<DatabaseColumnValue>();
		}

		/// <summary>
		/// Constructor for DatabaseValue
		/// </summary>
		public DatabaseValue(int numDefCols)
		{
			_cols = new List<DatabaseColumnValue>(numDefCols);
		}

		public override ValType Type()
		{
			return ValType.DataBase;
		}
		public override string TypeName()
		{
			return ValueName(Type());
		}

		// Certain values can be converted to their string equivalents in certain languages.
		public override string Format(ValueFormat pValFmt, LangInfo pLangInfo, Utility.FORMPROC_SPECIFIC_TYPE fst = default(Utility.FORMPROC_SPECIFIC_TYPE), string betweenTextValue = null)
		{
			// A database value is NOT formattable on the client.  If a formula needs the
			// formatted value of a database, it should be passed to the server, which can
			// format the database value properly using another mechanism (presumably
			// something similar to the doc/user assembly interface).
			return string.Empty; // Can't do it.
		}

		/// <summary>
		/// Return a copy of this value.
		/// </summary>
		public override Value ValueCopy()
		{
			// A copy that does not complete yields null. Callers of ValueCopy must expect null for
			// a column whose value is null.
			DatabaseValue dbVal = new DatabaseValue(GetNumCols());

			if (dbVal != null)
			{
				Value val;
				bool success = true;
				for (int i = 0; i < GetNumCols() && success; i++)
				{
					DatabaseColumnValue dcv = _cols[i];
					// A null column entry ends the copy early, but success stays true, so a
					// truncated copy is returned.
					if (dcv == null)
						break;

					success = false;
					val = dcv.GetColValue();
					if (val != null)
					{
						val = val.ValueCopy();
						if (val != null)
							success = dbVal.AppendCol(dcv.GetColName(), val);
					}
				}

				if (!success)
					dbVal = null;
			}

			return dbVal;
		}

		// Set up a value to determine if it is equals to operand;
		//This is used to evaluate an expression.
		public override Value Equal(Value operand)
		{
			// Both must be DatabaseValues.
			if (operand.Type() == ValType.DataBase)
			{
				DatabaseValue dbValRight = (DatabaseValue)operand;
				bool equal;

				// Comparing there is the same as comparing their numbers.
				if (_cols.Count != dbValRight.GetNumCols())
				{
					equal = false;
				}
				else
				{
					// Compare colMames values.
					// Assume equal until we find later that there's a mismatch.
					equal = true;
					Value valLeft, valRight;
					DatabaseColumnValue colVal;

					for (int i = 0; equal && i < _cols.Count; i++)
					{
						colVal = _cols[i];
						valLeft = colVal.GetColValue();

						// A left column with a null value is skipped and counts as a match.
						if (valLeft != null)
						{
							// Get the col with the same name and a compatible type from the right side.
							valRight = dbValRight.GetColValue(colVal.GetColName(), valLeft.Type());

							if (valRight == null)
							{
								equal = false;
							}
							else
							{
								// Any result that is not a TrueFalseValue, such as unanswered,
								// counts as not equal.
								TrueFalseValue tf = valLeft.Equal(valRight) as TrueFalseValue;
								// Point at the answer.
								if (tf == null || !tf.GetBool())
								{
									equal = false;
								}
							}
						}
					} // end while still equal and more columns to test
				} // end else different numbers of columns

				return new TrueFalseValue(equal);

			} // end if operand is a database value
			return base.Equal(operand);
		}

		// Set up a value to determine if it is not equals to operand;
		// This is used to evaluate an expression.
		public override Value NotEqual(Value operand)
		{
			// Both must ne database values.
			if (operand.Type() == ValType.DataBase)
			{
				Value res = null;
				// The result is Not() of Equal, so it may be null if Equal returns null.
				Value subRes = Equal(operand);

				if (subRes != null)
				{
					// Get the inverse.
					res = subRes.Not();
				}

				return res; ;
			}
			return base.NotEqual(operand);
		}

		/// <summary>
		/// Append a column to this DatabaseValue
		/// </summary>
		/// <param name="colName"></param>
		/// <param name="colValue"></param>
		/// <returns></returns>
		public bool AppendCol(string colName, Value colValue)
		{
			bool result = false;

			DatabaseColumnValue dbcValue = new DatabaseColumnValue(colName, colValue);

			if (dbcValue != null)
			{
				_cols.Add(dbcValue);
				result = true;
			}
			return result;
		}

		// Remove all columns from this DatabaseValue.
		public void ClearCols()
		{
			_cols.Clear();
		}

		// Get the number of columns in this DatabaseValue.
		public int GetNumCols()
		{
			return _cols.Count;
		}

		/// <summary>
		/// Returns the first column whose name matches ignoring case and whose value is either
		/// unanswered or of the requested type. Returns null if none matches.
		/// </summary>
		public Value GetColValue(string colName, ValType valueType)
		{
			DatabaseColumnValue dcv;
			Value val;

			for (int i = 0; i < GetNumCols(); i++)
			{
				dcv = _cols[i];
				val = dcv.GetColValue();
				if ((val != null) && string.Equals(dcv.GetColName(), colName, StringComparison.OrdinalIgnoreCase))
				{
					if (val.Type() == ValType.Unanswered || valueType == val.Type())
						return val;
				}
			}

			// Not found
			return null;
		}

		/// <summary>
		/// The index is not range-checked, so an out-of-range index throws from the list.
		/// </summary>
		public Value GetColValue(int colNum)
		{
			return _cols[colNum].GetColValue();

		}

		public string GetColName(int colNum)
		{
			return _cols[colNum].GetColName();
		}

		/// <summary>
		/// The list of columns for this DatabaseValue
		/// </summary>
		public List<DatabaseColumnValue> GetCols()
		{
			return _cols;
		}
	} // end class database_value

	public sealed class DateListValue : ListValue
	{
		public DateListValue()
		{
		}

		public DateListValue(IEnumerable<Value> dateValues) : base(dateValues)
		{
			// The check runs after the base constructor has stored the values. A null element
			// throws NullReferenceException here.
			if (dateValues.Any(v => v.Type() != ValType.Date && v.Type() != ValType.Unanswered))
				throw new ArgumentException("A date list value can only contain date and unanswered values.", "dateValues");
		}

		public override ValType Type()
		{
			return ValType.DateList;
		}

		/// <summary>
		/// Lets operations in the base list class build a result of this same date-list type, with
		/// its element check applied.
		/// </summary>
		protected override ListValue Create(IEnumerable<Value> values)
		{
			return new DateListValue(values);
		}
	}
}
