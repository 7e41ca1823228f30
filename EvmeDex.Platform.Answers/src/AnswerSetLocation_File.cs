namespace EvmeDex.Platform.Answers
{
	/// <summary>
	/// Base and descended classes a coupled to address the answer set.
	/// </summary>
	/// <remarks>
	/// The AnswerSetLocation class only stores a file name.
	/// </remarks>
	public class AnswerSetLocation_File : IAnswerSetLocation
	{
		/// <summary>
		/// Name of the file that stores the answer set.
		/// </summary>
		private string _filename;
		/// <summary>
		/// Default false: saves write only modified answers unless changed.
		/// </summary>
		private bool _saveAllAnswers;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public AnswerSetLocation_File()
		{
			this._filename = string.Empty; this._saveAllAnswers = false;
		}

		/// <summary>
		/// Initialize an answer set file location.
		/// </summary>
		/// <param name="filename">Name of the file that stores the answer set.</param>
		public AnswerSetLocation_File(string filename)
		{
			// A null name is kept; GetLocationName turns it into an empty string.
			this._filename = filename;
		}

		/// <summary>
		/// Gets the location name of the answer set.
		/// </summary>
		/// <returns>The answer set if not null, else empty string.</returns>
		public string GetLocationName()
		{
			if (this._filename != null)
			{
				return this._filename;
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Sets the location name of the answer set.
		/// </summary>
		/// <param name="file">The answer set name.</param>
		public void SetLocationName(string file)
		{
			this._filename = file;
		}

		/// <summary>
		/// Gets the source name.
		/// </summary>
		/// <returns>The answer set file name.</returns>
		public string GetSourceName()
		{
			// The source name and location name are the same file name for file locations.
			return this.GetLocationName();
		}

		/// <summary>
		/// Sets the source name.
		/// </summary>
		/// <param name="source">The answer set file name.</param>
		public void SetSourceName(string source)
		{
			this.SetLocationName(source);
		}

		/// <summary>
		/// Gets the location type of the answer set for this implementation.
		/// </summary>
		/// <returns>The AnswerSetLocationType.ANSWERSETLOCATION_FILE</returns>
		public AnswerSetLocationType GetLocationType()
		{
			// Always the file type; SaveAs compares this type before comparing names.
			return AnswerSetLocationType.ANSWERSETLOCATION_FILE;
		}

		/// <summary>
		/// Sets whether all answers should be saved or just modified ones.
		/// </summary>
		/// <param name="saveAllAnswers">True to save all answers, false to save
		///		only modified answers.</param>
		public void SetSaveAllAnswers(bool saveAllAnswers)
		{
			_saveAllAnswers = saveAllAnswers;
		}

		/// <summary>
		/// Gets whether all answers should be saved or just modified ones.
		/// </summary>
		/// <returns>True to save all answers, false to save only modified answers</returns>
		public bool GetSaveAllAnswers()
		{
			return _saveAllAnswers;
		}
	}
}
