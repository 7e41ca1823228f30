/*
 * Extends the SyntaxEditor control into an editor for the platform's script language, configured
 * from a bound ScriptEditContext that supplies the lexer input, colors, font, tab and indent
 * settings. Assigning a context rebuilds the syntax language and wires the context's validation
 * and refresh events to this control. Edits are throttled for 1.5 seconds, copied into
 * ThrottledText and validated on a background task that cancels older runs. The outcome becomes an
 * error squiggle plus the ScriptError and HasError properties. Token classification under the
 * mouse or caret drives where dragged clipboard data lands, what the Ctrl+Space completion list
 * offers, and when the Edit command on component tokens is available.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.RegularExpressions;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TextRange = ActiproSoftware.Text.TextRange;

namespace EvmeDex.Platform.Controls
{
    public partial class HDScriptEditor : SyntaxEditor
    {
        public class eventArgs : EventArgs { public eventArgs() { } }

        /// <summary>
        /// Inclusive point-size bounds checked by SetFont; a size outside 8 to 72 leaves the
        /// current FontSize unchanged rather than being clamped into range.
        /// </summary>
        public static int MaxFontSize = 72;
        public static int MinFontSize = 8;
        /// <summary>
        /// Time stamp of the latest validation request, handed to the background validation and
        /// carried back in the result as RequestTimeStamp.
        /// </summary>
        private DateTime _lastValidation;
        /// <summary>
        /// Set while a drag over the editor carries data at an accepted location, and reset to null
        /// once the drop has been applied.
        /// </summary>
        private HDScriptClipboardData _clipboardData; //content holder while being dragged onto this document.
        /// <summary>
        /// Subscription to the throttled text-change stream built in OnDocumentChanged; disposing
        /// it stops validation on edit, and it is null while no document is attached.
        /// </summary>
        private IDisposable _subscriptionToValidationEvents;
        /// <summary>
        /// Caret position and the text of its line, captured on every selection change so
        /// FormatDocument can put the caret back beside the same text after reformatting shifts the
        /// line.
        /// </summary>
        private TextPosition _lastCaretPosition;
        private string _lastCaretPositionLineText;
        /// <summary>
        /// Font name that survives InitOptions and context swaps: once any context has supplied a
        /// name, later contexts without one get this name written back to them.
        /// </summary>
        private string _fontName;
        /// <summary>
        /// Text received through ThrottledText before the control was loaded, applied by
        /// UpdateTextAfterLoaded when Loaded fires.
        /// </summary>
        private string _updateTextValue;
        /// <summary>
        /// Source for the running validation; each new request cancels it and replaces it, so only
        /// the newest result is displayed.
        /// </summary>
        private CancellationTokenSource _lastCancellationTokenSource;
        public bool _showCompletionListTask;

        /// <summary>
        /// Key and modifier pairs whose default input bindings RemoveUnwantedInputBindings strips
        /// from the editor.
        /// </summary>
        protected List<Tuple<Key, ModifierKeys>> _unwantedKeyBindings = new List<Tuple<Key, ModifierKeys>>();

        /// <summary>
        /// Completion icons, created once per type when the static fields initialize; this group
        /// loads images from another assembly by pack URI, while the keyword and function icons
        /// come from this assembly's resources.
        /// </summary>
        private static IImageSourceProvider s_txtImgSrcProvider = GetImageSourceProviderFromViewsAssembly("TextVar.png");
        private static IImageSourceProvider s_numImgSrcProvider = GetImageSourceProviderFromViewsAssembly("NumberVar.png");
        private static IImageSourceProvider s_dataImgSrcProvider = GetImageSourceProviderFromViewsAssembly("DateVar.png");
        private static IImageSourceProvider s_tFImgSrcProvider = GetImageSourceProviderFromViewsAssembly("TrueFalseVar.png");
        private static IImageSourceProvider s_mCImgSrcProvider = GetImageSourceProviderFromViewsAssembly("MultChoiceVar.png");
        private static IImageSourceProvider s_sSImgSrcProvider = GetImageSourceProviderFromViewsAssembly("SingleSelectVar.png");
        private static IImageSourceProvider s_mSImgSrcProvider = GetImageSourceProviderFromViewsAssembly("MultiSelectVar.png");
        private static IImageSourceProvider s_recordImgSrcProvider = GetImageSourceProviderFromViewsAssembly("RecordVar.png");
        private static IImageSourceProvider s_tableVarImgSrcProvider = GetImageSourceProviderFromViewsAssembly("TableVar.png");
        private static IImageSourceProvider s_compImgSrcProvider = GetImageSourceProviderFromViewsAssembly("ComputationVar.png");
        private static IImageSourceProvider s_dlgImgSrcProvider = GetImageSourceProviderFromViewsAssembly("Dialog.png");
        private static IImageSourceProvider s_txtDlgElementImgSrcProvider = GetImageSourceProviderFromViewsAssembly("DialogElementText.png");
        private static IImageSourceProvider s_divDlgElementImgSrcProvider = GetImageSourceProviderFromViewsAssembly("DialogElementDivider.png");
        private static IImageSourceProvider s_spaceDlgElementImgSrcProvider = GetImageSourceProviderFromViewsAssembly("DialogElementSpacing.png");
        private static IImageSourceProvider s_scriptLinkDlgElementImgSrcProvider = GetImageSourceProviderFromViewsAssembly("DialogElementScriptLink.png");
        private static IImageSourceProvider s_interviewEventDlgElementImgSrcProvider = GetImageSourceProviderFromViewsAssembly("DialogElementScriptLink.png");
        private static IImageSourceProvider s_webLinkDlgElementImgSrcProvider = GetImageSourceProviderFromViewsAssembly("DialogElementWebLink.png");
        private static IImageSourceProvider s_imageDlgElementImgSrcProvider = GetImageSourceProviderFromViewsAssembly("DialogElementImage.png");
        private static IImageSourceProvider s_keywordImgSrcProvider = GetKeywordImageSourceProvider();
        private static IImageSourceProvider s_functionImgSrcProvider = GetFunctionImageSourceProvider();
        /// <summary>
        /// Fixed color for find-match highlighting, registered in InitHighlightingStyleRegistry
        /// independently of the context's color definitions.
        /// </summary>
        private static Color s_searchHighlightColor = Color.FromRgb((byte)246, (byte)186, (byte)81);

        public HDScriptEditor()
            : base()
        {
            // Ctrl+Space and Undo/Redo are intercepted in PreviewKeyDown before the base editor
            // sees them. Visibility changes restart coloring and validation, which are skipped
            // while the editor is hidden.
            this.PreviewKeyDown += HDScriptEditor_PreviewKeyDown;
            this.IsVisibleChanged += HDScriptEditor_IsVisibleChanged;

            // This is a bit of a hack to override some of the ESC key handling in the Inline Find Tool, which incorrectly
            // gets assigned to the embedded SyntaxEditor instances. We want the ESC key to be handled by our dialog window so
            // that the whole window will close when ESC is pressed and not stop at the SyntaxEditor.
            this.RemoveUnwantedInputBindings();
        }

        /// <summary>
        /// Removes input bindings for strokes that we don't want the SyntaxEditor to handle
        /// because we want to some other control to handle them instead.
        /// </summary>
        protected virtual void RemoveUnwantedInputBindings()
        {
            // The constructor calls this virtual method, so an override runs before the derived
            // constructor body; any pairs it adds must not depend on fields set there. Escape is
            // added on every call.
            this._unwantedKeyBindings.Add(new Tuple<Key, ModifierKeys>(Key.Escape, ModifierKeys.None));

            var removableBindings = new List<KeyBinding>();

            // Only KeyBinding entries match, and only on both key and modifiers exactly;
            // Shift+Escape, for example, stays bound.
            foreach (var binding in this.InputBindings)
            {
                if (binding is KeyBinding keyBinding)
                {
                    if (this._unwantedKeyBindings.Any(tp => keyBinding.Key == tp.Item1 && keyBinding.Modifiers == tp.Item2))
                    {
                        removableBindings.Add(keyBinding);
                    }
                }
            }
            // Removal happens in a second pass so the bindings collection is not modified while it
            // is being enumerated.
            foreach (var binding in removableBindings)
            {
                this.InputBindings.Remove(binding);
            }
        }

        private void HDScriptEditor_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Validation returns early while the editor is hidden, so becoming visible resets the
            // lexer and asks the context to run validation again.
            if ((bool)e.NewValue)
            {
                this.InvalidateSyntaxColoring(false);
                this.ScriptEditContext?.InvokeValidation();
            }
        }
        private void InvalidateSyntaxColoring(bool redraw = true)
        {
            // Resets the lexer only when the language's lexer is a ScriptEditorLexer. With no
            // document, no language or another lexer type, the step is skipped. The views are
            // redrawn only when a redraw is requested and the editor is visible.
            ScriptEditorLexer se = this.Document?.Language?.GetLexer() as ScriptEditorLexer;
            if (se != null)
            {
                se.Invalidate();
            }
            if (redraw && this.IsVisible)
                this.InvalidateViews();
        }

        public ScriptEditContext ScriptEditContext
        {
            get { return (ScriptEditContext)GetValue(ScriptEditContextProperty); }
            set { SetValue(ScriptEditContextProperty, value); }
        }

        public string ScriptError
        {
            get { return (string)GetValue(ScriptErrorProperty); }
            set { SetValue(ScriptErrorProperty, value); }
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        public static readonly DependencyProperty ScriptEditContextProperty =
            DependencyProperty.Register("ScriptEditContext", typeof(ScriptEditContext), typeof(HDScriptEditor),
            new PropertyMetadata(null, new PropertyChangedCallback(ScriptEditContextSetCallBack)));

        public static readonly DependencyProperty ScriptErrorProperty =
          DependencyProperty.Register("ScriptError", typeof(string), typeof(HDScriptEditor));

        public static readonly DependencyProperty HasErrorProperty =
          DependencyProperty.Register("HasError", typeof(bool), typeof(HDScriptEditor));

        private static void ScriptEditContextSetCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            // Handlers move from the old context to the new one, so a replaced context no longer
            // triggers ValidateChanges or UpdateStatus on this control. The language is then
            // rebuilt; with a null new context SetScriptEditorContext does nothing, and the
            // previous language stays in place.
            HDScriptEditor ctl = property as HDScriptEditor;
            if (ctl != null)
            {
                var oldContext = args.OldValue as ScriptEditContext;
                if (oldContext != null)
                {
                    oldContext.ValidateScript -= new Action(ctl.ValidateChanges);
                    oldContext.EventAggregator?.GetEvent<ScriptEditorRefreshEvent>().Unsubscribe(ctl.UpdateStatus);
                }

                var newContext = args.NewValue as ScriptEditContext;
                if (newContext != null)
                {
                    newContext.ValidateScript += new Action(ctl.ValidateChanges);
                    newContext.EventAggregator?.GetEvent<ScriptEditorRefreshEvent>().Subscribe(ctl.UpdateStatus);
                }

                ctl.SetScriptEditorContext();
            }
        }

        /// <summary>
        /// This method sets the font and color information from the context
        /// </summary>
        public void SetScriptEditorContext()
        {
            // Builds a fresh syntax language on every call. It registers "//" line commenting, the
            // formatter, a lexer bound to the current context, token tagging, squiggle quick info,
            // position squiggles and parameter info for the context's components.
            if (this.ScriptEditContext != null)
            {
                // The name is captured before InitOptions and written back after it, so whatever
                // InitOptions sets, the name held in _fontName ends up on the context.
                if (this.ScriptEditContext.FontName != null)
                {
                    _fontName = this.ScriptEditContext.FontName;
                }

                this.ScriptEditContext.InitOptions();

                if (_fontName != null)
                {
                    this.ScriptEditContext.FontName = _fontName;
                }

                SyntaxLanguage syntaxLanguage = new SyntaxLanguage("EvmeDexScript");

                LineBasedLineCommenter commenter = new LineBasedLineCommenter();
                commenter.StartDelimiter = "//";
                syntaxLanguage.RegisterLineCommenter(commenter);
                syntaxLanguage.RegisterTextFormatter(new HDScriptTextFormatter());

                ScriptEditorLexer lexer = new ScriptEditorLexer(this.ScriptEditContext);
                syntaxLanguage.RegisterLexer(lexer);

                syntaxLanguage.RegisterService(new TokenTaggerProvider<HDTokenTagger>());
                syntaxLanguage.RegisterService(new SquiggleTagQuickInfoProvider());
                syntaxLanguage.RegisterService(new CodeDocumentTaggerProvider<PositionSquiggleTagger>(typeof(PositionSquiggleTagger)));
                syntaxLanguage.RegisterService(new HDScriptParameterInfoProvider(this.ScriptEditContext.ComponentRepositoryContext));

                // Editor settings are applied only after Language is assigned, because the
                // AutoIndent property reads and changes the indent provider on Document.Language.
                this.Document.LanguageData = this.ScriptEditContext;
                this.Document.Language = syntaxLanguage;

                SetFont(this.ScriptEditContext.FontName, this.ScriptEditContext.FontSize);

                this.UpdateHighlightingRegistry();

                this.TabWidth = this.ScriptEditContext.TabWidth;
                this.AutoIndent = this.ScriptEditContext.AutoIndent;
                this.WantTabKey = this.ScriptEditContext.WantTabKey;
            }
        }

        #region ThrottledText Property

        /// <summary>
        /// Ignores null text and text equal to the editor's current Text. The equality check also
        /// ends the cycle when the throttled handler writes the editor's own text back into
        /// ThrottledText.
        /// </summary>
        private static void ThrottledTextPropertChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string text = e.NewValue as string;
            var dp = d as HDScriptEditor;
            if (dp != null && text != null)
            {
                if (dp.Text != text)
                {
                    if (dp.IsLoaded)
                    {
                        dp.Text = text;
                    }
                    else
                    {
                        // Before loading, the newest value is stored and applied once Loaded
                        // fires; the handler removes itself after it runs.
                        dp._updateTextValue = text;
                        dp.Loaded += dp.UpdateTextAfterLoaded;
                    }
                }
            }
        }

        private void UpdateTextAfterLoaded(object sender, RoutedEventArgs e)
        {
            this.Text = this._updateTextValue;
            this.Loaded -= this.UpdateTextAfterLoaded;
        }

        /// <summary>
        /// Two-way channel for the document text: outside writes replace the editor's text, and
        /// edits flow back after 1.5 seconds of inactivity through the subscription made in
        /// OnDocumentChanged.
        /// </summary>
        public string ThrottledText
        {
            get
            {
                return (string)GetValue(ThrottledTextProperty);
            }
            set
            {
                SetValue(ThrottledTextProperty, value);
            }
        }

        public static readonly DependencyProperty ThrottledTextProperty =
            DependencyProperty.Register("ThrottledText", typeof(string), typeof(HDScriptEditor), new PropertyMetadata(null, new PropertyChangedCallback(ThrottledTextPropertChangedCallBack)));

        #endregion

        #region EditComponentCommand Property

        public ICommand EditComponentCommand
        {
            get { return (ICommand)GetValue(EditComponentCommandProperty); }
            set { SetValue(EditComponentCommandProperty, value); }
        }

        public static readonly DependencyProperty EditComponentCommandProperty =
          DependencyProperty.Register("EditComponentCommand", typeof(ICommand), typeof(HDScriptEditor), new PropertyMetadata(null, new PropertyChangedCallback(EditComponentCommandSetCallback)));

        private static void EditComponentCommandSetCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
        }

        #endregion

        /// <summary>
        /// Format the document
        /// </summary>
        public void FormatDocument()
        {
            // An empty document is left untouched, and the caret is not moved.
            if (this.Document.CurrentSnapshot.Length < 1) return;

            HDScriptTextFormatter f = new HDScriptTextFormatter();

            // The caret comes from the last selection change rather than the live caret, along
            // with the line text as it was then, because formatting rewrites the line before the
            // caret is restored.
            var formatPt = new TextPosition(_lastCaretPosition.Line, _lastCaretPosition.Character);
            var lineText = _lastCaretPositionLineText ?? string.Empty;

            f.Format(this.Document.CurrentSnapshot.SnapshotRange);

            this.Caret.Position = this.GetNewCaretPosition(formatPt, lineText);
        }

        /// <summary>
        /// Finds where the old text landed on the same line number after formatting. Example: the
        /// trimmed text up to the old caret is "x = 1" (length 5); in a formatted line "    x = 1;"
        /// it is found at index 4, so the caret goes to column 9. A match at index 0, or no match,
        /// retries with the whole old line. If that also fails, the caret goes to column 5, the
        /// prefix length.
        /// </summary>
        private TextPosition GetNewCaretPosition(TextPosition selectionPositionBeforeFormat, string selectedLineTextBeforeFormat)
        {
            string selectedLineTextBeforeFormatUpToCaret = selectedLineTextBeforeFormat.Left(selectionPositionBeforeFormat.Character).TrimStart();
            // The old line number indexes the new snapshot directly, so this relies on the
            // formatter keeping that line at the same number.
            string lineTextAfterFormat = this.Document.CurrentSnapshot.Lines[selectionPositionBeforeFormat.Line].Text;

            var indexOfPartOfLineTextBeforeFormatUpToCaret = lineTextAfterFormat.IndexOf(selectedLineTextBeforeFormatUpToCaret);
            var newPosition = selectedLineTextBeforeFormatUpToCaret.Length; // set caret to end of matching text if not formatting made changes in line

            if (indexOfPartOfLineTextBeforeFormatUpToCaret > 0) // find same text in new line
            {
                newPosition = selectedLineTextBeforeFormatUpToCaret.Length + indexOfPartOfLineTextBeforeFormatUpToCaret;
            }
            else
            {
                var indexOfPartOfLineTextBeforeFormatAfterCaret = lineTextAfterFormat.IndexOf(selectedLineTextBeforeFormat);
                if (indexOfPartOfLineTextBeforeFormatAfterCaret > 0) // find same text in new line
                {
                    newPosition = indexOfPartOfLineTextBeforeFormatAfterCaret;
                }
            }
            return new TextPosition(selectionPositionBeforeFormat.Line, newPosition);
        }

        /// <summary>
        /// Converts points to device-independent pixels through WPF's FontSizeConverter by
        /// appending the "pt" unit. For example, 12 points become 16 pixels at 96 pixels per inch.
        /// </summary>
        private double PointsToPixels(double points)
        {
            string ptStr = points.ToString();
            FontSizeConverter converter = new FontSizeConverter();
            return (double)converter.ConvertFrom(ptStr + "pt");
        }

        /// <summary>
        /// A null font name keeps the current family, and an out-of-range size keeps the current
        /// size, so either part can be updated without the other.
        /// </summary>
        public void SetFont(string fontName, int fontSize)
        {
            if (fontName != null)
            {
                this.FontFamily = new FontFamily(fontName);
            }

            if ((fontSize >= MinFontSize) && (fontSize <= MaxFontSize))
            {
                this.FontSize = PointsToPixels(fontSize);
            }
        }

        /// <summary>
        /// Backed by the document's tab size; values below 1, such as 0 or a negative width, are
        /// stored as 1.
        /// </summary>
        public int TabWidth
        {
            get
            {
                return this.Document.TabSize;
            }
            set
            {
                this.Document.TabSize = Math.Max(1, value);
            }
        }

        public bool AutoIndent
        {
            get
            {
                return this.Document.Language.GetIndentProvider() == null;
            }
            set
            {
                if (this.AutoIndent != value)
                {
                    if (value)
                    {
                        this.Document.Language.UnregisterIndentProvider();
                    }
                    else
                    {
                        this.Document.Language.RegisterIndentProvider(new HDIndentProvider());
                    }
                }
            }
        }

        public bool WantTabKey
        {
            get
            {
                return this.AcceptsTab;
            }
            set
            {
                this.AcceptsTab = value;
            }
        }

        /// <summary>
        /// Handler for the context's refresh event. Each Update call on the context reports whether
        /// its group of settings should be reapplied, and only those groups are pushed to the
        /// editor. Validation reruns only while the editor is visible.
        /// </summary>
        public void UpdateStatus()
        {
            if (this.ScriptEditContext == null) return;

            if (this.ScriptEditContext.UpdateFontDefs())
            {
                this.SetFont(this.ScriptEditContext.FontName, this.ScriptEditContext.FontSize);
            }

            if (this.ScriptEditContext.UpdateColorDefs())
            {
                this.UpdateHighlightingRegistry();
            }

            if (this.ScriptEditContext.UpdateTabWidth())
            {
                this.TabWidth = this.ScriptEditContext.TabWidth;
            }

            if (this.ScriptEditContext.UpdateAutoIndent())
            {
                this.AutoIndent = this.ScriptEditContext.AutoIndent;
            }

            if (this.ScriptEditContext.UpdateWantTabKey())
            {
                this.WantTabKey = this.ScriptEditContext.WantTabKey;
            }

            if (this.IsVisible)
            {
                this.ValidateChanges();
            }
        }

        /// <summary>
        /// A new registry is built on each call and swapped in whole, so color changes from the
        /// context take effect without altering the registry the views are using.
        /// </summary>
        public void UpdateHighlightingRegistry()
        {
            HighlightingStyleRegistry highlighting = new HighlightingStyleRegistry();

            // add default highlight styles to the registry
            this.InitHighlightingStyleRegistry(highlighting);

            // set the highlighting registry
            this.HighlightingStyleRegistry = highlighting;
        }

        /// <summary>
        /// Returns null when no context is bound. Otherwise, turns the context's color definition
        /// at the given index into a solid brush with optional bold and italic.
        /// </summary>
        private HighlightingStyle GetHighlightingStyle(int colorIndex)
        {
            if (this.ScriptEditContext == null) return null;

            ScriptEditContext.HHSYMBOLCLR clr = this.ScriptEditContext.GetColorDef(colorIndex);
            HighlightingStyle hs = new HighlightingStyle(new SolidColorBrush(clr._clrColor));

            if (clr._bBold) hs.Bold = true;
            if (clr._bItalic) hs.Italic = true;

            return hs;
        }

        private void InitHighlightingStyleRegistry(IHighlightingStyleRegistry hsr)
        {
            // Each classification type takes the context color definition at a fixed index. The
            // indices are not in classification order, so any change here must keep each type
            // paired with its index.
            HighlightingStyle hdiHsf = GetHighlightingStyle(1);
            HighlightingStyle hdiHsv = GetHighlightingStyle(7);
            HighlightingStyle hdeHsf = GetHighlightingStyle(9);
            HighlightingStyle hdeHsv = GetHighlightingStyle(11);
            HighlightingStyle hxcHs = GetHighlightingStyle(3);
            HighlightingStyle hxnvHs = GetHighlightingStyle(6);
            HighlightingStyle hphHs = GetHighlightingStyle(10);
            HighlightingStyle hoHs = GetHighlightingStyle(5);
            HighlightingStyle hsccHs = GetHighlightingStyle(2);
            HighlightingStyle hUHs = GetHighlightingStyle(0);

            // Register the HDSemanticClassificationTypes styles
            hsr.Register(HDTokenTagger.CT_INSTRUCTION, hdiHsf);
            hsr.Register(HDTokenTagger.CT_EXPRESSION, hdiHsv);
            hsr.Register(HDTokenTagger.CT_COMPONENT, hdeHsf);
            hsr.Register(HDTokenTagger.CT_LOCAL, hdeHsv);
            hsr.Register(HDTokenTagger.CT_TEXT_VALUE, hxcHs);
            hsr.Register(HDTokenTagger.CT_OTHER_VALUE, hxnvHs);
            hsr.Register(HDTokenTagger.CT_PLACEHOLDER, hphHs);
            hsr.Register(HDTokenTagger.CT_OPERATOR, hoHs);
            hsr.Register(HDTokenTagger.CT_COMMENT, hsccHs);
            hsr.Register(HDTokenTagger.CT_UNRECOGNIZED, hUHs);

            // Find-match highlights use the fixed search color instead of one of the context's
            // color definitions.
            DisplayItemClassificationTypeProvider dcts = new DisplayItemClassificationTypeProvider();
            hsr.Register(dcts.FindMatchHighlight, new HighlightingStyle(null, new SolidColorBrush(s_searchHighlightColor)));
        }

        #region Drag and drop

        /// <summary>
        /// Acts only on drags that carry HDScriptClipboardData in its own format; for any other
        /// data it returns before marking the event handled or calling the base method.
        /// </summary>
        protected override void OnPasteDragDrop(PasteDragDropEventArgs e)
        {
            if (e.DragEventArgs != null)
            {
                var data = e.DragEventArgs.Data.GetData(HDScriptClipboardData.HDPasteFormat) as HDScriptClipboardData;
                if (data == null)
                {
                    return;
                }

                // During drag-over, the caret follows the computed drop offset as a live preview,
                // while a refused location shows the no-drop effect instead.
                if (e.Action == PasteDragDropAction.DragOver)
                {
                    e.Text = data.DisplayText;
                    var corrected = e.DragEventArgs.GetPosition(this);
                    var info = GetInsertOffsetFromMousePosition(corrected, data);
                    if (info.Action == HDScriptPasteAction.RefuseDrop)
                    {
                        e.DragEventArgs.Effects = DragDropEffects.None;
                    }
                    else
                    {
                        _clipboardData = data;

                        this.Caret.Offset = info.Offset;
                        this.InvalidateVisual();
                    }
                }
                else
                {
                    if (PasteDragDropAction.DragSourceEvaluate == e.Action)
                    {
                        e.Text = data.DisplayText;
                    }
                    else if (PasteDragDropAction.Drop == e.Action)
                    {
                        // The drop location is recomputed from the mouse position rather than
                        // taken from the last drag-over. The chosen action sets the spacing:
                        // pasting "Total" with InsertWithLeadingSpace inserts " Total" at the
                        // offset. RefuseDrop matches no case, so no text is inserted.
                        var corrected = e.DragEventArgs.GetPosition(this);
                        var info = GetInsertOffsetFromMousePosition(corrected, data);
                        this.Caret.Offset = info.Offset;
                        string text = string.Empty;
                        switch (info.Action)
                        {
                            case HDScriptPasteAction.InsertWithTrailingSpace:
                                text = data.PasteText + " ";
                                this.Document.InsertText(TextChangeTypes.Paste, info.Offset, text);
                                break;

                            case HDScriptPasteAction.InsertWithLeadingSpace:
                                text = " " + data.PasteText;
                                this.Document.InsertText(TextChangeTypes.Paste, info.Offset, text);
                                break;

                            case HDScriptPasteAction.InsertWithNoSpace:
                                text = data.PasteText;
                                this.Document.InsertText(TextChangeTypes.Paste, info.Offset, text);
                                break;

                            case HDScriptPasteAction.ReplaceToken:
                                text = data.PasteText;
                                // Replacement covers the whole tag range, not just the offset, so
                                // the token under the mouse is overwritten in a single change.
                                this.Document.ReplaceText(TextChangeTypes.Paste, info.ReplaceTagRange, text);

                                break;

                        }

                        this.Focus();

                        // After the drop, the drag adorner is removed from this editor's adorner
                        // layer and the cached data is cleared, so no drag image is left behind.
                        var adorner = data?.DragAdornerInfo?.AdornedElement;

                        if (adorner != null)
                        {
                            AdornerLayer.GetAdornerLayer(this).Remove(adorner);
                        }

                        _clipboardData = null;
                    }
                }
            }


            // Every drag that carries this editor's data is marked handled before the base method
            // runs.
            e.Handled = true;
            base.OnPasteDragDrop(e);
        }

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);

            // Provide user with feedback about whether the drop is allowed.
            HDScriptClipboardData data = e.Data as HDScriptClipboardData;
            // Gives move or no-drop feedback using the same placement rules as the drag-over and
            // drop handling.
            if (data != null)
            {
                var pt = e.GetPosition(this);
                var info = GetInsertOffsetFromMousePosition(pt, data);
                if (info.Action == HDScriptPasteAction.RefuseDrop)
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                }
            }
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            base.OnPreviewDragOver(e);

            // allow adorner to be dragged with mouse
            var dataObject = e.Data.GetData(HDScriptClipboardData.HDPasteFormat) as HDScriptClipboardData;
            var dragAdornerInfo = dataObject?.DragAdornerInfo;
            var adorner = dragAdornerInfo?.AdornedElement;
            // The position is measured relative to the adorner's source element so that the drag
            // image follows the cursor.
            if (adorner != null)
            {
                Point p = e.GetPosition(dragAdornerInfo.AdornerSource);
                adorner.OffsetLeft = p.X + 15; // 15px offset from mouse cursor looks good
                adorner.OffsetTop = p.Y;
            }
        }
        #endregion

        #region Caret and Selection Adjustments

        protected override void OnViewSelectionChanged(EditorViewSelectionEventArgs e)
        {

            // Recorded on every selection change for FormatDocument; the line text is copied now
            // because formatting later replaces it.
            _lastCaretPosition = e.CaretPosition;
            ITextSnapshotLine cline = this.Document.CurrentSnapshot.Lines[_lastCaretPosition.Line];
            _lastCaretPositionLineText = cline.Text;

            base.OnViewSelectionChanged(e);
        }
        #endregion

        #region Context Menus

        protected override ContextMenu CreateDefaultContextMenu()
        {
            // The token is looked up first as the one whose range covers the whole selection, then
            // at the caret offset when the selection yields none.
            TokenClassificationTag token = null;

            if (this.ActiveView.Selection != null)
            {
                var tag = this.GetTokenAtRange(this.ActiveView.Selection.SnapshotRange);
                token = tag?.Tag as TokenClassificationTag;
            }

            if (token == null)
            {
                var tag = this.GetTokenAtOffset(this.Caret.Offset);
                token = tag?.Tag as TokenClassificationTag;
            }


            var cm = base.CreateDefaultContextMenu();

            if (this.EditComponentCommand != null)
            {
                var tk = token;
                // The Edit item is added at the top only for component tokens, and only when the
                // command accepts the token's text, which is the same argument it receives on
                // click.
                if (tk != null && tk.ClassificationType == HDTokenTagger.CT_COMPONENT)
                {
                    if (this.EditComponentCommand.CanExecute(this.Document.CurrentSnapshot.GetSubstring(tk.Token.TextRange)))
                    {
                        MenuItem mi = new MenuItem();
                        mi.Header = "Edit";
                        mi.Tag = tk;
                        mi.Click += OnEditMenuItemClick;

                        cm.Items.Insert(0, mi);
                    }
                }
            }

            return cm;
        }

        protected void OnEditMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The token travels in the menu item's Tag. CanExecute is checked again at click time
            // before Execute runs with the token's current text.
            MenuItem mi = e.Source as MenuItem;

            if (mi == null) return;

            TokenClassificationTag tk = mi.Tag as TokenClassificationTag;

            if (this.EditComponentCommand != null && tk != null)
            {
                var text = this.Document.CurrentSnapshot.GetSubstring(tk.Token.TextRange);
                if (this.EditComponentCommand.CanExecute(text))
                {
                    this.EditComponentCommand.Execute(text);
                }
            }

            e.Handled = true;
        }

        #endregion

        #region Mouse interaction

        // For opening component links.
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Requires Control alone, so Ctrl+Shift or other combinations fall through to the base
            // editor. A click on a component token whose command can run is consumed, and the base
            // handler is skipped.
            if (Keyboard.Modifiers == (System.Windows.Input.ModifierKeys.Control))
            {
                var result = this.HitTest(e.GetPosition(this));

                var tag = this.GetTokenAtOffset(result.Offset);
                var tk = tag?.Tag as TokenClassificationTag;
                if (this.EditComponentCommand != null && tk != null && tk.ClassificationType == HDTokenTagger.CT_COMPONENT)
                {
                    if (this.EditComponentCommand.CanExecute(this.Document.CurrentSnapshot.GetSubstring(tk.Token.TextRange)))
                    {
                        this.EditComponentCommand.Execute(this.Document.CurrentSnapshot.GetSubstring(tk.Token.TextRange));
                        e.Handled = true;
                        return;
                    }
                }
            }

            base.OnPreviewMouseDown(e);
        }
        #endregion

        protected override void OnDocumentChanged(EditorDocumentChangedEventArgs e)
        {
            base.OnDocumentChanged(e);

            // Replacing the document drops the old subscription first, so the null check below
            // allows a new one to be built for the new document.
            if (e.OldValue != null)
            {
                DisposeObservables();
            }

            if (e.NewValue != null && this._subscriptionToValidationEvents == null)
            {
                // Throttle emits only after 1500 ms without another text change, timed on the
                // thread pool, and passes along the latest change. For example, typing steadily
                // for ten seconds produces one emission 1.5 seconds after the last keystroke.
                var delaySnapshotchanged =
                    Observable
                        .FromEventPattern<EventHandler<TextSnapshotChangedEventArgs>, TextSnapshotChangedEventArgs>(
                            snapshotChangedHandler =>
                            {
                                e.NewValue.TextChanged += snapshotChangedHandler;
                            },
                            snapshotChangedHandler =>
                            {
                                e.NewValue.TextChanged -= snapshotChangedHandler;
                            })
                        .Throttle(TimeSpan.FromMilliseconds(1500), ThreadPoolScheduler.Instance);

                // ObserveOn moves the handler onto the dispatcher current at subscription time,
                // since the handler reads and writes dependency properties and the editor's Text.
                this._subscriptionToValidationEvents =
                    delaySnapshotchanged
                        .ObserveOn(DispatcherScheduler.Current)
                        .Subscribe(args =>
                        {
                            // this event handler attempts to run after a period of inactivity
                            if (ThrottledText != this.Text)
                            {
                                // Writing ThrottledText only when it differs avoids a needless
                                // property change; its callback then sees equal text and leaves
                                // the editor alone.
                                ThrottledText = this.Text;
                            }

                            // Validates the text of the snapshot carried by the throttled change,
                            // using newline line endings like the parameterless overload does.
                            ValidateChanges(args.EventArgs.NewSnapshot.GetText(LineTerminator.Newline));
                        });
            }
        }

        private void DisposeObservables()
        {
            if (this._subscriptionToValidationEvents != null)
            {
                this._subscriptionToValidationEvents.Dispose();
                this._subscriptionToValidationEvents = null;
            }
        }

        /// <summary>
        /// Entry point for the context's ValidateScript event and for UpdateStatus; validates the
        /// document's current snapshot.
        /// </summary>
        private void ValidateChanges()
        {
            ValidateChanges(this.Document.CurrentSnapshot.GetText(LineTerminator.Newline));
        }

        private void ValidateChanges(string snapshotText)
        {
            // With no bound context nothing is validated. Otherwise each call cancels any earlier
            // validation and starts a new one without waiting for it to finish.
            if (this.ScriptEditContext == null) return;

            try
            {
                _lastValidation = DateTime.Now;

                // Cancel whatever we're already doing, if anything.
                _lastCancellationTokenSource?.Cancel();

                // Create a new token source this time
                _lastCancellationTokenSource = new CancellationTokenSource();

                // Kick off a task to validate the script. 
                // Pass the cancellation token to the task 
                // so that we could cancel it later if we need to.
                ValidateScriptItemAsync(this, this.ScriptEditContext, snapshotText, _lastValidation, _lastCancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread up to the await, and a hidden editor is skipped entirely. The task
        /// is stored on the context as ValidationTask so other commands can wait for the newest
        /// validation. A result whose token was cancelled in the meantime is discarded, so only the
        /// latest request updates the display.
        /// </summary>
        public async static void ValidateScriptItemAsync(HDScriptEditor editor, ScriptEditContext context, string scriptSnapShot, DateTime requestTimeStamp, CancellationToken cancellationToken)
        {
            if (!editor.IsVisible)
            {
                return;
            }

            editor.InvalidateSyntaxColoring(false);

            try
            {
                // built a parsable item on the main thread because the Script
                // Editor Context is passed in and the SyntaxEditor is not Thread safe.
                var parseItem = context.GetParseItem(scriptSnapShot);

                // kick off the parse to run on a background thread
                var task = Task.Run(() => ValidateScriptItem(editor, parseItem, scriptSnapShot, requestTimeStamp, cancellationToken), cancellationToken);
                
                // pass the task to the ScriptEditContext so that UI-bound commands can wait
                // for the task to complete before executing.
                if (editor.ScriptEditContext != null)
                {
                    // Set on the UI thread before the await, so the context holds the task of the
                    // most recently started request.
                    editor.ScriptEditContext.ValidationTask = task;
                }

                var result = await task;
                
                if (!cancellationToken.IsCancellationRequested)
                {
                    editor.DisplayValidationResult(result);
                }
            }
            catch (OperationCanceledException)
            {
                // Thrown when we cancel the token. We should be OK to ignore this since a 
                // more recent validation result will be coming along soon.
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        /// <summary>
        /// Validates the script item without touching the editor or its document,
        /// so that it can run on a background thread.
        /// </summary>
        /// <returns> Null when there is no script item; otherwise the result, holding the parse error details when validation fails. </returns>
        public static HDScriptValidationResult ValidateScriptItem(HDScriptEditor editor, CompLibParseItem scriptItem, string scriptSnapShot, DateTime requestTimeStamp, CancellationToken cancellationToken)
        {
            // NOTE!!! This method may be running on a thread!
            // CAUTION!!! Parts of the Actipro library are not thread-aware and
            // cannot be safely used. Do not interact with the editor object or Document.
            // USE CAUTION!!! If calling this method from the main UI thread, we could lockup the app.

            if (null == scriptItem)
            {
                // no point where we cannot validate
                return null;
            }

            ValType vt;
            ValidationScanParser p = new ValidationScanParser();
            scriptItem.Initialize();
            
            // Cancellation is checked after Initialize and again before each result is built,
            // throwing OperationCanceledException, which the async caller catches and ignores.
            cancellationToken.ThrowIfCancellationRequested();

            HDScriptValidationResult result = null;

            if (!p.Validate(scriptItem, out vt))
            {
                // On error, return error text.
                var validationMsgEmpty = scriptSnapShot.Length == 0;

                // An empty script still produces an error result, flagged IsEmptyScript so the
                // display can hide its message.
                cancellationToken.ThrowIfCancellationRequested();
                String msg = p.GetParseErrorText();
                // A negative span from the parser becomes zero length.
                int length = Math.Max(0, p.ParseErrorEnd - p.ParseErrorStart);

                int line, ch, offset;
                p.GetErrorLocation(out line, out ch, out offset);

                // The parser's line, column and offset are mapped to a character position in the
                // snapshot, which is then clamped into the range 0 to the text length.
                int start = CParser.DetermineScriptPosition(line, ch, offset, scriptSnapShot);
                start = Math.Max(0, Math.Min(start, scriptSnapShot.Length));

                // The span is shortened so that it ends within the text.
                length = Math.Min(length, (scriptSnapShot.Length - start));
                int end = start + length;

                // A zero-width span is widened by one character so a squiggle is visible. In a
                // 10-character script, an error at 3 with length 0 becomes 3..4, while one at 10
                // cannot grow forward and becomes 9..10. In an empty script, both ends stay 0.
                if (start == end)
                {
                    if (end < scriptSnapShot.Length)
                    {
                        end++;
                    }
                    else if (start > 0)
                    {
                        start--;
                    }
                }

                // The result carries the requesting editor and time stamp so that
                // DisplayValidationResult can ignore results meant for another editor.
                result =
                    new HDScriptValidationResult
                    {
                        Editor = editor,
                        RequestTimeStamp = requestTimeStamp,
                        Error = new HDScriptValidationError
                        {
                            StartPosition = start,
                            EndPosition = end,
                            Message = msg,
                            IsEmptyScript = validationMsgEmpty
                        }
                    };
            }
            else
            {
                cancellationToken.ThrowIfCancellationRequested();
                result = new HDScriptValidationResult { Editor = editor, RequestTimeStamp = requestTimeStamp, Error = null };
            }

            return result;
        }

        /// <summary>
        /// Shows the validation result on the editor's dispatcher
        /// when the result belongs to this editor.
        /// </summary>
        /// <param name="e"></param>
        private void DisplayValidationResult(HDScriptValidationResult e)
        {
            // Results are shown only by the editor that requested them, synchronously on that
            // editor's dispatcher thread.
            if (e.Editor == this)
            {
                e.Editor.Dispatcher.Invoke(() => { DisplayValidationResultAsync(e); });
            }
        }

        /// <summary>
        /// Updates the error squiggles and the error text from the validation result.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void DisplayValidationResultAsync(HDScriptValidationResult e)
        {
            if (this.ScriptEditContext != null)
            {
                PositionSquiggleTagger pst;
                // The squiggle tagger is looked up in the document's properties; when it is
                // absent, only the error text is updated.
                if (this.Document.Properties.TryGetValue<PositionSquiggleTagger>(typeof(PositionSquiggleTagger), out pst))
                {
                    pst.ClearTags();

                    // At most one squiggle is shown at a time. An empty-script error is marked
                    // only in component script contexts; elsewhere it produces no squiggle.
                    if (e.Error != null && ((this.ScriptEditContext is ComponentScriptEditContext) | !e.Error.IsEmptyScript))
                    {
                        pst.TagPositions.Add(new Tuple<int, int, string>(e.Error.StartPosition, e.Error.EndPosition, e.Error.Message));
                    }

                    InvalidateViews();
                }

                if (e.Error != null)
                {
                    // An empty-script error is reported as empty text. The same string is written
                    // to the context and to ScriptError.
                    this.ScriptEditContext.Error = ScriptError = (e.Error.IsEmptyScript ? "" : e.Error.Message);
                }
                else
                {
                    this.ScriptEditContext.Error = ScriptError = "";
                }
                
                // HasError follows the displayed text, so both an empty-script error and a
                // successful parse leave it false.
                HasError = !string.IsNullOrEmpty(ScriptError);
            }
        }

        private HDScriptPasteActionInfo GetInsertOffsetFromMousePosition(Point pt, HDScriptClipboardData data)
        {
            // Maps the mouse point to a document offset, collects the tokens on that offset's
            // line, and lets the token under the point choose the paste action.
            var offset = GetOffsetFromMousePosition(pt);
            var tags = GetTokensFromOffset(offset);

            var pasteAction = GetPasteActionFromTagsAndOffset(tags, offset, data);

            return pasteAction;
        }

        private HDScriptPasteActionInfo GetPasteActionFromTagsAndOffset(IEnumerable<TagSnapshotRange<ActiproSoftware.Text.Tagging.ITokenTag>> tags, int offset, HDScriptClipboardData data)
        {
            // Tokens on the line are searched for one that strictly contains the offset, so an
            // offset at a token's start or end counts as outside. For a token spanning 10..20,
            // offsets 10 and 20 use the outside rules while 11 through 19 are inside. No tokens,
            // or no tagger service, also use the outside rules.
            HDScriptPasteAction pasteAction = HDScriptPasteAction.InsertWithTrailingSpace;
            int position = 0;
            if (tags == null || !tags.Any())
            {
                // cursor is not on a token
                return GetPasteActionWhenOutsideToken(data, offset);
            }

            // cursor is on a token, might need to adjust the drop point/type to avoid modifying existing tokens incorrectly

            // first, check the quick and easy one - cursor is in the middle of a token
            var itsHere = tags.FirstOrDefault(x => x.SnapshotRange.StartOffset < offset && x.SnapshotRange.EndOffset > offset);

            // itsHere will be null if the cursor is between tokens or of a mode that wasn't included above
            if (itsHere == null)
            {
                return GetPasteActionWhenOutsideToken(data, offset);
            }

            // Placeholders, text values and components each have their own acceptance rules. Any
            // other classification, or a tag that is not a classification tag, moves the drop to
            // the nearer token edge.
            var tag = itsHere.Tag as IClassificationTag;
            if (tag != null)
            {
                if (tag.ClassificationType == HDTokenTagger.CT_PLACEHOLDER)
                {
                    return GetPasteActionWhenOnPlaceholder(itsHere, data);
                }

                if (tag.ClassificationType == HDTokenTagger.CT_TEXT_VALUE)
                {
                    return GetPasteActionWhenOnText(itsHere, data);
                }

                if (tag.ClassificationType == HDTokenTagger.CT_COMPONENT)
                {
                    return GetPasteActionWhenOnComponent(itsHere, data);
                }
            }

            // cursor is still in the middle of a token that wasn't managed above, so set cursor position 
            // to front or back depending on which is closest, then insert with spaces		
            var start = itsHere.SnapshotRange.StartOffset;
            // Ties go to the end of the token. For a token spanning 10..20, offset 13 gives 3 < 7
            // and inserts at 10 with a trailing space; offset 15 gives 5 < 5, which is false, and
            // inserts at 20 with a leading space.
            var end = itsHere.SnapshotRange.EndOffset;
            if (offset - start < end - offset)
            {
                position = start;
            }
            else
            {
                pasteAction = HDScriptPasteAction.InsertWithLeadingSpace; // inserting second so we need leading space
                position = end;
            }

            return new HDScriptPasteActionInfo { Offset = position, Action = pasteAction };
        }

        private HDScriptPasteActionInfo GetPasteActionWhenOnComponent(TagSnapshotRange<ActiproSoftware.Text.Tagging.ITokenTag> tagRange, HDScriptClipboardData data)
        {
            // Format components are refused on a component token, variable components replace it
            // whole, and data with no result type or any other type is refused.
            if (data.ResultType.HasValue && SimpleScriptItem.IsFormatComponentType(data.ResultType.Value))
            {
                return new HDScriptPasteActionInfo { Action = HDScriptPasteAction.RefuseDrop };
            }

            else if (data.ResultType.HasValue && SimpleScriptItem.IsVariableComponentType(data.ResultType.Value))
            {
                var action = HDScriptPasteAction.ReplaceToken;
                var offset = tagRange.Tag.Token.StartOffset;
                return new HDScriptPasteActionInfo { Action = action, Offset = offset, ReplaceTagRange = tagRange.SnapshotRange };
            }

            return new HDScriptPasteActionInfo { Action = HDScriptPasteAction.RefuseDrop };

        }

        private HDScriptPasteActionInfo GetPasteActionWhenOutsideToken(HDScriptClipboardData data, int offset)
        {
            HDScriptPasteAction action;
            // Format components are refused anywhere outside a token. Everything else is inserted
            // at the offset with a trailing space, except at the end of the document.
            if (data.ResultType.HasValue && SimpleScriptItem.IsFormatComponentType(data.ResultType.Value))
            {
                return new HDScriptPasteActionInfo { Action = HDScriptPasteAction.RefuseDrop };
            }

            action = HDScriptPasteAction.InsertWithTrailingSpace;

            // at the end of the document, decide whether a leading space is needed
            if (offset >= this.Document.CurrentSnapshot.Length)
            {
                // At the end of the text, the word text at the offset decides the spacing. A
                // leading carriage return or a trailing space needs no extra space; anything else
                // gets a leading space so the drop does not join the last word.
                var str = this.Document.CurrentSnapshot.GetWordText(offset);
                if (str.StartsWith("\r") || str.EndsWith(" "))
                {
                    action = HDScriptPasteAction.InsertWithNoSpace;
                }
                else
                {
                    action = HDScriptPasteAction.InsertWithLeadingSpace;
                }
            }

            return new HDScriptPasteActionInfo { Action = action, Offset = offset };
        }

        private HDScriptPasteActionInfo GetPasteActionWhenOnPlaceholder(TagSnapshotRange<ActiproSoftware.Text.Tagging.ITokenTag> tagRange, HDScriptClipboardData data)
        {
            // PlaceholderDropEvaluator checks the placeholder's own text against the dragged data,
            // and an accepted drop replaces the whole placeholder.
            var tokenText = this.Document.CurrentSnapshot.GetSubstring(tagRange.Tag.Token.TextRange);

            if (!PlaceholderDropEvaluator.GetCanAcceptDropStatusFromTokenText(data, tokenText))
            {
                return new HDScriptPasteActionInfo { Action = HDScriptPasteAction.RefuseDrop };
            }

            return new HDScriptPasteActionInfo { Action = HDScriptPasteAction.ReplaceToken, Offset = tagRange.Tag.Token.StartOffset, ReplaceTagRange = tagRange.SnapshotRange };
        }

        private static HDScriptPasteActionInfo GetPasteActionWhenOnText(TagSnapshotRange<ActiproSoftware.Text.Tagging.ITokenTag> tagRange, HDScriptClipboardData data)
        {
            // text value - only a format component type may be dropped on it, and it replaces the text
            if (data.ResultType.HasValue && SimpleScriptItem.IsFormatComponentType(data.ResultType.Value))
            {
                // A text value token can be replaced only by a format component; every other drop
                // onto it is refused.
                return new HDScriptPasteActionInfo { Action = HDScriptPasteAction.ReplaceToken, Offset = tagRange.Tag.Token.StartOffset, ReplaceTagRange = tagRange.SnapshotRange };
            }

            return new HDScriptPasteActionInfo { Action = HDScriptPasteAction.RefuseDrop };
        }
        #region Get Pasting Information
        private int GetOffsetFromMousePosition(Point pt)
        {
            // The point is mapped into the active view's text area and snapped to the closest
            // character position with the best-fit rule before it is converted to an offset.
            var element = this.ActiveView.TransformToTextArea(pt);
            var pos = this.ActiveView.LocationToPosition(element, LocationToPositionAlgorithm.BestFit);
            var offset = this.ActiveView.PositionToOffset(pos);

            return offset;
        }

        private IEnumerable<TagSnapshotRange<ActiproSoftware.Text.Tagging.ITokenTag>> GetTokensFromOffset(int offset)
        {
            // Returns every token tag on the line that holds the offset, not only the one at it,
            // or null when the language has no HDTokenTagger provider; callers filter the tags by
            // range.
            var pt = new TextSnapshotOffset(this.Document.CurrentSnapshot, offset);
            var tagger = this.Document.Language.GetService<TokenTaggerProvider<HDTokenTagger>>();
            if (tagger != null)
            {
                var rgSnapshot = new NormalizedTextSnapshotRangeCollection(pt.Line.SnapshotRange);
                return tagger.GetTagger<ITokenTag>(this.Document).GetTags(rgSnapshot, null);
            }

            return null;
        }

        private TagSnapshotRange<ActiproSoftware.Text.Tagging.ITokenTag> GetTokenAtOffset(int offset)
        {
            // Returns the first tag on the offset's line whose range contains the offset, or null;
            // whether a range's end offset counts follows the library's Contains rule.
            var pt = new TextSnapshotOffset(this.Document.CurrentSnapshot, offset);
            var tagger = this.Document.Language.GetService<TokenTaggerProvider<HDTokenTagger>>();
            if (tagger != null)
            {
                var rgSnapshot = new NormalizedTextSnapshotRangeCollection(pt.Line.SnapshotRange);
                var tags = tagger.GetTagger<ITokenTag>(this.Document).GetTags(rgSnapshot, null).ToList();
                foreach (var t in tags)
                {
                    bool contains = t.SnapshotRange.Contains(offset);
                    if (contains)
                    {
                        return t;
                    }
                }
            }

            return null;
        }

        private TagSnapshotRange<ActiproSoftware.Text.Tagging.ITokenTag> GetTokenAtRange(TextSnapshotRange range)
        {
            // Returns the first tag whose range covers the whole given range, so a selection that
            // spans two tokens yields null.
            var tagger = this.Document.Language.GetService<TokenTaggerProvider<HDTokenTagger>>();
            if (tagger != null)
            {
                var rgSnapshot = new NormalizedTextSnapshotRangeCollection(range);
                var tags = tagger.GetTagger<ITokenTag>(this.Document).GetTags(rgSnapshot, null).ToList();
                foreach (var t in tags)
                {
                    if (t.SnapshotRange.Contains(range))
                    {
                        return t;
                    }
                }
            }

            return null;
        }
        #endregion

        #region Key binding

        private void HDScriptEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Space with either Control key opens the completion list and is consumed, and
            // the undo and redo checks below are skipped.
            if (e.Key == Key.Space)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ShowCompletionList();
                    e.Handled = true;
                    return;
                }
            }

            // In component script contexts, undo and redo go to the context and are always
            // consumed. Elsewhere the document's undo history is used, and the key is left
            // unhandled when there is nothing to undo or redo, so default handling continues.
            ComponentScriptEditContext cctx = this.ScriptEditContext as ComponentScriptEditContext;
            var cmd = KeyCommandEvaluator.GetKeyCommand(e);
            if (KeyCommandEvaluator.KeyCommand.Undo == cmd)
            {
                if (cctx != null)
                {
                    this.ScriptEditContext.Undo();
                    e.Handled = true;
                }
                else
                {
                    if (this.Document.UndoHistory.CanUndo)
                    {
                        this.Document.UndoHistory.Undo();
                        e.Handled = true;
                    }
                }
            }
            else if (KeyCommandEvaluator.KeyCommand.Redo == cmd)
            {
                if (cctx != null)
                {
                    this.ScriptEditContext.Redo();
                    e.Handled = true;
                }
                else
                {
                    if (this.Document.UndoHistory.CanRedo)
                    {
                        this.Document.UndoHistory.Redo();
                        e.Handled = true;
                    }
                }
            }
        }

        private bool ShowCompletionList()
        {
            // The session opens only when it holds at least one item. Any exception while filling
            // or opening it is caught and ignored, and the method returns true in every case.
            CompletionSession cSession = new CompletionSession();

            try
            {
                CharClass allowedChars = this.GetAllowedChars();

                TextRange replaceRange = this.FillCompletionSession(cSession, allowedChars);

                cSession.CanFilterUnmatchedItems = true;

                // A newline or an opening parenthesis commits the selected item.
                cSession.CommitCharacters = this.GetCommitChars();

                cSession.AllowedCharacters = allowedChars;

                if (cSession.Items.Any())
                {
                    cSession.Open(this.ActiveView, replaceRange);
                }
            }
            catch (Exception)
            {
            }

            return true;
        }

        private CharClass GetAllowedChars()
        {
            CharClass allowedChars = new CharClass();

            // allow letter numbers, underscore, and hyphen
            allowedChars.AddCategory(UnicodeCategory.LetterNumber, false);
            // Typing any of these characters keeps the session open; FillCompletionSession may add
            // more characters for the chosen category.
            allowedChars.AddCategory(UnicodeCategory.UppercaseLetter, false);
            allowedChars.AddCategory(UnicodeCategory.LowercaseLetter, false);
            allowedChars.AddCategory(UnicodeCategory.DecimalDigitNumber, false);
            allowedChars.Add('_');
            allowedChars.Add('-');

            return allowedChars;
        }

        private CharClass GetCommitChars()
        {
            CharClass commitChars = new CharClass();
            commitChars.Add('\n');
            commitChars.Add('(');

            return commitChars;
        }

        private TextRange FillCompletionSession(ICompletionSession session, CharClass allowedChars)
        {
            // Classifies the text left of the caret and fills the session by category, returning
            // the range that a committed item replaces. Categories other than the two handled here
            // leave the session empty, so it is not opened.
            var (lineStr, lineStartOffset, caretOffset) = this.GetLineTextBeforeCaret();

            var tokens = HdScriptTokenProvider.GetTokens(lineStr);
            // Only a literal space counts as trailing whitespace here; a tab does not.
            var lastCharIsWhiteSpace = lineStr.Length > 0 && lineStr.Last() == ' ';
            // The category's second item is passed on to pick selection-variable values, and its
            // third item is the index within the line where replacement starts.
            var sessionItemCategory = HDScriptSessionItemProvider.GetCompletionSessionItemCategory(tokens, lastCharIsWhiteSpace, lineStr.Length, () => true);

            TextRange replaceRange = new TextRange(caretOffset, caretOffset);

            if (sessionItemCategory.Item1 == CompletionSessionItemCategory.SelectionVariableValues)
            {
                // Selection-variable values get a leading space unless the line already ends with
                // one. Quotes, braces, brackets, commas, colons and spaces are allowed so value
                // lists can be typed while the session stays open.
                foreach (var i in HDScriptSessionItemProvider.GetSelectionVarItems(sessionItemCategory.Item2, (lastCharIsWhiteSpace ? string.Empty : " "), this.ScriptEditContext.ComponentRepositoryContext))
                {
                    session.Items.Add(new CompletionItem(i, null));
                }

                allowedChars.Add('"');
                allowedChars.Add('{');
                allowedChars.Add('[');
                allowedChars.Add(',');
                allowedChars.Add(':');
                allowedChars.Add(' ');
            }
            else if (sessionItemCategory.Item1 == CompletionSessionItemCategory.All)
            {
                // Replacement starts at the index the category lookup returned within the line.
                // Example: with the line starting at offset 100, an index of 4 and the caret at
                // 107, the three typed characters from 104 to 107 are replaced by the chosen item.
                replaceRange = new TextRange(lineStartOffset + sessionItemCategory.Item3, caretOffset);

                this.FillCompletionSessionWithModels(session);
                this.FillCompletionSessionWithComponents(session);
                this.FillCompletionListWithLocalsAndParameters(session);
                allowedChars.Add(' ');
            }

            session.SortItems();
            return replaceRange;
        }

        private (string, int, int) GetLineTextBeforeCaret()
        {
            // Uses the primary view and treats the end of its selection as the caret; the returned
            // string runs from the line start to that offset.
            IEditorView view = this.GetView(EditorViewPlacement.Primary);
            var lineStartOffset = view.CurrentSnapshotLine.StartOffset; // Current view may have changed since the document was last parsed, and the snapshot may be different
            var caretOffset = view.Selection.EndOffset;

            return (view.CurrentSnapshot.GetSubstring(lineStartOffset, caretOffset - lineStartOffset), lineStartOffset, caretOffset);
        }


        #region Completion Session

        private void FillCompletionListWithLocalsAndParameters(ICompletionSession session)
        {
            // Parameters and locals, listed without icons, are added only for component script
            // contexts; other contexts add nothing here.
            ComponentScriptEditContext cctx = this.ScriptEditContext as ComponentScriptEditContext;
            if (cctx != null)
            {
                CompParametersDef parms = cctx.GetParameters();
                foreach (var p in parms)
                {
                    session.Items.Add(new CompletionItem(p.Name, null));
                }

                LocalVarsDef locals = cctx.GetLocals();
                foreach (var l in locals)
                {
                    session.Items.Add(new CompletionItem(l.Name, null));
                }
            }
        }

        #region Collect Data Items
        private void FillCompletionSessionWithModels(ICompletionSession session)
        {
            // Stock items come from a provider limited by the context's restriction. Expression
            // and operator categories are dropped; instructions get the keyword icon and all
            // others the function icon, and names are trimmed of surrounding whitespace.
            ScriptItemProvider sip = new ScriptItemProvider(this.ScriptEditContext.ScriptItemRestriction);
            foreach (var scn in sip.ScriptItemCollection)
            {
                if (!this.IsFilteredStockScriptItem(scn))
                {
                    var imgSrcProv = s_functionImgSrcProvider;

                    if (scn.Category == ScriptItemCategory.Instructions || scn.Category == ScriptItemCategory.DialogInstructions)
                    {
                        imgSrcProv = s_keywordImgSrcProvider;
                    }

                    session.Items.Add(new CompletionItem(scn.Name.Trim(), imgSrcProv));
                }
            }
        }

        private void FillCompletionSessionWithComponents(ICompletionSession session)
        {
            // Only component types accepted by IsAutoCompleteComponentType are offered, each with
            // the icon for its type.
            foreach (var cmp in this.ScriptEditContext.ComponentRepositoryContext.Where((Component c) => { return IsAutoCompleteComponentType(c.CompType); }))
            {
                var imgSrcProvider = this.GetComponentImageSourceProvider(cmp);
                session.Items.Add(new CompletionItem(cmp.Name, imgSrcProvider));
            }
        }

        private bool IsAutoCompleteComponentType(CompType compType)
        {
            switch (compType)
            {
                case CompType.textVarType:
                case CompType.numberVarType:
                case CompType.dateVarType:
                case CompType.trueFalseVarType:
                case CompType.compVarType:
                case CompType.staticTextType:
                case CompType.tableVarType:
                    return true;

                case CompType.multChoiceVarType:
                    // Multiple-choice and record variables are offered only when the matching
                    // registry flag under "Internal" is on; both default to off.
                    return Util.GetHDRegBool("Internal", "Use MC variables", false);

                case CompType.recordVarType:
                    return Util.GetHDRegBool("Internal", "Use record variables", false);

                case CompType.singleSelectVarType:
                case CompType.multiSelectVarType:
                case CompType.variableListType:
                    return true;

            }

            // Any component type not listed above is left out of completion.
            return false;
        }

        private IImageSourceProvider GetComponentImageSourceProvider(Component cmp)
        {
            switch (cmp.CompType)
            {
                case CompType.textVarType:
                    return s_txtImgSrcProvider;

                case CompType.numberVarType:
                    return s_numImgSrcProvider;

                case CompType.dateVarType:
                    return s_dataImgSrcProvider;

                case CompType.trueFalseVarType:
                    return s_tFImgSrcProvider;

                case CompType.multChoiceVarType:
                    return s_mCImgSrcProvider;

                case CompType.singleSelectVarType:
                    return s_sSImgSrcProvider;

                case CompType.multiSelectVarType:
                    return s_mSImgSrcProvider;

                case CompType.recordVarType:
                    return s_recordImgSrcProvider;

                case CompType.tableVarType:
                    return s_tableVarImgSrcProvider;

                case CompType.compVarType:
                    return s_compImgSrcProvider;

                case CompType.variableListType:
                    return s_dlgImgSrcProvider;

                case CompType.staticTextType:
                    // Static text components are cast to DialogElement to choose an icon by
                    // element type; the cast throws for a component of that type that is not a
                    // DialogElement.
                    return GetDlgElemImageSourceProvider((DialogElement)cmp);
            }
            return null;
        }

        private IImageSourceProvider GetDlgElemImageSourceProvider(DialogElement de)
        {
            switch (de.Type)
            {
                case DialogItemType.TextDialogElement:
                    return s_txtDlgElementImgSrcProvider;
                case DialogItemType.HorizontalDividerDialogElement:
                    return s_divDlgElementImgSrcProvider;
                case DialogItemType.VerticalSpacingDialogElement:
                    return s_spaceDlgElementImgSrcProvider;
                case DialogItemType.ScriptLinkDialogElement:
                    return s_scriptLinkDlgElementImgSrcProvider;
                case DialogItemType.InterviewEventDialogElement:
                    return s_interviewEventDlgElementImgSrcProvider;
                case DialogItemType.WebLinkDialogElement:
                    return s_webLinkDlgElementImgSrcProvider;
                case DialogItemType.ImageDialogElement:
                    return s_imageDlgElementImgSrcProvider;
                default:
                    // An unlisted element type throws. Inside ShowCompletionList this is caught,
                    // so the whole list fails to open rather than opening without that item.
                    throw new ArgumentException("Unexpected dialog element.");
            }
        }

        #endregion

        #region Create providers for item icons
        private static IImageSourceProvider GetImageSourceProviderFromViewsAssembly(string imgFileName)
        {
            // Builds an absolute pack URI into the views assembly's component image folder and
            // converts it to an image source once, while the static fields initialize.
            ImageSourceConverter c = new ImageSourceConverter();
            string valuePath = "/EvmeDex.Platform.Views;component/Images/Components/";

            Uri resourceLocater = new Uri("pack://application:,,," + valuePath + imgFileName, UriKind.Absolute);
            return new DirectImageSourceProvider((ImageSource)c.ConvertFromString(resourceLocater.ToString()));
        }

        private static IImageSourceProvider GetKeywordImageSourceProvider()
        {
            return GetImageSourceProviderFromLocalResource("keyword.png");
        }

        private static IImageSourceProvider GetFunctionImageSourceProvider()
        {
            return GetImageSourceProviderFromLocalResource("function.png");
        }

        private static IImageSourceProvider GetImageSourceProviderFromLocalResource(string imgFileName)
        {
            // Keyword and function icons use a relative URI into this control assembly's Images
            // folder.
            return new DirectImageSourceProvider(new BitmapImage(new Uri(@"/EvmeDex.Platform.Controls;component/Images/" + imgFileName, UriKind.Relative)));
        }

        #endregion

        #endregion
        #endregion

        #region "filtering"

        /// <summary>
        /// Tells whether the given data item is filtered out of the current list of available data items.
        /// </summary>
        /// <param name="scriptItem"></param>
        /// <returns></returns>
        private bool IsFilteredStockScriptItem(IScriptItem scriptItem)
        {
            // Returning true removes the item from the completion list, so string, date, logical
            // and math expressions and operators are never offered.
            switch (scriptItem.Category)
            {
                case ScriptItemCategory.StringExpressions:
                case ScriptItemCategory.DateExpressions:
                case ScriptItemCategory.LogicalExpressions:
                case ScriptItemCategory.MathExpressions:
                case ScriptItemCategory.Operators:
                    return true;
            }
            return false;
        }

        #endregion
    }
}
