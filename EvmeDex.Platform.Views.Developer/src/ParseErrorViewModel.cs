using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Parser;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// One translation or parser error of a template, as the template details and template
	/// information panes list it: the message and the parser stack that led to it. Going to an entry
	/// (or to the error's location, the stack's last entry) publishes GoToErrorLocationEvent, which the
	/// window's owner answers by opening the file at that place (Author: WorkspaceViewModel.GotoError).
	/// </summary>
	public class ParseErrorViewModel : BindableBase
	{
		private readonly IEventAggregator _eventAggregator;

		public ParseErrorViewModel(string message, IEventAggregator eventAggregator, IEnumerable<ParserStackEntry> errorStack = null)
		{
			Message = message;
			_eventAggregator = eventAggregator;
			ErrorStack = (errorStack ?? Enumerable.Empty<ParserStackEntry>()).ToList();
			GoToErrorCommand = new DelegateCommand<ParserStackEntry>(GoToError, entry => entry != null);
			GoToErrorLocationCommand = new DelegateCommand(() => GoToError(ErrorStack.Last()), () => HasErrorStack);
		}

		public string Message { get; }

		/// <summary>The message, as the template information pane lists it.</summary>
		public string DisplayText => Message;

		/// <summary>The file where the error lies: that of the parser stack's last entry.</summary>
		public string FilePath => ErrorStack.LastOrDefault()?.FilePath;

		/// <summary>Goes to the error's own location, the parser stack's last entry.</summary>
		public DelegateCommand GoToErrorLocationCommand { get; }

		public IReadOnlyList<ParserStackEntry> ErrorStack { get; }

		public bool HasErrorStack => ErrorStack.Count > 0;

		public DelegateCommand<ParserStackEntry> GoToErrorCommand { get; }

		private void GoToError(ParserStackEntry entry)
		{
			_eventAggregator.PublishEvent<GoToErrorLocationEvent, ParserStackEntry>(entry);
		}
	}
}
