/*
 * Wraps the comment and preserve-empty-paragraph field properties. A resolved-choice change in
 * either one is re-raised as a single AdvancedPropertyChanged event, so listeners can re-check
 * PropertiesAreDefault.
 */
using System;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;

namespace EvmeDex.Platform.Views.Developer
{
    public class AdvancedCommonFieldPropsVM : IAdvancedCommonFieldPropsVM
    {
        public AdvancedCommonFieldPropsVM(IFieldProperty<string> commentProperty, IFieldProperty<bool> preserveEmptyParaProperty)
        {
            Comment = commentProperty;
            PreserveEmptyPara = preserveEmptyParaProperty;

            Comment.AddResolvedChoiceChangedHandler((s, e) => RaiseAdvancedPropertyChanged());
            PreserveEmptyPara.AddResolvedChoiceChangedHandler((s, e) => RaiseAdvancedPropertyChanged());
        }

        public IFieldProperty<string> Comment { get; }

        public IFieldProperty<bool> PreserveEmptyPara { get; }

        /// <summary>
        /// Default means an empty comment string and PreserveEmptyPara false; any other resolved
        /// value makes this false.
        /// </summary>
        public bool PropertiesAreDefault => Comment.ResolvedChoice == "" && PreserveEmptyPara.ResolvedChoice == false;

        public event EventHandler AdvancedPropertyChanged;

        protected void RaiseAdvancedPropertyChanged()
        {
            AdvancedPropertyChanged?.Invoke(this, new System.EventArgs());
        }
    }
}
