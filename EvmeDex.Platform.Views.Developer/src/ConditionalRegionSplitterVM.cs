/*
 * A view model for the branch editor that offers ElseIf, Else and EndIf as options. It rebuilds
 * AvailableIfFieldTypeOptions from the flags of the injected IIfFieldSpecification, once during
 * construction and again each time that specification raises AvailableIfFieldTypesChanged. Each
 * entry is a new item built from a static template whose name and image the static constructor
 * sets from IfFieldTypeDataMap. When properties are loaded from a field, the field and the
 * specification go to the suggester to update the decision tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using Prism.Events;


namespace EvmeDex.Platform.Views.Developer
{
	public class ConditionalRegionSplitterVM : FieldEditorBranchVM<IfFieldTypes>
	{
		public ConditionalRegionSplitterVM(IFieldProperty<IfFieldTypes> decisionProperty,
				IIfFieldSpecification ifFieldSpec, ISelectionMonitor selMonitor,
				IAutoChoose autoChoose, IFieldSuggester fieldSuggester, IFieldPropertyGovernor fieldPropGovernor, IEventAggregator eventAggregator)
				: base(decisionProperty, eventAggregator)
		{
			_ifFieldSpec = ifFieldSpec;
			_selMonitor = selMonitor;
			AutoChoose = autoChoose;
			_fieldSuggester = fieldSuggester;
			_fieldPropGovernor = fieldPropGovernor;

			// Fills the list before subscribing, so the view sees options even if the
			// specification never raises its change event.
			UpdateAvailableIfFieldTypeOptions();

			// Fire property changed if our data changes.
			_ifFieldSpec.AvailableIfFieldTypesChanged += IfFieldSpec_AvailableIfFieldTypesChanged;
		}

		private void IfFieldSpec_AvailableIfFieldTypesChanged(object sender, EventArgs e)
		{
			UpdateAvailableIfFieldTypeOptions();
		}
		/// <summary>
		/// Clears the list, then adds items in a fixed order of ElseIf, Else, EndIf. For example,
		/// flags Else | EndIf give two items, Else then EndIf.
		/// </summary>
		private void UpdateAvailableIfFieldTypeOptions()
		{
			AvailableIfFieldTypeOptions.Clear();

			IfFieldTypes availableFieldTypes = _ifFieldSpec.AvailableIfFieldTypes;

			if( availableFieldTypes.HasFlag(IfFieldTypes.ElseIf))
			{
				AvailableIfFieldTypeOptions.Add( new IfFieldTypeOptionListBoxItem( s_ifFieldTypeOptions[IfFieldTypes.ElseIf]));
			}

			if( availableFieldTypes.HasFlag(IfFieldTypes.Else))
			{
				AvailableIfFieldTypeOptions.Add( new IfFieldTypeOptionListBoxItem( s_ifFieldTypeOptions[IfFieldTypes.Else]));
			}

			if (availableFieldTypes.HasFlag(IfFieldTypes.EndIf))
			{
				AvailableIfFieldTypeOptions.Add( new IfFieldTypeOptionListBoxItem( s_ifFieldTypeOptions[IfFieldTypes.EndIf]));
			}

		}

		public ObservableCollection<IfFieldTypeOptionListBoxItem> AvailableIfFieldTypeOptions { get; } = new ObservableCollection<IfFieldTypeOptionListBoxItem>();
		public IAutoChoose AutoChoose { get; private set; }
		public override void OnLoadedPropertiesFromField( Field field)
		{
			// The decision tree is updated from the loaded field through the suggester; this view
			// model keeps no copy of it.
			_fieldSuggester.UpdateConditionalRegionDecisionTree( _ifFieldSpec, field);
		}


		private IIfFieldSpecification _ifFieldSpec;
		private IFieldSuggester _fieldSuggester;
		private ISelectionMonitor _selMonitor;
		private IFieldPropertyGovernor _fieldPropGovernor;

		/// <summary>
		/// Templates start with empty names and get their final name and image in the static
		/// constructor.
		/// </summary>
		static readonly Dictionary<IfFieldTypes, IfFieldTypeOptionListBoxItem>	s_ifFieldTypeOptions
			 = new Dictionary<IfFieldTypes, IfFieldTypeOptionListBoxItem>
			 {
				 { IfFieldTypes.ElseIf, new IfFieldTypeOptionListBoxItem( IfFieldTypes.ElseIf, false, "") },
				 { IfFieldTypes.Else, new IfFieldTypeOptionListBoxItem( IfFieldTypes.Else, false, "") },
				 { IfFieldTypes.EndIf, new IfFieldTypeOptionListBoxItem( IfFieldTypes.EndIf, false, "") }
			 };

		/// <summary>
		/// Static field initializers run in textual order, so this accessor has to stay above
		/// IfFieldTypeDataMap, whose initializer calls it; if it were moved below, type
		/// initialization would fail with a null reference.
		/// </summary>
		static protected ResourceAccessor s_resourceAccessor = new ResourceAccessor(nameof(FieldEditorLocResources));
		#region IfFieldType image path and item name variables

		static readonly public Dictionary<IfFieldTypes, OptionData> IfFieldTypeDataMap
			= new Dictionary<IfFieldTypes, OptionData>
			{
				{ IfFieldTypes.ElseIf,
					new OptionData
					{
						ItemName = s_resourceAccessor.GetLocalizedString("OPT_IF_If_ElseIf"),
						ImagePath = new Uri(@"Images\MergeField.png", UriKind.Relative)
					}
				},
				{ IfFieldTypes.Else,
					new OptionData
					{
						ItemName = s_resourceAccessor.GetLocalizedString("OPT_IF_If_Else"),
						ImagePath = new Uri(@"Images\MergeField.png", UriKind.Relative)
					}
				},
				{ IfFieldTypes.EndIf,
					new OptionData
					{
						ItemName = s_resourceAccessor.GetLocalizedString("OPT_IF_If_EndIf"),
						ImagePath = new Uri(@"Images\MergeField.png", UriKind.Relative)
					}
				}
			};

		#endregion

		#region Static Callbacks
		/// <summary>
		/// Runs after all static field initializers, so both dictionaries are already filled; every
		/// template key also has an entry in IfFieldTypeDataMap.
		/// </summary>
		static ConditionalRegionSplitterVM()
		{
			// Assign icon paths.
			foreach (var kvp in s_ifFieldTypeOptions)
			{
				var data = IfFieldTypeDataMap[kvp.Value.Option];
				kvp.Value.ItemName = data.ItemName;
				kvp.Value.ImagePath = data.ImagePath;
			}
		}
		#endregion
	}
}
