/*
 * Reads the children of a components element from XML into a ComponentCollection, in a synchronous
 * form and an asynchronous form that share the same dispatch. Each child element in the NsPrefix
 * prefix is matched by local name to a component class, filled in by a ReadXml overload and added
 * with AddComponentInternal. Multiple-choice and computation elements are first read as general
 * types and then offered to TryGet converters, so a more specific type can be stored instead. A
 * fixed table whose name ends in a BUILTIN part is merged into an existing selection variable
 * rather than added. Elements that are not recognised are skipped.
 */
using System;
using System.Threading.Tasks;
using System.Xml;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Reads components from XML.
	/// </summary>
	public static partial class ComponentXmlSerializer
	{
		/// <summary>
		/// The reader must be on the components start tag. The loop never advances the reader
		/// itself, so every branch's read, skip or dialog-element call is what moves it past the
		/// current child. The loop ends on the first node that is not an element, such as the
		/// closing tag, or when the reader stops being interactive.
		/// </summary>
		private static void ReadXmlComponents( XmlReader reader, ComponentCollection collection )
		{
			// Read past the components start tag
			ReadToNextElement( reader );

			// See if the first element is the first component
			while ( ( reader.NodeType == XmlNodeType.Element ) && ( reader.ReadState == ReadState.Interactive ) )
			{
				// The test is on the prefix string, not the namespace URI, so an element in the
				// same namespace under a different prefix falls to the outer skip.
				if ( reader.Prefix == NsPrefix )
				{
					if ( reader.LocalName == "text" )
					{
						// Pattern shared by the plain branches: an empty instance is created,
						// ReadXml fills it from the current element, and only then is it added to
						// the collection.
						TextVariable newVar = new TextVariable();
						ReadXml( reader, newVar );
						collection.AddComponentInternal( newVar, false );
					}
					else if ( reader.LocalName == "number" )
					{
						NumberVariable newVar = new NumberVariable();
						ReadXml( reader, newVar );
						collection.AddComponentInternal( newVar, false );
					}
					else if ( reader.LocalName == "date" )
					{
						DateVariable newVar = new DateVariable();
						ReadXml( reader, newVar );
						collection.AddComponentInternal( newVar, false );
					}
					else if (reader.LocalName == "image")
					{
						ImageVariable newVar = new ImageVariable();
						ReadXml(reader, newVar);
						collection.AddComponentInternal(newVar, false);
					}
					else if ( reader.LocalName == "trueFalse" )
					{
						TrueFalseVariable newVar = new TrueFalseVariable();
						ReadXml( reader, newVar );
						collection.AddComponentInternal( newVar, false );
					}
					else if ( reader.LocalName == "multipleChoice" )
					{
						// Single-select is tried first, then multi-select. If neither converter
						// accepts the value, the generic MultipleChoiceVariable is added as read,
						// so exactly one object is added for each element.
						MultipleChoiceVariable v = new MultipleChoiceVariable();
						ReadXml( reader, v );
						SingleSelectVariable ssVar;
						if ( TryGetSingleSelectVariable( v, out ssVar ) )
							collection.AddComponentInternal( ssVar, false );
						else
						{
							MultiSelectVariable msVar;
							if ( TryGetMultiSelectVariable( v, out msVar ) )
								collection.AddComponentInternal( msVar, false );
							else
								collection.AddComponentInternal(v, false);
						}
					}
					else if ( reader.LocalName == "computation" )
					{
						// Conversions are tried in a fixed order: record, table, then fixed table.
						// A computation that none of them accepts stays a plain ComputedVariable.
						ComputedVariable compVar = new ComputedVariable();
						ReadXml( reader, compVar );
						RecordVariable r;
						if ( TryGetRecordVariable( compVar, out r ) )
							collection.AddComponentInternal( r, false );
						else
						{
							TableVariable t;
							if ( TryGetTableVariable( compVar, out t ) )
								collection.AddComponentInternal( t, false );
							else
							{
								FixedTable fixedTable;
								if ( TryGetFixedTable( compVar, out fixedTable ) )
								{
									// The four checks are evaluated in order, so a null or short
									// result from SplitName is rejected before any indexing. For
									// example, parts {"Color", "BUILTIN"} qualify, while {"",
									// "BUILTIN"} or a three-part name are added as ordinary fixed
									// tables.
									string[] nameParts = SplitName( fixedTable.Name );
									if ( ( nameParts != null ) && ( nameParts.Length == 2 ) && !string.IsNullOrEmpty( nameParts[ 0 ] ) && ( nameParts[ 1 ] == "BUILTIN" ) )
									{
										// The lookup only sees components already added, so the
										// selection variable must appear earlier in the XML than
										// its built-in table. If the name is not found, or names a
										// component that is not a SelectionVariable, the table is
										// added on its own.
										SelectionVariable selVar = collection.FindComponent( nameParts[ 0 ] ) as SelectionVariable;
										if ( selVar != null )
										{
											// In this branch the fixed table is never added to the
											// collection. Its component properties go onto the
											// selection variable's existing BuiltIn object
											// instead.
											AssignCmpProps( selVar.BuiltIn, fixedTable );

											// The Count check keeps Fields[0] from being read on
											// an empty list. Fields and rows replace those of
											// BuiltIn only when the first field compares equal, by
											// RecordFieldDef's == operator, to a Text field of the
											// same name built with the flags true and false.
											// Otherwise BuiltIn keeps its own fields and rows but
											// still receives the properties assigned above.
											if ( fixedTable.Fields.Count > 0 && fixedTable.Fields[ 0 ] == new RecordFieldDef( fixedTable.Fields[ 0 ].Name, Answers.ValType.Text, true, false ) )
											{
												selVar.BuiltIn.Fields = fixedTable.Fields;
												selVar.BuiltIn.Rows = fixedTable.Rows;
											}
										}
										else
											collection.AddComponentInternal( fixedTable, false );
									}
									else
										collection.AddComponentInternal( fixedTable, false );
								}
								else
									collection.AddComponentInternal( compVar, false );
							}
						}
					}
					else if ( reader.LocalName == CMPX_DE )
						ReadXmlDialogElement( reader, collection );
					else if ( reader.LocalName == CMPX_CLAUSE )
					{
						// This branch and every branch below it, from clauses through spans,
						// follow the create, read and add pattern with no conversion step.
						ClauseVariable c = new ClauseVariable();
						ReadXml( reader, c );
						collection.AddComponentInternal( c, false );
					}
					else if ( reader.LocalName == CMPX_TXFMT )
					{
						TextFormat txf = new TextFormat();
						ReadXml( reader, txf );
						collection.AddComponentInternal( txf, false );
					}
					else if ( reader.LocalName == CMPX_NUFMT )
					{
						NumberFormat nuf = new NumberFormat();
						ReadXml( reader, nuf );
						collection.AddComponentInternal( nuf, false );
					}
					else if ( reader.LocalName == CMPX_DAFMT )
					{
						DateFormat daf = new DateFormat();
						ReadXml( reader, daf );
						collection.AddComponentInternal( daf, false );
					}
					else if ( reader.LocalName == CMPX_TFFMT )
					{
						TrueFalseFormat tff = new TrueFalseFormat();
						ReadXml( reader, tff );
						collection.AddComponentInternal( tff, false );
					}
					else if ( reader.LocalName == CMPX_MCFMT )
					{
						MultipleChoiceFormat mcf = new MultipleChoiceFormat();
						ReadXml( reader, mcf );
						collection.AddComponentInternal( mcf, false );
					}
					else if ( reader.LocalName == CMPX_LIFMT )
					{
						GroupFormat fmt = new GroupFormat();
						ReadXml( reader, fmt );
						collection.AddComponentInternal( fmt, false );
					}
					else if ( reader.LocalName == CMPX_PATTERN )
					{
						TextValidation tv = new TextValidation();
						ReadXml( reader, tv );
						collection.AddComponentInternal( tv, false );
					}
					else if ( reader.LocalName == CMPX_DIALOG )
					{
						Dialog d = new Dialog();
						ReadXml( reader, d );
						collection.AddComponentInternal( d, false );
					}
					else if ( reader.LocalName == CMPX_DB )
					{
						DataBase db = new DataBase();
						ReadXml( reader, db );
						collection.AddComponentInternal( db, false );
					}
					else if ( reader.LocalName == CMPX_SPAN )
					{
						Span span = new Span();
						ReadXml( reader, span );
						collection.AddComponentInternal( span, false );
					}
					else
						// skip this element
						SkipElementContent( reader );
				}
				else
					// skip this element
					SkipElementContent( reader );
			}

			// Pass the end element
			ReadEndElement( reader, NsPrefix, CMPX_COMPONENTS );
		}

		/// <summary>
		/// Asynchronous twin of ReadXmlComponents, with the same element names, conversion order
		/// and BUILTIN merge rules. Keep the two methods in step when either one changes.
		/// </summary>
		private static async Task ReadXmlComponentsAsync(XmlReader reader, ComponentCollection collection, System.Threading.CancellationToken ct)
		{
			// Read past the components start tag
			await ReadToNextElementAsync(reader);

			// See if the first element is the first component
			while ((reader.NodeType == XmlNodeType.Element) && (reader.ReadState == ReadState.Interactive))
			{
				// Cancellation is checked once per child element, before that child is read. The
				// token is not passed to the inner async reads, so a component already being read
				// runs to completion before cancellation is seen.
				ct.ThrowIfCancellationRequested();
				if (reader.Prefix == NsPrefix)
				{
					if (reader.LocalName == "text")
					{
						TextVariable newVar = new TextVariable();
						await ReadXmlAsync(reader, newVar);
						collection.AddComponentInternal(newVar, false);
					}
					else if (reader.LocalName == "number")
					{
						NumberVariable newVar = new NumberVariable();
						await ReadXmlAsync(reader, newVar);
						collection.AddComponentInternal(newVar, false);
					}
					else if (reader.LocalName == "date")
					{
						DateVariable newVar = new DateVariable();
						await ReadXmlAsync(reader, newVar);
						collection.AddComponentInternal(newVar, false);
					}
					else if (reader.LocalName == "image")
					{
						ImageVariable newVar = new ImageVariable();
						await ReadXmlAsync(reader, newVar);
						collection.AddComponentInternal(newVar, false);
					}
					else if (reader.LocalName == "trueFalse")
					{
						TrueFalseVariable newVar = new TrueFalseVariable();
						await ReadXmlAsync(reader, newVar);
						collection.AddComponentInternal(newVar, false);
					}
					else if (reader.LocalName == "multipleChoice")
					{
						MultipleChoiceVariable v = new MultipleChoiceVariable();
						await ReadXmlAsync(reader, v);
						SingleSelectVariable ssVar;
						// Same order as the synchronous path: single-select first, then
						// multi-select, otherwise the generic multiple-choice variable.
						if (TryGetSingleSelectVariable(v, out ssVar))
							collection.AddComponentInternal(ssVar, false);
						else
						{
							MultiSelectVariable msVar;
							if (TryGetMultiSelectVariable(v, out msVar))
								collection.AddComponentInternal(msVar, false);
							else
								collection.AddComponentInternal(v, false);
						}
					}
					else if (reader.LocalName == "computation")
					{
						ComputedVariable compVar = new ComputedVariable();
						await ReadXmlAsync(reader, compVar);
						RecordVariable r;
						if (TryGetRecordVariable(compVar, out r))
							collection.AddComponentInternal(r, false);
						else
						{
							TableVariable t;
							if (TryGetTableVariable(compVar, out t))
								collection.AddComponentInternal(t, false);
							else
							{
								FixedTable fixedTable;
								if (TryGetFixedTable(compVar, out fixedTable))
								{
									string[] nameParts = SplitName(fixedTable.Name);
									// Same qualification test as the synchronous path: exactly two
									// parts, a non-empty first part, and BUILTIN as the second
									// part.
									if ((nameParts != null) && (nameParts.Length == 2) && !string.IsNullOrEmpty(nameParts[0]) && (nameParts[1] == "BUILTIN"))
									{
										// As in the synchronous path, the selection variable must
										// already be in the collection for the table to be merged
										// instead of added.
										SelectionVariable selVar = collection.FindComponent(nameParts[0]) as SelectionVariable;
										if (selVar != null)
										{
											AssignCmpProps(selVar.BuiltIn, fixedTable);

											// Fields and rows are replaced only under the same
											// first-field test as the synchronous path. Otherwise
											// only the properties assigned on the previous line
											// are applied.
											if (fixedTable.Fields.Count > 0 && fixedTable.Fields[0] == new RecordFieldDef(fixedTable.Fields[0].Name, Answers.ValType.Text, true, false))
											{
												selVar.BuiltIn.Fields = fixedTable.Fields;
												selVar.BuiltIn.Rows = fixedTable.Rows;
											}
										}
										else
											collection.AddComponentInternal(fixedTable, false);
									}
									else
										collection.AddComponentInternal(fixedTable, false);
								}
								else
									collection.AddComponentInternal(compVar, false);
							}
						}
					}
					else if (reader.LocalName == CMPX_DE)
						await ReadXmlDialogElementAsync(reader, collection);
					else if (reader.LocalName == CMPX_CLAUSE)
					{
						ClauseVariable c = new ClauseVariable();
						await ReadXmlAsync(reader, c);
						collection.AddComponentInternal(c, false);
					}
					else if (reader.LocalName == CMPX_TXFMT)
					{
						TextFormat txf = new TextFormat();
						await ReadXmlAsync(reader, txf);
						collection.AddComponentInternal(txf, false);
					}
					else if (reader.LocalName == CMPX_NUFMT)
					{
						NumberFormat nuf = new NumberFormat();
						await ReadXmlAsync(reader, nuf);
						collection.AddComponentInternal(nuf, false);
					}
					else if (reader.LocalName == CMPX_DAFMT)
					{
						DateFormat daf = new DateFormat();
						await ReadXmlAsync(reader, daf);
						collection.AddComponentInternal(daf, false);
					}
					else if (reader.LocalName == CMPX_TFFMT)
					{
						TrueFalseFormat tff = new TrueFalseFormat();
						await ReadXmlAsync(reader, tff);
						collection.AddComponentInternal(tff, false);
					}
					else if (reader.LocalName == CMPX_MCFMT)
					{
						MultipleChoiceFormat mcf = new MultipleChoiceFormat();
						await ReadXmlAsync(reader, mcf);
						collection.AddComponentInternal(mcf, false);
					}
					else if (reader.LocalName == CMPX_LIFMT)
					{
						GroupFormat fmt = new GroupFormat();
						await ReadXmlAsync(reader, fmt);
						collection.AddComponentInternal(fmt, false);
					}
					else if (reader.LocalName == CMPX_PATTERN)
					{
						TextValidation tv = new TextValidation();
						await ReadXmlAsync(reader, tv);
						collection.AddComponentInternal(tv, false);
					}
					else if (reader.LocalName == CMPX_DIALOG)
					{
						Dialog d = new Dialog();
						await ReadXmlAsync(reader, d);
						collection.AddComponentInternal(d, false);
					}
					else if (reader.LocalName == CMPX_DB)
					{
						DataBase db = new DataBase();
						await ReadXmlAsync(reader, db);
						collection.AddComponentInternal(db, false);
					}
					else if (reader.LocalName == CMPX_SPAN)
					{
						// Span is the last recognised name. Any other element in the prefix has
						// its whole content skipped asynchronously, so unknown component kinds do
						// not stop the read.
						Span span = new Span();
						await ReadXmlAsync(reader, span);
						collection.AddComponentInternal(span, false);
					}
					else
						// skip this element
						await SkipElementContentAsync(reader);
				}
				else
					// skip this element
					await SkipElementContentAsync(reader);
			}

			// Pass the end element
			await ReadEndElementAsync(reader, NsPrefix, CMPX_COMPONENTS);
		}
	}
}
