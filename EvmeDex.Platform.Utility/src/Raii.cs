using System;

namespace EvmeDex.Platform.Utility
{
	/// <summary>
	/// Runs begin now and end when disposed (once), to bracket a scope with a using block.
	/// </summary>
	public class Raii : IDisposable
	{
		private Action _end;

		public Raii(Action begin, Action end)
		{
			begin?.Invoke();
			_end = end;
		}

		public void Dispose()
		{
			Action end = _end;
			_end = null;
			end?.Invoke();
		}
	}

	/// <summary>
	/// Runs begin(beginValue) now and end(endValue) when disposed (once); endValue defaults to beginValue.
	/// </summary>
	public class Raii<T> : IDisposable
	{
		private Action<T> _end;
		private readonly T _endValue;

		public Raii(Action<T> begin, Action<T> end, T beginValue)
			: this(begin, end, beginValue, beginValue)
		{
		}

		public Raii(Action<T> begin, Action<T> end, T beginValue, T endValue)
		{
			begin?.Invoke(beginValue);
			_end = end;
			_endValue = endValue;
		}

		public void Dispose()
		{
			Action<T> end = _end;
			_end = null;
			end?.Invoke(_endValue);
		}
	}

	/// <summary>
	/// Disposes several scopes together, the last given first.
	/// </summary>
	public class Aggregate : IDisposable
	{
		private IDisposable[] _items;

		public Aggregate(params IDisposable[] items)
		{
			_items = items;
		}

		public void Dispose()
		{
			IDisposable[] items = _items;
			_items = null;
			if (items == null)
				return;
			for (int i = items.Length - 1; i >= 0; i--)
				items[i]?.Dispose();
		}
	}
}
