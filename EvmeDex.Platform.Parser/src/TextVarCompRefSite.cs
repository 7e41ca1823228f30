/*
 * Describes a text variable's Validation value as a component reference in a component script,
 * named after the variable; it is only rewritten when the variable is not read-only.
 */
using EvmeDex.Platform.Components;


namespace EvmeDex.Platform.Parser
{
	public class TextVarCompRefSite : CompRefSite
	{
		private TextVariable		_textVar;

		public TextVarCompRefSite(TextVariable textVar)
		{
			_textVar = textVar;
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
				return _textVar.Name;
			}
		}

		public override string GetCompName()
		{
			return _textVar.Validation;
		}

		public override void SetCompName(string compName)
		{
			// Read-only variables ignore the change without any error, so GetCompName keeps
			// returning the old value.
			if (!_textVar.IsReadOnly)
			{
				_textVar.Validation = compName;
			}
		}

		#endregion
	}
}
