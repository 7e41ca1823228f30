/*
 * Stores an assembly path and a RepeatContext list given at construction and exposes both
 * read-only. The list itself is shared, not copied. The default constructor leaves both null.
 */
using System.Collections.Generic;

namespace EvmeDex.Platform.Utility
{
	public class HDContext
	{
		// paths and files...
		private string _assemblyPath;

		// repeat context
		private List<RepeatContext> _repeatDataStack;

		// constructors...
		public HDContext()
		{
		}

		public HDContext(string assemblyPath, List<RepeatContext> repeatDataStack)
		{
			_assemblyPath = assemblyPath;
			_repeatDataStack = repeatDataStack;
		}

		public List<RepeatContext> RepeatStack
		{
			get
			{
				return _repeatDataStack;
			}
		}

		public string AssemblyPath
		{
			get
			{
				return _assemblyPath;
			}
		}
	}
}
