/*
 * Base for dialog request contexts. Context returns the instance itself, and Title throws unless a
 * subclass overrides it.
 */
using System;
using EvmeDex.Platform.Views.Common.Interfaces;

namespace EvmeDex.Platform.Views.Common
{
	public abstract class RequestContextBase : IRequestContext
	{
		#region IRequestContext Members

		public bool Confirmed { get; set; }

		public virtual string Title
		{
			get { throw new NotImplementedException(); }
		}

		public object Context
		{
			get { return this; }
		}

		public ICloseDialogAware DataContext { get; set; }

		public IntPtr Owner { get; set; }

		#endregion
	}
}
