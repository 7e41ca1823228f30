/*
 * Keeps an answer set in memory as an AnswerCollection and moves it to and from an XML file
 * through AnswerXmlSerializer. Open loads the file into that collection and remembers its path,
 * and Save writes the collection back to that path. SaveAs writes to a new file and adopts its
 * path, and Close empties the collection. I/O failures are caught and returned as AnswerSetError
 * codes, which are also kept for GetLastError; a null or non-file location throws instead.
 */
using System;
using System.Text;

namespace EvmeDex.Platform.Answers
{
	/// <summary>
	/// Provides an implementation of the IAnswerSetStorage interface based upon
	/// XML serialization.
	/// </summary>
	public sealed class AnswerSetStorage_XML : IAnswerSetStorage
	{
		// access mode of the xml file
		private AnswerSetAccessMode				_mode;
		private string							_filePath;
		private AnswerSetType					_ansSetType;
		private AnswerSetError _lastError;

		/// <summary>
		/// This is the single live collection behind every method here; GetMemLib hands it out
		/// directly, so AnswerSet copies and adds answers straight into it.
		/// </summary>
		private readonly AnswerCollection _memLib = new AnswerCollection();

		/// <summary>
		/// Constructor
		/// </summary>
		public AnswerSetStorage_XML()
		{
			_mode = AnswerSetAccessMode.READ_WRITE_ACCESS;

			_ansSetType = AnswerSetType.ANSWERSET_FILE_XML;
			_lastError = AnswerSetError.ANS_IO_OK;
		}

		public AnswerSetError Open(IAnswerSetLocation location)
		{
			if (location == null)
			{
				throw new ArgumentNullException("location");
			}

			var fileLocation = location as AnswerSetLocation_File;

			if (!(location is AnswerSetLocation_File))
			{
				throw new ArgumentException("Location not a file location.", "location");
			}
			
			string fileName = fileLocation.GetLocationName();

			if (string.IsNullOrEmpty(fileName))
			{
				return _lastError = AnswerSetError.ANS_IO_FAILED;
			}

			// On failure the collection is emptied and the path dropped, so a later Save returns
			// ANS_IO_FAILED and does not write to a file that never loaded.
			try
			{
				AnswerXmlSerializer.DeserializeAnswerCollection(fileName, _memLib);
				_filePath = fileName;
				return _lastError = AnswerSetError.ANS_IO_OK;
			}
			catch
			{
				_memLib.Clear();
				_filePath = null;
				return _lastError = AnswerSetError.ANS_IO_FAILED;
			}
		}

		public AnswerSetError Close()
		{
			_memLib.Clear();
			_filePath = null;
			return AnswerSetError.ANS_IO_OK;
		}

		public AnswerSetError Save(bool saveAllAnswers = false)
		{
			if (_mode == AnswerSetAccessMode.READ_ONLY_ACCESS)
			{
				return _lastError = AnswerSetError.ANS_IO_READONLY;
			}

			// Until an Open or SaveAs has succeeded there is no path, so Save fails here; the
			// read-only check runs before this.
			if (string.IsNullOrEmpty(_filePath))
			{
				return _lastError = AnswerSetError.ANS_IO_FAILED;
			}

			try
			{
				AnswerXmlSerializer.SerializeAnswerCollection(_filePath, _memLib, saveAllAnswers, false);
				return _lastError = AnswerSetError.ANS_IO_OK;
			}
			catch (Exception)
			{
				return _lastError = AnswerSetError.ANS_IO_FAILED;
			}
		}

		public AnswerSetError SaveAs(AnswerSetType type, IAnswerSetLocation location)
		{
			if (location == null)
			{
				throw new ArgumentNullException("location");
			}

			var fileLocation = location as AnswerSetLocation_File;

			if (fileLocation == null)
			{
				throw new ArgumentException("Location not a file location.", "location");
			}

			string fileName = fileLocation.GetLocationName();

			if (string.IsNullOrEmpty(fileName))
			{
				return _lastError = AnswerSetError.ANS_IO_FAILED;
			}

			try
			{
				// Whether all answers are written comes from the location's SaveAllAnswers
				// setting; the path and type are adopted only after the write succeeds, so a
				// failed SaveAs keeps the previous path.
				AnswerXmlSerializer.SerializeAnswerCollection(fileName, _memLib, fileLocation.GetSaveAllAnswers(), false);
				_filePath = fileName;
				_ansSetType = type;
				return _lastError = AnswerSetError.ANS_IO_OK;
			}
			catch
			{
				return _lastError = AnswerSetError.ANS_IO_FAILED;
			}
		}

		public AnswerSetError GetLastError()
		{
			return _lastError;
		}

		public Answer GetAnswer(string name, ValType valType)
		{
			var ansKey		= new AnswerKey(name, valType, false);

			Answer answer	= this._memLib.Find(ansKey);

			if (answer != null)
			{
				// A found entry has its name and type overwritten with the values the caller
				// passed.
				answer.SetNameAndType(name, valType);
			}

			// A missing answer is created unanswered, stored under its key and flagged as not
			// answered on load, so later lookups return this same object.
			if (answer == null)
			{
				Value answerValue = new UnansweredValue();
				
				answer = new Answer(name, valType, answerValue);

				if (this._memLib.Insert(answer) == null)
				{
					answer = null;
				}
				else
				{
					answer.SetWasAnsweredOnLoad(false);
				}
			}
			return answer;
		}

		public void IterateAnswerSet(AnswerSetApplyDel answerSetApplyDel, bool allAnswers)
		{
			// allAnswers is not consulted here, so the delegate runs on every entry.
			this._memLib.Apply(answerSetApplyDel);
		}

		public void IterateAnswerSet<T>(AnswerSetApplyDel<T> answerSetApplyDel, T obj, bool allAnswers)
		{
			this._memLib.Apply<T>(answerSetApplyDel, obj);
		}

		/// <summary>
		/// Gets the answer collection.
		/// </summary>
		/// <returns>The answer collection.</returns>
		public AnswerCollection GetMemLib()
		{
			return this._memLib;
		}

		#region IAnswerSetStorage Property Implements
		
		public string Title
		{
			get
			{
				return this._memLib.Title;
			}
			// Close clears the entries but leaves this title in place.
			set
			{
				this._memLib.Title = value;
			}
		}

		public AnswerSetType AnswerSetType
		{
			get
			{
				return _ansSetType;
			}
			set
			{
				_ansSetType = value;
			}
		}

		#endregion IAnswerSetStorage Property Implements

		/// <summary>
		/// Returns XML string of XML storage.
		/// </summary>
		/// <returns></returns>
		public string GetXML()
		{
			var sb = new StringBuilder();

			// Exceptions from the serializer are not caught here, and neither _filePath nor
			// _lastError changes.
			AnswerXmlSerializer.SerializeAnswerCollection(sb, _memLib, true, null);

			return sb.ToString();
		}
	}
}
