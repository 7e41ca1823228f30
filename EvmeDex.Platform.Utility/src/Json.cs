using System;
using System.Collections.Generic;
using System.Text;

namespace EvmeDex.Platform.Utility
{
	/// <summary>
	/// JsonValue provides a simple interface for serailizing data to and from Json
	/// format without the need to define classes as in DataContractJsonSerializer or JsonConvert.
	/// </summary>
	/// <remarks>
	/// This class is self-contained and could probably work as a single
	/// file recipe, for quick use in projects.
	/// </remarks>

	public class JsonValue
	{
		/// <summary>
		/// Fixed at construction; the type of a value never changes, and only the storage for that
		/// type is allocated.
		/// </summary>
		private readonly JsonValType _valtype;
		string _strVal;
		double _numVal;
		SortedDictionary<string, JsonValue> _objVal;
		/// <summary>
		/// Single shared cursor for GetFirst/GetNext, so two walks of the same object at once would
		/// disturb each other.
		/// </summary>
		SortedDictionary<string, JsonValue>.Enumerator _objIter;
		List<JsonValue> _arrayVal;
		bool _boolVal;
		
		/// <summary>
		/// Create an empty JSON object.
		/// </summary>
		public JsonValue()
		{
			// Clear runs before the collections are allocated, so here it only resets the scalar
			// fields.
			Clear();
			_valtype = JsonValType.Object;
			_objVal = new SortedDictionary<string, JsonValue>();
		}

		/// <summary>
		/// Create and empty JSON value of the specified type.
		/// </summary>
		/// <param name="t">Value type</param>
		public JsonValue(JsonValType t)
		{
			Clear();
			_valtype = t;
			if (_valtype == JsonValType.Object)	{
				_objVal = new SortedDictionary<string, JsonValue>();
			}
			else if (_valtype == JsonValType.Array) {
				_arrayVal = new List<JsonValue>();
			}
		}

		/// <summary>
		/// Create a Json value for a string.
		/// </summary>
		/// <param name="s">String value.</param>
		public JsonValue(string s)
		{
			Clear();
			_valtype = JsonValType.String;
			// A null string is stored as empty, so the value always serializes as "" rather than
			// null.
			_strVal = s ?? string.Empty;
		}

		/// <summary>
		/// Create a Json value for a number.
		/// </summary>
		/// <param name="d">Number value.</param>
		public JsonValue(double d)
		{
			Clear();
			_valtype = JsonValType.Number;
			_numVal = d;
		}

		/// <summary>
		/// Create a Json value for an integer.
		/// </summary>
		/// <param name="i">Integer value.</param>
		public JsonValue(int i)
		{
			Clear();
			_valtype = JsonValType.Number;
			// Integers are held as double; values beyond 2^53 in size lose precision.
			_numVal = i;
		}

		/// <summary>
		/// Create a Json value for a boolean.
		/// </summary>
		/// <param name="b">Boolean value.</param>
		public JsonValue(bool b)
		{
			Clear();
			_valtype = JsonValType.Bool;
			_boolVal = b;
		}

		/// <summary>
		/// Clear the JSON data contained within this instance.
		/// </summary>
		public void Clear()
		{
			_strVal = string.Empty;
			_numVal = 0;
			// Collections are emptied but the value keeps its type, so a cleared object is still
			// an object.
			if (_objVal != null)
			{
				_objVal.Clear();
			}
			if (_arrayVal != null)
			{
				_arrayVal.Clear();
			}
			_boolVal = false;
		}

		/// <summary>
		/// Get the type of this JSON value.
		/// </summary>
		/// <returns>This value's type.</returns>
		public JsonValType GetValType()
		{
			return _valtype;
		}

		/// <summary>
		/// Determine whether this value is a string.
		/// </summary>
		/// <returns>True if this value is a string.</returns>
		public bool IsString()
		{
			return (_valtype == JsonValType.String);
		}

		/// <summary>
		/// Determine whether this value is a number.
		/// </summary>
		/// <returns>True if this value is a number.</returns>
		public bool IsNumber()
		{
			return (_valtype == JsonValType.Number);
		}

		/// <summary>
		/// Determine whether this value is an object.
		/// </summary>
		/// <returns>True if this value is an object.</returns>
		public bool IsObject()
		{
			return (_valtype == JsonValType.Object);
		}

		/// <summary>
		/// Determine whether this value is an array.
		/// </summary>
		/// <returns>True if this value is an array.</returns>
		public bool IsArray()
		{
			return (_valtype == JsonValType.Array);
		}

		/// <summary>
		/// Determine whether this value is a boolean.
		/// </summary>
		/// <returns>True if this value is a boolean.</returns>
		public bool IsBool()
		{
			return (_valtype == JsonValType.Bool);
		}

		/// <summary>
		/// Determine whether this value is a JSON null.
		/// </summary>
		/// <returns>True if this value is a JSON null.</returns>
		public bool IsNull()
		{
			return (_valtype == JsonValType.Null);
		}

		/// <summary>
		/// If this value's type is JsonValType.String, return its value as a string.
		/// </summary>
		/// <returns>If this value's type is JsonValType.String, returns its string value.</returns>
		public string GetString()
		{
			// A type mismatch returns a default instead of throwing; the same holds for the other
			// typed getters.
			if (!IsString()) { return string.Empty; }
			return _strVal;
		}

		/// <summary>
		/// If this value's type is JsonValType.Number, return its value as a double.
		/// </summary>
		/// <returns>This value's numeric value.</returns>
		public double GetDouble()
		{
			if (!IsNumber()) { return 0; }
			return _numVal;
		}

		/// <summary>
		/// If this value's type is JsonValType.Number, return its value as an integer.
		/// </summary>
		/// <returns>This value's numeric value.</returns>
		public int GetInt()
		{
			if (!IsNumber()) { return 0; }
			// The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
			return (int)_numVal;
		}

		/// <summary>
		/// If this value's type is JsonValType.Bool, return its value as a boolean.
		/// </summary>
		/// <returns>This value's boolean value.</returns>
		public bool GetBool()
		{
			if (!IsBool()) { return false; }
			return _boolVal;
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, determine whether this object
		/// contains the specified key.
		/// </summary>
		/// <param name="key">Key to look for in this object.</param>
		/// <returns>True if the specified key is in thie object.</returns>
		public bool Contains(string key)
		{
			// Only objects allocate _objVal, so calling this on any other type throws a
			// NullReferenceException.
			return _objVal.ContainsKey(key);
		}
		
		/// <summary>
		/// If this value's type is JsonValType.Object, add the specified JsonValue
		/// object to this object, under the specified key.
		/// </summary>
		/// <param name="key">Key for lookup.</param>
		/// <param name="p">JsonValue to be added to this object.</param>
		/// <returns>True if the specified pair was added to this object.</returns>
		public bool Set(string key, JsonValue p)
		{
			// Existing keys are never overwritten; a second Set with the same key returns false
			// and keeps the first value.
			if ( (_valtype != JsonValType.Object) || (p == null) || _objVal.ContainsKey(key) )
				{ return false; }
			_objVal[key] = p;
			return true;
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, add the specified string
		/// to this object, under the specified key.
		/// </summary>
		/// <param name="key">Key for lookup.</param>
		/// <param name="s">String to be added to this object.</param>
		/// <returns>True if the specified pair was added to this object.</returns>
		public bool Set(string key, string s)
		{
			return Set(key, new JsonValue(s));
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, add the specified number
		/// to this object, under the specified key.
		/// </summary>
		/// <param name="key">Key for lookup.</param>
		/// <param name="d">Number to be added to this object.</param>
		/// <returns>True if the specified pair was added to this object.</returns>
		public bool Set(string key, double d)
		{
			return Set(key, new JsonValue(d));
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, add the specified integer
		/// to this object, under the specified key.
		/// </summary>
		/// <param name="key">Key for lookup.</param>
		/// <param name="i">Integer to be added to this object.</param>
		/// <returns>True if the specified pair was added to this object.</returns>
		public bool Set(string key, int i)
		{
			return Set(key, new JsonValue(i));
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, add the specified boolean
		/// to this object, under the specified key.
		/// </summary>
		/// <param name="key">Key for lookup.</param>
		/// <param name="b">Boolean to be added to this object.</param>
		/// <returns>True if the specified pair was added to this object.</returns>
		public bool Set(string key, bool b)
		{
			return Set(key, new JsonValue(b));
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, get the JsonValue under the specified key.
		/// </summary>
		/// <param name="key">Key to get.</param>
		/// <returns>JsonValue under the specified key, or null if there is none.</returns>
		public JsonValue Get(string key)
		{
			JsonValue p;
			// As with Contains, this throws on non-object values because _objVal is null for them.
			if (!_objVal.TryGetValue(key, out p)) { return null; }
			return p;
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, get the value under the specified key
		/// as a string.
		/// </summary>
		/// <param name="key">Key to get.</param>
		/// <returns>Value under the specified key as a string, or empty string if there is none.</returns>
		public string GetString(string key)
		{
			JsonValue p = Get(key);
			if (p == null) { return string.Empty; } 
			return p.GetString();
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, get the value under the specified key
		/// as a number.
		/// </summary>
		/// <param name="key">Key to get.</param>
		/// <returns>Value under the specified key as a number, or 0 if there is none.</returns>
		public double GetDouble(string key)
		{
			JsonValue p = Get(key);
			if (p == null) { return 0; }
			return p.GetDouble();
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, get the value under the specified key
		/// as an integer.
		/// </summary>
		/// <param name="key">Key to get.</param>
		/// <returns>Value under the specified key as an integer, or 0 if there is none.</returns>
		public int GetInt(string key)
		{
			JsonValue p = Get(key);
			if (p == null) { return 0; }
			return p.GetInt();
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, get the value under the specified key
		/// as an boolean.
		/// </summary>
		/// <param name="key">Key to get.</param>
		/// <returns>Value under the specified key as a boolean, or false if there is none.</returns>
		public bool GetBool(string key)
		{
			JsonValue p = Get(key);
			if (p == null) { return false; }
			return p.GetBool();
		}
		
		/// <summary>
		/// If this value's type is JsonValType.Object, reset the specified object's enumeration
		/// state to the first pair contained by this object.
		/// </summary>
		/// <returns>JsonValue contained by first pair, or null if there are no pairs.</returns>
		public JsonValue GetFirst(out string key)
		{
			// Restarts the shared cursor; entries come back in key order because the dictionary is
			// sorted.
			_objIter = _objVal.GetEnumerator();
			if (_objIter.MoveNext())
			{
				key = _objIter.Current.Key;
				return _objIter.Current.Value;
			}
			key = null;
			return null;
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, get the next JsonValue contained
		/// by this object.
		/// </summary>
		/// <returns>Next JsonValue contained by this object, or null if there are no more.</returns>
		public JsonValue GetNext(out string key)
		{
			// Valid only after GetFirst; the dictionary enumerator throws if the object was
			// changed after GetFirst.
			if (_objIter.MoveNext())
			{
				key = _objIter.Current.Key;
				return _objIter.Current.Value;
			}
			key = null;
			return null;
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, set this object's value
		/// for the specified key to the supplied string value, but only if the string
		/// is non-empty.
		/// </summary>
		/// <param name="key">Key to set.</param>
		/// <param name="s">Value to set this key to.</param>
		public void SetString(string key, string s)
		{
			// Empty, zero and false are omitted, so readers get the same defaults back from the
			// Get* methods when the key is missing.
			if (!string.IsNullOrEmpty(s)) { Set(key, s); }
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, set this object's value
		/// for the specified key to the supplied double value, but only if the double
		/// is non-zero.
		/// </summary>
		/// <param name="key">Key to set.</param>
		/// <param name="d">Value to set this key to.</param>
		public void SetDouble(string key, double d)
		{
			// NaN is not equal to zero, so it is stored and then serialized through DoubleToStr.
			if (d != 0) { Set(key, d); }
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, set this object's value
		/// for the specified key to the supplied integer value, but only if the integer
		/// is non-zero.
		/// </summary>
		/// <param name="key">Key to set.</param>
		/// <param name="i">Value to set this key to.</param>
		public void SetInt(string key, int i)
		{
			if (i != 0) { Set(key, i); }
		}

		/// <summary>
		/// If this value's type is JsonValType.Object, set this object's value
		/// for the specified key to the supplied boolean value, but only if the boolean
		/// is true.
		/// </summary>
		/// <param name="key">Key to set.</param>
		/// <param name="b">Value to set this key to.</param>
		public void SetBool(string key, bool b)
		{
			if (b) { Set(key, b); }
		}

		/// <summary>
		/// If this value's type is JsonValType.Array, add the supplied JsonValue
		/// to the end of the array.
		/// </summary>
		/// <param name="p">JsonValue object to add.</param>
		/// <returns>True if the value was added to this array.</returns>
		public bool Add(JsonValue p)
		{
			// Returns false instead of throwing on a non-array, whereas Get(int) and Count assume
			// an array.
			if ((_valtype != JsonValType.Array) || (p == null)) { return false; }
			_arrayVal.Add(p);
			return true;
		}
		
		/// <summary>
		/// If this value's type is JsonValType.Array, add the specified string value
		/// to the end of the array.
		/// </summary>
		/// <param name="s">String value to add.</param>
		/// <returns>True if the value was added to this array.</returns>
		public bool Add(string s)
		{
			return Add(new JsonValue(s));
		}
		
		/// <summary>
		/// If this value's type is JsonValType.Array, add the specified double value
		/// to the end of the array.
		/// </summary>
		/// <param name="s">Double value to add.</param>
		/// <returns>True if the value was added to this array.</returns>
		public bool Add(double d)
		{
			return Add(new JsonValue(d));
		}
		
		/// <summary>
		/// If this value's type is JsonValType.Array, add the specified integer value
		/// to the end of the array.
		/// </summary>
		/// <param name="i">Integer value to add.</param>
		/// <returns>True if the value was added to this array.</returns>
		public bool Add(int i)
		{
			return Add(new JsonValue(i));
		}
		
		/// <summary>
		/// If this value's type is JsonValType.Array, add the specified boolean value
		/// to the end of the array.
		/// </summary>
		/// <param name="s">Boolean value to add.</param>
		/// <returns>True if the value was added to this array.</returns>
		public bool Add(bool b)
		{
			return Add(new JsonValue(b));
		}

		/// <summary>
		/// If this value's type is JsonValType.Array, get the value at the specified location
		/// in the array.  No bounds checking is done on the index (so an invalid index
		/// will cause an IndexOutOfBounds exception).
		/// </summary>
		/// <param name="i">Index at which to get a value.</param>
		/// <returns>Value at the specified index, or null if none.</returns>
		public JsonValue Get(int i)
		{
			// Throws NullReferenceException on non-arrays and ArgumentOutOfRangeException for a
			// bad index.
			return _arrayVal[i];
		}

		/// <summary>
		/// If this value's type is JsonValType.Array, return the number of values contained
		/// in this array.
		/// </summary>
		/// <returns>Number of values contained in this array.</returns>
		public int Count()
		{
			return _arrayVal.Count;
		}

		private static string DoubleToStr(double d)
		{
			// Numbers are written with 5 decimal places, trailing zeros trimmed, so 1.234567
			// becomes 1.23457 and precision beyond that is lost.
			return Util.TrimZeroes(Util.DoubleToStr(d, 5));
		}

		private static string BoolToStr(bool b)
		{
			return Util.BoolToStr(b);
		}
	
		private static string NewLine(int indent = 0)
		{
			if (indent > 0) {
				// Verbose output uses CRLF and one tab per nesting level.
				return "\r\n" + new String('\t', indent);
			} else {
				return "\r\n";
			}
		}

		private string ToString(bool asciiOnly, bool verbose, int indent)
		{
			StringBuilder sb = new StringBuilder();
			bool bFirst = true;
			switch (_valtype)
			{
				case JsonValType.String:
					sb.Append("\"");
					sb.Append(Json.Escape(_strVal, asciiOnly));
					sb.Append("\"");
					break;
				case JsonValType.Number:
					sb.Append(DoubleToStr(_numVal));
					break;
				case JsonValType.Object:
					sb.Append("{");
					// Keys are written in sorted order, not insertion order, so output is
					// deterministic for a given set of keys.
					foreach (KeyValuePair<string, JsonValue> objPair in _objVal) {
						if (!bFirst) { sb.Append(","); }
						bFirst = false;
						if (verbose) {
							sb.Append(NewLine(indent + 1));
						}
						sb.Append("\""); 
						sb.Append(Json.Escape(objPair.Key, asciiOnly));
						sb.Append("\"");
						sb.Append(":");
						if (verbose) {
							sb.Append(" ");
						}
						// Children are written one level deeper, so their closing brace or bracket
						// lines up with their key.
						sb.Append(objPair.Value.ToString(asciiOnly, verbose, indent+1));
					}
					// An empty object in verbose mode still gets a line break, giving "{" then a
					// newline and "}".
					if (verbose) {
						sb.Append(NewLine(indent));
					}
					sb.Append("}");
					break;
				case JsonValType.Array:
					sb.Append("[");
					for (int i=0; i<_arrayVal.Count; i++) {
						if (!bFirst) { sb.Append(","); }
						bFirst = false;
						if (verbose) {
							sb.Append(NewLine(indent + 1));
						}
						sb.Append(_arrayVal[i].ToString(asciiOnly, verbose, indent + 1));
					}
					if (verbose) {
						sb.Append(NewLine(indent));
					}
					sb.Append("]");
					break;
				case JsonValType.Bool:
					sb.Append(BoolToStr(_boolVal));
					break;
				case JsonValType.Null:
					sb.Append("null");
					break;
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Get a string representation of this JSON value.
		/// </summary>
		/// <param name="asciiOnly">True if all non-ASCII characters should be escaped.</param>
		/// <returns>Standard-formatted string representing this value.</returns>
		public string ToString(bool asciiOnly = false, bool verbose = false)
		{
			// Wraps the private overload at indent 0; calling ToString() with no arguments binds
			// here and gives compact, non-ASCII-preserving output.
			return ToString(asciiOnly, verbose, 0);
		}

		/// <summary>
		/// Parse a JSON string and return its JsonValue equivalent.
		/// </summary>
		/// <param name="s">JSON-formatted string to parse into a JsonValue.</param>
		/// <returns>JSON value represented by input string, or null on error.</returns>
		public static JsonValue TryParse(string s)
		{
			return Json.TryParse(s);
		}
	}

	/// <summary>
	/// Provides simple functions to create simple JsonValue instances, including
	/// some for utility purposes like escaping JSON strings.
	/// </summary>
	public static class Json
	{
		// Primary methods to create JSON objects
		#region Value Creators

		/// <summary>
		/// Static method to create a new JSON string value without the
		/// hassle of typing too many characters.
		/// </summary>
		/// <param name="s">String on which to base this JsonValue.</param>
		/// <returns>JsonValue derived from input string.</returns>
		public static JsonValue NewString(string s)
		{
			return new JsonValue(s);
		}

		/// <summary>
		/// Static method to create a new JSON number value without the
		/// hassle of typing too many characters.
		/// </summary>
		/// <param name="d">Double on which to base this JsonValue.</param>
		/// <returns>JsonValue derived from input number.</returns>
		public static JsonValue NewNumber(double d)
		{
			return new JsonValue(d);
		}

		/// <summary>
		/// Static method to create a new JSON number value without the
		/// hassle of typing too many characters.
		/// </summary>
		/// <param name="i">Integer on which to base this JsonValue.</param>
		/// <returns>JsonValue derived from input number.</returns>
		public static JsonValue NewNumber(int i)
		{
			return new JsonValue(i);
		}

		/// <summary>
		/// Static method to create a new JSON object without the
		/// hassle of typing too many characters.
		/// </summary>
		/// <returns>An empty JsonValue object.</returns>
		public static JsonValue NewObject()
		{
			return new JsonValue(JsonValType.Object);
		}

		/// <summary>
		/// Static method to create a new JSON array without the
		/// hassle of typing too many characters.
		/// </summary>
		/// <returns>An empty JsonValue array.</returns>
		public static JsonValue NewArray()
		{
			return new JsonValue(JsonValType.Array);
		}

		/// <summary>
		/// Static method to create a new JSON boolean value without the
		/// hassle of typing too many characters.
		/// </summary>
		/// <returns>A JsonValue boolean value.</returns>
		public static JsonValue NewBool(bool b)
		{
			return new JsonValue(b);
		}

		/// <summary>
		/// Static method to create a new JSON null value without the
		/// hassle of typing too many characters.
		/// </summary>
		/// <returns>A JsonValue null value.</returns>
		public static JsonValue NewNull()
		{
			return new JsonValue(JsonValType.Null);
		}
		#endregion

		/// <summary>
		/// Lexer and parser to parse a string into a JSON value object.
		/// </summary>
		class Parser
		{
			// Tokens
			enum Sym 
			{
				stringSym,
				numberSym,
				leftBraceSym,	// {
				rightBraceSym,	// }
				colonSym,		// :
				commaSym,		// ,
				leftBracketSym,	// [
				rightBracketSym,// ]
				boolSym,		// true or false
				nullSym,		// null
				errorSym,		// unrecognized token
				eofSym
			};

			/// <summary>
			/// NUL doubles as the end-of-input marker, so a literal U+0000 in the text ends parsing
			/// early.
			/// </summary>
			const char NUL = (Char)0x00;
			const char CR  = (Char)0x0D;
			const char LF  = (Char)0x0A;
			const char FF  = (Char)0x0C;
			const char TAB = (Char)0x09;

			string _text;
			int _pos;			// index to next char.
			/// <summary>
			/// Holds one character of lookahead; every token reader leaves the first unconsumed
			/// character here.
			/// </summary>
			char _ch;			// next char to examine, might be past end;

			Sym _sym;			// next symbol
			StringBuilder _strVal = new StringBuilder();	// string value, if needed
			double _numVal;		// number value, if needed
			bool _boolVal;		// boolean value, if needed

			public Parser()
			{
				_pos = 0;
				_ch = ' ';
				_sym = Sym.eofSym;
				_numVal = 0;
				_boolVal = false;
			}

			public JsonValue Parse(string s)
			{
				JsonValue p = null;
				// A null input is treated as empty, which parses to null since there is no value.
				_text = s == null ? string.Empty : s;
				_pos = 0;
				_ch = ' ';
				_sym = Sym.eofSym;
				_strVal.Clear();
				_numVal = 0;
				_boolVal = false;
				p = ParseValue();
				if (p != null)
				{
					// Trailing non-blank text after the value makes the whole parse fail, so "1 2"
					// is rejected.
					GetSym();
					if (_sym != Sym.eofSym) { p = null; }
				}
				return p;
			}

			char GetCh()
			{
				if (_pos >= _text.Length) { return NUL; }
				else { return _text[_pos++]; }
			}

			static bool IsBlank(char ch)
			{
				// The <= ' ' test skips the equality checks for ordinary printable characters.
				return (ch <= ' ') && (ch == ' ' || ch == CR || ch == LF || ch == TAB || ch == FF);
			}

			static bool IsLetter(char ch)
			{
				return (('a' <= ch && ch <= 'z') || ('A' <= ch && ch <= 'Z'));
			}

			static bool IsDigit(char ch)
			{
				return ('0' <= ch && ch <= '9');
			}

			static bool IsHexDigit(char ch)
			{
				return (IsDigit(ch) || ('a' <= ch && ch <= 'f') || ('A' <= ch && ch <= 'F'));
			}

			static uint HexValue(char ch)
			{
				if (IsDigit(ch)) { return (uint)(ch - '0'); }
				else if ('a' <= ch && ch <= 'f') { return (uint)(ch - 'a' + 0x0A); }
				else if ('A' <= ch && ch <= 'F') { return (uint)(ch - 'A' + 0x0A); }
				else { return 0; }
			}

			void GetSym()
			{
				// Starts from the lookahead left by the previous token; the constructor seeds it
				// with a blank so the first call reads real input.
				while (IsBlank(_ch)) { _ch = GetCh(); }
				if (_ch == NUL) { _sym = Sym.eofSym; return; }

				// Check quoted strings
				if (_ch == '"') {
					_strVal.Clear();
					while (true) {
						_ch = GetCh();
						// An unterminated string is an error rather than a truncated value.
						if (_ch == NUL) { _sym = Sym.errorSym; return; }
						if (_ch == '"') { break; }
						if (_ch == '\\') {
							_ch = GetCh();
							if (_ch == '"') { _strVal.Append('"'); continue; }
							if (_ch == '\\') { _strVal.Append('\\'); continue; }
							if (_ch == '/') { _strVal.Append('/'); continue; }
							if (_ch == 'b') { _strVal.Append('\b'); continue; }
							if (_ch == 'f') { _strVal.Append(FF); continue; }
							if (_ch == 'n') { _strVal.Append(LF); continue; }
							if (_ch == 'r') { _strVal.Append(CR); continue; }
							if (_ch == 't') { _strVal.Append(TAB); continue; }
							if (_ch == 'u') {
								uint val = 0;
								for (int i=0; i<4; i++) {
									_ch = GetCh();
									if (IsHexDigit(_ch)) {
										val = (val << 4) | HexValue(_ch);
									} else {
										_sym = Sym.errorSym;
										return;
									}
								}
								_strVal.Append((char)val);
								continue;
							}
							// Any escape not listed above is rejected rather than kept literally.
							_sym = Sym.errorSym;
							return;
						}
						else {
							_strVal.Append(_ch);
						}
					}
					_sym = Sym.stringSym;
					// The closing quote is consumed so that the lookahead points past the string.
					_ch = GetCh();
					return;
				}
				if (_ch == '{') { _sym = Sym.leftBraceSym; _ch = GetCh(); return; }
				if (_ch == '}') { _sym = Sym.rightBraceSym; _ch = GetCh(); return; }
				if (_ch == ':') { _sym = Sym.colonSym; _ch = GetCh(); return; }
				if (_ch == ',') { _sym = Sym.commaSym; _ch = GetCh(); return; }
				if (_ch == '[') { _sym = Sym.leftBracketSym; _ch = GetCh(); return; }
				if (_ch == ']') { _sym = Sym.rightBracketSym; _ch = GetCh(); return; }

				// Check sequences of letters, particularly "true" and "false"
				if (IsLetter(_ch)) {
					_strVal.Clear();
					_strVal.Append(_ch);
					while (true) {
						_ch = GetCh();
						if (IsLetter(_ch)) {
							_strVal.Append(_ch);
						} else {
							break;
						}
					}
					string s = _strVal.ToString();
					// Keywords are case-sensitive; "True" or "NULL" is an error.
					if (s == "true") { _sym = Sym.boolSym; _boolVal = true; return; }
					else if (s == "false") { _sym = Sym.boolSym; _boolVal = false; return; }
					else if (s == "null") { _sym = Sym.nullSym; return; }
					else { _sym = Sym.errorSym; return; }
				}

				// Check decimal literals
				if (_ch == '-' || IsDigit(_ch)) {
					_strVal.Clear();
					if (_ch == '-') {
						_strVal.Append(_ch);
						_ch = GetCh();
					}
					// A lone "-" or "-." is rejected; leading zeros such as "007" are accepted.
					if (!IsDigit(_ch)) {
						_sym = Sym.errorSym;
						return;
					}
					while (IsDigit(_ch)) {
						_strVal.Append(_ch);
						_ch = GetCh();
					}
					if (_ch == '.') {
						_strVal.Append(_ch);
						_ch = GetCh();
						// The fraction needs at least one digit, so "1." is an error.
						if (!IsDigit(_ch)) {
							_sym = Sym.errorSym;
							return;
						}
						while (IsDigit(_ch)) {
							_strVal.Append(_ch);
							_ch = GetCh();
						}
					}
					if (_ch == 'e' || _ch == 'E') {
						_strVal.Append(_ch);
						_ch = GetCh();
						if (_ch == '-' || _ch == '+') {
							_strVal.Append(_ch);
							_ch = GetCh();
						}
						if (!IsDigit(_ch)) {
							_sym = Sym.errorSym;
							return;
						}
						while (IsDigit(_ch)) {
							_strVal.Append(_ch);
							_ch = GetCh();
						}
					}
					// The digit grammar is checked above; parsing the text to a double is left to
					// Util.StrToDouble with 0 as its fallback.
					_numVal = Util.StrToDouble(_strVal.ToString(), 0);
					_sym = Sym.numberSym;
					return;
				}

				_sym = Sym.errorSym;
			}

			JsonValue ParseValue()
			{
				GetSym();
				if (_sym == Sym.stringSym) { return new JsonValue(_strVal.ToString()); }
				if (_sym == Sym.numberSym) { return new JsonValue(_numVal); }
				if (_sym == Sym.leftBraceSym) { return ParseObject(); }
				if (_sym == Sym.leftBracketSym) { return ParseArray(); }
				if (_sym == Sym.boolSym) { return new JsonValue(_boolVal); }
				if (_sym == Sym.nullSym) { return new JsonValue(JsonValType.Null); }
				return null;
			}

			JsonValue ParseObject()
			{
				JsonValue p = new JsonValue(JsonValType.Object);
				GetSym();
				if (_sym == Sym.rightBraceSym) { return p; } // empty
				while (true) {
					// Keys must be quoted strings; a trailing comma such as {"a":1,} fails here.
					if (_sym != Sym.stringSym) { return null; }
					string key = _strVal.ToString();
					GetSym();
					if (_sym != Sym.colonSym) { return null; }
					JsonValue q = ParseValue();
					if (q == null) { return null; }
					// The return value is ignored, so for a duplicate key the first value wins.
					p.Set(key, q);
					GetSym();
					if (_sym == Sym.rightBraceSym) { break; }
					if (_sym != Sym.commaSym) { return null; }
					// may be more pairs
					GetSym();
				}
				return p;
			}

			JsonValue ParseArray()
			{
				JsonValue p = new JsonValue(JsonValType.Array);
				JsonValue q = ParseValue();
				// ParseValue returns null for "]", and the symbol it left behind tells an empty
				// array from a bad element.
				if (q == null && _sym == Sym.rightBracketSym) { return p; } // empty
				while (true) {
					// A trailing comma such as [1,] reaches here with q null and fails.
					if (q == null) { return null; }
					p.Add(q);
					GetSym();
					if (_sym == Sym.rightBracketSym) { break; }
					if (_sym != Sym.commaSym) { return null; }
					// may be more elements
					q = ParseValue();
				}
				return p;
			}

		}

		/// <summary>
		/// Parse a JSON string and return its JsonValue equivalent.
		/// </summary>
		/// <param name="s">JSON-formatted string to parse into a JsonValue.</param>
		/// <returns>JSON value represented by input string, or null on error.</returns>
		public static JsonValue TryParse(string s)
		{
			Parser parser = new Parser();
			return parser.Parse(s);
		}

		/// <summary>
		/// Escape a string for JSON.
		/// </summary>
		/// <param name="text">String to escape.</param>
		/// <param name="asciiOnly">True to escape higher Unicode characters, so the
		///     resulting string is entirely ASCII.</param>
		/// <returns>String escaped in valid JSON format.</returns>
		public static string Escape(string text, bool asciiOnly = false)
		{
			// Null passes through as null, unlike the JsonValue string constructor, which turns it
			// into empty.
			if (text == null) { return null; }
			StringBuilder sb;
			int i;
			int len = text.Length;
			sb = new StringBuilder(len);
			for( i = 0; i < len; ++i ) {
				char ch = text[i];
				switch( ch ) {
					// Escaping "/" is optional in JSON but harmless; the parser accepts "\/" back.
					case '"': case '\\': case '/':
						sb.Append( '\\' );
						sb.Append( ch );
						break;
					case '\b':
						sb.Append( "\\b" );
						break;
					case '\f':
						sb.Append( "\\f" );
						break;
					case '\n':
						sb.Append( "\\n" );
						break;
					case '\r':
						sb.Append( "\\r" );
						break;
					case '\t':
						sb.Append( "\\t" );
						break;
					default:
						if ( (ch < ' ') || (asciiOnly && ch >= (char)0x7F) ) {
							sb.AppendFormat("\\u{0:x4}", (UInt32)ch);
						}
						else {
							sb.Append(ch);
						}
						break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Attempt to unescape a JSON string.  Non-escaped strings should be passed through unaffected.
		/// </summary>
		/// <param name="text">String to unescape.</param>
		/// <returns>String unescaped in valid JSON format.</returns>
		public static string Unescape(string text)
		{
			if (text == null) { return null; }
			StringBuilder sb;
			int i;
			int len = text.Length;
			sb = new StringBuilder(len);
			for (i = 0; i < len; ++i) {
				char ch = text[i];
				if (ch == '\\') {
					++i;
					ch = text[i];
					// Unknown escapes drop both the backslash and the character, so "\q" yields
					// nothing.
					switch (ch) {
						case '"':
						case '\\':
						case '/':
							sb.Append(ch);
							break;
						case 'b':
							sb.Append('\b');
							break;
						case 'f':
							sb.Append('\f');
							break;
						case 'n':
							sb.Append('\n');
							break;
						case 'r':
							sb.Append('\r');
							break;
						case 't':
							sb.Append('\t');
							break;
						case 'u':
							uint val;
							++i;
							ch = text[i];
							// Non-hex digits count as 0 here instead of failing, unlike the
							// parser, which rejects them.
							val = HexValue(ch);
							++i;
							ch = text[i];
							val = (val << 4) | HexValue(ch);
							++i;
							ch = text[i];
							val = (val << 4) | HexValue(ch);
							++i;
							ch = text[i];
							val = (val << 4) | HexValue(ch);
							sb.Append((char)val);
							break;
					}
				} else {
					sb.Append(ch);
				}
			}
			return sb.ToString();

		}

		/// <summary>
		/// Helper function that gets the numeric value of a single hexadecimal digit.
		/// </summary>
		/// <param name="ch">Character to be interpreted as hex digit.</param>
		/// <returns>Value of the hexadecimal digit, or 0 if the input isn't a valid hex digit.</returns>
		public static UInt32 HexValue(char ch)
		{
			if ('0' <= ch && ch <= '9') { return (uint)(ch - '0'); }
			if ('a' <= ch && ch <= 'f') { return (uint)(ch - 'a') + 10; }
			if ('A' <= ch && ch <= 'F') { return (uint)(ch - 'A') + 10; }
			// Returning 0 for invalid input makes a bad digit indistinguishable from '0'.
			return 0;
		}
	}
}
