/*
 * Contract for a disposable source of Word selection and content-control events, with three
 * boolean flags that name which groups of these events can be paused.
 */
using System;

using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.WordInterface {
	public interface ITemplateModelIncomingEventProxy : IDisposable {
		bool PauseSelectionChangeEvents { get; set; }
		bool PauseControlAddEvents { get; set; }
		bool PauseControlEnterExitEvents { get; set; }
		event Action WordThrottledSelectionChanged;
		event Action WordUnthrottledSelectionChanged;
		event Action<IWordContentControl> ContentControlAfterAdd;
		/// <summary>
		/// Unlike the other content-control events, the before-delete event carries a FieldTag
		/// rather than the control itself.
		/// </summary>
		event Action<FieldTag> ContentControlBeforeDelete;
		event Action<IWordContentControl> ContentControlOnEnter;
		event Action<IWordContentControl> ContentControlOnExit;
	}
}
