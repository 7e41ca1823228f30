/*
 * Reads a comma-delimited variable dictionary into a list of entries. The file must start with the
 * header row Name,Type,Notes and hold one variable per later row. LoadDictionary looks for the
 * file in the parent directory of the workspace path and returns an empty list if it is absent;
 * otherwise it defers to ReadVariableDictionaryFile. Format problems surface as
 * MalformedVariableDictionaryException.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using EvmeDex.Platform.Components;
using Microsoft.VisualBasic.FileIO;
using VarDictEntry = EvmeDex.Platform.Content.VariableDictionaryEntry;

namespace EvmeDex.Platform.FileSystemContent
{
	public interface IVariableDictionaryParser
	{
		IEnumerable<VarDictEntry> LoadDictionary(string workspacePath);
		IEnumerable<VarDictEntry> ReadVariableDictionaryFile(string variableDictionaryPath);
	}

	public class VariableDictionaryParser : IVariableDictionaryParser
	{
		public string VariableDictionaryFileName { get; } = "variabledictionary.hvd";

		public IEnumerable<VarDictEntry> LoadDictionary(string workspacePath)
		{
			// For a workspace path dir\ws, the file looked for is dir\variabledictionary.hvd.
			string variableDictionaryPath = Path.Combine(Directory.GetParent(workspacePath).FullName, VariableDictionaryFileName);
			if (!File.Exists(variableDictionaryPath))
			{
				return new List<VarDictEntry>();
			}

			return ReadVariableDictionaryFile(variableDictionaryPath);
		}

		public IEnumerable<VarDictEntry> ReadVariableDictionaryFile(string variableDictionaryFilePath)
		{
			List<VarDictEntry> varDictEntries = new List<VarDictEntry>();
			using (TextFieldParser varDictParser = new TextFieldParser(variableDictionaryFilePath))
			{
				varDictParser.SetDelimiters(",");
				// The first record must be the header, and its three names are compared
				// case-sensitively in this exact order.
				string[] csvFields = varDictParser.ReadFields();
				if(csvFields.Length != 3)
				{
					throw new MalformedVariableDictionaryException(string.Format("The variable dictionary should have three column headers. Found: {0} headers.", csvFields.Length));
				}

				if(csvFields[0] != "Name" || csvFields[1] != "Type" || csvFields[2] != "Notes")
				{
					throw new MalformedVariableDictionaryException("The variable dictionary does not contain the correct column headings.");
				}

				int rowIterator = 0;
				while (!varDictParser.EndOfData)
				{
					// Counts data rows from 1 after the header and is used only in error messages.
					rowIterator++;
					csvFields = varDictParser.ReadFields();

					// A row whose name matches an earlier entry is skipped without any checks, so
					// the first definition of a name wins.
					if(!varDictEntries.Any(x => x.Name == csvFields[0]))
					{
						// Columns beyond the third are accepted and ignored.
						if(csvFields.Length < 3)
						{
							throw new MalformedVariableDictionaryException(string.Format("Row {0} in variable dictionary has an insufficient number of columns", rowIterator));
						}

						CompType varType;
						// Type names must match exactly, for example "Text" and not "text"; any
						// other value aborts the whole read.
						switch (csvFields[1])
						{
							case "Text":
								varType = CompType.textVarType;
								break;
							case "Number":
								varType = CompType.numberVarType;
								break;
							case "Date":
								varType = CompType.dateVarType;
								break;
							case "TrueFalse":
								varType = CompType.trueFalseVarType;
								break;
							default:
								throw new MalformedVariableDictionaryException("An invalid field type has been found: " + csvFields[1] + ".");
						}

						VarDictEntry varDictEntry = new VarDictEntry(csvFields[0], varType, csvFields[2]);
						varDictEntries.Add(varDictEntry);
					}
				}

				// The list is built eagerly inside the using block, so the parser is closed once
				// it is returned.
				return varDictEntries;
			}
		}
	}
}
