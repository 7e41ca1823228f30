using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using System;
using System.ComponentModel;
using Prism.Events;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Parser;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Controls
{
    /// <summary>
    /// The scripting object model associated with a given component and HTP document.
    /// </summary>
    public class ComponentScriptEditContext : ScriptEditContext, IComponentScriptEditContext, IDisposable
    {
        /// <summary>
        /// Only ComputedVariable and Dialog components get a script component and snapshots; any
        /// other type leaves them as set before.
        /// </summary>
        private Component _component;
        private IScriptComponent _scriptComp;
        /// <summary>
        /// Snapshots of parameters and locals taken when the component is set; later validation
        /// compares against them to skip changes that do not affect the script.
        /// </summary>
        private CompParametersDef _prevParams;
        private LocalVarsDef _prevLocalVars;
        private bool _disposedValue;

        // The design dictates that only certain VTMessage specific values
        // be available in the editor control. This context expects the extender
        // to hard code this value accordingly.
        public override ValType? RequiredValueType
        {
            get { return null; }
            set { }
        }

        public override bool WantTabKey
        {
            get; set;
        }

        public ComponentScriptEditContext(IEditorComponentContext context, Component component, ScriptEditorListRestriction restriction, IEventAggregator eventAggregator) : base(context, eventAggregator)
        {
            Component = component;
            ScriptItemRestriction = restriction;
        }

        public Component Component
        {
            get { return _component; }
            set
            {
                if (_component != null)
                {
                    // Detach from the previous component so it does not keep this context alive or
                    // trigger validation for the wrong component.
                    _component.PropertyChanged -= Component_PropertyChanged;
                }
                _component = value;
                ComputedVariable cv = _component as ComputedVariable;
                if (cv != null)
                {
                    // Only a ComputedVariable is watched for ValType changes; a Dialog gets no
                    // handler.
                    cv.PropertyChanged += Component_PropertyChanged;
                    _scriptComp = cv;
                    _prevParams = cv.Parameters.Snapshot();
                    _prevLocalVars = cv.LocalVars.Snapshot();
                }
                else
                {
                    Dialog dg = _component as Dialog;
                    if (dg != null)
                    {
                        _scriptComp = dg;
                        // A Dialog snapshots local variables only, as it is compared on LocalVars
                        // alone.
                        _prevLocalVars = dg.LocalVars.Snapshot();
                    }
                }
                RaisePropertyChanged("Component");
            }
        }

        /// <summary>
        /// If the component is actually a Variable (eg STRING), returns it, otherwise returns null.
        /// </summary>
        public Variable ScriptVariable
        {
            get { return _component as Variable; }
        }

        private void Component_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValType")
            {
                // The script needs to be revalidated if the component's answer type changes,
                // e.g., ANSWER TypeXXX changes to ANSWER NUMBER.
                InvokeValidation();
            }
        }

        protected override IScriptComponent GetScriptComp()
        {
            return _scriptComp;
        }

        public override CompLibParseItem GetParseItem(string text)
        {
            string filePath = ComponentRepositoryContext.FilePath;
            IComponentContext ctx = ComponentRepositoryContext.Snapshot();
            // The component is looked up by name in a snapshot of the repository, so the parse
            // uses that snapshot rather than the edited instance.
            Component cmp = Component == null ? null : ctx.FindComponent(Component.Name);

            // With no component there is nothing to parse against, so null is returned.
            if (Component == null)
                return null;
            ScriptParseItem parseItem = new ScriptParseItem(filePath, ctx, text, Component.CompType, null, 0u);
            IScriptComponent scrComp = cmp as IScriptComponent;
            if (scrComp != null)
            {
                parseItem.SetScriptComponent(scrComp);
                return parseItem;
            }
            // Null when the found component is not an IScriptComponent or no component is found by
            // that name.
            return null;
        }

        public CompParametersDef GetParameters()
        {
            ComputedVariable cv = Component as ComputedVariable;
            if (cv != null)
                return cv.Parameters;
            // A component that is not a ComputedVariable gets a new empty definition each call.
            return new CompParametersDef();
        }

        public LocalVarsDef GetLocals()
        {
            ComputedVariable cv = Component as ComputedVariable;
            if (cv != null)
                return cv.LocalVars;
            return new LocalVarsDef();
        }

        #region IScriptEditContext Members

        // Tab key default now true.
        public override bool UpdateWantTabKey()
        {
            bool rv = false;
            // value is stored as HKCU/Software/EvmeDex/Development/Script Tab Key
            bool want = Util.GetHDRegBool("Development", "Script Tab Key", true);
            // Returns true only when the stored setting differs from the current value, so callers
            // can refresh the editor only on a change.
            if (want != WantTabKey)
            {
                WantTabKey = want;
                rv = true;
            }
            return rv;
        }

        public override bool UpdateAutoIndent()
        {
            bool rv = false;
            //Auto indent applies by default
            // value is stored as HKCU/Software/EvmeDex/Development/Script Auto Indent
            bool want = Util.GetHDRegBool("Development", "Script Auto Indent", true);
            if (want != AutoIndent)
            {
                AutoIndent = want;
                rv = true;
            }
            return rv;
        }

        #endregion IScriptEditContext Members

        protected override void OnInvokeScriptValidation(ComponentCollectionChangedEventArgs args)
        {
            if (args.Item == null)
                return;

            // Return for a change other than on this component.
            if (!args.Item.Equals(Component))
            {
                base.OnInvokeScriptValidation(args);
                return;
            }

            // Return for a change to the component that isn't relevant: eg embed case for computed variable.
            ComputedVariable cv = Component as ComputedVariable;
            if (cv != null)
            {
                // Validation runs only when parameters or locals differ from the last snapshot;
                // the snapshots are renewed first so the next change compares with the current
                // state.
                if (_prevParams != cv.Parameters || _prevLocalVars != cv.LocalVars)
                {
                    _prevParams = cv.Parameters.Snapshot();
                    _prevLocalVars = cv.LocalVars.Snapshot();
                    base.OnInvokeScriptValidation(args);
                }
            }
            else
            {
                // A Dialog is compared on its locals; any other component type is not validated here.
                Dialog dlg = Component as Dialog;
                if (dlg != null && _prevLocalVars != dlg.LocalVars)
                {
                    _prevLocalVars = dlg.LocalVars.Snapshot();
                    base.OnInvokeScriptValidation(args);
                }
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Unsubscribes from the validation event and the component's PropertyChanged so neither
        /// keeps this context alive; repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    EventAggregator.GetEvent<InvokeScriptValidation>().Unsubscribe(OnScriptValidationSubscriptionToken);
                    if (_component != null)
                    {
                        _component.PropertyChanged -= Component_PropertyChanged;
                    }
                }
                _component = null;
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
