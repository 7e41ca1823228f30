/*
 * Answers linkable-dialog queries by handing them to the component repository context, reached
 * through the editor context given at construction. The constructor rejects a null editor context.
 * The repository context is read again on every call rather than cached.
 */
using System;
using System.Threading.Tasks;

using EvmeDex.Platform;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer
{
	public class LinkableDialogsRepositoryHelper : ILinkableDialogsRepositoryHelper
	{
		protected readonly IEditorComponentContext _context;

		public LinkableDialogsRepositoryHelper(IEditorComponentContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			_context = context;
		}

		protected IComponentRepositoryContext ComponentContext
		{
			get
			{
				return _context.ComponentRepositoryContext;
			}
		}

		/// <summary>
		/// The repository's task is returned as is, without awaiting, so any fault surfaces to
		/// whoever awaits it.
		/// </summary>
		public Task<IQueryResult<IComponentDescriptor>> GetLinkableDialogsAsync(IQueryConstraints<IComponentDescriptor> constraints)
		{
			return ComponentContext.GetLinkableDialogsAsync(constraints);
		}
	}
}
