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
	/// publishes GoToErrorLocationEvent, which the window's owner answers by opening the file at that
	/// place (Author: WorkspaceViewModel.GotoError).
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
		}

		public string Message { get; }

		public IReadOnlyList<ParserStackEntry> ErrorStack { get; }

		public bool HasErrorStack => ErrorStack.Count > 0;

		public DelegateCommand<ParserStackEntry> GoToErrorCommand { get; }

		private void GoToError(ParserStackEntry entry)
		{
			_eventAggregator.PublishEvent<GoToErrorLocationEvent, ParserStackEntry>(entry);
		}
	}
}
