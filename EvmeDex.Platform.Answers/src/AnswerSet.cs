using System;

namespace EvmeDex.Platform.Answers
{
	/// <summary>
	/// Answer set methods.
	/// </summary>
	public sealed class AnswerSet : IAnswerSet
	{
		/// <summary>
		/// Answer sets are kept either in an XML storage object or, when _storage is null, in the
		/// in-memory _answerCollection; most members branch on which holds the answers.
		/// </summary>
		private const string ANSWER_FILE_TITLE					= @"EvmeDex Answer File";
		private const string ANSWER_FILE_DESCRIPTION_KEY		= @"(ANSWER FILE DESCRIPTION)";
		private const string ANSWER_FILE_HISTORY_KEY			= @"(ANSWER FILE HISTORY)";


		private AnswerFileOptions			_fileOptions;

		private IAnswerSetLocation			_location;
		private IAnswerSetStorage			_storage;
		private AnswerSetLocationType		_locationType;
		private AnswerSetType				_answerSetType;
		private AnswerCollection			_answerCollection;
		private string						_title;
		private bool						_isAnswerTableValid;
		private System.Collections.Generic.List<AnswerTableEntry> _answerTable;
		private AnswerSetError _lastError;

		#region Creators / Destructor

		/// <summary>
		/// Static method to create an answer set. The concrete answer set class is returned.
		/// </summary>
		/// <remarks>
		/// Only file (XML) answer sets can be opened/created.
		/// </remarks>
		/// <param name="locationType">Type of location for the answer set (file, DB, Java DB).</param>
		/// <param name="location">Answer set location (ie. the answer file name).</param>
		/// <param name="errorNumber">Error number if an error occured opening the answer set.</param>
		/// <returns>The answer set reference.</returns>
		public static IAnswerSet CreateAnswerSet(AnswerSetLocationType locationType, IAnswerSetLocation location, 
							Utility.IntRef errorNumber = null)
		{
			AnswerSet answerSet = new AnswerSet
			{
				_locationType = locationType
			};

			AnswerSetError lastError = AnswerSetError.ANS_IO_OK;

			if (locationType == AnswerSetLocationType.ANSWERSETLOCATION_FILE)
			{
				// A new file location is built from the name alone, so settings on the caller's
				// location such as save-all are not kept here.
				IAnswerSetLocation newFileLocation = new AnswerSetLocation_File(location.GetLocationName());

				// Check for existence of the answer file. If the answer set file does not exist, an error is reported.

				Utility.HDFileName answerFile = new Utility.HDFileName(newFileLocation.GetLocationName());

				if (answerFile.Exists())
				{
					answerSet._answerSetType = AnswerSetType.ANSWERSET_FILE_XML;
					answerSet._storage = new AnswerSetStorage_XML();
					answerSet._location = newFileLocation;

					// Open is given the caller's location, not newFileLocation, so any extra
					// settings it carries reach the storage.
					lastError = answerSet._storage.Open(location);
					// The storage decides the final type after Open, overriding the value set just
					// before it.
					answerSet._answerSetType = answerSet._storage.AnswerSetType;
					
					// The impact of adding this call to ClearModified, is that modifications in pre-existing answers before opening the answer sets will 
					// not be saved to the XML answer set.
					answerSet.IterateAnswerSet(new AnswerSetApplyDel(ClearModified), true);
				}
				else
				{
					lastError = AnswerSetError.ANS_IO_FILE_DOESNT_EXIST_ERROR;
				}

				// On failure the storage is kept but an empty memory collection is set and the
				// location type is cleared.
				if (lastError != AnswerSetError.ANS_IO_OK)
				{
					// Record the error and fall back to an empty memory answer collection
					if (answerSet != null)
					{
						// A storage-specific error takes priority over the generic failure code.
						if (answerSet._storage != null && answerSet._storage.GetLastError() != AnswerSetError.ANS_IO_OK)
						{
							lastError = answerSet._storage.GetLastError();
						}

						answerSet._answerCollection = new AnswerCollection();
						answerSet._locationType = AnswerSetLocationType.ANSWERSETLOCATION_NONE;
						answerSet._lastError = lastError;
					}
				}
			}
			else
			{
				// Locations other than files always start as an empty memory answer set.
				answerSet._storage = null;
				answerSet._answerCollection = new AnswerCollection();
			}

			if (errorNumber != null)
			{
				errorNumber.Value = (int)lastError;
			}

			return answerSet;
		}

		/// <summary>
		/// Create a memory answer set from XML.
		/// </summary>
		/// <param name="answerSetXml">Answer set serialized in XML.</param>
		/// <returns></returns>
		public static IAnswerSet CreateMemAnswerSet(string answerSetXml)
		{
			// Null is rejected before parsing, so a null string never reaches the XML reader.
			if (answerSetXml == null)
			{
				throw new System.ArgumentNullException("answerSetXml");
			}

			AnswerSetStorage_XML xmlStorage = new AnswerSetStorage_XML();
			AnswerXmlSerializer.DeserializeAnswerCollection(new System.IO.StringReader(answerSetXml), xmlStorage.GetMemLib());
			AnswerSet answerSet = new AnswerSet
			{
				_storage = xmlStorage,
				_answerCollection = new AnswerCollection()
			};
			
			// While _storage is set, iteration reads the parsed XML; answers are copied into
			// memory before the storage is dropped.
			answerSet.IterateAnswerSet<AnswerCollection>(new AnswerSetApplyDel<AnswerCollection>(CopyAnswer), answerSet._answerCollection, true);
			answerSet._storage = null;
			answerSet._locationType = AnswerSetLocationType.ANSWERSETLOCATION_NONE;
			// Copying marks every answer modified, so the flags are cleared afterward; otherwise a
			// fresh set would report IsModified as true.
			answerSet.IterateAnswerSet(new AnswerSetApplyDel(ClearModified), true);
			return answerSet;
		}

		/// <summary>
		/// Free an answer set.
		/// </summary>
		/// <param name="answerSet">The answer set to destroy.</param>
		public static void FreeAnswerSet(IAnswerSet answerSet)
		{
			var hdAnsSet = answerSet as AnswerSet;

			// Sets of other IAnswerSet types are ignored and not closed.
			if (hdAnsSet != null)
			{
				hdAnsSet.Close();
			}
		}

		/// <summary>
		/// Constructors are private for this concrete implementation of the IAnswerSet interface.
		/// </summary>
		private AnswerSet()
		{
			_answerSetType = AnswerSetType.ANSWERSET_NEW;
			_location = null;
			_locationType = AnswerSetLocationType.ANSWERSETLOCATION_NONE;
			_storage = null;
			_answerCollection = null;
			_isAnswerTableValid = false;
			_fileOptions = AnswerFileOptions.None;
			_title = String.Empty;
			_lastError = AnswerSetError.ANS_IO_OK;
		}

		#endregion

		#region Properties

		#region IAnswerSet Property Implements / Overrides

		/// <summary>
		/// IsModified
		/// </summary>
		public bool IsModified
		{
			get
			{
				Utility.BoolRef modified = new Utility.BoolRef();
				// Stops at the first dirty saveable answer; an empty set reports false.
				this.IterateAnswerSet(new AnswerSetApplyDel<Utility.BoolRef>(DoAnswersDirtyLibrary), modified, false);
			
				return modified.Value;
			}
		}

		#endregion IAnswerSet Property Implements / Overrides

		#endregion

		#region Iterators

		// Function used by iterator to mark if any answer is dirty
		private static void DoAnswersDirtyLibrary(Answer answer, Utility.BoolRef modified)
		{
			Utility.BoolRef modifiedpBool = modified; 

			// Once true, the result never goes back to false for later clean answers.
			if (modifiedpBool.Value)
			{
				return;
			}

			// Answers marked don't-save never count as modifications.
			if (!answer.IsDontSave)
			{
				modifiedpBool.Value = answer.IsDirty;
			}
		}

		#endregion Iterators

		#region Utilities

		/// <summary>
		/// Save the answer set.
		/// </summary>
		/// <returns>Answer set error if the save was unsuccessful.</returns>
		public AnswerSetError Save()
		{
			// A memory-only set has no place to save to and always fails; SaveAs is needed to give
			// it one.
			if (this._storage == null)
			{
				return AnswerSetError.ANS_IO_FAILED;
			}
			return this._storage.Save(false);
		}

		/// <summary>
		/// Save copy of answer set in a different location.
		/// </summary>
		/// <param name="type">Type of answer set being saved (file, DB, Java DB).</param>
		/// <param name="location">New answer set location.</param>
		/// <returns>Answer set status</returns>
		/// <remarks>
		/// This method copies all answers in the answer set. If the type and location are the
		/// same as the currently open answer set's, then Save is called. If the new type is not
		/// the same as the current type, the SaveAs creates a new XML answer set that handles the
		/// conversion. Changing the answer set to a differect type causes further changes and saves
		/// to be to the new location under new type.
		/// </remarks>
		public AnswerSetError SaveAs(AnswerSetType type, IAnswerSetLocation location)
		{
			// Check if we are really saving to the same location and type. If so, just do a "Save"
			if (_location != null  && _location.GetLocationType() == location.GetLocationType())
			{
				Utility.HDFileName savedLocationName	= new Utility.HDFileName(this._location.GetLocationName());
				Utility.HDFileName currentLocationName	= new Utility.HDFileName(location.GetLocationName());
		
				// On the same location the type is updated and a plain save follows, with no copy
				// made.
				if (savedLocationName == currentLocationName)
				{
					this._answerSetType			= type;
					// This needs a storage; with a location set, _storage is normally non-null
					// too.
					this._storage.AnswerSetType = type;
					return this.Save();
				}
			}

			// Create a new storage
			var newStorageXml = new AnswerSetStorage_XML();

			// Make a copy of the answer set in memory
			IterateAnswerSet<AnswerCollection>(new AnswerSetApplyDel<AnswerCollection>(CopyAnswer), newStorageXml.GetMemLib(), true);

			// Copy the title
			newStorageXml.Title = _storage != null ? _storage.Title : _title;

			AnswerSetLocation_File newLocation;
			
			// Only file locations are supported; other types fail after the copy, which is then
			// thrown away.
			switch (location.GetLocationType())
			{
				case AnswerSetLocationType.ANSWERSETLOCATION_FILE:
					// Make a new location object containing the specifed newLocation.
					newLocation = new AnswerSetLocation_File(location.GetLocationName());
					break;

				default:
					return AnswerSetError.ANS_IO_FAILED;
			}

			// Do a save as on the new storage object
			AnswerSetError saveStatus = newStorageXml.SaveAs(type, newLocation);
			
			// State changes only after a successful write.
			if (saveStatus == AnswerSetError.ANS_IO_OK)
			{
				// The save was successful, so get rid of the old storage object
				// and move the new stuff into place

				if (_answerSetType == AnswerSetType.ANSWERSET_NEW)
				{
					// Memory answer collection will be the storage. Clear the old stuff out.
					_answerCollection.Clear();
				}
				
				if (_storage != null)
				{
					_storage.Close();
					_storage = null;
				}
				
				_location = newLocation;
				_storage = newStorageXml;

				_answerSetType = type;
				_locationType = location.GetLocationType();
			}//IF Save of answerSetStorage to SaveAs location was successful

			return saveStatus;
		}


		/// <summary>
		/// Close an answer set.
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// Does not save answer set. Calling code must call one of the Save methods first.
		/// </remarks>
		public AnswerSetError Close()
		{
			_title = String.Empty;

			// Close the storage object
			if (this._storage != null)
			{
				_storage.Close();
				_storage = null;
			}

			// Get rid of the memory answer collection we were using instead
			// of a storage object
			if (this._answerCollection != null)
			{
				this._answerCollection.Clear();
				this._answerCollection = null;
			}

			// If there was a location, forget it
			if (this._location != null)
			{
				// Get the old name
				string oldname = _location.GetLocationName();

				this._location = null;

				// Delete the file if it is to be deleted on close
				if (!String.IsNullOrEmpty(oldname))
				{
					// The file is deleted only when the DeleteOnClose flag is set.
					if ((_fileOptions & AnswerFileOptions.DeleteOnClose) == AnswerFileOptions.DeleteOnClose)
					{
						if (System.IO.File.Exists(oldname))
						{
							System.IO.File.Delete(oldname);
						}
					}
				}
			}

			return AnswerSetError.ANS_IO_OK;
		}

		/// <summary>
		/// Get the last error recorded by the implementation.
		/// </summary>
		/// <returns>The last error.</returns>
		public AnswerSetError GetLastError()
		{
			// With storage open, the storage's error takes priority over the error stored on this
			// set.
			return (_storage == null ? _lastError : _storage.GetLastError());
		}

		#endregion Utilities

		#region Answer Utilities

		/// <summary>
		/// Get an answer in the answer set.
		/// </summary>
		/// <param name="name">The name of the answer.</param>
		/// <param name="valType">The value type of the answer.</param>
		/// <returns>The answer if it exists, else null.</returns>
		public Answer GetAnswer(string name, ValType valType)
		{
			Answer answer = null;

			if (_storage == null)
			{
				// Asking for a missing answer creates an unanswered one and inserts it, so lookups
				// grow the set.
				var ansKey		= new AnswerKey(name, valType, false);

				answer			= this._answerCollection.Find(ansKey);

				if (answer == null)
				{
					Value answerValue = new UnansweredValue();
				
					answer = new Answer(name, valType, answerValue);

					if (this._answerCollection.Insert(answer) == null)
					{
						answer = null;
					}
					// A new entry makes the cached index table stale.
					this._isAnswerTableValid = false;
				}
			}
			else
			{
				answer = _storage.GetAnswer(name, valType);
			}


			//  Ensure multiple choice variable names in value are properly mangled.
			answer?.UpdateMCValVarNames(name);


			return answer;
		}

		/// <summary>
		/// Get an answer by index.
		/// </summary>
		/// <param name="index">0 based index of the answer to get.</param>
		/// <returns>The answer if index valid, else null.</returns>
		public Answer GetAnswer(int index)
		{
			// Indexes follow dictionary enumeration order, which can change after answers are
			// added or removed.
			this.InitAnswerTable();

			// An index outside 0 to Count-1 gives null rather than throwing.
			if (index >= this._answerTable.Count || index < 0)
			{
				return null;
			}

			// Return the answer from the answer table for the index.
			return this.GetAnswer(this._answerTable[index].Name, this._answerTable[index].ValueType);
		}

		/// <summary>
		/// Gets the number of answers in the answer set.
		/// </summary>
		/// <returns>The number of answers in the answer set.</returns>
		public int GetAnswerCount()
		{
			this.InitAnswerTable();
			return this._answerTable.Count;
		}

		/// <summary>
		/// "Overlays" the answer set (thisAnsSet) with a passed in answer set (answerSet).
		/// Makes new answers from the answerSet and inserts them into this answer set.
		/// Marks answers in the original answerSet as "dontsave" if flag is set.
		/// "Dontsave" answers will not be saved.
		/// </summary>
		/// <param name="answerSet">An answer set to be copied into this answer set.</param>
		/// <param name="markDontSave">Mark the original answers as "dontsave".</param>
		public void OverlayAnswers(IAnswerSet answerSet, bool markDontSave = false)
		{
			if (answerSet != null)
			{
				if (markDontSave)
				{
					// The source set is marked before copying so the copies also get the
					// don't-save flag.
					answerSet.IterateAnswerSet(new AnswerSetApplyDel(MarkDontSave), true);
				}

				AnswerCollection directAnsMem;

				if (this._storage == null)
				{
					directAnsMem = this._answerCollection; // Answer Set is Memory
				}
				else
				{
					directAnsMem = _storage.GetMemLib(); // memLib is the XML library
				}

				// Copying replaces a value only when it differs, and marks it modified.
				answerSet.IterateAnswerSet(new AnswerSetApplyDel<AnswerCollection>(CopyAnswer), directAnsMem, true);

				this._isAnswerTableValid = false;
			}
		}

		/// <summary>
		/// Adds or updates an answer in the answer set.
		/// </summary>
		/// <param name="answer">The answer to add or update.</param>
		public void AddOrUpdateAnswer(Answer answer)
		{
			if (answer == null)
			{
				return;
			}
			// The answer object itself is stored rather than a copy; the index table is marked
			// stale afterward.
			var collection = _storage == null ? _answerCollection : _storage.GetMemLib();
			if (collection.ContainsKey(answer.Key))
			{
				collection[answer.Key] = answer;
			} else
			{
				collection.Add(answer.Key, answer);
			}
			this._isAnswerTableValid = false;
		}

		/// <summary>
		/// Iterates the set of answers in an answer set.
		/// </summary>
		/// <param name="answerSetApplyDel">Delegate method to apply to each answer in the set.</param>
		/// <param name="allAnswers">True to apply method over all answers, else only to unanswered answers.</param>
		public void IterateAnswerSet(AnswerSetApplyDel answerSetApplyDel, bool allAnswers)
		{
			// The memory path ignores allAnswers and always visits every answer.
			if (_storage == null)
			{
				if (_answerCollection != null)
				{
					_answerCollection.Apply(answerSetApplyDel);
				}
			}
			else
			{
				_storage.IterateAnswerSet(answerSetApplyDel, allAnswers);
			}
		}

		/// <summary>
		/// Iterates the set of answers in an answer set.
		/// </summary>
		/// <param name="answerSetApplyDel">Delegate method to apply to each answer in the set.</param>
		/// <param name="obj">General purpose object that the delegate method can operate upon.</param>
		/// <param name="allAnswers">True to apply method over all answers, else only to unanswered answers.</param>
		public void IterateAnswerSet<T>(AnswerSetApplyDel<T> answerSetApplyDel, T obj, bool allAnswers)
		{
			if (_storage == null)
			{
				if (_answerCollection != null)
				{
					_answerCollection.Apply<T>(answerSetApplyDel, obj);
				}
			}
			else
			{
				_storage.IterateAnswerSet<T>(answerSetApplyDel, obj, allAnswers);
			}
		}

		/// <summary>
		/// Returns XML for the answer set. This XML will conform to the schema specified in EvmeDex.Platform.Answers.AnswerSet_2009.xsd.
		/// </summary>
		/// <returns></returns>
		public string GetXML()
		{
			var memAnswerStorage = new AnswerSetStorage_XML();

			// A temporary storage copy is serialized so the XML is produced the same way in both
			// storage modes.
			IterateAnswerSet<AnswerCollection>(new AnswerSetApplyDel<AnswerCollection>(CopyAnswer), memAnswerStorage.GetMemLib(), true);

			return memAnswerStorage.GetXML();
		}

		#endregion

		#region Static Utilities

		private static void MarkDontSave(Answer answer)
		{
			answer.SetDontSave();
		}

		private static void ClearModified(Answer answer)
		{
			answer.ClearModified();
		}

		private static void CopyAnswer(Answer sourceAnswer, AnswerCollection answerCollection)
		{
			Value existingValue;

			// The value is copied so later edits to the target do not change the source answer.
			var newValue = sourceAnswer.GetValue().ValueCopy(); // from source
			
			// An answer with a null value, used only as a key by name and type.
			var keyAnswer = new Answer(sourceAnswer.Name, sourceAnswer.ValueType, null); // for locating the answer
			
			Answer memberAnswer = answerCollection.Find(keyAnswer);
			
			if (memberAnswer != null)
			{
				// already have this answer in target
				
				existingValue = memberAnswer.GetValuePtr(null);
				
				// An identical value leaves the modified flag alone, so re-overlaying the same
				// answers does not dirty the set.
				if (Value.AreValuesDifferent(newValue, existingValue))
				{
					// new value is different from old: use new and mark as modified
					
					memberAnswer.SetRawValue(newValue);
					memberAnswer.SetModified(true);
				}

				// The don't-save flag is set but never cleared, so a target already marked stays
				// marked.
				if (sourceAnswer.IsDontSave)
				{
					memberAnswer.SetDontSave();
				}
				memberAnswer.IsUserExtendible = sourceAnswer.IsUserExtendible;
			}

			// an answer of this name and type did not already exist in the answer collection
			else
			{
				// not already have this answer in target
				
				memberAnswer = new Answer(sourceAnswer.Name, sourceAnswer.ValueType, newValue);
				
				memberAnswer.SetModified(true);

				if (sourceAnswer.IsDontSave)
				{
					memberAnswer.SetDontSave();
				}
				memberAnswer.IsUserExtendible = sourceAnswer.IsUserExtendible;
				answerCollection.Insert(memberAnswer);
			}
		}

		/// <summary>
		/// Iterates through the answer in AnswerSet to create answer table. 
		/// </summary>
		private void InitAnswerTable()
		{
			// The table is rebuilt only when stale; code adding answers must set
			// _isAnswerTableValid to false.
			if (!this._isAnswerTableValid)
			{
				if (this._answerTable == null)
				{
					this._answerTable = new System.Collections.Generic.List<AnswerTableEntry>();
				}

				if (this._answerTable.Count > 0)
				{
					this._answerTable.Clear();
				}
				this.IterateAnswerSet<AnswerSet>(new AnswerSetApplyDel<AnswerSet>(AddToAnswerTable), this, true);
				this._isAnswerTableValid = true;
			}
		}

		/// <summary>
		/// Iterator Method for creating answer table.
		/// </summary>
		/// <param name="answer">The answer max pass down.</param>
		/// <param name="answerSet">The answer set.</param>
		private static void AddToAnswerTable(Answer answer, AnswerSet answerSet)
		{
			answerSet._answerTable.Add(new AnswerTableEntry(answer.Name, answer.ValueType));
		}

		#endregion
	}
}
