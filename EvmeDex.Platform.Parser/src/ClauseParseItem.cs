/*
 * Describes a parse item for one named clause inside a template file; it takes the same inputs as
 * its template base plus a clause identifier and an optional forced template file type. The
 * identifier is appended to the item's name, and Initialize reports an error when it is missing.
 * The forced file type, when set, replaces the type the base class would report.
 */
using System;

using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;


namespace EvmeDex.Platform.Parser
{
	public class ClauseParseItem : TmplParseItem
	{
		/// <summary>
		/// Left null when the constructor receives a null identifier, which Initialize then reports
		/// as an error.
		/// </summary>
		private string					_clauseIdentifier;
		/// <summary>
		/// Compared against the enum's default value to decide whether the base class chooses the
		/// file type.
		/// </summary>
		private FileType					_forcedTmplFileType;

		#region Constructors
		public ClauseParseItem(string hclPath, TemplateContextFactory templateContextFactory, TemplateCache tmplCache, string clauseIdentifier, FileType forcedTmplFileType = FileType.UnknownFileType, uint itemFlags = 3) :
			base(hclPath, templateContextFactory, tmplCache, itemFlags)
		{
			this.InitializeState(clauseIdentifier, forcedTmplFileType);
		}

		/// <summary>
		/// Passes null for two base arguments that the other constructor's path fills from the
		/// template cache and factory.
		/// </summary>
		public ClauseParseItem(string hclPath, EvmeDex.Platform.Components.ITemplateContext templateContext, IFormProc formProc, string clauseIdentifier, FileType forcedTmplFileType = FileType.UnknownFileType, uint itemFlags = 3) :
			base(hclPath, templateContext, null, null, formProc, itemFlags)
		{
			this.InitializeState(clauseIdentifier, forcedTmplFileType);
		}


		/// <summary>
		/// Shared by both constructors so that each one stores its fields the same way.
		/// </summary>
		private void InitializeState(string clauseIdentifier, FileType forcedTmplFileType)
		{
			if (clauseIdentifier != null)
			{
				_clauseIdentifier = clauseIdentifier;
			}
			_forcedTmplFileType = forcedTmplFileType;
		}

		#endregion
		#region Overrides

		public override bool Initialize()
		{
			bool	bSucceeded = base.Initialize();

			if (bSucceeded)
			{
				// Catches both a null identifier and an empty one, since either leaves no clause
				// to extract.
				if (String.IsNullOrEmpty(_clauseIdentifier))
				{
					String	strError = "The clause file '";

					strError += this.ItemFilePath;
					strError += "' needs a clause identifier specified for the clause to be extracted.";
					this.SetError(strError);
				}
				else
				{
					Util.NotImplemented();

					String	strError = "The component file '";

					strError += this.EffectiveCmpFilePath;
					strError += "' does not define a clause variable component for the clause identifier '";
					strError += _clauseIdentifier;
					strError += "'.";

					this.SetError(strError);
				}
			}
			return false;
		}

		public override ParseItemType ParseItemType
		{
			get
			{
				return ParseItemType.ClauseItem;
			}
		}

		public override bool UseInterviewComputation()
		{
			return false;
		}

		/// <summary>
		/// Joins the base name and the clause identifier with a colon, so items for different
		/// clauses of one file get distinct names.
		/// </summary>
		public override String GetName()
		{
			return base.GetName() + ":" + _clauseIdentifier;
		}

		public override FileType GetTmplFileType()
		{
			FileType	ft = default(FileType);

			// An unforced value lets the base class work out the type.
			if (_forcedTmplFileType == default(FileType))
			{
				ft = base.GetTmplFileType();
			}
			else
			{
				ft = _forcedTmplFileType;
			}
			return ft;
		}

		#endregion
		#region Public methods

		public String GetClauseIdentifier()
		{
			return _clauseIdentifier;
		}

		#endregion
	}
}
