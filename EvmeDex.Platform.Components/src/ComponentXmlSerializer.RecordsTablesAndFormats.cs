/*
 * Converts records, tables and the text, number, date, true/false, multiple-choice and group
 * formats to and from component XML. Records and tables have no element of their own.
 * ToComputation rewrites each one into a record-typed ComputedVariable whose name carries a
 * marker, and TryGetRecordVariable and TryGetTableVariable use that marker to rebuild them, so the
 * computation writer produces the output. Each format is one element with attributes, a title,
 * metadata and preserved foreign elements. ReadXml reads them back in that same order after
 * ReadXmlAttributes has consumed the attributes. The synchronous and async methods mirror each
 * other step for step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components;
public static partial class ComponentXmlSerializer {
	/// <summary>
	/// Encodes a record as a computation by appending TEMP_RECVAR to the name, copying shared
	/// variable properties with AssignVarProps, and turning each field into a local variable in
	/// field order. For example, a record named Customer becomes a computation named Customer
	/// followed by the marker. Unlike the table overload, it adds no prompt parameter and no JSON
	/// property block.
	/// </summary>
	static private ComputedVariable ToComputation(RecordVariable comp) {
		ComputedVariable result = new(comp.Name + TEMP_RECVAR, Answers.ValType.Record);
		AssignVarProps(result, comp);
		foreach (var field in comp.Fields) {
			result.AddLocalVar(ToLocalVarDef(field));
		}
		return result;
	}

	/// <summary>
	/// Reverses ToComputation for records. Only a name that TryGetPrefix accepts for TEMP_RECVAR is
	/// treated as a record, and the name it yields becomes the record's name. Local variables
	/// become fields again in the same order. For any other computation it returns false with a
	/// null record, so a caller can try another decoding.
	/// </summary>
	static private bool TryGetRecordVariable(ComputedVariable comp, out RecordVariable recordVar) {
		if (TryGetPrefix(comp.Name, TEMP_RECVAR, out string name)) {
			recordVar = new(name);
			AssignVarProps(recordVar, comp);
			foreach (var def in comp.LocalVars) {
				recordVar.AddField(ToRecordFieldDef(def));
			}
			return true;
		}
		recordVar = null;
		return false;
	}

	/// <summary>
	/// Records are written through the computation writer, so the file holds a computation element,
	/// not a record element. fileVersion and saveAsVersion are passed on unchanged.
	/// </summary>
	static private void WriteXml(XmlWriter writer, RecordVariable comp, int fileVersion, SaveAsVersion saveAsVersion) {
		WriteXml(writer, ToComputation(comp), fileVersion, saveAsVersion);
	}

	/// <summary>
	/// Async twin of the record writer, with the same conversion step before the awaited
	/// computation write.
	/// </summary>
	static private async Task WriteXmlAsync(XmlWriter writer, RecordVariable comp, int fileVersion, SaveAsVersion saveAsVersion) {
		await WriteXmlAsync(writer, ToComputation(comp), fileVersion, saveAsVersion);
	}

	/// <summary>
	/// Reads a record's attributes from the element the reader is on. Prefixed attributes are kept
	/// as unknown so they can be written back, and the unprefixed name attribute sets Name.
	/// ApplyXmlAskAttribute gets the other attributes, and any it rejects are also kept as unknown.
	/// </summary>
	static private void ReadXmlAttributes(XmlReader reader, RecordVariable comp) {
		if (reader.MoveToFirstAttribute()) {
			do {
				if (!string.IsNullOrEmpty(reader.Prefix)) {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				} else if (reader.LocalName == CMPX_NAME) {
					comp.Name = reader.Value;
				} else if (!ApplyXmlAskAttribute(comp, reader.LocalName, reader.Value)) {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				}
			} while (reader.MoveToNextAttribute());
			// put cursor back on the element
			reader.MoveToElement();
		}
	}

	/// <summary>
	/// Reads nothing and leaves the reader where it is, so the record's data here comes only from
	/// its attributes.
	/// </summary>
	static private void ReadXml(XmlReader reader, RecordVariable comp) {
		// we don't expect any child elements
	}

	/// <summary>
	/// Async twin of ReadXml; it awaits a completed task only so that it matches the shape of the
	/// other async readers.
	/// </summary>
	static private async Task ReadXmlAsync(XmlReader reader, RecordVariable comp) {
		// we don't expect any child elements
		await Task.CompletedTask;
	}

	/// <summary>
	/// Serializes the table properties that differ from their defaults into a JSON object string.
	/// It returns an empty string when every property is at its default, and the caller then adds
	/// nothing. A Boolean is written only when it is false, and AutoInterviewAction only when it is
	/// Hide, Ignore or Gray. For example, AskAutomatically false plus Hide gives an object with
	/// askAutomatically false and the auto-interview key set to CMPX_VAR_HIDE.
	/// </summary>
	static private string VarPropsToJson(Variable variable) {
		var o = new List<Tuple<string, JsonValue>>();
		if (!variable.AskAutomatically) {
			// The askAutomatically key is a literal both here and in TryGetTableVariable, so the
			// two must be changed together.
			o.Add(new Tuple<string, JsonValue>("askAutomatically", Json.NewBool(false)));
		}
		if (!variable.SaveAnswer) {
			o.Add(new Tuple<string, JsonValue>(CMPX_VAR_SAVEANS, Json.NewBool(false)));
		}
		if (!variable.WarnIfUnanswered) {
			o.Add(new Tuple<string, JsonValue>(CMPX_VAR_WARNIFUNANS, Json.NewBool(false)));
		}
		switch (variable.AutoInterviewAction) {
		case AutoInterviewAction.Hide:
			o.Add(new Tuple<string, JsonValue>(CMPX_VAR_AUTOINTVW, Json.NewString(CMPX_VAR_HIDE)));
			break;
		// Ignore is stored as CMPX_VAR_SHOW, and TryGetTableVariable maps that value back to
		// Ignore.
		case AutoInterviewAction.Ignore:
			o.Add(new Tuple<string, JsonValue>(CMPX_VAR_AUTOINTVW, Json.NewString(CMPX_VAR_SHOW)));
			break;
		case AutoInterviewAction.Gray:
			o.Add(new Tuple<string, JsonValue>(CMPX_VAR_AUTOINTVW, Json.NewString(CMPX_VAR_GRAY)));
			break;
		}
		// An empty list means all properties are at their defaults, and the empty result keeps the
		// annotation unchanged.
		if (o.Count == 0) {
			return string.Empty;
		} else {
			var result = Json.NewObject();
			foreach (var item in o) {
				result.Set(item.Item1, item.Item2);
			}
			return result.ToString(false, true);
		}
	}

	/// <summary>
	/// Encodes a table like a record but with TEMP_TBLVAR as the marker, and adds two things a
	/// computation has no field for. A non-empty prompt becomes a text parameter named TEMP_PROMPT
	/// followed by the prompt. Non-default properties are appended to the annotation after
	/// TEMP_NOTES_SEPARATOR and a newline. For example, an annotation Notes with SaveAnswer false
	/// becomes Notes, the separator, a newline, then the JSON object.
	/// </summary>
	static private ComputedVariable ToComputation(TableVariable comp) {
		ComputedVariable result = new(comp.Name + TEMP_TBLVAR, Answers.ValType.Record);
		AssignVarProps(result, comp);
		foreach (var field in comp.Fields) {
			result.AddLocalVar(ToLocalVarDef(field));
		}
		if (!string.IsNullOrEmpty(comp.Prompt)) {
			result.AddParameter(TEMP_PROMPT + comp.Prompt, Answers.ValType.Text);
		}
		var props = VarPropsToJson(comp);
		if (!string.IsNullOrEmpty(props)) {
			// If the annotation is null, string concatenation treats it as empty, so the stored
			// annotation then begins with the separator.
			result.Annotation = result.Annotation + TEMP_NOTES_SEPARATOR + Environment.NewLine + props;
		}
		return result;
	}

	/// <summary>
	/// Reverses the table overload of ToComputation. Fields come from local variables, the prompt
	/// comes from parameters that start with TEMP_PROMPT, and properties come from the JSON after
	/// the first TEMP_NOTES_SEPARATOR in the annotation. It returns false with a null table when
	/// TryGetPrefix does not accept the name for TEMP_TBLVAR.
	/// </summary>
	static private bool TryGetTableVariable(ComputedVariable comp, out TableVariable tableVar) {
		if (TryGetPrefix(comp.Name, TEMP_TBLVAR, out string name)) {
			tableVar = new(name);
			AssignVarProps(tableVar, comp);
			foreach (var def in comp.LocalVars) {
				tableVar.AddField(ToRecordFieldDef(def));
			}
			// If several parameters carry the prompt marker, the last one read wins.
			foreach (var param in comp.Parameters) {
				if (param.Name.StartsWith(TEMP_PROMPT)) {
					tableVar.Prompt = param.Name.Substring(TEMP_PROMPT.Length);
				}
			}
			string text = comp.Annotation ?? string.Empty;
			// Only the first separator splits the text. With Notes before it, i is 5, Annotation
			// becomes Notes, and the rest starts with the newline written before the JSON.
			int i = text.IndexOf(TEMP_NOTES_SEPARATOR);
			// With no separator, the annotation is not split here and no properties are read.
			if (i >= 0) {
				tableVar.Annotation = text.Substring(0, i);
				text = text.Substring(i + TEMP_NOTES_SEPARATOR.Length);
				var variable = Json.TryParse(text);
				// Text that is not valid JSON, or is not an object, is ignored. Each key is
				// applied only when it is present with the expected type, so a missing key leaves
				// that property as the constructor and AssignVarProps set it.
				if (variable != null && variable.IsObject()) {
					var prop = variable.Get("askAutomatically");
					if (prop != null && prop.IsBool()) {
						tableVar.AskAutomatically = prop.GetBool();
					}
					prop = variable.Get(CMPX_VAR_SAVEANS);
					if (prop != null && prop.IsBool()) {
						tableVar.SaveAnswer = prop.GetBool();
					}
					prop = variable.Get(CMPX_VAR_WARNIFUNANS);
					if (prop != null && prop.IsBool()) {
						tableVar.WarnIfUnanswered = prop.GetBool();
					}
					prop = variable.Get(CMPX_VAR_AUTOINTVW);
					if (prop != null && prop.IsString()) {
						string value = prop.GetString();
						// Any string other than the three known values, including an empty one,
						// maps to Default.
						tableVar.AutoInterviewAction = value == CMPX_VAR_HIDE ? AutoInterviewAction.Hide : value == CMPX_VAR_SHOW ? AutoInterviewAction.Ignore : value == CMPX_VAR_GRAY ? AutoInterviewAction.Gray : AutoInterviewAction.Default;
					}
				}
			}
			return true;
		}
		tableVar = null;
		return false;
	}

	/// <summary>
	/// Tables are written through the computation writer, so the prompt and the properties travel
	/// inside the computation's parameters and annotation.
	/// </summary>
	static private void WriteXml(XmlWriter writer, TableVariable comp, int fileVersion, SaveAsVersion saveAsVersion) {
		WriteXml(writer, ToComputation(comp), fileVersion, saveAsVersion);
	}

	/// <summary>
	/// Async twin of the table writer, with the same conversion before the awaited computation
	/// write.
	/// </summary>
	static private async Task WriteXmlAsync(XmlWriter writer, TableVariable comp, int fileVersion, SaveAsVersion saveAsVersion) {
		await WriteXmlAsync(writer, ToComputation(comp), fileVersion, saveAsVersion);
	}

	/// <summary>
	/// Handles attributes as for records: prefixed or rejected attributes are preserved as unknown,
	/// name sets Name, and ApplyXmlAskAttribute handles the rest.
	/// </summary>
	static private void ReadXmlAttributes(XmlReader reader, TableVariable comp) {
		if (reader.MoveToFirstAttribute()) {
			do {
				if (!string.IsNullOrEmpty(reader.Prefix)) {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				} else if (reader.LocalName == CMPX_NAME) {
					comp.Name = reader.Value;
				} else if (!ApplyXmlAskAttribute(comp, reader.LocalName, reader.Value)) {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				}
			} while (reader.MoveToNextAttribute());
			// put cursor back on the element
			reader.MoveToElement();
		}
	}

	/// <summary>
	/// Reads nothing and leaves the reader in place, so the table's data here comes only from its
	/// attributes.
	/// </summary>
	static private void ReadXml(XmlReader reader, TableVariable comp) {
		// we don't expect any child elements
	}

	/// <summary>
	/// Async twin of ReadXml that does no reading of its own.
	/// </summary>
	static private async Task ReadXmlAsync(XmlReader reader, TableVariable comp) {
		// we don't expect any child elements
		await Task.CompletedTask;
	}

	/// <summary>
	/// Writes one element with name and value attributes, then the title, the metadata and any
	/// preserved unknown elements, in the order ReadXml expects. The true passed to WriteEndElement
	/// and the 3 passed to WriteUnknownElements are the same for every format writer in this class.
	/// </summary>
	static private void WriteXml(XmlWriter writer, TextFormat comp, SaveAsVersion saveAsVersion) {
		WriteStartElement(writer, CMPX_TXFMT);
		WriteAttribute(writer, CMPX_NAME, comp.Name);
		WriteAttribute(writer, "value", comp.Text);
		WriteXmlTitle(writer, comp);
		WriteXmlMetaDataElements(writer, comp);
		if (comp.UnknownXmlElements != null) {
			WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
		}
		WriteEndElement(writer, true);
	}

	/// <summary>
	/// Async twin of the writer above; each step is awaited in the same order, so both produce the
	/// same element layout.
	/// </summary>
	static private async Task WriteXmlAsync(XmlWriter writer, TextFormat comp, SaveAsVersion saveAsVersion) {
		await WriteStartElementAsync(writer, CMPX_TXFMT);
		await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
		await WriteAttributeAsync(writer, "value", comp.Text);
		await WriteXmlTitleAsync(writer, comp);
		await WriteXmlMetaDataElementsAsync(writer, comp);
		if (comp.UnknownXmlElements != null) {
			await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
		}
		await WriteEndElementAsync(writer, true);
	}

	/// <summary>
	/// Prefixed attributes are stored as unknown, while name and value fill Name and Text. Any
	/// other unprefixed attribute is also stored as unknown so it survives a rewrite. If the
	/// element has no attributes, the reader never leaves the element.
	/// </summary>
	static private void ReadXmlAttributes(XmlReader reader, TextFormat comp) {
		if (reader.MoveToFirstAttribute()) {
			do {
				if (!string.IsNullOrEmpty(reader.Prefix)) {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				} else if (reader.LocalName == CMPX_NAME) {
					comp.Name = reader.Value;
				} else if (reader.LocalName == "value") {
					comp.Text = reader.Value;
				} else {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				}
			} while (reader.MoveToNextAttribute());
			// put cursor back on the element
			reader.MoveToElement();
		}
	}

	/// <summary>
	/// Reads the attributes first, while the reader is still on the start element. An empty element
	/// has no children, so the reader just moves on to the next element. Otherwise the children are
	/// read in the order they were written: title, metadata, then foreign elements.
	/// </summary>
	static private void ReadXml(XmlReader reader, TextFormat comp) {
		ReadXmlAttributes(reader, comp);
		// IsEmptyElement describes the element here, not its last attribute, because
		// ReadXmlAttributes moved the reader back with MoveToElement.
		if (reader.IsEmptyElement) {
			ReadToNextElement(reader);
			return;
		}
		ReadToNextElement(reader);   // skip to Title
		ReadXmlTitle(reader, comp);
		ReadXmlMetaDataElements(reader, comp);
		// Collects consecutive elements whose prefix is not NsPrefix. The loop stops at the first
		// element in the component namespace, at a non-element node such as the end tag, or when
		// the reader is no longer interactive.
		while (reader.ReadState == ReadState.Interactive && 
			reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix) {
			comp.AddUnknownXmlElement(ReadUnknownElement(reader));
		}
		// Consumes the CMPX_TXFMT closing tag in the component namespace.
		ReadEndElement(reader, NsPrefix, CMPX_TXFMT);
	}

	/// <summary>
	/// Async twin of ReadXml. As in the synchronous reader, the attribute pass is synchronous.
	/// </summary>
	static private async Task ReadXmlAsync(XmlReader reader, TextFormat comp) {
		ReadXmlAttributes(reader, comp);
		if (reader.IsEmptyElement) {
			await ReadToNextElementAsync(reader);
			return;
		}
		await ReadToNextElementAsync(reader);   // skip to Title
		await ReadXmlTitleAsync(reader, comp);
		await ReadXmlMetaDataElementsAsync(reader, comp);
		while (reader.ReadState == ReadState.Interactive && 
			reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix) {
			comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));
		}
		await ReadEndElementAsync(reader, NsPrefix, CMPX_TXFMT);
	}


	/// <summary>
	/// Uses the same layout as the text format writer, under the CMPX_NUFMT element name.
	/// </summary>
	static private void WriteXml(XmlWriter writer, NumberFormat comp, SaveAsVersion saveAsVersion) {
		WriteStartElement(writer, CMPX_NUFMT);
		WriteAttribute(writer, CMPX_NAME, comp.Name);
		WriteAttribute(writer, "value", comp.Text);
		WriteXmlTitle(writer, comp);
		WriteXmlMetaDataElements(writer, comp);
		if (comp.UnknownXmlElements != null) {
			WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
		}
		WriteEndElement(writer, true);
	}

	static private async Task WriteXmlAsync(XmlWriter writer, NumberFormat comp, SaveAsVersion saveAsVersion) {
		await WriteStartElementAsync(writer, CMPX_NUFMT);
		await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
		await WriteAttributeAsync(writer, "value", comp.Text);
		await WriteXmlTitleAsync(writer, comp);
		await WriteXmlMetaDataElementsAsync(writer, comp);
		if (comp.UnknownXmlElements != null) {
			await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
		}
		await WriteEndElementAsync(writer, true);
	}

	/// <summary>
	/// Uses the same attribute rules as the text format: name goes to Name, value goes to Text, and
	/// everything else is preserved as unknown.
	/// </summary>
	static private void ReadXmlAttributes(XmlReader reader, NumberFormat comp) {
		if (reader.MoveToFirstAttribute()) {
			do {
				if (!string.IsNullOrEmpty(reader.Prefix)) {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				} else if (reader.LocalName == CMPX_NAME) {
					comp.Name = reader.Value;
				} else if (reader.LocalName == "value") {
					comp.Text = reader.Value;
				} else {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				}
			} while (reader.MoveToNextAttribute());
			// put cursor back on the element
			reader.MoveToElement();
		}
	}

	/// <summary>
	/// Uses the same reading order as the text format, ending on the CMPX_NUFMT closing tag.
	/// </summary>
	static private void ReadXml(XmlReader reader, NumberFormat comp) {
		ReadXmlAttributes(reader, comp);
		if (reader.IsEmptyElement) {
			ReadToNextElement(reader);
			return;
		}
		ReadToNextElement(reader);   // skip to Title
		ReadXmlTitle(reader, comp);
		ReadXmlMetaDataElements(reader, comp);
		while (reader.ReadState == ReadState.Interactive && 
			reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix) {
			comp.AddUnknownXmlElement(ReadUnknownElement(reader));
		}
		ReadEndElement(reader, NsPrefix, CMPX_NUFMT);
	}

	static private async Task ReadXmlAsync(XmlReader reader, NumberFormat comp) {
		ReadXmlAttributes(reader, comp);
		if (reader.IsEmptyElement) {
			await ReadToNextElementAsync(reader);
			return;
		}
		await ReadToNextElementAsync(reader);   // skip to Title
		await ReadXmlTitleAsync(reader, comp);
		await ReadXmlMetaDataElementsAsync(reader, comp);
		while (reader.ReadState == ReadState.Interactive && 
			reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix) {
			comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));
		}
		await ReadEndElementAsync(reader, NsPrefix, CMPX_NUFMT);
	}


	/// <summary>
	/// Uses the same layout as the text format writer, under the CMPX_DAFMT element name.
	/// </summary>
	static private void WriteXml(XmlWriter writer, DateFormat comp, SaveAsVersion saveAsVersion) {
		WriteStartElement(writer, CMPX_DAFMT);
		WriteAttribute(writer, CMPX_NAME, comp.Name);
		WriteAttribute(writer, "value", comp.Text);
		WriteXmlTitle(writer, comp);
		WriteXmlMetaDataElements(writer, comp);
		if (comp.UnknownXmlElements != null) {
			WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
		}
		WriteEndElement(writer, true);
	}

	static private async Task WriteXmlAsync(XmlWriter writer, DateFormat comp, SaveAsVersion saveAsVersion) {
		await WriteStartElementAsync(writer, CMPX_DAFMT);
		await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
		await WriteAttributeAsync(writer, "value", comp.Text);
		await WriteXmlTitleAsync(writer, comp);
		await WriteXmlMetaDataElementsAsync(writer, comp);
		if (comp.UnknownXmlElements != null) {
			await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
		}
		await WriteEndElementAsync(writer, true);
	}

	/// <summary>
	/// Uses the same attribute rules as the text format: name goes to Name, value goes to Text, and
	/// anything else is kept as unknown.
	/// </summary>
	static private void ReadXmlAttributes(XmlReader reader, DateFormat comp) {
		if (reader.MoveToFirstAttribute()) {
			do {
				if (!string.IsNullOrEmpty(reader.Prefix)) {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				} else if (reader.LocalName == CMPX_NAME) {
					comp.Name = reader.Value;
				} else if (reader.LocalName == "value") {
					comp.Text = reader.Value;
				} else {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				}
			} while (reader.MoveToNextAttribute());
			// put cursor back on the element
			reader.MoveToElement();
		}
	}

	/// <summary>
	/// Uses the same reading order as the text format, ending on the CMPX_DAFMT closing tag.
	/// </summary>
	static private void ReadXml(XmlReader reader, DateFormat comp) {
		ReadXmlAttributes(reader, comp);
		if (reader.IsEmptyElement) {
			ReadToNextElement(reader);
			return;
		}
		ReadToNextElement(reader);   // skip to Title
		ReadXmlTitle(reader, comp);
		ReadXmlMetaDataElements(reader, comp);
		while (reader.ReadState == ReadState.Interactive && 
			reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix) {
			comp.AddUnknownXmlElement(ReadUnknownElement(reader));
		}
		ReadEndElement(reader, NsPrefix, CMPX_DAFMT);
	}

	static private async Task ReadXmlAsync(XmlReader reader, DateFormat comp) {
		ReadXmlAttributes(reader, comp);
		if (reader.IsEmptyElement) {
			await ReadToNextElementAsync(reader);
			return;
		}
		await ReadToNextElementAsync(reader);   // skip to Title
		await ReadXmlTitleAsync(reader, comp);
		await ReadXmlMetaDataElementsAsync(reader, comp);
		while (reader.ReadState == ReadState.Interactive && 
			reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix) {
			comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));
		}
		await ReadEndElementAsync(reader, NsPrefix, CMPX_DAFMT);
	}


	/// <summary>
	/// Uses the same layout as the text format writer, under the CMPX_TFFMT element name.
	/// </summary>
	static private void WriteXml(XmlWriter writer, TrueFalseFormat comp, SaveAsVersion saveAsVersion) {
		WriteStartElement(writer, CMPX_TFFMT);
		WriteAttribute(writer, CMPX_NAME, comp.Name);
		WriteAttribute(writer, "value", comp.Text);
		WriteXmlTitle(writer, comp);
		WriteXmlMetaDataElements(writer, comp);
		if (comp.UnknownXmlElements != null) {
			WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
		}
		WriteEndElement(writer, true);
	}

	static private async Task WriteXmlAsync(XmlWriter writer, TrueFalseFormat comp, SaveAsVersion saveAsVersion) {
		await WriteStartElementAsync(writer, CMPX_TFFMT);
		await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
		await WriteAttributeAsync(writer, "value", comp.Text);
		await WriteXmlTitleAsync(writer, comp);
		await WriteXmlMetaDataElementsAsync(writer, comp);
		if (comp.UnknownXmlElements != null) {
			await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
		}
		await WriteEndElementAsync(writer, true);
	}

	/// <summary>
	/// Uses the same attribute rules as the text format, so the value attribute becomes Text.
	/// </summary>
	static private void ReadXmlAttributes(XmlReader reader, TrueFalseFormat comp) {
		if (reader.MoveToFirstAttribute()) {
			do {
				if (!string.IsNullOrEmpty(reader.Prefix)) {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				} else if (reader.LocalName == CMPX_NAME) {
					comp.Name = reader.Value;
				} else if (reader.LocalName == "value") {
					comp.Text = reader.Value;
				} else {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				}
			} while (reader.MoveToNextAttribute());
			// put cursor back on the element
			reader.MoveToElement();
		}
	}

	/// <summary>
	/// Uses the same reading order as the text format, ending on the CMPX_TFFMT closing tag.
	/// </summary>
	static private void ReadXml(XmlReader reader, TrueFalseFormat comp) {
		ReadXmlAttributes(reader, comp);
		if (reader.IsEmptyElement) {
			ReadToNextElement(reader);
			return;
		}
		ReadToNextElement(reader);   // skip to Title
		ReadXmlTitle(reader, comp);
		ReadXmlMetaDataElements(reader, comp);
		while (reader.ReadState == ReadState.Interactive && 
			reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix) {
			comp.AddUnknownXmlElement(ReadUnknownElement(reader));
		}
		ReadEndElement(reader, NsPrefix, CMPX_TFFMT);
	}

	static private async Task ReadXmlAsync(XmlReader reader, TrueFalseFormat comp) {
		ReadXmlAttributes(reader, comp);
		if (reader.IsEmptyElement) {
			await ReadToNextElementAsync(reader);
			return;
		}
		await ReadToNextElementAsync(reader);   // skip to Title
		await ReadXmlTitleAsync(reader, comp);
		await ReadXmlMetaDataElementsAsync(reader, comp);
		while (reader.ReadState == ReadState.Interactive && 
			reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix) {
			comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));
		}
		await ReadEndElementAsync(reader, NsPrefix, CMPX_TFFMT);
	}


	/// <summary>
	/// Differs from the other formats in two ways: it writes no value attribute, and after the
	/// metadata it writes each choice as a CMPX_FMT_CHOICE element holding the choice text. The
	/// count from GetChoicesCount indexes Choices from 0, so both must agree in size. Choices come
	/// before unknown elements because ReadXml reads them in that order.
	/// </summary>
	static private void WriteXml(XmlWriter writer, MultipleChoiceFormat comp, SaveAsVersion saveAsVersion) {
		int choiceCount = comp.GetChoicesCount();
		WriteStartElement(writer, CMPX_MCFMT);
		WriteAttribute(writer, CMPX_NAME, comp.Name);
		WriteXmlTitle(writer, comp);
		WriteXmlMetaDataElements(writer, comp);
		for (int index = 0; index < choiceCount; index++) {
			WriteSimpleElement(writer, CMPX_FMT_CHOICE, comp.Choices[index], false);
		}
		if (comp.UnknownXmlElements != null) {
			WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
		}
		WriteEndElement(writer, true);
	}

	/// <summary>
	/// Async twin of the multiple-choice writer, with the same choice loop and element order.
	/// </summary>
	static private async Task WriteXmlAsync(XmlWriter writer, MultipleChoiceFormat comp, SaveAsVersion saveAsVersion) {
		int choiceCount = comp.GetChoicesCount();
		await WriteStartElementAsync(writer, CMPX_MCFMT);
		await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
		await WriteXmlTitleAsync(writer, comp);
		await WriteXmlMetaDataElementsAsync(writer, comp);
		for (int index = 0; index < choiceCount; index++) {
			await WriteSimpleElementAsync(writer, CMPX_FMT_CHOICE, comp.Choices[index], false);
		}
		if (comp.UnknownXmlElements != null) {
			await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
		}
		await WriteEndElementAsync(writer, true);
	}

	/// <summary>
	/// The name attribute fills both Name and Text, since this format writes no value attribute.
	/// Any other unprefixed attribute is preserved as unknown.
	/// </summary>
	static private void ReadXmlAttributes(XmlReader reader, MultipleChoiceFormat comp) {
		if (reader.MoveToFirstAttribute()) {
			do {
				if (!string.IsNullOrEmpty(reader.Prefix)) {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				} else if (reader.LocalName == CMPX_NAME) {
					comp.Name = reader.Value;
					comp.Text = reader.Value;
				} else {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				}
			} while (reader.MoveToNextAttribute());
			// put cursor back on the element
			reader.MoveToElement();
		}
	}

	/// <summary>
	/// Reads the attributes, title and metadata as for the other formats, then the choice elements,
	/// then foreign elements, and finally the CMPX_MCFMT closing tag.
	/// </summary>
	static private void ReadXml(XmlReader reader, MultipleChoiceFormat comp) {
		ReadXmlAttributes(reader, comp);
		if (reader.IsEmptyElement) {
			ReadToNextElement(reader);
			return;
		}
		ReadToNextElement(reader);   // skip to Title
		ReadXmlTitle(reader, comp);
		ReadXmlMetaDataElements(reader, comp);
		// Reads choices in document order while the reader is on a component-namespace choice
		// element, and the loop relies on ReadElementContent moving the reader forward. A choice
		// placed after a foreign element is not picked up here, which matches the order the writer
		// emits.
		while (reader.Prefix == NsPrefix && reader.LocalName == CMPX_FMT_CHOICE) {
			comp.AddChoice(ReadElementContent(reader));
		}
		while (reader.ReadState == ReadState.Interactive && 
			reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix) {
			comp.AddUnknownXmlElement(ReadUnknownElement(reader));
		}
		ReadEndElement(reader, NsPrefix, CMPX_MCFMT);
	}

	/// <summary>
	/// Async twin of the multiple-choice reader, with the same order of choice, unknown-element and
	/// closing-tag steps.
	/// </summary>
	static private async Task ReadXmlAsync(XmlReader reader, MultipleChoiceFormat comp) {
		ReadXmlAttributes(reader, comp);
		if (reader.IsEmptyElement) {
			await ReadToNextElementAsync(reader);
			return;
		}
		await ReadToNextElementAsync(reader);   // skip to Title
		await ReadXmlTitleAsync(reader, comp);
		await ReadXmlMetaDataElementsAsync(reader, comp);
		while (reader.Prefix == NsPrefix && reader.LocalName == CMPX_FMT_CHOICE) {
			comp.AddChoice(await ReadElementContentAsync(reader));
		}
		while (reader.ReadState == ReadState.Interactive && 
			reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix) {
			comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));
		}
		await ReadEndElementAsync(reader, NsPrefix, CMPX_MCFMT);
	}


	/// <summary>
	/// Uses the same layout as the text format writer, under the CMPX_LIFMT element name.
	/// </summary>
	static private void WriteXml(XmlWriter writer, GroupFormat comp, SaveAsVersion saveAsVersion) {
		WriteStartElement(writer, CMPX_LIFMT);
		WriteAttribute(writer, CMPX_NAME, comp.Name);
		WriteAttribute(writer, "value", comp.Text);
		WriteXmlTitle(writer, comp);
		WriteXmlMetaDataElements(writer, comp);
		if (comp.UnknownXmlElements != null) {
			WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
		}
		WriteEndElement(writer, true);
	}

	static private async Task WriteXmlAsync(XmlWriter writer, GroupFormat comp, SaveAsVersion saveAsVersion) {
		await WriteStartElementAsync(writer, CMPX_LIFMT);
		await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
		await WriteAttributeAsync(writer, "value", comp.Text);
		await WriteXmlTitleAsync(writer, comp);
		await WriteXmlMetaDataElementsAsync(writer, comp);
		if (comp.UnknownXmlElements != null) {
			await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
		}
		await WriteEndElementAsync(writer, true);
	}

	/// <summary>
	/// Uses the same attribute rules as the text format: name goes to Name, value goes to Text, and
	/// the rest is preserved.
	/// </summary>
	static private void ReadXmlAttributes(XmlReader reader, GroupFormat comp) {
		if (reader.MoveToFirstAttribute()) {
			do {
				if (!string.IsNullOrEmpty(reader.Prefix)) {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				} else if (reader.LocalName == CMPX_NAME) {
					comp.Name = reader.Value;
				} else if (reader.LocalName == "value") {
					comp.Text = reader.Value;
				} else {
					comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				}
			} while (reader.MoveToNextAttribute());
			// put cursor back on the element
			reader.MoveToElement();
		}
	}

	/// <summary>
	/// Uses the same reading order as the other single-value formats, ending on the CMPX_LIFMT
	/// closing tag.
	/// </summary>
	static private void ReadXml(XmlReader reader, GroupFormat comp) {
		ReadXmlAttributes(reader, comp);
		if (reader.IsEmptyElement) {
			ReadToNextElement(reader);
			return;
		}
		ReadToNextElement(reader);   // skip to Title
		ReadXmlTitle(reader, comp);
		ReadXmlMetaDataElements(reader, comp);
		while (reader.ReadState == ReadState.Interactive && 
			reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix) {
			comp.AddUnknownXmlElement(ReadUnknownElement(reader));
		}
		ReadEndElement(reader, NsPrefix, CMPX_LIFMT);
	}

}
