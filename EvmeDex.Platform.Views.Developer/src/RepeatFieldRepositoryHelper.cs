using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
    public class RepeatFieldRepositoryHelper : VariableFieldRepositoryHelper, IRepeatFieldRepositoryHelper
    {
        private IFieldEditorRegistry _registry;

        public RepeatFieldRepositoryHelper(IEditorComponentContext context, IFieldEditorRegistry registry, IEventAggregator eventAggregator) : base(context, eventAggregator)
        {
            _registry = registry;
        }

        /// <summary>
        /// Returns the single repeated dialog that links all the suggested variables. Variables
        /// with no link, or linked to a non-repeated dialog, are ignored. Returns null if two
        /// different repeated dialogs are involved, or if none is found.
        /// </summary>
        public async Task<Component> CalculateSuggestedRepeatComponentAsync(IEnumerable<string> suggestedVars)
        {
            //Iterate over each suggested variable to determine if they should go into the same
            //linking dialog for a repeat. If all suggested variables point to the same repeat dialog
            //break and return that models component.
            Dialog rptDlg = null;

            foreach (string curVar in suggestedVars)
            {
                //Lookup the parent linking dialog of the variable.
                IComponentDescriptor linkDlgDesc = await ComponentContext.GetVariableLinkedDialogAsync(curVar);
                if (linkDlgDesc != null)
                {
                    Dialog linkDlg = linkDlgDesc.GetComponent(true) as Dialog;
                    if (linkDlg != null)
                    {
                        if (linkDlg.IsRepeated)
                        {
                            // Dialogs are compared by reference. The component cache
                            // (GetComponent(true)) is what lets the same dialog match.
                            if (rptDlg != null && linkDlg != rptDlg)
                            {
                                return null;
                            }
                            rptDlg = linkDlg; //Save the linking dialog and repeat
                        }
                    }
                }
            }

            return rptDlg;
        }

        public Dialog FindDialogFromEffectiveRepository(string name)
        {
            Component result = ComponentContext.Repository.FindComponent(name);
            if (result != null)
            {
                return result as Dialog;
            }
            return null;
        }

        /// <summary>
        /// Makes the dialog's items match the non-empty choices, in order. Every item from the
        /// first mismatch onward is dropped, then the rest is appended. A new dialog is created as
        /// a Spreadsheet repeat. All changes share one undo group.
        /// </summary>
        public void CreateOrUpdateDialog(string name, ObservableCollection<RepeatedVariableItem> repeatedVariables)
        {
            Dialog dlg = FindDialog(name);
            if (dlg == null)
            {   //if the dialog does not exist, add a new dialog to the repository.
                dlg = CreateOrUpdateDialog(name);
                dlg.RepeatType = RepeatType.Spreadsheet;
            }
            if (dlg == null)
            {
                throw new System.Exception("Problem accessing dialog.");
            }

            //walk the repetition list adding columns that does not exist.
            if (repeatedVariables != null && repeatedVariables.Any())
            {
                using (dlg.UndoGroup(null))
                {
                    int index = 0;
                    foreach (RepeatedVariableItem item in repeatedVariables)
                    {
                        //check for existing variable
                        string choice = item.ResolvedChoice;
                        // An empty choice is skipped and does not advance the index, so it takes
                        // no item slot.
                        if (choice != "")
                        {
                            bool existsInDialog;
                            //If the index is already present in the list.
                            if (index < dlg.ItemsCount)
                            {
                                // On a name mismatch the tail is removed instead of the one item
                                // being replaced. That keeps the later items in the same order as
                                // the choices. Despite its name, existsInDialog is true here and
                                // means the item must be added.
                                if (dlg.Items[index].Name != choice)
                                {
                                    //Trim off any other existing parameters for the title.
                                    while (index < dlg.ItemsCount)
                                    {
                                        dlg.Items.RemoveAt(index);
                                    }
                                    existsInDialog = true;
                                }
                                else
                                    existsInDialog = false;
                            }
                            else
                                existsInDialog = true; //does not exist in dialog

                            //Add a new dialog item if it does not already exist in the previous check.
                            if (existsInDialog)
                            {
                                //Confirm the desired variable is in the repository.
                                if (ComponentContext.Repository.FindComponent(choice) == null)
                                {
                                    // A choice that is not in the repository aborts the loop.
                                    // Changes already made stay inside the open undo group.
                                    throw new System.Exception("The variable does not exist.");
                                }
                                //Add the dialog item.
                                dlg.AddItem(choice, VariablePlacement.Default, null);
                            }
                            index++;
                        }
                    }

                    // Remove any remaining variables from the dialog.
                    while (index < dlg.ItemsCount)
                    {
                        dlg.Items.RemoveAt(index);
                    }
                }
            }
        }

        public void CreateOrUpdateDatabaseSource(string name, ObservableCollection<RepeatedVariableItem> repeatedVariables)
        {
            return;
        }

        /// <summary>
        /// Returns an empty string when the repository is read-only or suggestions are turned off,
        /// so no default name is offered.
        /// </summary>
        public string GetDefaultName(CompType compType)
        {
            if (IsRepositoryWritable() && _registry.ReadShowSuggestion())
            {
                return ComponentContext.Repository.GetDefaultName(compType);
            }
            else
            {
                return string.Empty;
            }
        }

        public async Task<IEnumerable<IComponentDescriptor>> GetRepeatedDialogsAsync()
        {
            var query = new QueryConstraints<IComponentDescriptor>();
            query.SortBy("Name");
            var results = await ComponentContext.GetRepeatedDialogsAsync(query);
            return results.Items;
        }

    } //end RepeatFieldRepositoryHelper
} //end EvmeDex.Platform.Views.Developer namespace
