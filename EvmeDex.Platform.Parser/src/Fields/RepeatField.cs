/*
 * Describes a repeat field: the component it repeats over, an output format, up to two sort keys
 * with their directions, an optional filter component and a sort-first flag. Every setter marks
 * the field dirty on change, and Duplicate copies all of these after the base state. Validation
 * resolves each named component through the supplied collection and stops at the first problem,
 * recording its message with SetLastError. The local checks run before the base checks.
 */
using static EvmeDex.Platform.Parser.Properties.Resources;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser.Fields
{
	public class RepeatField : Field
	{
		private string _componentName = "";
		private string _repeatFormat = "";
		/// <summary>
		/// Both sort directions default to ascending, so a field that is never configured sorts
		/// ascending on any key it is given.
		/// </summary>
		private bool _ascending1 = true;
		private bool _ascending2 = true;
		private string _sortByComponentName1 = "";
		private string _sortByComponentName2 = "";
		private string _filterByComponentName = "";
		private bool _sortFirst;

		public RepeatField(string fieldId) : base(fieldId, FieldType.Repeat)
		{
			// The backing fields already hold empty strings, so these assignments store nothing
			// new and do not mark the field dirty.
			SortByComponentName1 = "";
			SortByComponentName2 = "";
			FilterByComponentName = "";
		}

		protected override void Duplicate(Field src)
		{
			base.Duplicate(src);

			RepeatField rf = (RepeatField)src;
			ComponentName = rf.ComponentName;
			RepeatFormat = rf.RepeatFormat;
			Ascending1 = rf.Ascending1;
			Ascending2 = rf.Ascending2;
			SortByComponentName1 = rf.SortByComponentName1;
			SortByComponentName2 = rf.SortByComponentName2;
			FilterByComponentName = rf.FilterByComponentName;
			SortFirst = rf.SortFirst;
		}

		#region Properties

		public string ComponentName
		{
			get
			{
				return _componentName;
			}
			set
			{
				if (_componentName != value)
				{
					_componentName = value;
					MakeDirty();
				}
			}
		}

		public string RepeatFormat
		{
			get
			{
				return _repeatFormat;
			}
			set
			{
				if (_repeatFormat != value)
				{
					_repeatFormat = value;
					MakeDirty();
				}
			}
		}

		public bool Ascending1
		{
			get
			{
				return _ascending1;
			}
			set
			{
				if (_ascending1 != value)
				{
					_ascending1 = value;
					MakeDirty();
				}
			}
		}

		public bool Ascending2
		{
			get
			{
				return _ascending2;
			}
			set
			{
				if (_ascending2 != value)
				{
					_ascending2 = value;
					MakeDirty();
				}
			}
		}

		public string SortByComponentName1
		{
			get
			{
				return _sortByComponentName1;
			}
			set
			{
				if (_sortByComponentName1 != value)
				{
					_sortByComponentName1 = value;
					MakeDirty();
				}
			}
		}

		public string SortByComponentName2
		{
			get
			{
				return _sortByComponentName2;
			}
			set
			{
				if (_sortByComponentName2 != value)
				{
					_sortByComponentName2 = value;
					MakeDirty();
				}
			}
		}

		public string FilterByComponentName
		{
			get
			{
				return _filterByComponentName;
			}
			set
			{
				if (_filterByComponentName != value)
				{
					_filterByComponentName = value;
					MakeDirty();
				}
			}
		}

		public bool SortFirst
		{
			get
			{
				return _sortFirst;
			}
			set
			{
				if (_sortFirst != value)
				{
					_sortFirst = value;
					MakeDirty();
				}
			}
		}

		#endregion

		#region Validation

		public bool Validate(IFieldComponentCollection collection)
		{
			// The repeated component is required. The lookup covers every component type so that a
			// name which exists with the wrong type reaches the specific type message below rather
			// than being reported as not found.
			Component comp = collection.FindComponent(ComponentName, CompMask.M_ALL_COMPONENTS);
			if (comp == null)
			{
				SetLastError(string.Format(Properties.Resources.COMPONENT_NOT_FOUND, ComponentName));
				return false;
			}

			// Only Dialog (variable list) and Database components can be repeated over. For
			// example, a Text component named here passes the lookup but fails this check.
			if (comp.CompType != CompType.variableListType && comp.CompType != CompType.dataBaseType)
			{
				SetLastError(string.Format("Found the component {0} when expecting a Dialog or Database component.", comp.Name));
				return false;
			}

			// Sort keys are optional. An empty name skips the check, and a non-empty name only has
			// to exist, with no restriction on its component type.
			if (SortByComponentName1 != "")
			{
				// comp is reused here, so after this point it no longer refers to the repeated
				// component.
				comp = collection.FindComponent(SortByComponentName1, CompMask.M_ALL_COMPONENTS);
				if (comp == null)
				{
					SetLastError(string.Format(Properties.Resources.COMPONENT_NOT_FOUND, SortByComponentName1));
					return false;
				}
			}

			if (SortByComponentName2 != "")
			{
				comp = collection.FindComponent(SortByComponentName2, CompMask.M_ALL_COMPONENTS);
				if (comp == null)
				{
					SetLastError(string.Format(Properties.Resources.COMPONENT_NOT_FOUND, SortByComponentName2));
					return false;
				}
			}

			// The filter is optional as well, but when one is named it must both exist and be a
			// Computation component.
			if (FilterByComponentName != "")
			{
				comp = collection.FindComponent(FilterByComponentName, CompMask.M_ALL_COMPONENTS);
				if (comp == null)
				{
					SetLastError(string.Format(Properties.Resources.COMPONENT_NOT_FOUND, FilterByComponentName));
					return false;
				}

				if (comp.CompType != CompType.compVarType)
				{
					SetLastError(string.Format("Found the component {0} when expecting a Computation component.", comp.Name));
					return false;
				}
			}

			return true;
		}

		public override bool ValidateField(IFieldComponentCollection collection) => Validate(collection) && base.ValidateField(collection);

		#endregion
	}
}
