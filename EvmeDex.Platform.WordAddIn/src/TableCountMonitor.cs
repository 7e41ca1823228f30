using System;

using EvmeDex.Platform.Utility;
using EvmeDex.Platform.WordInterface;

namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// Word raises no event when a table is added or removed, so the document's table count is read on each tick of
	/// the timer and TableCountChanged is raised when it differs from the last count read.
	/// </summary>
	internal class TableCountMonitor : ITableCountMonitor, IDisposable
	{
		static readonly TimeSpan s_interval = TimeSpan.FromSeconds(1);

		readonly IWordDocument _document;
		readonly ITimer _timer;
		int _tableCount;

		public TableCountMonitor(IWordDocument document, ITimer timer)
		{
			_document = document ?? throw new ArgumentNullException(nameof(document));
			_timer = timer ?? throw new ArgumentNullException(nameof(timer));
			_tableCount = _document.Tables.Count;
			_timer.Interval = s_interval;
			_timer.Tick += Timer_Tick;
			_timer.Start();
		}

		public event EventHandler TableCountChanged;

		void Timer_Tick(object sender, EventArgs e)
		{
			int tableCount = _document.Tables.Count;
			if (tableCount == _tableCount)
				return;
			_tableCount = tableCount;
			TableCountChanged?.Invoke(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			_timer.Stop();
			_timer.Tick -= Timer_Tick;
		}
	}
}
