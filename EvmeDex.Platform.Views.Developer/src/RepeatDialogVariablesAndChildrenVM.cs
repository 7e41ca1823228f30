/*
 * Tracks the items of a named dialog and, separately, the subset of those items that are not
 * static text. RefreshDialogItems resolves each dialog item name to a component descriptor and
 * assigns the result to DisplayedDialogItems. The setter replaces the list and raises change
 * notification only when the new list differs in length or at some position. It then syncs
 * DialogVariables in place, so bound views keep the same collection instance.
 */
using System.Diagnostics.CodeAnalysis;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using System.Collections.Generic;
using System.Linq;
using System;
using EvmeDex.Platform.Views.Developer.Common;
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace EvmeDex.Platform.Views.Developer
{
   public class RepeatDialogVariablesAndChildrenVM : BindableBase, IRepeatDialogVariablesAndChildrenVM
   {
      private IRepeatFieldRepositoryHelper _repositoryHelper;
      private IEnumerable<IComponentDescriptor> _displayedDialogItems = new List<IComponentDescriptor>();
      private ObservableCollection<IComponentDescriptor> _dialogVariables;

      public RepeatDialogVariablesAndChildrenVM(IRepeatFieldRepositoryHelper repositoryHelper) {
         if (repositoryHelper == null) {
            throw new ArgumentNullException("repositoryHelper");
         }
         _repositoryHelper = repositoryHelper;
         _dialogVariables = new ObservableCollection<IComponentDescriptor>();
      }

      public IEnumerable<IComponentDescriptor> DisplayedDialogItems {
         get { return _displayedDialogItems; }

         private set {
            var comparer = new ComparerOfIComponentDescriptor();
            // Two lists are equal only if they have the same count and the comparer returns 0 at
            // each position. For example, [A,B] to [B,A] counts as new, [A,B] to [A,B] does not,
            // and empty to empty raises nothing.
            bool isNewList = (value.Count() != _displayedDialogItems.Count()) || Enumerable.Zip(DisplayedDialogItems, value, (first, second) => comparer.Compare(first, second)).Any(i => i != 0);
            if (isNewList) {
               _displayedDialogItems = value;
               RaisePropertyChanged("DisplayedDialogItems");
               SetDialogVariables(DisplayedDialogItems.Where(x => x.Type != CompType.staticTextType));
            }
         }
      }

      protected virtual void SetDialogVariables(IEnumerable<IComponentDescriptor> variables) {
         var comparer = new ComparerOfIComponentDescriptor();
         // Removal runs before addition, and new items are appended, so the order can drift from
         // the input. With [B,C] and variables [A,B], C is removed and A is added, giving [B,A].
         var itemsToBeRemoved = DialogVariables.Except(variables, comparer).ToList();
         foreach (var item in itemsToBeRemoved) {
            DialogVariables.Remove(item);
         }
         var itemsToBeAdded = variables.Except(DialogVariables, comparer).ToList();
         DialogVariables.AddRange(itemsToBeAdded);
      }

      public ObservableCollection<IComponentDescriptor> DialogVariables { get => _dialogVariables; }

      public void RefreshDialogItems(string name) {
         var list = new List<IComponentDescriptor>();
         // An unknown dialog name yields an empty list, which clears both collections. Item names
         // with no matching descriptor are skipped.
         var d = _repositoryHelper.FindDialog(name);
         if (d != null) {
            foreach (DialogItemInfo item in d?.Items) {
               var component = _repositoryHelper.GetComponentDescriptorByNameAndType(item.Name, CompMask.M_ALL_DLGITEMS );
               if (component != null) {
                  list.Add(component);
               }
            }
         }
         DisplayedDialogItems = list;
      }
   }
}
