/*
 * Holds one XML attribute as four strings (prefix, local name, namespace URI and value) that can
 * only be set through the constructors, and compares attributes by value. The instance Equals does
 * the field comparison, and the static Equals and both operators route through it so that null
 * operands are handled in one place.
 */
using System;

namespace EvmeDex.Platform.Utility
{
	public class UnknownXmlAttribute: IEquatable<UnknownXmlAttribute>
	{
		/// <summary>
		/// Attributes without prefixes exist in the no namespace.
		/// </summary>
		public UnknownXmlAttribute(String localName, string value)
		{
			// Every argument that is null becomes String.Empty, so none of the four properties is
			// ever null and Equals can compare them with == directly.
			this.Prefix = String.Empty;
			this.LocalName = localName ?? String.Empty;
			this.NamespaceUri = String.Empty;
			this.Value = value ?? String.Empty;
		}

		/// <summary>
		/// Even with a prefix, this form leaves the namespace URI empty; only the four-argument
		/// constructor sets it.
		/// </summary>
		public UnknownXmlAttribute(String prefix, String localName, String value)
		{
			this.Prefix = prefix ?? String.Empty;
			this.LocalName = localName ?? String.Empty;
			this.NamespaceUri = String.Empty;
			this.Value = value ?? String.Empty;
		}

		public UnknownXmlAttribute(
			String prefix, String localName, String namespaceUri, String value)
		{
			this.Prefix = prefix ?? String.Empty;
			this.LocalName = localName ?? String.Empty;
			this.NamespaceUri = namespaceUri ?? String.Empty;
			this.Value = value ?? String.Empty;
		}

		public String Prefix { get; private set; }
		public String LocalName { get; private set; }
		public String NamespaceUri { get; private set; }
		public String Value { get; private set; }

		public override bool Equals(Object obj)
		{
			// The as-cast turns any object that is not an UnknownXmlAttribute into null, which the
			// typed overload answers with false.
			return Equals(obj as UnknownXmlAttribute);
		}

		public bool Equals(UnknownXmlAttribute other)
		{
			// other can be null since it is a reference type
			if ((object)other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			return this.Prefix == other.Prefix && this.LocalName == other.LocalName &&
				this.NamespaceUri == other.NamespaceUri && this.Value == other.Value;
		}

		public override int GetHashCode()
		{
			// Only prefix and local name are hashed; attributes that Equals accepts always share
			// both, so their hashes agree. Prefix "p" with name "ab" and prefix "pa" with name "b"
			// hash alike, but Equals still tells them apart.
			return (Prefix + LocalName).GetHashCode();
		}

		public static bool Equals(UnknownXmlAttribute a, UnknownXmlAttribute b)
		{
			if ((object)a != null)
				return a.Equals(b);
			// Reached only when a is null, so two nulls count as equal.
			return (object)b == null;
		}

		public static bool operator ==(UnknownXmlAttribute a, UnknownXmlAttribute b)
		{
			return Equals(a, b);
		}

		public static bool operator !=(UnknownXmlAttribute a, UnknownXmlAttribute b)
		{
			return !Equals(a, b);
		}
	}
}
