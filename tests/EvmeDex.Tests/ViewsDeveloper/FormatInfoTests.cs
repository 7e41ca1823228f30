/*
 * Tests "My Formats", the per-user list of saved formats. GetFormatKind maps a component mask to
 * one format kind, and a mask that mixes kinds gives None. A date format can be added once, is
 * then listed by GetUserFormats and can be removed. The offered list is rebuilt before each call
 * so it reflects the current user list. Removal runs in finally so the persistent list is left as
 * it was found.
 */
using System.Linq;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer;
using Xunit;

namespace EvmeDex.Tests.ViewsDeveloper
{
	public class FormatInfoTests
	{
		/// <summary>
		/// A format text unlikely to be in the user's list already.
		/// </summary>
		private const string NewDateFormat = "the 3rd day of June, 1990";

		/// <summary>
		/// The offered list starts with an empty entry, then each saved user date format. Each
		/// entry is wrapped as a Date FormatInfo.
		/// </summary>
		private static FormatInfo[] OfferedDateFormats()
		{
			return new[] { string.Empty }.Concat(FormatInfo.GetUserFormats(FormatKind.Date))
				.Select(f => new FormatInfo(f, FormatKind.Date, null)).ToArray();
		}

		[Fact]
		public void DateFormat_AddedToMyFormats_IsKeptAndOfferedUntilRemoved()
		{
			// Both the variable mask and the format mask map to Date.
			Assert.Equal(FormatKind.Date, FormatInfo.GetFormatKind(CompMask.M_DATE_VAR));
			// Component Studio's variable editors give the format's mask.
			Assert.Equal(FormatKind.Date, FormatInfo.GetFormatKind(CompMask.M_DATE_FORMAT));
			// A multiple-select choice's and a table variable's default format are list formats.
			Assert.Equal(FormatKind.List, FormatInfo.GetFormatKind(CompMask.M_GROUP_FORMAT));
			Assert.Equal(FormatKind.List, FormatInfo.GetFormatKind(CompMask.M_TABLE_FORMAT));
			// Before the add, the new format is not offered, so adding is allowed.
			Assert.True(FormatInfo.CanAddToMyFormats(OfferedDateFormats(), NewDateFormat, FormatKind.Date));

			Assert.True(FormatInfo.AddToMyFormats(OfferedDateFormats(), NewDateFormat, FormatKind.Date));
			try
			{
				Assert.Contains(NewDateFormat, FormatInfo.GetUserFormats(FormatKind.Date));
				// Once added, adding again is refused and removal is allowed.
				Assert.False(FormatInfo.CanAddToMyFormats(OfferedDateFormats(), NewDateFormat, FormatKind.Date));
				Assert.True(FormatInfo.CanRemoveFromMyFormats(OfferedDateFormats(), NewDateFormat, FormatKind.Date));
			}
			finally
			{
				// Removal is asserted true in finally so the user list is restored even when an
				// assert above fails.
				Assert.True(FormatInfo.RemoveFromMyFormats(OfferedDateFormats(), NewDateFormat, FormatKind.Date));
			}
			Assert.DoesNotContain(NewDateFormat, FormatInfo.GetUserFormats(FormatKind.Date));
		}

		[Fact]
		public void BlankFormat_OrAMaskOfSeveralKinds_IsNotAddedToMyFormats()
		{
			// A whitespace-only format is refused.
			Assert.False(FormatInfo.AddToMyFormats(OfferedDateFormats(), "  ", FormatKind.Date));
			// Text and date together are two kinds, so the result is None.
			FormatKind mixed = FormatInfo.GetFormatKind(CompMask.M_TEXT_VAR | CompMask.M_DATE_VAR);
			Assert.Equal(FormatKind.None, mixed);
			// With kind None the add fails even for a valid format text and an empty offered list.
			Assert.False(FormatInfo.AddToMyFormats(new FormatInfo[0], NewDateFormat, mixed));
		}
	}
}
