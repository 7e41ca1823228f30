/*
 * Defines the contract for a list of named variables, each with an encoded name and an answer
 * type. The members report success as a bool, and callers read failures through an error code and
 * its text. AllVariables builds on GetCount and GetItem, so any implementation gets it without
 * extra code.
 */
using System.Collections.Generic;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
	public abstract class IVarCollection
	{
		public enum AnswerTypeID
		{
			NO_TYPE,
			TEXT_TYPE,
			NUMBER_TYPE,
			DATE_TYPE,
			IMAGE_TYPE,
			TRUE_FALSE_TYPE,
			MULTCHOICE_TYPE,
			RECORD_TYPE,
			TEXT_LIST_TYPE,
			NUMBER_LIST_TYPE,
			DATE_LIST_TYPE,
			TRUE_FALSE_LIST_TYPE,
			RECORD_LIST_TYPE,
		};

		public enum VarCollError
		{
			VCE_NONE,
			VCE_INDEX_OUT_OF_RANGE,
			VCE_OUT_OF_MEMORY,
			VCE_CANNOT_OPEN_FILE,
			VCE_FAILED_TO_WRITE_FILE,
			VCE_FAILED_TO_READ_FILE,
			VCE_XML_PARSER_NOT_AVAILABLE,
			VCE_XML_PARSE_ERROR
		};

		// property accessors
		public abstract bool GetItem(int index, out string varName, out string encodedVarName, out AnswerTypeID ansTypeID);
		public abstract bool GetCount(out int count);

		/// <summary>
		/// AllVariables is a collection of all variables in this collection.
		/// </summary>
		public IEnumerable<VariableDependency> AllVariables
		{
			get
			{
				int count;
				GetCount(out count);

				// A new list is built on every read of the property. The bool results of GetCount
				// and GetItem are ignored, so an entry that fails still adds whatever out values
				// GetItem set.
				var result = new List<VariableDependency>(count);

				for (int i=0; i<count; i++)
				{
					string varName, encodedVarName;
					AnswerTypeID ansTypeID;

					GetItem(i, out varName, out encodedVarName, out ansTypeID);

					result.Add(new VariableDependency(varName, ansTypeID));
				}

				return result;
			}
		}

		// member methods
		public abstract bool AddItem(string varName, string encodedVarName, AnswerTypeID ansTypeID);
		public abstract void DeleteAllItems();

		// file I/O
		public abstract bool Write(string path);
		public abstract bool Read(string path);

		// Error info
		public abstract bool HasError();
		public abstract VarCollError GetError();
		public abstract string GetErrorText();
	}
}
