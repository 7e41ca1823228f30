using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using EvmeDex.Platform.Parser;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// One entry of an error list: the parser's message and the stack of places it came through. The
	/// last stack entry is where the error is; going there publishes <see cref="GoToErrorLocationEvent"/>.
	/// </summary>
	public class ParseErrorViewModel : BindableBase
	{
		private readonly IEventAggregator _eventAggregator;

		public ParseErrorViewModel(string message, IEventAggregator eventAggregator, IEnumerable<ParserStackEntry> errorStack = null)
		{
			Message = message ?? string.Empty;
			_eventAggregator = eventAggregator;
			ErrorStack = errorStack == null ? ImmutableArray<ParserStackEntry>.Empty : errorStack.ToImmutableArray();
			GoToErrorLocationCommand = new DelegateCommand(GoToErrorLocation, () => HasLocation);
		}

		public string Message { get; }

		public ImmutableArray<ParserStackEntry> ErrorStack { get; }

		/// <summary>The entry where the error is; null for an error with no location (a translation error).</summary>
		public ParserStackEntry ErrorLocation => ErrorStack.IsDefaultOrEmpty ? null : ErrorStack[ErrorStack.Length - 1];

		public bool HasLocation => ErrorLocation != null;

		public string FilePath => ErrorLocation?.FilePath ?? string.Empty;

		public string LocationText => ErrorLocation?.LocationText ?? string.Empty;

		/// <summary>"message [location]", or the message alone.</summary>
		public string DisplayText => HasLocation && !string.IsNullOrEmpty(LocationText) ? $"{Message} [{LocationText}]" : Message;

		public DelegateCommand GoToErrorLocationCommand { get; }

		private void GoToErrorLocation()
		{
			if (HasLocation)
			{
				_eventAggregator?.GetEvent<GoToErrorLocationEvent>().Publish(ErrorLocation);
			}
		}
	}
}
