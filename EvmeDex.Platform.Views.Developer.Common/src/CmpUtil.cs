/*
 * Compares and normalizes component strings.
 */
using System;
using System.Text.RegularExpressions;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public static class CmpUtil
	{
		public static bool AreComponentStringsEquivalent(string s1, string s2)
		{
			// Null, empty and whitespace-only strings all count as equal, so null, "" and " "
			// match each other. Any other strings must match exactly.
			if (string.IsNullOrWhiteSpace(s1))
			{
				s1 = null;
			}

			if (string.IsNullOrWhiteSpace(s2))
			{
				s2 = null;
			}

			return s1 == s2;
		}

		public static string GetSanitizedComponentName(string name, bool trim = false)
		{
			// Each run of whitespace, including tabs and line breaks, becomes one space, so "a  b"
			// with two spaces becomes "a b". Null and empty strings come back unchanged.
			var value = string.IsNullOrEmpty(name) ? name : Regex.Replace(name, @"\s+", " ");

			if (trim && value != null)
			{
				value = value.Trim();
			}

			return value;
		}
	}
}
