/*
 * Extends the plain text editor with bindable watermark settings (content, template, whether to
 * keep it on focus) and AcceptsReturn and AcceptsTab switches, all stored as dependency
 * properties. The static constructor makes the control look up its default style under its own
 * type rather than the base editor's. The class itself reads none of these values, and
 * RefreshEditor is the only behaviour it adds.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.SyntaxEditor;

namespace EvmeDex.Platform.Controls
{
	public class WatermarkPlainTextEditor : PlainTextEditor
	{
		/// <summary>
		///  The dependency property for the Watermark.
		/// </summary>
		public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkPlainTextEditor), new UIPropertyMetadata(null));

		/// <summary>
		///  The dependency property for the WatermarkTemplate.
		/// </summary>
		public static readonly DependencyProperty WatermarkTemplateProperty = DependencyProperty.Register("WatermarkTemplate", typeof(DataTemplate), typeof(WatermarkPlainTextEditor), new UIPropertyMetadata(null));

		/// <summary>
		///  The dependency property for the KeepWatermarkOnFocus.
		/// </summary>
		public static readonly DependencyProperty KeepWatermarkOnFocusProperty = DependencyProperty.Register("KeepWatermarkOnFocus", typeof(bool), typeof(WatermarkPlainTextEditor), new UIPropertyMetadata(false));

		/// <summary>
		///  The dependency property for the AcceptsReturn.
		/// </summary>
		public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(WatermarkPlainTextEditor), new PropertyMetadata(true));

		/// <summary>
		///  The dependency property for the AcceptsTab.
		/// </summary>
		public static readonly DependencyProperty AcceptsTabProperty = DependencyProperty.Register("AcceptsTab", typeof(bool), typeof(WatermarkPlainTextEditor), new PropertyMetadata(true));

		/// <summary>
		/// Without this override the control would pick up the base editor's default style and
		/// ignore any style keyed to WatermarkPlainTextEditor.
		/// </summary>
		static WatermarkPlainTextEditor() {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkPlainTextEditor), new FrameworkPropertyMetadata(typeof(WatermarkPlainTextEditor)));
		}

		/// <summary>
		/// Typed as object and null by default; KeepWatermarkOnFocus defaults to false, while
		/// AcceptsReturn and AcceptsTab default to true.
		/// </summary>
		public object Watermark {
			get {
				return GetValue(WatermarkProperty);
			}
			set {
				SetValue(WatermarkProperty, value);
			}
		}

		public DataTemplate WatermarkTemplate {
			get {
				return (DataTemplate)GetValue(WatermarkTemplateProperty);
			}
			set {
				SetValue(WatermarkTemplateProperty, value);
			}
		}

		public bool KeepWatermarkOnFocus {
			get {
				return (bool)GetValue(KeepWatermarkOnFocusProperty);
			}
			set {
				SetValue(KeepWatermarkOnFocusProperty, value);
			}
		}

		public bool AcceptsReturn {
			get {
				return (bool)GetValue(AcceptsReturnProperty);
			}

			set {
				SetValue(AcceptsReturnProperty, value);
			}
		}

		public bool AcceptsTab {
			get {
				return (bool)GetValue(AcceptsTabProperty);
			}

			set {
				SetValue(AcceptsTabProperty, value);
			}
		}

		public void RefreshEditor() {
			// Does nothing when there is no document or no selection.
			if (Document?.Selection != null) {
				// Collapses the selection to an empty range at the document start, so any selected
				// text is deselected and the caret moves to the beginning.
				Document.Selection.Select(Document.Selection.Start.DocumentStart, Document.Selection.Start.DocumentStart);
			}
		}
	}
}
