/*
 * Event arguments that report which template property should take focus, and at which index, by
 * reading both values from the request context passed to the constructor.
 */
using System;

namespace EvmeDex.Platform.Views.Developer
{
	public class TemplatePropertyFocusEventArgs : EventArgs
	{
		EditTemplatePropertiesRequestContext _context;

		public TemplatePropertyFocusEventArgs(EditTemplatePropertiesRequestContext context)
		{
			_context = context;
		}

		public string PropertyName
		{
			get
			{
				return _context.PropertyToFocus;
			}
		}

		public int Index
		{
			get
			{
				return _context.IndexToFocus;
			}
		}
	}
}
