// Stand-in for the Actipro SyntaxEditor's highlighting styles and their registries
// (ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting and .Highlighting.Implementation).
using System.Collections.Generic;
using System.Windows.Media;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
	public interface IHighlightingStyle
	{
		Brush Foreground { get; set; }
		Brush Background { get; set; }
		bool? Bold { get; set; }
		bool? Italic { get; set; }
	}

	public interface IHighlightingStyleRegistry
	{
		void Register(IClassificationType classificationType, IHighlightingStyle style);
		void Register(IClassificationType classificationType, IHighlightingStyle style, bool overwriteExisting);
		IHighlightingStyle this[IClassificationType classificationType] { get; }
	}

	/// <summary>The registry that editors fall back on when their own holds no style for a classification.</summary>
	public class AmbientHighlightingStyleRegistry : Implementation.HighlightingStyleRegistry
	{
		public static AmbientHighlightingStyleRegistry Instance { get; } = new AmbientHighlightingStyleRegistry();
	}
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation
{
	public class HighlightingStyle : IHighlightingStyle
	{
		public HighlightingStyle() { }
		public HighlightingStyle(Brush foreground) { Foreground = foreground; }
		public HighlightingStyle(Brush foreground, Brush background) { Foreground = foreground; Background = background; }

		public Brush Foreground { get; set; }
		public Brush Background { get; set; }
		public bool? Bold { get; set; }
		public bool? Italic { get; set; }
	}

	/// <summary>Styles by classification type (keyed by the type's key).</summary>
	public class HighlightingStyleRegistry : IHighlightingStyleRegistry
	{
		private readonly Dictionary<string, IHighlightingStyle> _styles = new Dictionary<string, IHighlightingStyle>();

		public void Register(IClassificationType classificationType, IHighlightingStyle style) => Register(classificationType, style, true);

		public void Register(IClassificationType classificationType, IHighlightingStyle style, bool overwriteExisting)
		{
			if (classificationType == null) return;
			if (overwriteExisting || !_styles.ContainsKey(classificationType.Key))
				_styles[classificationType.Key] = style;
		}

		public IHighlightingStyle this[IClassificationType classificationType] =>
			classificationType != null && _styles.TryGetValue(classificationType.Key, out var style) ? style : null;
	}

	/// <summary>The classification types of the editor's own display items.</summary>
	public class DisplayItemClassificationTypeProvider
	{
		private static readonly IClassificationType s_findMatchHighlight = new ClassificationType("FindMatchHighlight", "Find Match Highlight");

		public IClassificationType FindMatchHighlight => s_findMatchHighlight;
	}
}
