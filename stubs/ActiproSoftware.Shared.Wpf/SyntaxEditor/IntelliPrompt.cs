// Stand-in for the Actipro SyntaxEditor's IntelliPrompt: completion and parameter-info sessions holding
// their items, content and image providers (ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
// and .IntelliPrompt.Implementation).
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ActiproSoftware.Text;
using ActiproSoftware.Text.RegularExpressions;
using ActiproSoftware.Text.Wpf;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
	public interface IImageSourceProvider
	{
		ImageSource GetImageSource();
	}

	public interface ICompletionItem
	{
		string Text { get; }
		IImageSourceProvider ImageSourceProvider { get; }
	}

	public interface IIntelliPromptSession
	{
		IEditorView View { get; }
		bool IsOpen { get; }
		void Open(IEditorView view, TextRange snapshotRange);
		void Close(bool cancelled);
	}

	public interface ICompletionSession : IIntelliPromptSession
	{
		IList<ICompletionItem> Items { get; }
		bool CanFilterUnmatchedItems { get; set; }
		CharClass CommitCharacters { get; set; }
		CharClass AllowedCharacters { get; set; }
		void SortItems();
		void Commit(ICompletionItem item);
	}

	public interface ISignatureItem
	{
		IContentProvider ContentProvider { get; }
	}

	public interface IParameterInfoSession : IIntelliPromptSession
	{
		IList<ISignatureItem> Items { get; }
	}

	public interface IParameterInfoProvider
	{
		bool RequestSession(IEditorView view);
	}
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
	/// <summary>An image source provider that hands back the image it was given.</summary>
	public class DirectImageSourceProvider : IImageSourceProvider
	{
		private readonly ImageSource _imageSource;
		public DirectImageSourceProvider(ImageSource imageSource) { _imageSource = imageSource; }
		public ImageSource GetImageSource() => _imageSource;
	}

	public class PlainTextContentProvider : IContentProvider
	{
		public PlainTextContentProvider(string text) { Text = text; }
		public string Text { get; }
		public object GetContent() => Text;
	}

	/// <summary>A session over a range of the view's text; opening makes it the view's open session of its kind.</summary>
	public abstract class IntelliPromptSessionBase : IIntelliPromptSession
	{
		public IEditorView View { get; private set; }
		public TextRange SnapshotRange { get; private set; }
		public bool IsOpen { get; private set; }

		public virtual void Open(IEditorView view, TextRange textRange)
		{
			if (view == null) return;
			View = view;
			SnapshotRange = textRange;
			IsOpen = true;
		}

		public virtual void Close(bool cancelled)
		{
			if (!IsOpen) return;
			IsOpen = false;
		}
	}

	public class CompletionItem : ICompletionItem
	{
		public CompletionItem(string text, IImageSourceProvider imageSourceProvider) { Text = text; ImageSourceProvider = imageSourceProvider; }
		public string Text { get; }
		public IImageSourceProvider ImageSourceProvider { get; }
		public override string ToString() => Text;
	}

	/// <summary>A completion list; committing an item replaces the session's range with the item's text.</summary>
	public class CompletionSession : IntelliPromptSessionBase, ICompletionSession
	{
		public IList<ICompletionItem> Items { get; } = new List<ICompletionItem>();
		public bool CanFilterUnmatchedItems { get; set; }
		public CharClass CommitCharacters { get; set; }
		public CharClass AllowedCharacters { get; set; }

		public void SortItems()
		{
			var sorted = Items.OrderBy(i => i.Text, System.StringComparer.CurrentCultureIgnoreCase).ToList();
			Items.Clear();
			foreach (var item in sorted)
				Items.Add(item);
		}

		public void Commit(ICompletionItem item)
		{
			if (!IsOpen || item == null) return;
			var view = View;
			view.SyntaxEditor.Document.ReplaceText(TextChangeTypes.Custom, SnapshotRange, item.Text);
			Close(false);
		}
	}

	public class SignatureItem : ISignatureItem
	{
		public SignatureItem(IContentProvider contentProvider) { ContentProvider = contentProvider; }
		public IContentProvider ContentProvider { get; }
	}

	/// <summary>A parameter hint holding its signatures.</summary>
	public class ParameterInfoSession : IntelliPromptSessionBase, IParameterInfoSession
	{
		public IList<ISignatureItem> Items { get; } = new List<ISignatureItem>();
	}

	/// <summary>A language service that opens parameter-info sessions on request.</summary>
	public abstract class ParameterInfoProviderBase : IParameterInfoProvider
	{
		public abstract bool RequestSession(IEditorView view);
	}

	/// <summary>A language service that gives the content of the squiggle tags at an offset, as a quick-info tip.</summary>
	public class SquiggleTagQuickInfoProvider
	{
		public string Key => "SquiggleTag";

		public object GetContent(IEditorView view, int offset)
		{
			var document = view?.SyntaxEditor?.Document;
			if (document == null) return null;
			var ranges = new NormalizedTextSnapshotRangeCollection(new TextSnapshotRange(document.CurrentSnapshot, offset));
			foreach (var tagger in document.Properties.Values.OfType<Text.Tagging.ITagger<Text.Tagging.ISquiggleTag>>())
				foreach (var tag in tagger.GetTags(ranges, null))
					if (tag.SnapshotRange.Contains(offset))
						return tag.Tag.ContentProvider?.GetContent();
			return null;
		}
	}
}
