using EvmeDex.Platform.Components;
using EvmeDex.Platform.Language;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Views.Common
{
	/// <summary>
	/// One entry of a format list offered for a variable, a repeat or a list (the empty format is the
	/// default), and the "My Formats" / "My Input Masks" lists kept by FormatUtil.
	/// </summary>
	public class FormatInfo
	{
		public FormatInfo(string format, FormatKind kind, LangInfo langInfo)
		{
			Format = format ?? string.Empty;
			Kind = kind;
			LangInfo = langInfo;
		}

		public string Format { get; set; }

		public FormatKind Kind { get; }

		public LangInfo LangInfo { get; set; }

		public override string ToString() => Format;

		/// <summary>
		/// The kind of format list for a component mask (a variable's, as the field editor gives, or a format's, as
		/// Component Studio gives); a mask that names several kinds gets None.
		/// </summary>
		public static FormatKind GetFormatKind(CompMask mask)
		{
			switch (mask)
			{
				case CompMask.M_TEXT_VAR:
				case CompMask.M_TEXT_FORMAT:
					return FormatKind.Text;
				case CompMask.M_NUMBER_VAR:
				case CompMask.M_NUMBER_FORMAT:
					return FormatKind.Number;
				case CompMask.M_DATE_VAR:
				case CompMask.M_DATE_FORMAT:
					return FormatKind.Date;
				case CompMask.M_TRUE_FALSE_VAR:
				case CompMask.M_TRUE_FALSE_FORMAT:
					return FormatKind.TrueFalse;
				case CompMask.M_LIST_VAR:
				case CompMask.M_ALL_REPEAT_CONTEXTS:
				// Group formats are the "Repeat Formats" list; a table variable's default format is its list format.
				case CompMask.M_GROUP_FORMAT:
				case CompMask.M_TABLE_FORMAT:
					return FormatKind.List;
				default:
					return FormatKind.None;
			}
		}

		public static IEnumerable<string> GetUserFormats(FormatKind kind)
		{
			switch (kind)
			{
				case FormatKind.Text:
					return FormatUtil.GetUserTextFormats();
				case FormatKind.Number:
					return FormatUtil.GetUserNumberFormats();
				case FormatKind.Date:
					return FormatUtil.GetUserDateFormats();
				case FormatKind.TrueFalse:
					return FormatUtil.GetUserTrueFalseFormats();
				case FormatKind.List:
					return FormatUtil.GetUserListFormats();
				default:
					return Enumerable.Empty<string>();
			}
		}

		public static IEnumerable<string> GetDefaultFormats(FormatKind kind)
		{
			switch (kind)
			{
				case FormatKind.Text:
					return FormatUtil.GetDefaultTextFormats();
				case FormatKind.Number:
					return FormatUtil.GetDefaultNumberFormats();
				case FormatKind.Date:
					return FormatUtil.GetDefaultDateFormats();
				case FormatKind.TrueFalse:
					return FormatUtil.GetDefaultTrueFalseFormats();
				case FormatKind.List:
					return FormatUtil.GetDefaultListFormats();
				default:
					return Enumerable.Empty<string>();
			}
		}

		public static void SetUserFormats(FormatKind kind, IEnumerable<string> formats)
		{
			switch (kind)
			{
				case FormatKind.Text:
					FormatUtil.SetUserTextFormats(formats);
					break;
				case FormatKind.Number:
					FormatUtil.SetUserNumberFormats(formats);
					break;
				case FormatKind.Date:
					FormatUtil.SetUserDateFormats(formats);
					break;
				case FormatKind.TrueFalse:
					FormatUtil.SetUserTrueFalseFormats(formats);
					break;
				case FormatKind.List:
					FormatUtil.SetUserListFormats(formats);
					break;
			}
		}

		/// <summary>
		/// A format can be added when it is not blank, the kind has a list, and the offered
		/// formats don't hold it yet.
		/// </summary>
		public static bool CanAddToMyFormats(IEnumerable<FormatInfo> formats, string format, FormatKind kind)
		{
			return kind != FormatKind.None && !string.IsNullOrWhiteSpace(format)
				&& (formats == null || !formats.Any(f => f.Format == format));
		}

		public static bool AddToMyFormats(IEnumerable<FormatInfo> formats, string format, FormatKind kind)
		{
			if (!CanAddToMyFormats(formats, format, kind))
				return false;
			SetUserFormats(kind, GetUserFormats(kind).Concat(new[] { format }).ToList());
			return true;
		}

		/// <summary>
		/// A format can be removed when it is one of the user's formats of the kind.
		/// </summary>
		public static bool CanRemoveFromMyFormats(IEnumerable<FormatInfo> formats, string format, FormatKind kind)
		{
			return kind != FormatKind.None && !string.IsNullOrWhiteSpace(format)
				&& GetUserFormats(kind).Contains(format);
		}

		public static bool RemoveFromMyFormats(IEnumerable<FormatInfo> formats, string format, FormatKind kind)
		{
			if (!CanRemoveFromMyFormats(formats, format, kind))
				return false;
			SetUserFormats(kind, GetUserFormats(kind).Where(f => f != format).ToList());
			return true;
		}

		/// <summary>
		/// Refills the list in place with the given formats (the editor's "reset to defaults").
		/// </summary>
		public static void UpdateFormatsCollection(IList<FormatInfo> items, IEnumerable<string> formats, FormatKind kind, LangInfo langInfo)
		{
			var list = formats.ToList();
			items.Clear();
			foreach (var format in list)
				items.Add(new FormatInfo(format, kind, langInfo));
		}

		public static IEnumerable<string> GetUserInputMasks() => FormatUtil.GetUserInputMasks();

		public static IEnumerable<string> GetDefaultInputMasks() => FormatUtil.GetDefaultInputMasks();

		public static void SetUserInputMasks(IEnumerable<string> masks) => FormatUtil.SetUserInputMasks(masks);

		/// <summary>
		/// Refills the list in place with the given input masks (the editor's "reset to defaults").
		/// </summary>
		public static void UpdateInputMasksCollection(IList<string> masks, IEnumerable<string> defaults)
		{
			var list = defaults.ToList();
			masks.Clear();
			foreach (var mask in list)
				masks.Add(mask);
		}

		public static bool CanAddToMyInputMasks(IEnumerable<string> masks, string mask)
		{
			return !string.IsNullOrWhiteSpace(mask) && (masks == null || !masks.Contains(mask));
		}

		public static bool AddToMyInputMasks(IEnumerable<string> masks, string mask)
		{
			if (!CanAddToMyInputMasks(masks, mask))
				return false;
			FormatUtil.SetUserInputMasks(FormatUtil.GetUserInputMasks().Concat(new[] { mask }).ToList());
			return true;
		}

		public static bool CanRemoveFromMyInputMasks(IEnumerable<string> masks, string mask)
		{
			return !string.IsNullOrWhiteSpace(mask) && FormatUtil.GetUserInputMasks().Contains(mask);
		}

		public static bool RemoveFromMyInputMasks(IEnumerable<string> masks, string mask)
		{
			if (!CanRemoveFromMyInputMasks(masks, mask))
				return false;
			FormatUtil.SetUserInputMasks(FormatUtil.GetUserInputMasks().Where(m => m != mask).ToList());
			return true;
		}
	}
}
