/*
 * Tests Util's file and date helpers. Parsing a file reference splits a quoted name from its
 * trailing switches. Copying with fail-if-exists leaves an existing target alone. Date differences
 * count whole units between two dates, and CreateDate returns null for an impossible day. The copy
 * test works in a uniquely named temp folder that is removed afterwards.
 */
using System;
using System.IO;
using EvmeDex.Platform.Utility;
using Xunit;

namespace EvmeDex.Tests.Utility
{
	public class UtilFileTests
	{
		[Fact]
		public void IsValidFileReference_SplitsSwitchesAndTheShortFormRejectsThem()
		{
			// The quotes let the name hold a space. The switches come back separately as "/ni".
			Assert.True(Util.IsValidFileReference("\"Sub Letter.docx\" /ni", out string fileName, out string switches, out _));
			Assert.Equal("Sub Letter.docx", fileName);
			Assert.Equal("/ni", switches);

			// The overload without a switches output rejects this reference and fills the message.
			Assert.False(Util.IsValidFileReference("Sub.docx /ni", out _, out string errMsg));
			Assert.False(string.IsNullOrEmpty(errMsg));

			// Whitespace alone is not a reference and still yields a message.
			Assert.False(Util.IsValidFileReference("   ", out _, out _, out errMsg));
			Assert.False(string.IsNullOrEmpty(errMsg));
		}

		[Fact]
		public void CopyFile_FailingIfItExists_KeepsAnExistingTarget_AndOtherwiseReplacesIt()
		{
			string dir = Path.Combine(Path.GetTempPath(), "EvmeDexUtilTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string src = Path.Combine(dir, "a.txt");
				string dst = Path.Combine(dir, "b.txt");
				File.WriteAllText(src, "new");
				File.WriteAllText(dst, "old");

				// With the flag true and "b.txt" present, the copy returns false and the target
				// keeps "old".
				Assert.False(Util.CopyFile(src, dst, true));
				Assert.Equal("old", File.ReadAllText(dst));
				Assert.False(Util.EqualFileBytes(src, dst));
				// With the flag false the target is overwritten, so the bytes then match.
				Assert.True(Util.CopyFile(src, dst, false));
				Assert.True(Util.EqualFileBytes(src, dst));
				// A missing file gives a null timestamp, not an exception.
				Assert.Null(Util.GetFileTimeStamp(Path.Combine(dir, "missing.txt")));
			}
			finally
			{
				// Recursive delete in finally removes both files even if an assert fails.
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void DateHelpers_CountWholeUnitsAndRejectImpossibleDates()
		{
			// YearsFrom(today, birthDate) is an age: the birthday not yet reached does not count.
			Assert.Equal(23, Util.YearsFrom(new DateTime(2024, 3, 1), new DateTime(2000, 3, 2)));
			// The result is the first date minus the second: 15 Jan minus 15 Feb is one whole
			// month back, so -1.
			Assert.Equal(-1, Util.MonthsFrom(new DateTime(2024, 1, 15), new DateTime(2024, 2, 15)));
			// 2024 is a leap year, so 1 Jan 2024 to 1 Jan 2025 is 366 days.
			Assert.Equal(366, Util.DaysFrom(new DateTime(2025, 1, 1), new DateTime(2024, 1, 1)));
			// Arguments are day, month, year. 2023 has no 29 February, so the result is null.
			Assert.Null(Util.CreateDate(29, 2, 2023));
			Assert.Equal(new DateTime(2024, 2, 29), Util.CreateDate(29, 2, 2024));
		}
	}
}
