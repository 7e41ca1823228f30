using System;

namespace EvmeDex.Platform.SourceControl {

	/// <summary>
	/// An identity, which consists of a provider identifier and information the provider needs. 
	/// </summary>
	/// <remarks>
	/// Identifiers are unique across providers. It may be helpful to use the fully-qualified .NET type 
	/// name for a source control provider as its identifier.
	/// </remarks>
	public sealed class SourceControlIdentity : ISourceControlIdentity, IEquatable<SourceControlIdentity> {
		#region Construction

		/// <summary>
		/// Creates a new instance with the specified identifier and specifier.
		/// </summary>
		/// <param name="identifier">The identifier with which to initialize this instance.</param>
		/// <param name="specifier">The specifier with which to initialize this instance.</param>
		public SourceControlIdentity(string identifier,	string specifier) {
			// Null becomes empty text so that Equals, GetHashCode and ToString never meet null;
			// (null, "x") therefore equals ("", "x").
			Identifier = identifier ?? string.Empty;
			Specifier = specifier ?? string.Empty;
		}

		/// <summary>
		/// Creates a new instance as a copy of the specified identity.
		/// </summary>
		/// <param name="identity">The identity from which to create the new instance.</param>
		public SourceControlIdentity(ISourceControlIdentity identity) {
			Identifier = identity.Identifier ?? string.Empty;
			Specifier = identity.Specifier ?? string.Empty;
		}

		#endregion


		#region Properties

		public string Identifier { get; private set; }

		public string Specifier { get; private set; }

		#endregion


		#region Operations

		public bool Equals(SourceControlIdentity other) {
			if (other == null) {
				return false;
			}

			if (ReferenceEquals(this, other)) {
				return true;
			}

			// String.Equals compares ordinally and case-sensitively, so "Git" and "git" are
			// different identifiers.
			if (!Identifier.Equals(other.Identifier)) {
				return false;
			}

			if (!Specifier.Equals(other.Specifier)) {
				return false;
			}

			return true;
		}

		public override bool Equals(object obj) {
			// Other ISourceControlIdentity implementations with the same parts compare unequal
			// here, because the cast yields null.
			return Equals(obj as SourceControlIdentity);
		}

		public override int GetHashCode() {
			// Both parts feed the hash, so identities that Equals matches always hash alike.
			return Identifier.GetHashCode() ^ Specifier.GetHashCode();
		}

		public override string ToString() {
			// Identifier "git" and specifier "repo" print as "git:repo".
			return Identifier + ":" + Specifier;
		}

		#endregion
	}
}
