/*
 * Holds a repeat field's sort and filter settings: two sort component names, each with its
 * ascending flag, a filter component name, and a SortFirst flag. The constructor wires two kinds
 * of coupling. When a name selector reports that its name is no longer valid, the boolean tied to
 * it is cleared. Every change to any of the six underlying resolved choices is funneled into one
 * parameterless AdvancedPropertyChanged event. PropertiesAreDefault lets callers ask whether all
 * three component names are blank.
 */
using System;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System.Diagnostics.CodeAnalysis;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer
{
   /// <summary>
   /// Contains fields that are related but are considered advanced properties
   /// </summary>
   public class AdvancedRepeatFieldPropsVM : IAdvancedRepeatFieldPropsVM
   {
      /// <summary>
      /// The three string properties hold the chosen component names; they are kept only to
      /// subscribe to their changes and to compute PropertiesAreDefault, and are not exposed.
      /// </summary>
      private IFieldProperty<string> _sortByComponentName1;
      private IFieldProperty<string> _sortByComponentName2;
      private IFieldProperty<string> _filterByComponentName;
         

      public AdvancedRepeatFieldPropsVM(
         IFieldProperty<bool> ascending1,
         IFieldProperty<bool> ascending2,
         IFieldProperty<bool> sortFirst,
         IFieldProperty<string> sortByComponentName1,
         IFieldProperty<string> sortByComponentName2,
         IFieldProperty<string> filterByComponentName,
         IFieldComponentNameSelector sortByComponentNameSelector1,
         IFieldComponentNameSelector sortByComponentNameSelector2,
         IFieldComponentNameSelector filterByComponentNameSelector)
      {
         // A null selector or boolean property throws ArgumentNullException before any handler is
         // attached, so a failed construction leaves no subscriptions behind.
         if (sortByComponentNameSelector1 == null)
         {
            throw new ArgumentNullException("sortByComponentNameSelector1");
         }
         if (ascending1 == null) {
            throw new ArgumentNullException("ascending1");
         }
         if (sortByComponentNameSelector2 == null) {
            throw new ArgumentNullException("sortByComponentNameSelector2");
         }
         if (ascending2 == null) {
            throw new ArgumentNullException("ascending2");
         }
         if (filterByComponentNameSelector == null)
         {
            throw new ArgumentNullException("filterByComponentNameSelector");
         }
         if (sortFirst == null) {
            throw new ArgumentNullException("sortFirst");
         }

         Ascending1 = ascending1;
         Ascending2 = ascending2;
         SortFirst = sortFirst;

         SortByComponentName1Selector = sortByComponentNameSelector1;
         // Reacts only to HasValidName notifications: when the first sort name turns invalid, its
         // ascending flag is forced to false. A name becoming valid again leaves the flag as it
         // is.
         SortByComponentName1Selector.PropertyChanged += (s, e) => {
            if ("HasValidName" == e.PropertyName) {
               if (!SortByComponentName1Selector.HasValidName) {
                  ascending1.ResolvedChoice = false;
               }
            }
         };

         SortByComponentName2Selector = sortByComponentNameSelector2;
         SortByComponentName2Selector.PropertyChanged += (s, e) => {
            if ("HasValidName" == e.PropertyName) {
               if (!SortByComponentName2Selector.HasValidName) {
                  ascending2.ResolvedChoice = false;
               }
            }
         };

         FilterByComponentNameSelector = filterByComponentNameSelector;
         // An invalid filter name clears SortFirst rather than an ascending flag, so the filter
         // selector is paired with SortFirst.
         FilterByComponentNameSelector.PropertyChanged += (s, e) => {
            if ("HasValidName" == e.PropertyName) {
               if (!FilterByComponentNameSelector.HasValidName) {
                  SortFirst.ResolvedChoice = false;
               }
            }
         };

         _sortByComponentName1 = sortByComponentName1;
         _sortByComponentName2 = sortByComponentName2;
         _filterByComponentName = filterByComponentName;

         // Each of the six choices raises the same argument-less event, so subscribers learn only
         // that something changed and must re-read the values they need.
         _sortByComponentName1.AddResolvedChoiceChangedHandler((s, e) => { RaiseAdvancedPropertyChanged(); });
         _sortByComponentName2.AddResolvedChoiceChangedHandler((s, e) => { RaiseAdvancedPropertyChanged(); });
         _filterByComponentName.AddResolvedChoiceChangedHandler((s, e) => { RaiseAdvancedPropertyChanged(); });
         Ascending1.AddResolvedChoiceChangedHandler((s, e) => { RaiseAdvancedPropertyChanged(); });
         Ascending2.AddResolvedChoiceChangedHandler((s, e) => { RaiseAdvancedPropertyChanged(); });
         SortFirst.AddResolvedChoiceChangedHandler((s, e) => { RaiseAdvancedPropertyChanged(); });
      }

      public IFieldProperty<bool> Ascending1 { get; }
      public IFieldProperty<bool> Ascending2 { get; }

      public IFieldProperty<bool> SortFirst { get; }

      public IFieldComponentNameSelector SortByComponentName1Selector { get; }

      public IFieldComponentNameSelector SortByComponentName2Selector { get; }

      public IFieldComponentNameSelector FilterByComponentNameSelector { get; }

      /// <summary>
      /// Compares with string.Empty by ordinal equality, so a null choice does not count as
      /// default. For example, names "", "", "" give true whatever the three booleans hold, while
      /// "Total", "", "" gives false.
      /// </summary>
      public bool PropertiesAreDefault => _sortByComponentName1.ResolvedChoice == string.Empty && _sortByComponentName2.ResolvedChoice == string.Empty
                                          && _filterByComponentName.ResolvedChoice == string.Empty;

      public event EventHandler AdvancedPropertyChanged;

      /// <summary>
      /// The null-conditional invoke makes this a no-op when nothing is subscribed.
      /// </summary>
      private void RaiseAdvancedPropertyChanged() {
         AdvancedPropertyChanged?.Invoke(this, new EventArgs());
      }
   }
}
