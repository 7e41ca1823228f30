using System;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser {

	/// <summary>
	/// Represents the data for a single entry in the parser stack.
	/// </summary>
	public abstract class ParserStackEntry {
		/// <summary>
		/// Each subclass copies the four base fields plus its own fields into its matching DTO
		/// type, so a new property must be added in both places.
		/// </summary>
		public abstract ParserStackEntryDTO ToParserStackEntryDTO();

		/// <summary>
		/// Checks run before any field is set, so a failed check leaves no partly built entry. Null
		/// and empty paths throw different exception types.
		/// </summary>
		protected ParserStackEntry(string filePath, ParsePurposeType parsePurposeType, string description, string locationText) {
			if (filePath == null) {
				throw new ArgumentNullException("filePath");
			}
			if (string.IsNullOrEmpty(filePath)) {
				throw new ArgumentException("Cannot be an empty string", "filePath");
			}

			this.FilePath = filePath;
			this.ParsePurposeType = parsePurposeType;
			// Description and locationText may be empty strings; only null is rejected.
			this.Description = description ?? throw new ArgumentNullException("description");
			this.LocationText = locationText ?? throw new ArgumentNullException("locationText");
		}

		/// <summary>
		/// The fully qualified path to the file being parsed.
		/// </summary>
		public string FilePath { get; }

		/// <summary>
		/// The <see cref="ParsePurposeType"/>
		/// </summary>
		public ParsePurposeType ParsePurposeType { get; }

		/// <summary>
		/// A localized string representation.
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// A localized string the describes the location in the source file (e.g. "field 3 in guffy.htm)
		/// </summary>
		public string LocationText { get; }
	}

	/// <summary>
	/// Represents the data for a single entry in the parse stack for a graphical template field.
	/// </summary>
	public sealed class GraphicalTemplateParserStackEntry : ParserStackEntry {
		/// <summary>
		/// fieldId is the only required identifier here. Both null and empty throw
		/// ArgumentNullException; fieldPosition is taken as given.
		/// </summary>
		public GraphicalTemplateParserStackEntry(string filePath, ParsePurposeType parsePurposeType, string description, string locationText,
			string fieldId, int fieldPosition
		)
			: base(filePath, parsePurposeType, description, locationText) {
			if (string.IsNullOrEmpty(fieldId)) {
				throw new ArgumentNullException("fieldId");
			}

			this.FieldId = fieldId;
			this.FieldPosition = fieldPosition;
		}

		/// <summary>
		/// The identifier for the field in the template's field map.
		/// </summary>
		public string FieldId { get; }

		/// <summary>
		/// The position where parsing failed.
		/// </summary>
		public int FieldPosition { get; }

		/// <summary>
		/// The DTO is a fresh object filled from the read-only properties. Later changes to the DTO
		/// do not affect this entry.
		/// </summary>
		public override ParserStackEntryDTO ToParserStackEntryDTO() {
			return new GraphicalTemplateParserStackEntryDTO {
				FilePath = this.FilePath,
				ParsePurposeType = this.ParsePurposeType,
				Description = this.Description,
				LocationText = this.LocationText,
				FieldId = this.FieldId,
				FieldPosition = this.FieldPosition
			};
		}
	}

	/// <summary>
	/// Represents the data for a single entry in the parse stack for a text template field.
	/// </summary>
	public sealed class TextTemplateParserStackEntry : ParserStackEntry {
		/// <summary>
		/// Neither number is range-checked, so negative values pass through to the DTO unchanged.
		/// </summary>
		public TextTemplateParserStackEntry(string filePath, ParsePurposeType parsePurposeType, string description, string locationText,
			int fieldNumber, int fieldPosition
		)
			: base(filePath, parsePurposeType, description, locationText) {
			this.FieldNumber = fieldNumber;
			this.FieldPosition = fieldPosition;
		}

		/// <summary>
		/// The field number.
		/// </summary>
		public int FieldNumber { get; }

		/// <summary>
		/// The position where parsing failed.
		/// </summary>
		public int FieldPosition { get; }

		public override ParserStackEntryDTO ToParserStackEntryDTO() {
			return new TextTemplateParserStackEntryDTO {
				FilePath = this.FilePath,
				ParsePurposeType = this.ParsePurposeType,
				Description = this.Description,
				LocationText = this.LocationText,
				FieldNumber = this.FieldNumber,
				FieldPosition = this.FieldPosition
			};
		}
	}

	/// <summary>
	/// Represents the data for a single entry in the parse stack for an automation within a 
	/// based-on clause.
	/// </summary>
	public sealed class ClauseParserStackEntry : ParserStackEntry {
		/// <summary>
		/// The same shape as the text-template entry, but a separate type, so consumers can tell
		/// clause automation from a plain template field by the DTO type.
		/// </summary>
		public ClauseParserStackEntry(string filePath, ParsePurposeType parsePurposeType, string description, string locationText,
			int fieldNumber, int fieldPosition
		)
			: base(filePath, parsePurposeType, description, locationText) {
			this.FieldNumber = fieldNumber;
			this.FieldPosition = fieldPosition;
		}

		/// <summary>
		/// The number identifying the field in the clause template.
		/// </summary>
		public int FieldNumber { get; }

		/// <summary>
		/// The position where parsing failed.
		/// </summary>
		public int FieldPosition { get; }

		public override ParserStackEntryDTO ToParserStackEntryDTO() {
			return new ClauseParserStackEntryDTO {
				FilePath = this.FilePath,
				ParsePurposeType = this.ParsePurposeType,
				Description = this.Description,
				LocationText = this.LocationText,
				FieldNumber = this.FieldNumber,
				FieldPosition = this.FieldPosition
			};
		}
	}

	/// <summary>
	/// Represents the data for a single entry in the parse stack for the list of responses for a 
	/// Variable.
	/// </summary>
	public sealed class VariableListParserStackEntry : ParserStackEntry {
		/// <summary>
		/// componentName must be non-empty and listIndex must be zero or greater. Both are checked
		/// before assignment, so an invalid call throws and creates nothing.
		/// </summary>
		public VariableListParserStackEntry(string filePath, ParsePurposeType parsePurposeType, string description, string locationText,
			string componentName, int listIndex
		)
			: base(filePath, parsePurposeType, description, locationText) {
			if (string.IsNullOrEmpty(componentName)) {
				throw new ArgumentNullException("componentName");
			}
			if (listIndex < 0) {
				throw new ArgumentOutOfRangeException("listIndex");
			}

			this.ComponentName = componentName;
			this.ListIndex = listIndex;
		}

		/// <summary>
		/// The name of the component from which the script came.
		/// </summary>
		public string ComponentName { get; }

		/// <summary>
		/// The value for this list.
		/// </summary>
		public int ListIndex { get; }

		public override ParserStackEntryDTO ToParserStackEntryDTO() {
			return new VariableListParserStackEntryDTO {
				FilePath = this.FilePath,
				ParsePurposeType = this.ParsePurposeType,
				Description = this.Description,
				LocationText = this.LocationText,
				ComponentName = this.ComponentName,
				ListIndex = this.ListIndex
			};
		}
	}

	/// <summary>
	/// Represents the data for a single entry in the parse stack for a text segment in a component 
	/// script property.
	/// </summary>
	public sealed class ComponentScriptParserStackEntry : ParserStackEntry {
		/// <summary>
		/// Only componentName is validated. The property indexes, script position and field values
		/// are stored as given, because their valid ranges depend on the component type.
		/// </summary>
		public ComponentScriptParserStackEntry(string filePath, ParsePurposeType parsePurposeType, string description, string locationText,
			string componentName, CompType componentType, int propertyIndex, int propertyIndex2, int scriptPosition, int fieldNumber, int fieldPosition
		)
			: base(filePath, parsePurposeType, description, locationText) {
			if (string.IsNullOrEmpty(componentName)) {
				throw new ArgumentNullException("componentName");
			}

			this.ComponentName = componentName;
			this.ComponentType = componentType;
			this.PropertyIndex = propertyIndex;
			this.PropertyIndex2 = propertyIndex2;
			this.ScriptPosition = scriptPosition;
			this.FieldNumber = fieldNumber;
			this.FieldPosition = fieldPosition;
		}

		/// <summary>
		/// The name of the component from which the script came.
		/// </summary>
		public string ComponentName { get; }

		/// <summary>
		/// The type of the component from which the script came.
		/// </summary>
		public CompType ComponentType { get; }

		/// <summary>
		/// The first index of the property containing the script.
		/// </summary>
		/// <remarks>
		/// The meaning of this index depends on the type of the component.
		/// </remarks>
		public int PropertyIndex { get; }

		/// <summary>
		/// The second index of the property containing the script.
		/// </summary>
		/// <remarks>
		/// The meaning of this index depends on the type of the component.
		/// </remarks>
		public int PropertyIndex2 { get; }

		/// <summary>
		/// The position of the text segment inside the script.
		/// </summary>
		public int ScriptPosition { get; }

		/// <summary>
		/// The text segment's field number.
		/// </summary>
		public int FieldNumber { get; }

		/// <summary>
		/// The position where parsing failed.
		/// </summary>
		public int FieldPosition { get; }

		/// <summary>
		/// ComponentType and both property indexes must travel together, since the indexes have no
		/// meaning without the type.
		/// </summary>
		public override ParserStackEntryDTO ToParserStackEntryDTO() {
			return new ComponentScriptParserStackEntryDTO {
				FilePath = this.FilePath,
				ParsePurposeType = this.ParsePurposeType,
				Description = this.Description,
				LocationText = this.LocationText,

				ComponentName = this.ComponentName,
				ComponentType = this.ComponentType,
				PropertyIndex = this.PropertyIndex,
				PropertyIndex2 = this.PropertyIndex2,
				ScriptPosition = this.ScriptPosition,
				FieldNumber = this.FieldNumber,
				FieldPosition = this.FieldPosition
			};
		}
	}

	/// <summary>
	/// Represents the data for a single entry in the parse stack for a text segment in a component's 
	/// non-script, non-URL property.
	/// </summary>
	public sealed class ComponentTextParserStackEntry : ParserStackEntry {
		/// <summary>
		/// This is like the script entry, but it adds the property ID and has no script position,
		/// because the text is not inside a script.
		/// </summary>
		public ComponentTextParserStackEntry(string filePath, ParsePurposeType parsePurposeType, string description, string locationText,
			string componentName, CompType componentType, CompPropID componentPropertyId, int propertyIndex, int propertyIndex2, int fieldNumber,
			int fieldPosition
		)
			: base(filePath, parsePurposeType, description, locationText) {
			if (string.IsNullOrEmpty(componentName)) {
				throw new ArgumentNullException("componentName");
			}

			this.ComponentName = componentName;
			this.ComponentType = componentType;
			this.ComponentPropertyId = componentPropertyId;
			this.PropertyIndex = propertyIndex;
			this.PropertyIndex2 = propertyIndex2;
			this.FieldNumber = fieldNumber;
			this.FieldPosition = fieldPosition;
		}

		/// <summary>
		/// The name of the component from which the script came.
		/// </summary>
		public string ComponentName { get; }

		/// <summary>
		/// The type of the component from which the script came.
		/// </summary>
		public CompType ComponentType { get; }

		/// <summary>
		/// The ID of the non-script, non-URL property text from which the text came.
		/// </summary>
		public CompPropID ComponentPropertyId { get; }

		/// <summary>
		/// The first index of the property containing the text.
		/// </summary>
		/// <remarks>
		/// The meaning of this index depends on the type of the component.
		/// </remarks>
		public int PropertyIndex { get; }

		/// <summary>
		/// The second index of the property containing the text.
		/// </summary>
		/// <remarks>
		/// The meaning of this index depends on the type of the component.
		/// </remarks>
		public int PropertyIndex2 { get; }

		/// <summary>
		/// The text segment's field number.
		/// </summary>
		public int FieldNumber { get; }

		/// <summary>
		/// The position where parsing failed.
		/// </summary>
		public int FieldPosition { get; }

		/// <summary>
		/// The set of fields copied here must match the DTO; a missing assignment leaves that DTO
		/// field at its default value.
		/// </summary>
		public override ParserStackEntryDTO ToParserStackEntryDTO() {
			return new ComponentTextParserStackEntryDTO {
				FilePath = this.FilePath,
				ParsePurposeType = this.ParsePurposeType,
				Description = this.Description,
				LocationText = this.LocationText,

				ComponentName = this.ComponentName,
				ComponentType = this.ComponentType,
				ComponentPropertyId = this.ComponentPropertyId,
				PropertyIndex = this.PropertyIndex,
				PropertyIndex2 = this.PropertyIndex2,
				FieldNumber = this.FieldNumber,
				FieldPosition = this.FieldPosition
			};
		}
	}
}
