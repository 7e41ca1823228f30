namespace EvmeDex.Platform.Answers {
	/// <summary>Defines the location of an answer set.
	/// </summary>
	public interface IAnswerSetLocation {
		/// <summary>Get the answer set name.
		/// </summary>
		string GetLocationName();

		/// <summary>Sets the answer set name.
		/// </summary>
		void SetLocationName(string filename);


		/// <summary>Get the answer set source.
		/// </summary>
		string GetSourceName();

		/// <summary>Sets the answer set source.
		/// </summary>
		void SetSourceName(string filename);

		/// <summary>Get the location type.
		/// </summary>
		AnswerSetLocationType GetLocationType();

		/// <summary>Set whether this location should save all answers or just top level answers.
		/// </summary>
		void SetSaveAllAnswers(bool saveAllAnswers);

		/// <summary>Gets whether this location should save all answers or just top level answers.
		/// </summary>
		bool GetSaveAllAnswers();
	}

	/// <summary>
	/// Visitor for library templates and folders.
	/// </summary>
	public interface ILibVisitor {
		/// <summary>
		/// Templates and folders are visited through separate methods so an implementation can
		/// handle each kind differently and report a result for each.
		/// </summary>
		bool VisitTemplate(LibTemplate tmpl);
		bool VisitFolder(LibFolder folder);
	}

	/// <summary>
	/// Iterates all answer values.  The string name is the variable name.  The string pathString is a composite variable name
	/// of folders and templates.
	/// </summary>
	public delegate void IterateAnswerValuesDel(string name, ValType ansType, string pathString, Value value);
}
