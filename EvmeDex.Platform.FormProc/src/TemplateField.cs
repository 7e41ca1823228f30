using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc
{
	/// <summary>
	/// Specifies metadata about a template field, including what <see cref="INSERT_FILE_ALLOWED"/> is allowed.
	/// </summary>
	public class TemplateField : IEquatable<TemplateField>
	{
		/// <summary>
		/// The default <see cref="INSERT_FILE_ALLOWED"/>.
		/// </summary>
		public const INSERT_FILE_ALLOWED DefaultInsertFileAllowed = INSERT_FILE_ALLOWED.TEMPLATE;

		/// <summary>
		/// A string containing the field text, followed by a '|', followed by the <see cref="InsertFileAllowed"/>, followed by '|',
		/// followed by the <see cref="FieldLocation"/>.
		/// </summary>
		readonly string _hashString;

		/// <summary>
		/// The hash code of <see cref="_hashString"/>. The hash code calculation is extremely expensive for strings, so we pre-calculate
		/// and store this value in the hope of significantly increasing performance.
		/// </summary>
		readonly int _hashCode;

		public TemplateField(string fieldText, INSERT_FILE_ALLOWED insertFileAllowed = DefaultInsertFileAllowed, string fieldLocation = null)
		{
			// Hex is used only in the equality key, e.g. a value of 26 gives "1A"; the text file
			// stores decimal.
			string insertFileAllowedString = string.Format("{0:X}", (int)insertFileAllowed);
			// Null and empty locations give the same key, so fields differing only in that compare
			// equal, while FieldLocation keeps the null.
			string locationString = fieldLocation ?? string.Empty;
			
			// Null text becomes empty, so the key and ToTextLine never see null.
			FieldText = fieldText ?? string.Empty;
			InsertFileAllowed = insertFileAllowed;
			FieldLocation = fieldLocation;
			// Example: text "Name", value 26 and no location give "Name|1A|".
			_hashString = FieldText + '|' + insertFileAllowedString + '|' + locationString;
			_hashCode = _hashString.GetHashCode();
		}

		public string FieldText { get; }
		public INSERT_FILE_ALLOWED InsertFileAllowed { get; }
		public string FieldLocation { get; }

		public override bool Equals(object obj)
		{
			return this.Equals(obj as TemplateField);
		}

		public bool Equals(TemplateField other)
		{
			// Casting to object keeps the null check from calling the overloaded == and recursing.
			if ((object)other == null) return false;

			if (ReferenceEquals(this, other)) return true;

			// The hash check rejects most mismatches cheaply; the string compare is still needed
			// because hash codes can collide.
			return _hashCode == other._hashCode && _hashString == other._hashString;
		}

		public override int GetHashCode()
		{
			return _hashCode;
		}

		public static bool Equals(TemplateField a, TemplateField b)
		{
			if ((object)a != null) return a.Equals(b);

			// Two nulls are equal; null and non-null are not.
			return (object)b == null;
		}

		public static bool operator ==(TemplateField a, TemplateField b)
		{
			return TemplateField.Equals(a, b);
		}

		public static bool operator !=(TemplateField a, TemplateField b)
		{
			return !TemplateField.Equals(a, b);
		}

		/// <summary>
		/// Converts this <see cref="TemplateField"/> to a tab-delimited text line containing its JSON-escaped <see cref="FieldText"/>,
		/// <see cref="INSERT_FILE_ALLOWED"/>, and JSON-encoded <see cref="FieldLocation"/> if available.
		/// </summary>
		string ToTextLine()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append(Json.Escape(FieldText, false));

			// Columns are omitted only while they hold defaults; a location forces the allowed
			// column so every column keeps its position.
			if (InsertFileAllowed != DefaultInsertFileAllowed || FieldLocation != null)
			{
				sb.Append('\t');
				// Decimal, matching the int.Parse in FromTextLine.
				sb.Append((int)InsertFileAllowed);

				if (FieldLocation != null)
				{
					sb.Append('\t');
					sb.Append(Json.Escape(FieldLocation, false));
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Converts an input tab-delimited text line to a <see cref="TemplateField"/>. The <see cref="TemplateField"/>'s JSON-escaped
		/// <see cref="FieldText"/> are expected to be separated by a tab from <see cref="INSERT_FILE_ALLOWED"/>, and JSON-encoded
		/// <see cref="FieldLocation"/>.
		/// </summary>
		static TemplateField FromTextLine(string line)
		{
			// Splitting on tab relies on the escaped columns holding no raw tab. An empty line
			// yields one part, which reads back as a field with empty text.
			var parts = line.Split('\t');

			switch (parts.Length)
			{
				case 1:
					return new TemplateField(Json.Unescape(parts[0]));

				case 2:
					// A non-numeric column throws FormatException; the cast does not check range.
					return new TemplateField(Json.Unescape(parts[0]), (INSERT_FILE_ALLOWED)int.Parse(parts[1]));

				case 3:
					return new TemplateField(Json.Unescape(parts[0]),
						(INSERT_FILE_ALLOWED)int.Parse(parts[1]),
						Json.Unescape(parts[2]));
				
				// Four or more columns are rejected.
				default:
					throw new ArgumentException(nameof(line));
			}
		}

		public static void WriteAllFields(string textFilePath, IEnumerable<TemplateField> fields)
		{
			if (string.IsNullOrWhiteSpace(textFilePath)) throw new ArgumentNullException(nameof(textFilePath));
			if (fields == null) throw new ArgumentNullException(nameof(fields));

			Util.WriteAllLines(textFilePath, fields.Select(f => f.ToTextLine()));
		}

		public static IEnumerable<TemplateField> ReadAllFields(string textFilePath)
		{
			if (string.IsNullOrWhiteSpace(textFilePath)) throw new ArgumentNullException(nameof(textFilePath));

			// Select is deferred, so lines are parsed, and parse errors thrown, only when the
			// result is enumerated.
			return Util.ReadAllLines(textFilePath).Select(l => FromTextLine(l));
		}
	}
}
