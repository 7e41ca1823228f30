namespace EvmeDex.Platform.Utility {
	/// <summary>
	/// A mutable holder for a reference-typed value, so that the value can be
	/// replaced by code that was only handed the holder.
	/// </summary>
	public class ClassRef<T> where T : class {
		/// <summary>
		/// The holder lets a callee replace the value its caller sees, even from lambdas or async
		/// methods, which cannot take ref parameters.
		/// </summary>
		public T Value { get; set; }

		public ClassRef() {
		}

		public ClassRef(T val) {
			this.Value = val;
		}
	}


	/// <summary>
	/// For now, a sugar class to help with setting string references.
	/// </summary>
	public class StringRef : ClassRef<string> {

		public StringRef() {
		}
	}
}  //  End namespace
