using EvmeDex.Platform.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Parser {
	// Encapsulates information about a component reference.
	public class CompRefInfo {
		public CompRefInfo(Component source, Component target)
			: this(source, target, Enumerable.Empty<ParseContext>()) {
		}

		public CompRefInfo(Component source, Component target, IEnumerable<ParseContext> locations) {
			// The source may be null, but if given it must be read-only, as the target must be.
			// The locations are copied, so later changes to the caller's sequence are not seen.
			if (source != null && !source.IsReadOnly)
				throw new ArgumentException("Parameter 'source' must be read-only");

			if (target == null)
				throw new ArgumentNullException("target");

			if (!target.IsReadOnly)
				throw new ArgumentException("Parameter 'target' must be read-only");

			if (locations == null)
				throw new ArgumentNullException("locations");

			Source = source;
			Target = target;
			_locations = new List<ParseContext>(locations);
		}

		// The component that references another
		public Component Source {
			get;
		}

		// The component referenced by another
		public Component Target {
			get;
		}

		// The locations of the references to the same target component as an 
		// enumeration of parse contexts, where each parse context defines
		// a location range.
		public IEnumerable<ParseContext> Locations => _locations;

		// Answers whether this component reference later used a column within a record or
		// choice component.
		public bool ContainsColumn(string columnName) {
			if (string.IsNullOrEmpty(columnName))
				throw new ArgumentNullException("columnName");

			// The column map is created lazily and stays null until the first column is added.
			return _columns != null && _columns.ContainsKey(columnName);
		}

		// Answers the locations where specific columns were used as an enumeration of
		// parse contexts, where each parse context defines a location range.
		public IEnumerable<ParseContext> GetColumnLocations(string columnName) {
			if (string.IsNullOrEmpty(columnName))
				throw new ArgumentNullException("columnName");

			if (_columns != null && _columns.TryGetValue(columnName, out var columnLocations))
				return columnLocations;

			return Enumerable.Empty<ParseContext>();
		}

		// Adds a reference location (e.g. where a component is used)
		public void Add(ParseContext parseContext) {
			if (parseContext == null)
				throw new ArgumentNullException("parseContext");

			_locations.Add(parseContext);
		}

		// Adds a column name to this component reference.
		// This keeps track of columns within a record or choice component.
		public void AddColumn(string columnName) {
			if (string.IsNullOrEmpty(columnName))
				throw new ArgumentNullException("columnName");

			// Columns are accepted only when the target is a record component or a selection
			// variable.
			if (!(Target is IRecordComponent) && !(Target is SelectionVariable))
				throw new ArgumentOutOfRangeException("columnName", "Not a valid target component type.");

			if (_columns == null)
				_columns = new Dictionary<string, List<ParseContext>>();

			if (!_columns.ContainsKey(columnName))
				_columns[columnName] = new List<ParseContext>();
		}

		// Adds a column location within this component reference.
		// This keeps track of columns within a record or choice component.
		public void AddColumn(string columnName, ParseContext parseContext) {
			if (string.IsNullOrEmpty(columnName))
				throw new ArgumentNullException("columnName");

			if (!(Target is IRecordComponent) && !(Target is SelectionVariable))
				throw new ArgumentOutOfRangeException("columnName", "Not a valid target component type.");

			if (parseContext == null)
				throw new ArgumentNullException("parseContext");

			if (_columns == null)
				_columns = new Dictionary<string, List<ParseContext>>();

			if (!_columns.TryGetValue(columnName, out var locations)) {
				locations = new List<ParseContext>();
				_columns[columnName] = locations;
			}

			locations.Add(parseContext);
		}

		// Adds a column location within this component reference.
		// This keeps track of columns within a record or choice component.
		public void AddColumn(string columnName, IEnumerable<ParseContext> locations) {
			if (string.IsNullOrEmpty(columnName))
				throw new ArgumentNullException("columnName");

			if (!(Target is IRecordComponent) && !(Target is SelectionVariable))
				throw new ArgumentOutOfRangeException("columnName", "Not a valid target component type.");

			if (locations == null)
				throw new ArgumentNullException("locations");

			if (_columns == null)
				_columns = new Dictionary<string, List<ParseContext>>();

			if (!_columns.TryGetValue(columnName, out var existing)) {
				existing = new List<ParseContext>();
				_columns[columnName] = existing;
			}

			// Locations are appended without removing duplicates. Adding the same context twice
			// records it twice.
			existing.AddRange(locations);
		}

		// Adds another component reference to this one.
		public void AddFrom(CompRefInfo other) {
			if (other == null)
				throw new ArgumentNullException("other");

			if (!ReferenceEquals(Source, other.Source))
				throw new ArgumentException("Parameter 'other' must be use the the same Source");

			if (!ReferenceEquals(Target, other.Target))
				throw new ArgumentException("Parameter 'other' must be use the the same Target");

			_locations.AddRange(other.Locations);

			if (other._columns != null)
				foreach (var item in other._columns)
					AddColumn(item.Key, item.Value);
		}

		private readonly List<ParseContext> _locations;
		private Dictionary<string, List<ParseContext>> _columns;
	}
}
