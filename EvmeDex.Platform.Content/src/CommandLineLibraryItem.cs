/*
 * Wraps a command line, parsed as a template by CommandSwitchParser, as a library item whose
 * switch edits mark the item modified. Every constructor ends by creating its own parser and
 * subscribing to its SwitchesChanged event, so edits made through the CommandLine property reach
 * SetIsModified.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Content
{
	public sealed class CommandLineLibraryItem : LibraryItem
	{
		private CommandSwitchParser _commandLine;

		public CommandLineLibraryItem(string title, string commandLine)
			: this(title, string.Empty, commandLine)
		{
		}

		public CommandLineLibraryItem(string title, string description, string commandLine)
			: this(title, description, false, commandLine, null, null)
		{
		}

		public CommandLineLibraryItem(string title, string description, bool isFavorite, string commandLine)
			: this(title, description, isFavorite, commandLine, null, null)
		{
		}
		public CommandLineLibraryItem(string title, string description, bool isFavorite, string commandLine, IList<OtherAttribute> otherAttributes, IList<string> otherElements)
			: base(title, description, isFavorite, otherAttributes, otherElements)
		{
			// A null or empty command line is rejected, and both cases throw
			// ArgumentNullException.
			if (string.IsNullOrEmpty(commandLine))
			{
				throw new ArgumentNullException("commandLine");
			}

			_commandLine = new CommandSwitchParser(CommandSwitchParserType.TemplateSwitchParser, commandLine);
			// Without this subscription, switch edits would not flag the item as modified.
			_commandLine.Switches.SwitchesChanged += new EventHandler(Switches_SwitchesChanged);
		}

		public CommandLineLibraryItem(CommandLineLibraryItem libraryItem)
			: base(libraryItem)
		{
			// The parser is rebuilt from the source's string form, so the copy gets its own parser
			// and its switch edits raise SetIsModified only on the copy.
			_commandLine = new CommandSwitchParser(CommandSwitchParserType.TemplateSwitchParser, libraryItem.CommandLine.ToString());
			_commandLine.Switches.SwitchesChanged += new EventHandler(Switches_SwitchesChanged);
		}

		public override LibraryItem Copy()
		{
			return new CommandLineLibraryItem(this);
		}
		#region Properties
		public CommandSwitchParser CommandLine
		{
			get { return _commandLine; }
		}
		#endregion properties
		#region Events
		private void Switches_SwitchesChanged(object sender, EventArgs e)
		{
			SetIsModified();
		}
		#endregion Events
	}
}
