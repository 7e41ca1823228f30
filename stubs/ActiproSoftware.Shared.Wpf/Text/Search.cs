// Stand-in for the Actipro text framework's character classes and search results
// (ActiproSoftware.Text.RegularExpressions, ActiproSoftware.Text.Searching).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace ActiproSoftware.Text.RegularExpressions
{
	/// <summary>A set of characters, given one by one or by Unicode category.</summary>
	public class CharClass
	{
		private readonly HashSet<char> _chars = new HashSet<char>();
		private readonly Dictionary<UnicodeCategory, bool> _categories = new Dictionary<UnicodeCategory, bool>();

		public void Add(char c) => _chars.Add(c);

		/// <summary>Adds a category; when negated, every character outside it is in the class.</summary>
		public void AddCategory(UnicodeCategory category, bool negated) => _categories[category] = negated;

		public bool Contains(char c)
		{
			if (_chars.Contains(c)) return true;
			var cat = char.GetUnicodeCategory(c);
			foreach (var pair in _categories)
				if ((cat == pair.Key) != pair.Value) return true;
			return false;
		}
	}
}

namespace ActiproSoftware.Text.Searching
{
	public interface ISearchOptions
	{
		string FindText { get; set; }
		string ReplaceText { get; set; }
		bool MatchCase { get; set; }
		bool MatchWholeWord { get; set; }
		bool SearchUp { get; set; }
	}

	public interface ISearchResult
	{
		TextRange FindRange { get; }
		TextRange ReplaceRange { get; }
	}

	public interface ISearchResultSet
	{
		ReadOnlyCollection<ISearchResult> Results { get; }
	}

	public class SearchResult : ISearchResult
	{
		public SearchResult(TextRange findRange, TextRange replaceRange) { FindRange = findRange; ReplaceRange = replaceRange; }
		public TextRange FindRange { get; }
		public TextRange ReplaceRange { get; }
	}

	public class SearchResultSet : ISearchResultSet
	{
		public SearchResultSet(IList<ISearchResult> results) { Results = new ReadOnlyCollection<ISearchResult>(results); }
		public ReadOnlyCollection<ISearchResult> Results { get; }
	}
}
