/*
 * Describes a variable's DefFormat value as a component reference in a component script, named
 * after the variable; it is only rewritten when the variable is not read-only.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser
{
	public class VarDefFormatCompRefSite : CompRefSite
	{
		private Variable		_variable;

		public VarDefFormatCompRefSite(Variable variable)
		{
			_variable = variable;
		}

		#region CompRefSite implementation

		public override RefSiteType RefSiteType
		{
			get
			{
				return RefSiteType.ComponentScript;
			}
		}

		public override string RefSiteName
		{
			get
			{
				return _variable.Name;
			}
		}

		public override string GetCompName()
		{
			return _variable.DefFormat;
		}

		public override void SetCompName(string compName)
		{
			// Read-only variables ignore the change without any error, so GetCompName keeps
			// returning the old format.
			if (!_variable.IsReadOnly)
			{
				_variable.DefFormat = compName;
			}
		}

		#endregion
	}
}
