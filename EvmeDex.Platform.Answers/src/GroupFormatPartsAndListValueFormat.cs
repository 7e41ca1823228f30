/*
 * Splits a list's group format into four separator strings: before the list, between items, before
 * the last item, and after the list. GetPart then picks the separator that follows each item. The
 * letters A, B and C, matched in that order and in either case, act as item placeholders. The text
 * between them fills the slots. ListValueFormat pairs such a group format with the format for
 * single items.
 */
using System;
using System.Text;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{
	public class GroupFormatParts
	{
		private string[] _parts = { string.Empty, string.Empty, string.Empty, string.Empty };

		public GroupFormatParts()
		{

		}

		public GroupFormatParts(string prePart, string mid1Part, string mid2Part, string postPart)
		{
			_parts[(int)GroupPos.prePart] = prePart;
			_parts[(int)GroupPos.mid1Part] = mid1Part;
			_parts[(int)GroupPos.mid2Part] = mid2Part;
			_parts[(int)GroupPos.postPart] = postPart;
		}

		public string PrePart { get => _parts[(int)GroupPos.prePart]; set => _parts[(int)GroupPos.prePart] = value; }

		public string Mid1Part { get => _parts[(int)GroupPos.mid1Part]; set => _parts[(int)GroupPos.mid1Part] = value; }

		public string Mid2Part { get => _parts[(int)GroupPos.mid2Part]; set => _parts[(int)GroupPos.mid2Part] = value; }

		public string PostPart { get => _parts[(int)GroupPos.postPart]; set => _parts[(int)GroupPos.postPart] = value; }

		/// <summary>
		/// Returns the separator after item index of count items. The last item gets postPart. The
		/// second-to-last item gets mid2Part, or mid1Part when mid2Part is empty. Every earlier
		/// item gets mid1Part. For example, with mid1 ", or " and no mid2, three items take ", ",
		/// then ", or ", then postPart.
		/// </summary>
		public string GetPart(int index, int count)
		{
			if (count == 0 || count <= index)
				return string.Empty;

			int mid1Len = _parts[(int)GroupPos.mid1Part].Length;
			int mid2Len = _parts[(int)GroupPos.mid2Part].Length;
			char mid1First = mid1Len > 0 ? _parts[(int)GroupPos.mid1Part][0] : 'x';

			string result = string.Empty;
			if (index == count - 1)
			{
				result = _parts[(int)GroupPos.postPart];
			}
			else if (index == count - 2)
			{
				result = _parts[(mid2Len > 0 ? (int)GroupPos.mid2Part : (int)GroupPos.mid1Part)];
				// With exactly two items, a mid2 such as ", and " loses its leading punctuation
				// and becomes " and ", as long as mid1 is shorter than three characters.
				if (count == 2 && mid2Len > 0 && result.Length >= 3 && ",;:/.-".IndexOf(result[0]) >= 0 && mid1Len < 3)
					result = result.Substring(1, result.Length - 1);
			}
			else if (mid1Len >= 3 && ",;:/.-".IndexOf(mid1First) >= 0 && mid2Len <= 0)
			{
				// A long mid1 that starts with punctuation is cut to its first two characters
				// between earlier items.
				result = _parts[(int)GroupPos.mid1Part].Substring(0, 2);
			}
			else
			{
				result = _parts[(int)GroupPos.mid1Part];
			}

			return result;
		}

		/// <summary>
		/// An empty format resets only prePart and postPart and leaves both mid parts unchanged.
		/// For "A, B and C", the parts come out as pre "", mid1 ", ", mid2 " and ", post "".
		/// </summary>
		public void ComputeGroupParts(string groupFormat)
		{
			_parts[(int)GroupPos.prePart] = string.Empty;
			_parts[(int)GroupPos.postPart] = string.Empty;

			if (!string.IsNullOrEmpty(groupFormat))
			{
				_parts[(int)GroupPos.mid1Part] = string.Empty;
				_parts[(int)GroupPos.mid2Part] = string.Empty;

				const string ABC = "ABC\0\0";
				int pos = 0;
				int groupFormatLength = groupFormat.Length;

				for (int i = 0; i < groupFormatLength; ++i)
				{
					if (Util.CharToUpper(groupFormat[i]) == ABC[pos])
					{
						// A doubled placeholder such as "AA" counts as one placeholder.
						if (i < groupFormatLength - 1 && Util.CharToUpper(groupFormat[i + 1]) == ABC[pos])
						{
							//suppress the next one
							++i;
						}
						++pos;
					}
					else
					{
						_parts[pos] += groupFormat[i];
					}
				}
				// When fewer than three placeholders appear, the trailing text is moved into
				// postPart. For example, "A, B." puts "." in postPart and leaves mid2 empty.
				if (pos < (int)GroupPos.postPart)
				{
					_parts[(int)GroupPos.postPart] = _parts[pos];
					_parts[pos] = string.Empty;
				}
			}
		}

		/// <summary>
		/// Parses the format exactly as ComputeGroupParts does. It also gathers the placeholder
		/// letters as written, each followed by two spaces, so "a, b and c" yields "a  b  c  ".
		/// Util.GetCase reads that string to pick the case. An empty format returns
		/// caseInitialUpper.
		/// </summary>
		public CaseType SetGroupPartsAndFindCaseType(string groupFormat)
		{
			_parts[(int)GroupPos.prePart] = string.Empty;
			_parts[(int)GroupPos.postPart] = string.Empty;
			CaseType cT = CaseType.caseInitialUpper;

			if (!string.IsNullOrEmpty(groupFormat))
			{
				_parts[(int)GroupPos.mid1Part] = string.Empty;
				_parts[(int)GroupPos.mid2Part] = string.Empty;

				const string ABC = "ABC\0\0";
				int pos = 0;
				int groupFormatLength = groupFormat.Length;
				StringBuilder checkCaseStr = new StringBuilder();

				for (int i = 0; i < groupFormatLength; ++i)
				{
					if (Util.CharToUpper(groupFormat[i]) == ABC[pos])
					{
						checkCaseStr.Append(groupFormat[i]);
						if (i < groupFormatLength - 1 && Util.CharToUpper(groupFormat[i + 1]) == ABC[pos])
						{
							//suppress the next one
							checkCaseStr.Append(groupFormat[++i]);
						}
						checkCaseStr.Append("  ");

						++pos;
					}
					else
					{
						_parts[pos] += groupFormat[i];
					}
				}
				cT = Util.GetCase(checkCaseStr.ToString());
				// A caseFirstUpper result is reported as caseInitialUpper.
				if (cT == CaseType.caseFirstUpper)
				{
					cT = CaseType.caseInitialUpper;
				}
				else if (cT == CaseType.caseInitialUpper)
				{
					cT = CaseType.caseInitialUpper;
				}
				if (pos < (int)GroupPos.postPart)
				{
					_parts[(int)GroupPos.postPart] = _parts[pos];
					_parts[pos] = string.Empty;
				}
			}
			return cT;
		}

		private enum GroupPos
		{
			prePart = 0,
			mid1Part,
			mid2Part,
			postPart
		}
	}

	/// <summary>
	/// The base ValueFormat receives the group format, and ItemFormat formats each element.
	/// </summary>
	public class ListValueFormat : ValueFormat
	{
		public ListValueFormat()
		{
			ItemFormat = new ValueFormat();
		}

		public ListValueFormat(string groupFormat, string itemFormat)
			: this(groupFormat, new ValueFormat(itemFormat), UnansweredFormat.None)
		{

		}

		public ListValueFormat(string groupFormat, ValueFormat itemFormat, UnansweredFormat unansItemFormat, string unansItemText = null)
			: base(groupFormat)
		{
			// Item formats cannot themselves be list formats, so a ListValueFormat never nests.
			if (itemFormat is ListValueFormat)
				throw new ArgumentException("The itemFormat parameter can not be of type ListValueFormat.");

			ItemFormat = itemFormat;
			UnansItemFormat = unansItemFormat;
			// A null unanswered-item text is stored as an empty string. The parameterless
			// constructor leaves UnansItemText null and UnansItemFormat at its default.
			UnansItemText = unansItemText ?? string.Empty;
		}

		public ValueFormat ItemFormat { get; }
		public UnansweredFormat UnansItemFormat { get; }
		public string UnansItemText { get; }

		public override VALUE_FORMAT_TYPE Type()
		{
			return VALUE_FORMAT_TYPE.VALFORMAT_LIST;
		}
	}
}
