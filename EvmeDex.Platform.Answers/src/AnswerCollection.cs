using System.Collections.Generic;

namespace EvmeDex.Platform.Answers
{
	/// <summary>
	/// Dictionary collection of answers in an answer set.
	/// </summary>
	public class AnswerCollection : Dictionary<AnswerKey, Answer>
	{
		/// <summary>
		/// Title and Version start empty rather than null so serializing a fresh collection needs
		/// no null checks.
		/// </summary>
		public AnswerCollection()
		{
			this.Title = string.Empty;
			this.Version = string.Empty;
		}

		#region Properties

		/// <summary>
		/// Title of Interview.
		/// </summary>
		public string Title
		{
			get;
			set;
		}

		/// <summary>
		/// EvmeDex "Built With" version.
		/// </summary>
		public string Version
		{
			get;
			set;
		}

		#endregion


		#region Find

		/// <summary>
		/// Searches for an answer, keyed by name and type.
		/// </summary>
		/// <param name="ansKey">Answer key (answer name/type).</param>
		/// <returns>Pointer to the answer if it exists, null if not.</returns>
		public Answer Find(AnswerKey ansKey)
		{
			Answer answer;

			// A missing key gives null instead of the KeyNotFoundException the dictionary indexer
			// would throw.
			if (!this.TryGetValue(ansKey, out answer))
			{
				return null;
			}
			return answer;
		}

		/// <summary>
		/// Searches for an answer, keyed by name and type.
		/// </summary>
		/// <param name="answer">Answer to find.</param>
		/// <returns>Pointer to the answer if it exists, null if not.</returns>
		public Answer Find(Answer answer)
		{
			Answer found;

			if (!this.TryGetValue(answer.Key, out found))
			{
				return null;
			}
			return found;
		}

		#endregion

		#region Insert

		/// <summary>
		/// Inserts an answer into the collection.
		/// </summary>
		/// <param name="answer">The answer to insert.</param>
		/// <returns>The answer, if successful, else null.</returns>
		/// <remarks>
		/// The answer itself is stored, replacing any answer with the same key.
		/// </remarks>
		public Answer Insert(Answer answer)
		{
			// The indexer replaces any existing entry under the same key, unlike Add, which throws
			// on a duplicate key.
			this[answer.Key] = answer;
			return answer;
		}
		#endregion

		#region Iteration methods

		/// <summary>
		/// Apply an answer set iteration method to answers in the collection.
		/// </summary>
		/// <param name="ap">Method delegate.</param>
		public void Apply(AnswerSetApplyDel ap)
		{
			// The delegate must not add or remove entries, since changing a Dictionary while
			// enumerating it throws InvalidOperationException.
			foreach (KeyValuePair<AnswerKey, Answer> entry in this)
			{
				ap(entry.Value);
			}
		}

		/// <summary>
		/// Apply an answer set iteration method to answers in the collection.
		/// </summary>
		/// <param name="ap">Method delegate.</param>
		/// <param name="obj">object supporting typed iteration.</param>
		public void Apply<T>(AnswerSetApplyDel<T> ap, T obj)
		{
			foreach (KeyValuePair<AnswerKey, Answer> entry in this)
			{
				ap(entry.Value, obj);
			}
		}
		#endregion

		/// <summary>
		/// Reset the collection attributes in to a default state.
		/// </summary>
		public void Reset()
		{
			// Clearing answers alone leaves the old title and version attached, so all three are
			// reset together.
			this.Clear();
			this.Title = string.Empty;
			this.Version = string.Empty;
		}
	}
}
