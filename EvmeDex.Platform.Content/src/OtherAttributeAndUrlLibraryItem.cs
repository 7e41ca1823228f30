using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Logging;
using System.Xml;
using System.Xml.Linq;
using Validation;

namespace EvmeDex.Platform.Content
{
    /// <summary>
    /// Defines an equility object for <see cref="System.Xml.Linq.XAttribute"/> that only compares
    /// prefix, local name and namespace URI.
    /// </summary>
    public class OtherAttribute : IEquatable<OtherAttribute>
    {
        #region Constructors

        /// <summary>
        /// Prefix and namespace URI default to empty strings rather than null, so an attribute
        /// built here equals one built with explicit empty prefix and namespace.
        /// </summary>
        public OtherAttribute(string localName, string value)
            : this(String.Empty, localName, String.Empty, value)
        { }

        public OtherAttribute(string prefix, string localName, string value)
            : this(prefix, localName, String.Empty, value)
        { }

        /// <summary>
        /// Values are stored as given, including null; equality and hashing then compare those
        /// nulls as they stand.
        /// </summary>
        public OtherAttribute(string prefix, string localName, string namespaceUri, string value)
        {
            Prefix = prefix;
            LocalName = localName;
            NamespaceUri = namespaceUri;
            Value = value;
        }

        /// <summary>
        /// Copies all four members, so the copy is equal to the source and also carries its value.
        /// </summary>
        public OtherAttribute(OtherAttribute otherAttribute)
        {
            if (otherAttribute == null)
                throw new ArgumentNullException(nameof(otherAttribute));

            Prefix = otherAttribute.Prefix;
            LocalName = otherAttribute.LocalName;
            NamespaceUri = otherAttribute.NamespaceUri;
            Value = otherAttribute.Value;
        }

        #endregion

        /// <summary>
        /// Any object that is not an OtherAttribute, including null, is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherAttribute = obj as OtherAttribute;
            if (otherAttribute == null)
            {
                return false;
            }

            return Equals(otherAttribute);
        }

        /// <summary>
        /// Hashes prefix, local name and namespace URI but not Value, matching Equals.
        /// Concatenation means ("a", "bc") and ("ab", "c") share a hash, which is allowed because
        /// Equals still tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return (Prefix + LocalName + NamespaceUri).GetHashCode();
        }

        #region Properties

        public string Prefix { get; }

        public string LocalName { get; }

        public string NamespaceUri { get; }

        public string Value { get; }

        #endregion

        #region IEquatable<OtherAttribute> Support

        /// <summary>
        /// Value is ignored, so two attributes with the same qualified name and different values
        /// count as duplicates in sets and dictionaries.
        /// </summary>
        public bool Equals(OtherAttribute other)
        {
            return (
                other != null
                && this.Prefix == other.Prefix
                && this.LocalName == other.LocalName
                && this.NamespaceUri == other.NamespaceUri
                );
        }

        #endregion
    }

    /// <summary>
    /// Defines a Library Item containing a file URL.
    /// </summary>
    public sealed class UrlLibraryItem : LibraryItem
    {
        Uri _uri;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the UrlItem class.
        /// </summary>
        /// <param name="title">Title to be used for the library item as listed in a library manager.</param>
        /// <param name="uri">Uri to the object that is the subject of the Library Item.</param>
        public UrlLibraryItem(string title, Uri uri)
            : this(title, string.Empty, false, uri)
        {
        }

        /// <summary>
        /// Initializes a new instance of the UrlItem class.
        /// </summary>
        /// <param name="title">Title to be used for the library item as listed in a library manager.</param>
        /// <param name="description">Description to be used for the library item as listed in a library manager.</param>
        /// <param name="uri">Uri of the object that is the subject of the Library Item.</param>
        public UrlLibraryItem(string title, string description, Uri uri)
            : this(title, description, false, uri)
        {
        }

        /// <summary>
        /// Initializes a new instance of the UrlItem class.
        /// </summary>
        /// <param name="title">Title to be used for the library item as listed in a library manager.</param>
        /// <param name="description">Description to be used for the library item as listed in a library manager.</param>
        /// <param name="isFavorite">Whether this item is a Favorite.</param>
        /// <param name="uri">Uri of the object that is the subject of the Library Item.</param>
        public UrlLibraryItem(string title, string description, bool isFavorite, Uri uri)
            : this(
                  title,
                  description,
                  isFavorite,
                  uri,
                  null,
                  null
                  )
        {
        }

        /// <summary>
        /// Initializes a new instance of the UrlLibraryItem class.
        /// </summary>
        /// <param name="title">Title to be used for the library item as listed in a library manager.</param>
        /// <param name="description">Description to be used for the library item as listed in a library manager.</param>
        /// <param name="isFavorite">Whether this item is a Favorite.</param>
        /// <param name="uri">URI of the object that is the subject of the Library Item.</param>
        /// <param name="otherAttributes">List of "other" attributes to be save to/read from library item file.</param>
        /// <param name="otherElements">List of "other" elements to be saved to/read from library item file.</param>
        public UrlLibraryItem(string title, string description, bool isFavorite, Uri uri,
            IList<OtherAttribute> otherAttributes, IList<string> otherElements)
            : base(title, description, isFavorite, otherAttributes, otherElements)
        {
            // The Url setter calls Equals on the stored URI, so it must never be null; the check
            // runs after the base constructor has already taken the other arguments.
            _uri = uri ?? throw new ArgumentNullException(nameof(uri));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UrlLibraryItem"/> class.
        /// </summary>
        /// <param name="uriLibraryItem">The URL library item to copy.</param>
        public UrlLibraryItem(UrlLibraryItem uriLibraryItem)
            : base(uriLibraryItem)
        {
            // Builds a new Uri from the string form instead of sharing the source instance. A null
            // argument fails in the base constructor or here on Url.
            _uri = new Uri(uriLibraryItem.Url.OriginalString, UriKind.RelativeOrAbsolute);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Returns a copy made by the copy constructor, so the copy's URI is a separate instance.
        /// </summary>
        public override LibraryItem Copy()
        {
            return new UrlLibraryItem(this);
        }

        #endregion

        #region Properties

        public Uri Url
        {
            get => _uri;
            // Marks the item modified only when the URI really changes; setting an equal URI
            // leaves the modified state alone.
            private set
            {
                if (!_uri.Equals(value))
                {
                    _uri = value;
                    SetIsModified();
                }
            }
        }
        #endregion
    }
}
