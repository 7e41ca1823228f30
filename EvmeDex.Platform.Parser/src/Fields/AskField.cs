/*
 * Holds the settings of an Ask field: the name of the component to ask for and whether to always
 * ask. It can check that name against a component collection. Each setter stores a new value only
 * when it differs and then calls MakeDirty, which clears the cached text that ToString rebuilds
 * through FieldWriter. Duplicate copies both settings after the base copy. ValidateField runs the
 * component check first, so the base check runs only when the component passes.
 */
using System;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser.Fields {
    public class AskField : Field {
        // Private Members
        private bool _askAlways;
        private string _componentName = "";

        // Methods
        public AskField(string fieldID) : base(fieldID, FieldType.Ask) { }

        protected override void Duplicate(Field src) {
            base.Duplicate(src);
            AskField s = (AskField)src;
            ComponentName = s.ComponentName;
            AskAlways = s.AskAlways;
        }

        // Properties
        public string ComponentName {
            get => _componentName;
            set {
                if (_componentName != value) {
                    _componentName = value;
                    MakeDirty();
                }
            }
        }

        public Boolean AskAlways {
            get => _askAlways;
            set {
                if (_askAlways != value) {
                    _askAlways = value;
                    MakeDirty();
                }
            }
        }

        public Boolean Validate(IFieldComponentCollection collection) {
            // The lookup searches every component kind under M_ALL_COMPONENTS. A name that matches
            // a component of an unsupported kind is therefore found and then rejected by the
            // switch below, with a message naming that component instead of the not-found
            // resource.
            Component component = collection.FindComponent(ComponentName, CompMask.M_ALL_COMPONENTS);
            if (component == null) {
                SetLastError(String.Format(Properties.Resources.COMPONENT_NOT_FOUND, ComponentName));
                return false;
            }
            switch (component.CompType) {
                case CompType.numberVarType:
                case CompType.textVarType:
                case CompType.dateVarType:
                case CompType.trueFalseVarType:
                case CompType.multChoiceVarType:
                case CompType.clauseVarType:
                case CompType.variableListType:
                case CompType.dataBaseType:
                    break;
                default:
                    SetLastError(String.Format(
                        "Found the component {0} when expecting a Text, Number, Date, True/False, Multiple Choice, Clause, Dialog, or Database component.",
                        component.Name));
                    return false;
            }
            return true;
        }

        public override bool ValidateField(IFieldComponentCollection collection) =>
            Validate(collection) && base.ValidateField(collection);
    }
}
