using System;
using System.Collections.Generic;
using System.ComponentModel;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// This interface is implemented by selvarcommonfield editors, so that we have
	/// commonly named properties for doing simple things like choosing the option source
	/// and looking at the name and type of its key column.
	/// </summary>
	public interface ISelVarCommonFieldEditorVM : INotifyPropertyChanged
	{
		/// <summary>
		/// Separate from construction, so an implementation can be created first and set up later.
		/// Nothing in the signature reports failure. ColumnNameChanged and ColumnErrorChanged are
		/// raised alongside INotifyPropertyChanged, so listeners can react to column changes
		/// without filtering PropertyChanged by property name.
		/// </summary>
		void Initialize();
		/// <summary>
		/// Fires when the ColumnName property has changed.
		/// </summary>
		event EventHandler<EventArgs> ColumnNameChanged;


		/// <summary>
		/// Fires when setting or clearing the error with column name property.
		/// </summary>
		event EventHandler<EventArgs> ColumnErrorChanged;


		/// <summary>
		/// Holds the value type - when we're a data field, these are stored in range fields,
		/// so they need to know if they're pointed at text, number, or date columns
		/// </summary>
		ValType ColumnType { get; set; }

		/// <summary>
		/// Determines if we have able to have a MergeColumnName property.
		/// </summary>
		bool HasOptionSource { get; }

		/// <summary>
		/// The name of the selected column in the option source.
		/// </summary>
		string ColumnName { get; set; }

		/// <summary>
		/// Provides the default column name in an OptionSource, if there is one.
		/// </summary>
		string ColumnWatermark { get; }

		/// <summary>
		/// Collection of <see cref="RecordFieldDef"/> from the indicated option source.
		/// </summary>
		IEnumerable<RecordFieldDef> OptionColumns { get; }

		/// <summary>
		/// String indicating an error condition on the ColumnName property.
		/// </summary>
		string MergeColumnError { get; }

		/// <summary>
		/// Determines if the option source has a record with a single key field. 
		/// </summary>
		bool OptionSourceHasSingleKey { get; }

		/// <summary>
		/// Call this to notify fields when the option source has changed
		/// </summary>
		void OptionSourceChanged();

		/// <summary>
		/// Get the column type of the store column (number/datetime or string)
		/// </summary>
		ValType GetColumnType();

		/// <summary>
		/// Get the key column name for the option source if it has one key, or empty string if not. 
		/// </summary>
		string GetFirstKeyColumnName();
	}
}
