/*
 * Keeps a list of parameter strings for a computation field and checks that its variable names a
 * computation component. The constructor subscribes to the list's CollectionChanged event, so any
 * add, remove or clear wipes the cached field text. Duplicate rebuilds the list in place with
 * Clear and Add instead of assigning a new collection, which keeps that subscription attached.
 */
using System;
using System.Collections.ObjectModel;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser.Fields {

    public class ComputationField : TextualVariableField {

        public ComputationField(string fieldId) : base(fieldId) {
            Parameters = new ObservableCollection<string>();
            Parameters.CollectionChanged += (s, e) =>
            { MakeDirty(); };
        }

        protected override void Duplicate(Field src) {
            base.Duplicate(src);
            ComputationField f = (ComputationField)src;

            Parameters.Clear();
            foreach (string v in f.Parameters)
                Parameters.Add(v);
        }

        // Properties  
        public ObservableCollection<string> Parameters { get; private set; }

        private bool Validate(IFieldComponentCollection collection) {
            Component component = 
                collection.FindComponent(VariableName, CompMask.M_ALL_COMPONENTS);

            if (component == null) {
                SetLastError(String.Format(Properties.Resources.COMPONENT_NOT_FOUND, VariableName));
                return false;
            }

            if (component.CompType != CompType.compVarType) {
                SetLastError(String.Format(
                    "Found the component {0} when expecting a computation component.", component.Name));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike AskField and ImageVariableField, this override does not call base.ValidateField;
        /// it returns only the computation-component check.
        /// </summary>
        public override bool ValidateField(IFieldComponentCollection collection) =>
            Validate(collection);
    }
}
