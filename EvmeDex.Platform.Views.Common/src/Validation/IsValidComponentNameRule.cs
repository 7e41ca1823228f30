/*
 * Checks WPF binding input as a component name. Validate unwraps a BindingExpression to its source
 * value and rejects non-text. It then runs the static name check with the rule's CompType,
 * AllowTrailingSpace and AllowEmpty settings, and finally the optional Validator. The static
 * overloads trim trailing whitespace when allowed, accept an empty result when allowed, and
 * otherwise defer to Component.IsValidName.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Common.Validation
{
    public class IsValidComponentNameRule : ValidationRule
    {
        public bool _allowEmpty = true;
        bool _allowTrailingSpace = true;
        public CompType _compType = CompType.textVarType; // any component: the plain name check (as for variables)

        #region Public Properties
        public bool AllowEmpty
        {
            get { return _allowEmpty; }
            set { _allowEmpty = value; }
        }

        public bool AllowTrailingSpace
        {
            get { return _allowTrailingSpace; }
            set { _allowTrailingSpace = value; }
        }

        public CompType CompType
        {
            get { return _compType; }
            set { _compType = value; }
        }

        /// <summary>
        /// Extra check that runs only after the name check passes; it takes no input, and any
        /// non-empty string it returns becomes the error message.
        /// </summary>
        public Func<string> Validator { get; set; }
        #endregion

        #region Ctor
        public IsValidComponentNameRule()
        {
        }
        #endregion

        #region Public Methods
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // At binding steps that give the rule the BindingExpression instead of the raw value,
            // the name is read back from the binding source.
            value = GetBoundPropertyValue(value);

            if (!(value is string))
            {
                return new ValidationResult(false, "A non-text value is not a valid component name.");
            }

            bool isValid;
            string errMsg;

            isValid = IsValidComponentName((string)value, CompType, AllowTrailingSpace, AllowEmpty, out errMsg);
            if (isValid && Validator != null)
            {
                errMsg = Validator();
                isValid = string.IsNullOrEmpty(errMsg);
            }
            // The error text is dropped on success, so a valid result carries null.
            return new ValidationResult(isValid, isValid ? null : errMsg);
        }
        #endregion

        #region Private Methods
        private object GetBoundPropertyValue(object value)
        {
            if (value is BindingExpression)
            {
                BindingExpression expr = (BindingExpression)value;
                string propertyName = expr.ResolvedSourcePropertyName;
                object sourceObject = expr.ResolvedSource;
                // Reflection finds the resolved property by name on the source object's runtime
                // type and reads it with no index arguments.
                return sourceObject.GetType().GetProperty(propertyName).GetValue(sourceObject, null);
            }
            return value;
        }
        #endregion 

        #region Static Methods
        public static bool IsValidComponentName(string name, bool allowTrailingSpace, bool allowEmpty, out string errMsg)
        {
            errMsg = "";
            // Same steps as the overload below, but Component.IsValidName is called without a
            // component type.
            if (allowTrailingSpace)
            {
                name = name.TrimEnd();
            }
            if (allowEmpty && name == "")
            {
                return true;
            }
            if (!Component.IsValidName(name, out errMsg))
            {
                return false;
            }
            return true;
        }

        public static bool IsValidComponentName(string name, CompType compType, bool allowTrailingSpace, bool allowEmpty, out string errMsg)
        {
            errMsg = "";
            // Trimming affects only the check: "Name  " is tested as "Name", and "   " becomes
            // empty, so it passes when allowEmpty is true.
            if (allowTrailingSpace)
            {
                name = name.TrimEnd();
            }
            if (allowEmpty && name == "")
            {
                return true;
            }
            if (!Component.IsValidName(name, compType, out errMsg))
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
