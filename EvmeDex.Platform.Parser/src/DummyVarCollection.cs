/*
 * Keeps variable entries in memory behind the IVarCollection contract. The list is created on the
 * first AddItem with a default capacity of 80. DeleteAllItems drops the list, so the next add
 * creates a new one. _currItem is the count reported to callers and the slot for the next add.
 * Each public member except the error getters first resets the error code, so HasError and
 * GetErrorText describe only the most recent call. Read and Write clear the error and report
 * success.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
	public class DummyVarCollection : IVarCollection
	{
		const int DEF_COLLECTION_SIZE = 80;

		int _numDefItems;

       
        public static IVarCollection Create()
        {
            return new DummyVarCollection(DEF_COLLECTION_SIZE);
        }
        
		internal DummyVarCollection(int numDefItems = DEF_COLLECTION_SIZE)
		{
            _numDefItems = numDefItems;
            _vars = null;
            _currItem = 0;
        }


        int _currItem;
        /// <summary>
        /// Stays null until the first AddItem, so GetItem on a new or cleared collection reports an
        /// index out of range.
        /// </summary>
        List<VarCollItem> _vars;

        private bool WriteXmlHvcFile(string path)
        {
            return true;
        }

		class VarCollItem 
		{
			string _varName;
			string _encodedVarName;
			AnswerTypeID _ansTypeID;
			string _anyAttributes;

			public VarCollItem()
			{
				_varName = string.Empty;
				_encodedVarName = string.Empty;
				_ansTypeID = AnswerTypeID.TEXT_TYPE;
				_anyAttributes = string.Empty;
			}

			public VarCollItem(string varName, string encodedVarName, AnswerTypeID ansTypeID, string anyAttributes)
			{
				_varName = varName;
				_encodedVarName = encodedVarName;
				_ansTypeID = ansTypeID;
				_anyAttributes = anyAttributes;
			}

			public string GetVarName() {return _varName;}
			public string GetEncodedVarName() {return _encodedVarName;}
			public AnswerTypeID GetAnsTypeID() {return _ansTypeID;}
			public string GetAnyAttributes() {return _anyAttributes; }
		}

		VarCollError _errorCode;
        string _xmlParseError = string.Empty;
        string _errorText = string.Empty;

		/// <summary>
		/// Resets the code and the XML parse message but not _errorText.
		/// </summary>
		void ClearError()
		{
			_errorCode = VarCollError.VCE_NONE;
            _xmlParseError = string.Empty;
        }

		// property accessors
        public override bool GetItem(int index, out string varName, out string encodedVarName, out AnswerTypeID ansTypeID)
        {
            ClearError();

            // An out-of-range index sets empty names and NO_TYPE, and the call returns false.
            // After two adds, index 2 fails while 0 and 1 succeed.
            if (_vars == null || index < 0 || index >= _vars.Count) 
            {
				_errorCode = VarCollError.VCE_INDEX_OUT_OF_RANGE;
				varName = string.Empty;
				encodedVarName = string.Empty;
				ansTypeID = AnswerTypeID.NO_TYPE;

			}
			else 
			{
                VarCollItem varItem = _vars[index];
				// Names are passed through Util.Clip with limits of 100 for the name and 300 for
				// the encoded name.
				varName =Util.Clip(varItem.GetVarName(), 100);
				encodedVarName = Util.Clip(varItem.GetEncodedVarName(), 300);
				ansTypeID = varItem.GetAnsTypeID();
			}

			return !HasError();
		}

        public override bool GetCount(out int count)
        {
            ClearError();
            // Returns 0 before any add and after DeleteAllItems.
            count = _currItem;
            return true;
        }

        // member methods
        public override bool AddItem(string varName, string encodedVarName, AnswerTypeID ansTypeID)
        {
            ClearError();

            if (_vars == null)
            {
                _vars = new List<VarCollItem>(_numDefItems);
                _currItem = 0;
            }

            if (_vars == null)
            {
                _errorCode = VarCollError.VCE_OUT_OF_MEMORY;
            }
            else
            {
                // New items always get an empty attribute string.
                VarCollItem pItem = new VarCollItem(varName, encodedVarName, ansTypeID, string.Empty);
                if (pItem == null)
                {
                    _errorCode = VarCollError.VCE_OUT_OF_MEMORY;
                }
                else
                {
                    // Writes into an existing slot at _currItem if one exists, otherwise appends,
                    // then advances the count.
                    if (_currItem < _vars.Count)
                        _vars[_currItem] = pItem;
                    else
                        _vars.Add(pItem);

                    _currItem++;
                }
            }

			return !HasError();
		}

        public override void DeleteAllItems()
        {
            ClearError();

			if (_vars != null) 
			{
                _vars.Clear();
                _vars = null;
                _currItem = 0;
			}
		}

		// file I/O
        public override bool Write(string path)
        {
            ClearError();
            return WriteXmlHvcFile(path);
		}

		public override bool Read(string path)
        {
            ClearError();
            return true;
		}

		// Error Info
        public override bool HasError()
        {
            return _errorCode != VarCollError.VCE_NONE;
        }

        public override VarCollError GetError()
        {
            return _errorCode;
        }

		public override string GetErrorText()
		{
            // Maps each error code to a message. A parse error returns the stored parse text, and
            // VCE_NONE or any other code gives an empty string.
            switch (_errorCode) 
			{
				case VarCollError.VCE_INDEX_OUT_OF_RANGE: 
					return "Variable collection index is out of range.";

                case VarCollError.VCE_OUT_OF_MEMORY:
					return "Out of memory.";

				case VarCollError.VCE_CANNOT_OPEN_FILE:
					return "Failed to open variable collection file.";

				case VarCollError.VCE_FAILED_TO_WRITE_FILE:
					return "Failed to write variable collection file.";

				case VarCollError.VCE_FAILED_TO_READ_FILE:
					return "Failed to read variable collection file.";

				case VarCollError.VCE_XML_PARSER_NOT_AVAILABLE:
                    return "The Microsoft XML component (MSXML) version 6 or higher is not available.";

				case VarCollError.VCE_XML_PARSE_ERROR:
                    return _xmlParseError;
            }

			return string.Empty;
		}
	}
}
