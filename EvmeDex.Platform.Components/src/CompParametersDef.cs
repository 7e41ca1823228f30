using EvmeDex.Platform.Utility;
using System.Collections.Generic;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// List of parameters of a computed variable
	/// </summary>
	public class CompParametersDef : UndoableCollection<CompParameterDef>
	{
		#region Constructors

		public CompParametersDef()
		{
		}

		public CompParametersDef(bool readOnly)
			: base(readOnly)
		{
		}

		/// <summary>
		/// Fills the list from the given parameters, in their order.
		/// </summary>
		public CompParametersDef(IEnumerable<CompParameterDef> parameters)
			: base(parameters)
		{
		}

		public CompParametersDef(List<CompParameterDef> parameters)
			: base(parameters)
		{
		}

		/// <summary>
		/// Copies another list; readOnly decides whether the copy can be changed.
		/// </summary>
		public CompParametersDef(CompParametersDef other, bool readOnly = false)
			: base(other, readOnly)
		{
		}

		public CompParametersDef DeepCopy(bool readOnly = false)
		{
			return new CompParametersDef(this, readOnly);
		}

		public override IUndoable DeepCopyIUndoable(bool readOnly = false)
		{
			return DeepCopy(readOnly);
		}

		#endregion

		/// <summary>
		/// Returns a read-only copy of this list; a read-only list returns itself.
		/// </summary>
		public CompParametersDef Snapshot()
		{
			// A read-only list cannot change, so it can stand as its own snapshot.
			if (_isReadOnly)
				return this;
			// The snapshot is cached in _snapshot and reused by later calls.
			if (_snapshot == null)
				_snapshot = DeepCopy(true);
			return (CompParametersDef)_snapshot;
		}

		/// <summary>
		/// Number of parameters in the list
		/// </summary>
		public int NumParams()
		{
			return Count;
		}

		/// <summary>
		/// Return the parameter specified by the index.
		/// </summary>
		public CompParameterDef GetParam(int i)
		{
			return this[i];
		}

		/// <summary>
		/// A change to the parameters makes the owning variable's name-to-index map stale, so the
		/// map is dropped before the base handling runs. An owner that is not a Variable is left
		/// alone.
		/// </summary>
		public override void Invalidate(object obj, bool isPropChange)
		{
			Variable ownerVar = Owner as Variable;
			if (ownerVar != null)
				ownerVar.InvalidateLocalMap();
			base.Invalidate(obj, isPropChange);
		}

		/// <summary>
		/// Empty read-only parameter list
		/// </summary>
		public static readonly CompParametersDef Empty = new CompParametersDef(true);
	}
}
