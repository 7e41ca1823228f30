using System.Linq;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Answers {
	#region IAnswerSet interface.

	/// <summary>This is the interface to the Answer Set.
	/// </summary>
	public interface IAnswerSet {
		/// <summary>True if the answer set has been changed since it was opened/saved.</summary>
		bool IsModified { get; }

		/// <summary>Saves the answer set.
		/// </summary>
		AnswerSetError Save();
		/// <summary>Saves the answer set to a new location.
		/// </summary>
		AnswerSetError SaveAs(AnswerSetType type, IAnswerSetLocation location);

		/// <summary>Closes the answer set.
		/// </summary>
		AnswerSetError Close();

		/// <summary>Gets the last error that happened.
		/// </summary>
		AnswerSetError GetLastError();

		/// <summary>Get's the answer value on the answer name provided.  Inputs
		/// the name of the answer and it's type to return the answer.
		/// </summary>
		Answer GetAnswer(string name, ValType valType);

		/// <summary>Get's the answer value at a specified index.
		/// </summary>
		Answer GetAnswer(int index);

		/// <summary>Get's the count of answer values.
		/// </summary>
		int GetAnswerCount();

		/// <summary>Takes a overlay answer set and applies the values to the current answer set.
		/// </summary>
		void OverlayAnswers(IAnswerSet answerSet, bool markDontSave = false);

		/// <summary>Adds or updates the specified answer.  Will overlay the existing answer
		/// if it's already there.
		/// </summary>
		void AddOrUpdateAnswer(Answer answer);

		/// <summary>Iterates through the answer set, calling the specified callback.  Will iterate through all answers, or just top
		/// level answers based upon the flag that gets passed in.
		/// </summary>
		void IterateAnswerSet(AnswerSetApplyDel answerSetApplyDel, bool allAnswers);

		/// <summary>This iterates through the answer set, calling the specified callback and including a custom value with each call.
		/// The custom value gets passed as the second argument to the callback.  Will iterate through all answers, or just top level
		/// answers based upon the flag passed in.
		/// </summary>
		void IterateAnswerSet<T>(AnswerSetApplyDel<T> answerSetApplyDel, T obj, bool allAnswers);

		/// <summary>Gets the answer set XML.
		/// </summary>
		string GetXML();
	}
	#endregion

	#region IAnswerSetStorage interface.
	/// <summary>
	/// This interface defines the AnswerSet type.
	/// </summary>
	public interface IAnswerSetStorage {
		/// <summary>
		/// Opens the answer set at the given location.
		/// </summary>
		/// <param name="location">
		/// The location of the answer set.
		/// </param>
		AnswerSetError Open(IAnswerSetLocation location);

		/// <summary>Closes an answer set session.
		/// </summary>
		AnswerSetError Close();

		/// <summary>
		/// Without an argument this passes false, which the location contract pairs with top-level
		/// answers only. A C# default argument is fixed into each caller when that caller is
		/// compiled. Changing it here affects only callers that are rebuilt.
		/// </summary>
		AnswerSetError Save(bool saveAllAnswers = false);

		/// <summary>Saves the answer set to a new location.
		/// </summary>
		AnswerSetError SaveAs(AnswerSetType type, IAnswerSetLocation location);

		/// <summary>
		/// Gets the last error resulting from a call to close, save or open an answer set.
		/// </summary>
		AnswerSetError GetLastError();

		/// <summary>
		/// Returns the the specified answer.
		/// </summary>
		Answer GetAnswer(string name, ValType valType);

		/// <summary>Iterates the answers in the answer set, calling a user callback function for each one found.
		/// </summary>
		void IterateAnswerSet(AnswerSetApplyDel answerSetApplyDel, bool allAnswers);

		/// <summary>
		/// Same as IterateAnswerSet above, but with an extra value that
		/// is passed to the user callback function for each answer.
		/// </summary>
		void IterateAnswerSet<T>(AnswerSetApplyDel<T> answerSetApplyDel, T obj, bool allAnswers);

		/// <summary>
		/// Get the current answer collection.
		/// </summary>
		AnswerCollection GetMemLib();

		/// <summary>
		/// The title of the answer set.
		/// </summary>
		string Title { get; set; }

		/// <summary>
		/// Gets or sets the answer set type.
		/// </summary>
		AnswerSetType AnswerSetType { get; set; }

	}
	#endregion
}
