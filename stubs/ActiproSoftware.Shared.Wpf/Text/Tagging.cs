// Stand-in for the Actipro text framework's classification types, tags and taggers
// (ActiproSoftware.Text, .Text.Implementation, .Text.Tagging, .Text.Tagging.Implementation).
using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Wpf;

namespace ActiproSoftware.Text
{
	public interface IClassificationType : IKeyedObject
	{
		string Description { get; }
	}

	/// <summary>Classification types the editor itself uses.</summary>
	public static class ClassificationTypes
	{
		public static IClassificationType CompilerError { get; } = new Implementation.ClassificationType("CompilerError", "Compiler Error");
	}
}

namespace ActiproSoftware.Text.Implementation
{
	public class ClassificationType : IClassificationType
	{
		public ClassificationType(string key) : this(key, key) { }
		public ClassificationType(string key, string description) { Key = key; Description = description; }
		public string Key { get; }
		public string Description { get; }
		public override string ToString() => Key;
	}
}

namespace ActiproSoftware.Text.Tagging
{
	public interface ITag { }

	public interface IClassificationTag : ITag
	{
		IClassificationType ClassificationType { get; }
	}

	public interface ITokenTag : ITag
	{
		IToken Token { get; }
	}

	public interface ISquiggleTag : IClassificationTag
	{
		IContentProvider ContentProvider { get; }
	}

	/// <summary>A tag and the snapshot range it covers.</summary>
	public class TagSnapshotRange<T> where T : ITag
	{
		public TagSnapshotRange(TextSnapshotRange snapshotRange, T tag) { SnapshotRange = snapshotRange; Tag = tag; }
		public TextSnapshotRange SnapshotRange { get; }
		public T Tag { get; }
	}

	public interface ITagger<T> where T : ITag
	{
		IEnumerable<TagSnapshotRange<T>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter);
		event EventHandler TagsChanged;
	}

	/// <summary>A language service that attaches a tagger to each document that takes the language.</summary>
	public interface ICodeDocumentTaggerProvider
	{
		void AttachTo(ICodeDocument document);
	}
}

namespace ActiproSoftware.Text.Tagging.Implementation
{
	public class TaggerBase<T> : ITagger<T> where T : ITag
	{
		public TaggerBase(string key, IEnumerable<object> orderings, ICodeDocument document, bool isForLanguage)
		{
			Key = key;
			Document = document;
			IsForLanguage = isForLanguage;
		}

		public string Key { get; }
		public ICodeDocument Document { get; }
		public bool IsForLanguage { get; }

		public event EventHandler TagsChanged;

		public virtual IEnumerable<TagSnapshotRange<T>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter) => Enumerable.Empty<TagSnapshotRange<T>>();

		protected void OnTagsChanged() => TagsChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>A token with the classification its tagger gave it.</summary>
	public class TokenClassificationTag : ITokenTag, IClassificationTag
	{
		public TokenClassificationTag(IToken token, IClassificationType classificationType) { Token = token; ClassificationType = classificationType; }
		public IToken Token { get; }
		public IClassificationType ClassificationType { get; }
	}

	public class ClassificationTag : IClassificationTag
	{
		public ClassificationTag(IClassificationType classificationType) { ClassificationType = classificationType; }
		public IClassificationType ClassificationType { get; }
	}

	public class SquiggleTag : ISquiggleTag
	{
		public SquiggleTag() { }
		public SquiggleTag(IClassificationType classificationType, IContentProvider contentProvider) { ClassificationType = classificationType; ContentProvider = contentProvider; }
		public IClassificationType ClassificationType { get; set; }
		public IContentProvider ContentProvider { get; set; }
	}

	/// <summary>
	/// Tags the tokens that the document language's lexer finds in the asked ranges, each classified
	/// by ClassifyToken.
	/// </summary>
	public class TokenTagger : TaggerBase<ITokenTag>
	{
		public TokenTagger(ICodeDocument document) : base("Token", null, document, true) { }

		public virtual IClassificationType ClassifyToken(IToken token) => null;

		public override IEnumerable<TagSnapshotRange<ITokenTag>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter)
		{
			var lexer = Document?.Language?.GetLexer();
			if (lexer == null || snapshotRanges == null)
				yield break;
			foreach (var range in snapshotRanges)
			{
				var target = new TokenCollectingLexerTarget(range.TextRange);
				lexer.Parse(range, target);
				foreach (var token in target.Tokens)
					yield return new TagSnapshotRange<ITokenTag>(new TextSnapshotRange(range.Snapshot, token.TextRange), new TokenClassificationTag(token, ClassifyToken(token)));
			}
		}
	}

	/// <summary>A language service that gives a document's token tagger (read by the editor to colour the text).</summary>
	public interface ITokenTaggerSource
	{
		ITagger<ITokenTag> GetTokenTagger(ICodeDocument document);
	}

	/// <summary>Gives each document one tagger of type T, kept in the document's properties under T.</summary>
	public class TokenTaggerProvider<T> : ITokenTaggerSource where T : TokenTagger
	{
		public ITagger<ITokenTag> GetTokenTagger(ICodeDocument document) => GetTagger<ITokenTag>(document);

		public ITagger<TTag> GetTagger<TTag>(ICodeDocument document) where TTag : ITag
		{
			if (document == null) return null;
			var tagger = document.Properties.GetOrCreateSingleton(typeof(T), () => (T)Activator.CreateInstance(typeof(T), document));
			return tagger as ITagger<TTag>;
		}
	}

	/// <summary>Gives each document of the language one tagger of type T, kept in the document's properties under the key.</summary>
	public class CodeDocumentTaggerProvider<T> : ICodeDocumentTaggerProvider where T : class
	{
		private readonly object _key;

		public CodeDocumentTaggerProvider(object key) { _key = key; }

		public ITagger<TTag> GetTagger<TTag>(ICodeDocument document) where TTag : ITag
		{
			if (document == null) return null;
			return document.Properties.GetOrCreateSingleton(_key, () => (T)Activator.CreateInstance(typeof(T), document)) as ITagger<TTag>;
		}

		public void AttachTo(ICodeDocument document) => document.Properties.GetOrCreateSingleton(_key, () => (T)Activator.CreateInstance(typeof(T), document));
	}
}

namespace ActiproSoftware.Text.Wpf
{
	/// <summary>Gives content (for example a tooltip) for a tag.</summary>
	public interface IContentProvider
	{
		object GetContent();
	}
}
