using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// File dependency whose identity is its lower-cased path plus its type, so paths differing
	/// only in case count as equal.
	/// </summary>
	public class FileDependency : IEquatable<FileDependency>, IComparable<FileDependency>
	{
		private string _fileName;
		private FileDependencyType _dependencyType;
		private string _key;

		/// <summary>
		/// Creates a new instance of the <see cref="FileDependency"/> class.
		/// </summary>
		public FileDependency()
		{
			_fileName = string.Empty;
			_dependencyType = FileDependencyType.NoDependency;
			_key = null;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="FileDependency"/> class.
		/// </summary>
		public FileDependency(string fileName, FileDependencyType dependencyType)
		{
		    if (fileName == null) { throw new ArgumentNullException(paramName: nameof(fileName)); }
		    if (string.IsNullOrWhiteSpace(fileName)) { throw new ArgumentException(message: "File name cannot be white space.", paramName: nameof(fileName)); }
            _fileName = fileName;
            _dependencyType = dependencyType;
            _key = null;
        }

        /// <summary>
        /// Gets or sets the absolute file path for the <see cref="FileDependency"/>.
        /// </summary>
        [XmlAttribute("fileName")]
		public string FileName
		{
			get => _fileName;
			set
			{
				// Any change to a key part drops the cached key so it is rebuilt on next use.
				if (_fileName != value)
				{
					_fileName = value;
					InvalidateKey();
				}
			}
		}

		/// <summary>
		/// Gets or sets the purpose this <see cref="FileDependency"/> serves.
		/// </summary>
		[XmlAttribute("type")]
		public FileDependencyType DependencyType
		{
			get => _dependencyType;
			set
			{
				if (_dependencyType != value)
				{
					_dependencyType = value;
					InvalidateKey();
				}
			}
		}

		/// <summary>
		/// Gets a value that indicates whether this <see cref="FileDependency"/> is specifically a template dependency.
		/// </summary>
		public bool IsTemplateDependency
			=> DependencyType == FileDependencyType.TemplateInsert || 
               DependencyType == FileDependencyType.AdditionalTemplate ||
               DependencyType == FileDependencyType.Assemble || 
               DependencyType == FileDependencyType.AssembleWithInterview;

		/// <summary>
		/// Returns a copy of this <see cref="FileDependency"/> converted to a <see cref="FileDependencyDTO"/>.
		/// </summary>
		public FileDependencyDTO ToFileDependencyDTO() => new FileDependencyDTO { DependencyType = DependencyType, FilePath = FileName, HashString = Key };


		/// <summary>
		/// Gets a key that can be used to find a <see cref="FileDependency"/>.
		/// </summary>
		private string Key => _key ?? (_key = (FileName != null ? FileName.ToLower() : string.Empty) + "|" + DependencyType);

		/// <summary>
		/// Invalidates the key.
		/// </summary>
		private void InvalidateKey() => _key = null;

		/// <summary>
		/// Copies the <see cref="FileDependency"/>.
		/// </summary>
		public FileDependency Copy() => new FileDependency(FileName, DependencyType);

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		public override bool Equals(object obj) => obj != null && obj is FileDependency && Equals((FileDependency)obj);

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		public override int GetHashCode() => Key.GetHashCode();

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		public override string ToString() => $"{DependencyType} {FileName}";

	    /// <summary>
	    /// Determines whether the specified <see cref="FileDependency"/> is equal to another <see cref="FileDependency"/>.
	    /// </summary>
	    public bool Equals(FileDependency other) => CompareTo(other) == 0;

	    /// <summary>
	    /// Compares the two objects and ranks them in order.
	    /// </summary>
	    public int CompareTo(FileDependency other)
	    {
		    // The operands are reversed, so ordering by this method is descending by key.
		    if (other == null) { throw new ArgumentNullException(paramName: nameof(other)); }
		    return string.CompareOrdinal(other.Key, Key);
	    }
    }

	/// <summary>
	/// Provides extension methods for template dependencies.
	/// </summary>
	public static class TemplateDependencyExtensions
	{
		/// <summary>
		/// Returns a value that indicates whether any of the dependecy files are missing.
		/// </summary>
		public static bool HasMissingFile(this IEnumerable<FileDependency> fileDependencies)
		{
			// Empty names, bare names without a directory, and NoDependency entries never count as
			// missing; only rooted or relative paths with a folder are checked on disk.
			if (fileDependencies == null) { throw new ArgumentNullException(paramName: nameof(fileDependencies)); }
			return fileDependencies.Any(fd =>
				fd.DependencyType != FileDependencyType.NoDependency &&
				!string.IsNullOrEmpty(fd.FileName) &&
				!string.IsNullOrEmpty(Path.GetDirectoryName(fd.FileName)) &&
				!File.Exists(fd.FileName));
		}
	}

	public class FileDependencyDTO
	{
		public int TemplateDependencyDbID { get; set; }

		public string FilePath { get; set; }

		public FileDependencyType DependencyType { get; set; }

		public string HashString { get; set; }

	    public TranslationMetadataDTO AdditionalFileParentTemplate
	    {
	        get; set;
	    }

		public TranslationMetadataDTO DependentFileParentTemplate { get; set; }

		public TranslationMetadataDTO GeneratedFileParentTemplate { get; set; }

		public FileDependency ToFileDependency() => new FileDependency(FilePath, DependencyType);
	}
	/// <summary>
	/// Dependencies are matched by HashString alone. A null HashString in GetHashCode throws.
	/// </summary>
	public class FileDependencyDTOComparer: System.Collections.Generic.EqualityComparer<FileDependencyDTO>
	{
	  public override bool Equals(FileDependencyDTO x, FileDependencyDTO y) => Object.Equals(x.HashString, y.HashString);

      public override int GetHashCode(FileDependencyDTO obj) => obj.HashString.GetHashCode();
	} 
}
