/*
 * View model for a script editor toolbar. It covers find and replace, go-to-line, line-number
 * display, copying a computed variable to the clipboard and formatting the document. All
 * find-related properties read and write one shared search-options object, and each change is
 * pushed to the editor's active view for highlighting. The Find and Replace commands seed the find
 * text from the current selection, open the find panel and request focus for its input. Closing
 * the panel clears the highlighting. Replace commands act only while the panel is visible.
 */
using System;
using System.Linq;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Searching;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Implementation;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class ScriptToolbarViewModel : BindableBase
	{
		#region Member variables
		private IClipboardManager _clipboard;
		private EvmeDex.Platform.Controls.HDScriptEditor _scriptEditor;
		static private ResourceAccessor s_resourceAccessor = new ResourceAccessor("ComponentManagerViewResources");
		private readonly IDialogService _dialogService = null;

		private bool _isFindDialogVisible = false;
		private bool _showReplaceOptions = false;
		/// <summary>
		/// Shared backing store for FindText, ReplaceText, MatchCase and WholeWord. Its SearchUp
		/// flag is overridden only briefly inside FindNext.
		/// </summary>
		private IEditorSearchOptions _searchOptions = new EditorSearchOptions();
		private string _searchResultMessage = string.Empty;
		#endregion Member variables

		#region Constructors
		/// <summary>
		/// Only scriptEditor is checked for null. dialogService is used only by GoToLineNumber, and
		/// clipboard only by ExportComputation.
		/// </summary>
		public ScriptToolbarViewModel(HDScriptEditor scriptEditor, IDialogService dialogService, IClipboardManager clipboard)
		{
			if (scriptEditor == null)
			{
				throw new ArgumentNullException(nameof(scriptEditor));
			}

			_scriptEditor = scriptEditor;
			_dialogService = dialogService;
			_clipboard = clipboard;

			FindCommand = new DelegateCommand(Find);
			FindNextCommand = new DelegateCommand(() => FindNext(searchUp: false), CanFindNext);
			FindPreviousCommand = new DelegateCommand(() => FindNext(searchUp: true));
			ReplaceCommand = new DelegateCommand(Replace);
			ReplaceNextCommand = new DelegateCommand(ReplaceNext, CanReplaceNextOrAll);
			ReplaceAllCommand = new DelegateCommand(ReplaceAll, CanReplaceNextOrAll);
			ClearFindTextCommand = new DelegateCommand(ClearFindText);
			// Hiding the panel through the property also clears the editor's highlighted results
			// before focus goes back to the editor.
			CloseFindCommand = new DelegateCommand(() =>
			                                       {
				                                       IsFindDialogVisible = false;
				                                       _scriptEditor.Focus();
			                                       });
			GoToLineNumberCommand = new DelegateCommand(GoToLineNumber);
			ToggleLineNumbersCommand = new DelegateCommand(ToggleLineNumbers);
			ExportComputationCommand = new DelegateCommand<ICheckableCommandParameter>(ExportComputation);
			FormatDocumentCommand = new DelegateCommand(FormatDocument);
			FindInSetFocusRequest = new FindInSetFocusRequest();
		}
		#endregion Constructors

		#region Properties
		public DelegateCommand FindCommand
		{
			get;
		}
		public DelegateCommand FindNextCommand
		{
			get;
		}
		public DelegateCommand FindPreviousCommand
		{
			get;
		}
		public DelegateCommand ReplaceCommand
		{
			get;
		}
		public DelegateCommand ReplaceNextCommand
		{
			get;
		}
		public DelegateCommand ReplaceAllCommand
		{
			get;
		}
		public DelegateCommand ClearFindTextCommand
		{
			get;
		}
		public DelegateCommand CloseFindCommand
		{
			get;
		}
		public DelegateCommand GoToLineNumberCommand
		{
			get;
		}
		public DelegateCommand ToggleLineNumbersCommand
		{
			get;
		}
		public DelegateCommand<ICheckableCommandParameter> ExportComputationCommand
		{
			get;
		}
		public DelegateCommand FormatDocumentCommand
		{
			get;
		}
		public FindInSetFocusRequest FindInSetFocusRequest
		{
			get;
		}
		/// <summary>
		/// Has no change notification of its own. ToggleLineNumbers raises one for it without
		/// changing the stored value.
		/// </summary>
		public bool ShowLineNumbers
		{
			get; set;
		}

		public bool IsFindDialogVisible
		{
			get
			{
				return _isFindDialogVisible;
			}
			set
			{
				if (value != _isFindDialogVisible)
				{
					_isFindDialogVisible = value;
					// Only hiding touches the highlighting. The find-option setters set it again
					// when the panel is used.
					if (!_isFindDialogVisible)
					{
						_scriptEditor.ActiveView.HighlightedResultSearchOptions = null;
					}
					RaisePropertyChanged(nameof(IsFindDialogVisible));
				}
			}
		}
		public bool ShowReplaceOptions
		{
			get
			{
				return _showReplaceOptions;
			}
			set
			{
				if (_showReplaceOptions != value)
				{
					_showReplaceOptions = value;
					RaisePropertyChanged(nameof(ShowReplaceOptions));
				}
			}
		}
		public string FindText
		{
			get
			{
				return _searchOptions.FindText;
			}
			set
			{
				if (_searchOptions.FindText != value)
				{
					_searchOptions.FindText = value;
					// Re-highlights with the new text, then jumps to the current or next match.
					// Empty text skips the search and leaves the previous message in place.
					_scriptEditor.ActiveView.HighlightedResultSearchOptions = _searchOptions;
					if (!string.IsNullOrEmpty(_searchOptions.FindText))
					{
						SetSearchResultMessage(_scriptEditor.ActiveView.Searcher.FindCurrentOrNext(_searchOptions));
					}
					RaisePropertyChanged(nameof(FindText));
					// CanFindNext and CanReplaceNextOrAll depend on FindText, so bound buttons
					// must be told to re-query.
					FindNextCommand.RaiseCanExecuteChanged();
					ReplaceNextCommand.RaiseCanExecuteChanged();
					ReplaceAllCommand.RaiseCanExecuteChanged();
				}
			}
		}
		public string ReplaceText
		{
			get
			{
				return _searchOptions.ReplaceText;
			}
			set
			{
				// A non-null value, including an empty string, is enough to enable the replace
				// commands.
				if (_searchOptions.ReplaceText != value)
				{
					_searchOptions.ReplaceText = value;
					RaisePropertyChanged(nameof(ReplaceText));
					ReplaceNextCommand.RaiseCanExecuteChanged();
					ReplaceAllCommand.RaiseCanExecuteChanged();
				}
			}
		}
		public bool MatchCase
		{
			get
			{
				return _searchOptions.MatchCase;
			}
			set
			{
				if (_searchOptions.MatchCase != value)
				{
					_searchOptions.MatchCase = value;
					// Follows the same pattern as FindText: re-highlight with the changed option,
					// then search again if there is find text.
					_scriptEditor.ActiveView.HighlightedResultSearchOptions = _searchOptions;
					if (!string.IsNullOrEmpty(_searchOptions.FindText))
					{
						SetSearchResultMessage(_scriptEditor.ActiveView.Searcher.FindCurrentOrNext(_searchOptions));
					}
					RaisePropertyChanged(nameof(MatchCase));
				}
			}
		}
		public bool WholeWord
		{
			get
			{
				return _searchOptions.MatchWholeWord;
			}
			set
			{
				if (_searchOptions.MatchWholeWord != value)
				{
					_searchOptions.MatchWholeWord = value;
					_scriptEditor.ActiveView.HighlightedResultSearchOptions = _searchOptions;
					if (!string.IsNullOrEmpty(_searchOptions.FindText))
					{
						SetSearchResultMessage(_scriptEditor.ActiveView.Searcher.FindCurrentOrNext(_searchOptions));
					}
					RaisePropertyChanged(nameof(WholeWord));
				}
			}
		}
		public string SearchResultMessage
		{
			get
			{
				return _searchResultMessage;
			}
			set
			{
				if (_searchResultMessage != value)
				{
					_searchResultMessage = value;
					RaisePropertyChanged(nameof(SearchResultMessage));
				}
			}
		}
		#endregion Properties

		#region Command methods
		private void Find()
		{
			Logger.Log.Debug(SubSystem.ComponentStudio, "Executing the Find command.");

			// The message and replace text are cleared only when the panel was closed. Reopening
			// over an open panel keeps what the user typed.
			if (!IsFindDialogVisible)
			{
				SearchResultMessage = string.Empty;
				ReplaceText = string.Empty;
			}

			// Assigning FindText runs its setter, which performs the search. If the selection
			// equals the current find text, the setter does nothing and no new search runs.
			if (_scriptEditor.ActiveView.Selection.IsZeroLength == false)
			{
				FindText = _scriptEditor.ActiveView.SelectedText;
			}
			else
			{
				FindText = string.Empty;
			}
			ShowReplaceOptions = false;
			IsFindDialogVisible = true;
			// The focus request is raised last, after the panel is made visible.
			FindInSetFocusRequest.Raise();
		}

		private void FindNext(bool searchUp)
		{
			if (!string.IsNullOrEmpty(_searchOptions.FindText))
			{
				// The direction is swapped only for this call and then restored. This keeps the
				// stored SearchUp value that the setters' FindCurrentOrNext searches rely on.
				bool currentSearchUpDirection = _searchOptions.SearchUp;
				_searchOptions.SearchUp = searchUp;
				SetSearchResultMessage(_scriptEditor.ActiveView.Searcher.FindNext(_searchOptions));
				_searchOptions.SearchUp = currentSearchUpDirection;
			}
			Logger.Log.Debug(SubSystem.ComponentStudio, "Executing the Find Next command.");
		}

		private bool CanFindNext()
		{
			return !string.IsNullOrEmpty(_searchOptions.FindText);
		}

		/// <summary>
		/// Works like Find but shows the replace options. It also runs its own search, so a
		/// selection equal to the existing find text still gets a fresh result message.
		/// </summary>
		private void Replace()
		{
			Logger.Log.Debug(SubSystem.ComponentStudio, "Executing the Replace command.");

			if (!IsFindDialogVisible)
			{
				SearchResultMessage = string.Empty;
				ReplaceText = string.Empty;
			}

			if (_scriptEditor.ActiveView.Selection.IsZeroLength == false)
			{
				FindText = _scriptEditor.ActiveView.SelectedText;
			}
			else
			{
				FindText = string.Empty;
			}

			if (!string.IsNullOrEmpty(_searchOptions.FindText))
			{
				SetSearchResultMessage(_scriptEditor.ActiveView.Searcher.FindCurrentOrNext(_searchOptions));
			}
			ShowReplaceOptions = true;
			IsFindDialogVisible = true;
			FindInSetFocusRequest.Raise();
		}

		private void ReplaceNext()
		{
			// Ignored while the panel is hidden, for example when a shortcut fires without the
			// panel open.
			if (!IsFindDialogVisible)
			{
				return;
			}
			if (!string.IsNullOrEmpty(_searchOptions.FindText) &&
				_searchOptions.ReplaceText != null)
			{
				SetSearchResultMessage(_scriptEditor.ActiveView.Searcher.ReplaceNext(_searchOptions));
			}

			Logger.Log.Debug(SubSystem.ComponentStudio, "Executing the ReplaceNext command.");
		}

		private bool CanReplaceNextOrAll()
		{
			return !string.IsNullOrEmpty(_searchOptions.FindText) && _searchOptions.ReplaceText != null;
		}

		private void ReplaceAll()
		{
			if (!IsFindDialogVisible)
			{
				return;
			}

			// Unlike ReplaceNext, this does not update SearchResultMessage.
			if (!string.IsNullOrEmpty(_searchOptions.FindText) && _searchOptions.ReplaceText != null)
			{
				_scriptEditor.ActiveView.Searcher.ReplaceAll(_searchOptions);
			}

			Logger.Log.Debug(SubSystem.ComponentStudio, "Executing the Replace All command.");
		}

		private void ClearFindText()
		{
			FindText = string.Empty;
		}

		/// <summary>
		/// A result set with zero matches produces the localized not-found text, formatted with the
		/// current FindText. Any match clears the message.
		/// </summary>
		private void SetSearchResultMessage(ISearchResultSet results)
		{
			if (results.Results.Count == 0)
			{
				SearchResultMessage = string.Format(s_resourceAccessor.GetLocalizedString("FindInScriptResult_NotFoundMessage"), FindText);
			}
			else
			{
				SearchResultMessage = string.Empty;
			}
		}
		#endregion

		#region Go To methods
		private void GoToLineNumber()
		{
			// The dialog receives the snapshot's line count and length as its limits.
			var gotoRequest = new GoToLineNumberInteractionRequest(s_resourceAccessor.GetLocalizedString("GoTo"))
			{
				MaxLines = _scriptEditor.ActiveView.CurrentSnapshot.Lines.Count,
				MaxChars = _scriptEditor.ActiveView.CurrentSnapshot.Length
			};

			_dialogService.ShowNotification("GoToLineNumberView", gotoRequest, r =>
			{
				if (gotoRequest.Confirmed)
				{
					int number = gotoRequest.Number;

					if (gotoRequest.IsLineNumber)
					{
						// Dialog line numbers are 1-based and TextPosition lines are 0-based. For
						// example, entering 5 places the caret at line index 4, column 0. Numbers
						// outside 1..line count are ignored silently.
						if (number < 1 || number > _scriptEditor.ActiveView.CurrentSnapshot.Lines.Count)
						{
							return;
						}
						_scriptEditor.Caret.Position =
							new TextPosition(
								number - 1,
								0);
					}
					else
					{
						// In character mode the number is used directly as the caret offset in the
						// range 1..Length. With Length 100, entering 100 puts the caret at the
						// end, and 0 is rejected.
						if (number < 1 || number > _scriptEditor.ActiveView.CurrentSnapshot.Length)
						{
							return;
						}
						_scriptEditor.Caret.Offset = number;
					}

					// Runs only after a valid move. It centres the caret's line and returns focus
					// to the editor.
					_scriptEditor.ActiveView.Scroller.ScrollLineToVisibleMiddle();
					_scriptEditor.Focus();
				}
			});
		}
		#endregion Go To methods

		#region Miscellaneous methods
		private void ToggleLineNumbers()
		{
			RaisePropertyChanged(nameof(ShowLineNumbers));
		}

		private void ExportComputation(ICheckableCommandParameter p)
		{
			// The command parameter's Tag must be a ComputedVariable; any other tag, or none, does
			// nothing.
			ComputedVariable comp = p.Tag as ComputedVariable;
			if (comp == null)
			{
				return;
			}
			_clipboard.SetText(MarkupUtil.CreateInterchangeText(comp));
		}

		private void FormatDocument()
		{
			// Focus is restored so the user can keep typing after formatting from the toolbar.
			_scriptEditor.FormatDocument();
			_scriptEditor.Focus();
		}
		#endregion Miscellaneous methods
	}
}
