/*
 * Abstract base for an object that describes a form field and lets a caller edit it and move
 * between fields. It exposes counts, table details, settable field and display types with their
 * enabled states, and variable, condition and wizard text in single and Multi forms. Derived
 * classes supply every value and movement. They call OnPropertyChanged, the one path to the
 * PropertyChanged event, so bound listeners see their changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace EvmeDex.Platform.Utility
{
	public abstract class IHotFormsFieldInfo : INotifyPropertyChanged
	{
		#region InfoAndInvalidate

		#region Counts

		public abstract int FieldCount { get; }
		public abstract int GroupCount { get; }
		public abstract int TableCount { get; }

		#endregion Counts

		#region Table properties

		public abstract bool IsTable { get; }

		public abstract IEnumerable<string> FirstRowVariables { get; }

		#endregion Table properties

		#region UsesWordStyle

		public abstract bool IsCheckBox { get; }

		#endregion

		#region Field type

		/// <summary>
		/// EnabledFieldTypes is read-only, while FieldTypes and FieldType can be set. How the flag
		/// sets limit the single type is left to derived classes, and the same split repeats for
		/// the display type.
		/// </summary>
		public abstract HF_FLDTYPES EnabledFieldTypes { get; }
		public abstract HF_FLDTYPES FieldTypes { get; set; }
		public abstract bool FieldTypeIsEnabled { get; }
		public abstract HF_FLDTYPE FieldType { get; set; }

		#endregion Field type

		#region Display type

		public abstract HF_DSPTYPES EnabledDisplayTypes { get; }
		public abstract string DisplayTypesTextLabel { get; }
		public abstract HF_DSPTYPES DisplayTypes { get; set; }
		public abstract bool DisplayTypeIsEnabled { get; }
		public abstract HF_DSPTYPE DisplayType { get; set; }

		#endregion Display types

		#region Variables

		public abstract bool VariableIsEnabled { get; }

		public abstract string Variable { get; set; }
		public abstract string MultiVariable { get; set; }

		#endregion Variable

		#region Conditions

		public abstract bool ConditionIsEnabled { get; }

		public abstract string Condition { get; set; }
		public abstract string MultiCondition { get; set; }

		#endregion Conditions

		#region Wizards

		public abstract bool WizardIsEnabled { get; }

		public abstract string Wizard { get; set; }
		public abstract string MultiWizard { get; set; }

		#endregion Wizards

		#endregion

		#region Movement between fields

		#region Select first field

		/// <summary>
		/// Each Select method is paired with a Can property. Nothing in this base class makes a
		/// Select call check its Can property first, so a caller that needs that guard must check
		/// it itself.
		/// </summary>
		public abstract bool CanSelectFirstField { get; }

		public abstract void SelectFirstField();

		#endregion Select first field

		#region Select previous field

		public abstract bool CanSelectPreviousField { get; }

		public abstract void SelectPreviousField();

		#endregion Select previous field

		#region Select next field

		public abstract bool CanSelectNextField { get; }

		public abstract void SelectNextField();

		#endregion Select next field

		#region Select last field

		public abstract bool CanSelectLastField { get; }

		public abstract void SelectLastField();

		#endregion Select last field

		#endregion Movement between fields

		#region Property Changed Event Handler

		/// <summary>
		/// C# lets only the declaring class invoke a field-like event, so derived classes raise
		/// this event only through OnPropertyChanged.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Property Changed Event Handler

		#region Trace

		/// <summary>
		/// Traces a general message without formatting.
		/// </summary>
		/// <param name="s">The text to trace.</param>
		protected static void Trace(string s)
		{
		}

		/// <summary>
		/// Traces a general message with formatting.
		/// </summary>
		/// <param name="format">The format string.</param>
		/// <param name="arg0">The parameter to format in the format string.</param>
		protected static void Trace(string format, object arg0)
		{
		}

		/// <summary>
		/// Traces a general message with formatting.
		/// </summary>
		/// <param name="format">The format string.</param>
		/// <param name="args">Optional parameters to format in the format string.</param>
		protected static void Trace(string format, params object[] args)
		{
		}

		#endregion Trace

		#region MyRegion

		protected virtual void OnPropertyChanged(string propName)
		{
			// With one argument after the format string, overload resolution picks Trace(string,
			// object). All three Trace bodies are empty, so this call does nothing.
			Trace("IHotFormsFieldInfo.OnPropertyChanged(\"{0}\")", propName);
			// With no subscribers, the null-conditional call skips the invocation, and no event
			// args are allocated.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
		}

		#endregion MyRegion
	}
}
