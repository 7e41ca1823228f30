/*
 * Tags expanders by the tab they stand for; None is zero, so an untagged value reads as None.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public enum ExpanderTag
	{
		None,
		NotesTab,
		BehaviorTab,
		DisplayTab,
		WindowOptionsTab,
		OptionsTab,
		ContentsTab,
		LayoutTab,
		ScriptTab,
		RecordDefTab,
		FixedTableValuesTab,
		TableVarColumnsTab,
		SelVarOptionsTab,
		ReferencedByTab,
		ComponentsTab,
		LocalsTab,
		ModelsTab,
		FieldEditorTab,
		ChildFieldEditorTab
	}
}
