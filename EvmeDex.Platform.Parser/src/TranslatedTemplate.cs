/*
 * Holds the metadata and the file and data-source sets gathered for one template, which is
 * identified only by its file path. Equality and hashing look at the path alone, so two instances
 * with different titles or dependencies compare equal whenever Util.EqualFilePath matches their
 * paths. The path and main-template flag are fixed at construction, while the other values and the
 * sets are filled in afterwards through properties.
 */
using System;
using System.Collections.Generic;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
	public class TranslatedTemplate : IEquatable<TranslatedTemplate>
	{
		private readonly string _filePath;
		private readonly bool _isMainTemplate;

		private string _templateId = String.Empty;
		private string _effectiveCmpFilePath = String.Empty;
		private string _title = String.Empty;
		private string _description = String.Empty;
		private DateTime? _expirationDate;
		private int _warningDays;
		private int _extensionDays;

		private HashSet<FileDependency> _dependentFiles = new HashSet<FileDependency>();
		private HashSet<FileDependency> _generatedFiles = new HashSet<FileDependency>();
		private HashSet<FileDependency> _additionalFiles = new HashSet<FileDependency>();
		private HashSet<DataSource> _dataSources = new HashSet<DataSource>();

		#region Constructors

		public TranslatedTemplate()
		{
			_filePath = String.Empty;
		}

		public TranslatedTemplate(string filePath, bool isMainTemplate = false)
		{
			// A null path becomes empty so that GetHashCode's ToLower call cannot throw later.
			_filePath = filePath ?? String.Empty;
			_isMainTemplate = isMainTemplate;
			_expirationDate = null;
			_warningDays = 0;
			_extensionDays = 0;
		}

		#endregion

		public override bool Equals(object obj)
		{
			return Equals(obj as TranslatedTemplate);
		}

		public bool Equals(TranslatedTemplate other)
		{
			// The cast to object keeps this null check from calling the overloaded == operator,
			// which would recurse back into Equals.
			if ((object)other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			return Util.EqualFilePath(_filePath, other._filePath);
		}

		public override int GetHashCode()
		{
			// The hash must agree with Equals, so the path is lowercased first; paths differing
			// only in letter case then share one hash code.
			return _filePath.ToLower().GetHashCode();
		}

		public static bool Equals(TranslatedTemplate a, TranslatedTemplate b)
		{
			// Two nulls count as equal and one null as unequal, so Equals(null, null) is true and
			// Equals(x, null) is false.
			return (object)a != null ? a.Equals(b) : (object)b == null;
		}

		public static bool operator ==(TranslatedTemplate a, TranslatedTemplate b)
		{
			return TranslatedTemplate.Equals(a, b);
		}

		public static bool operator !=(TranslatedTemplate a, TranslatedTemplate b)
		{
			return !TranslatedTemplate.Equals(a, b);
		}

		#region Properties

		public string FilePath => _filePath;

		public string TemplateId
		{
			get => _templateId;
			set => _templateId = value;
		}

		public string EffectiveCmpFilePath
		{
			get => _effectiveCmpFilePath;
			set => _effectiveCmpFilePath = value;
		}

		public bool IsMainTemplate => _isMainTemplate;

		public string Title
		{
			get => _title;
			set => _title = value;
		}

		public string Description
		{
			get => _description;
			set => _description = value;
		}

		public DateTime? ExpirationDate
		{
			get => _expirationDate;
			set => _expirationDate = value;
		}

		public int WarningDays
		{
			get => _warningDays;
			set => _warningDays = value;
		}

		public int ExtensionDays
		{
			get => _extensionDays;
			set => _extensionDays = value;
		}

		/// <summary>
		/// The sets are handed out directly and have no setter, so callers add to the same instance
		/// in place.
		/// </summary>
		public HashSet<FileDependency> DependentFiles => _dependentFiles;

		public HashSet<FileDependency> GeneratedFiles => _generatedFiles;

		public HashSet<FileDependency> AdditionalFiles => _additionalFiles;

		public HashSet<DataSource> DataSources => _dataSources;

		#endregion
	}
}
