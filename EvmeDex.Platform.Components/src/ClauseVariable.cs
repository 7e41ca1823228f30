/*
 * Extends a true/false variable with three text fields: a description, an identifier and an
 * extracted path. Every constructor sets all three, so they start as empty strings unless values
 * are passed in. The fields are carried over whenever the component is copied.
 */
namespace EvmeDex.Platform.Components
{
	public class ClauseVariable : TrueFalseVariable
	{
		private string _description;
		private string _identifier;
		private string _extractedPath;

		public ClauseVariable()
		{
			_description = string.Empty;
			_identifier = string.Empty;
			_extractedPath = string.Empty;
		}

		public ClauseVariable(string name) : base(name)
		{
			_description = string.Empty;
			_identifier = string.Empty;
			_extractedPath = string.Empty;
		}

		public ClauseVariable(string name, string description, string identifier = "", string extractedPath = "") : base(name)
		{
			_description = description;
			_identifier = identifier;
			_extractedPath = extractedPath;
		}

		/// <summary>
		/// After the base copy, the three strings are shared with the source, which is fine because
		/// strings are immutable.
		/// </summary>
		public ClauseVariable(ClauseVariable other, bool readOnly = false) : base(other, readOnly)
		{
			this._description = other._description;
			this._identifier = other._identifier;
			this._extractedPath = other._extractedPath;
		}

		/// <summary>
		/// Copies through the copy constructor so the extra fields come along and the readOnly flag
		/// reaches the base.
		/// </summary>
		public override Component DeepCopy(bool readOnly = false)
		{
			return new ClauseVariable(this, readOnly);
		}

		public string Description
		{
			get => _description;
			// All three setters go through the inherited SetValue, each with its own property
			// name.
			set => SetValue(ref _description, value, "Description");
		}

		public string Identifier
		{
			get => _identifier;
			set => SetValue(ref _identifier, value, "Identifier");
		}

		public string ExtractedPath
		{
			get => _extractedPath;
			set => SetValue(ref _extractedPath, value, "ExtractedPath");
		}

		public override CompType CompType => CompType.clauseVarType;
	}
}
