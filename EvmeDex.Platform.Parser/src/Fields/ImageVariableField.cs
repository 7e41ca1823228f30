/*
 * Names the image component an ImageVariable field refers to and checks that the name finds a
 * component of image type. ValidateField runs the Field check first, which returns true, then the
 * image check, which stops at the first failure and records its message through SetLastError.
 */
using System;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser.Fields {
    public class ImageVariableField : Field, IVariableField {
        private string _variableName = String.Empty;

        public ImageVariableField(string fieldID) : base(fieldID, FieldType.ImageVariable) { }

        public string VariableName {
            get => _variableName;
            set {
                if (_variableName != value) {
                    _variableName = value;
                    MakeDirty();
                }
            }
        }

        protected override void Duplicate(Field src) {
            base.Duplicate(src);
            // The as cast yields null when src does not implement IVariableField, so VariableName
            // then becomes null instead of staying empty.
            VariableName = (src as IVariableField)?.VariableName;
        }


        private bool Validate(IFieldComponentCollection collection) {
            Component component =
                collection.FindComponent(VariableName, CompMask.M_ALL_COMPONENTS);

            if (component == null) {
                SetLastError(String.Format(Properties.Resources.COMPONENT_NOT_FOUND, VariableName));
                return false;
            }

            if (component.CompType != CompType.imageVarType) {
                SetLastError(String.Format(
                    "Found the component {0} when expecting an Image component.", component.Name));
                return false;
            }
            return true;
        }

        public override bool ValidateField(IFieldComponentCollection collection) =>
            base.ValidateField(collection) && Validate(collection);
    }
}
