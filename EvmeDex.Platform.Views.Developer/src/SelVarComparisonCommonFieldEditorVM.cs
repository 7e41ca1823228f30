/*
 * Supplies a selection-variable condition field editor with component lookups, resolving every
 * name through the editor context's component repository. GetSelectionVariable finds the variable
 * named by the base class's variable selector. GetOptionSource follows that variable's
 * OptionSource value to the matching component. Whenever the context reports a component
 * collection change, the base class's UpdateOptionSourceProperties is run again, so the properties
 * follow the repository's current contents.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Language;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// ViewModel for Selection Variable Comparison common condition field editor.
    /// </summary>
	public class SelVarComparisonCommonFieldEditorVM : SelVarCommonFieldEditorVM
	{
        private IEditorComponentContext _context;

        /// <summary>
        /// Initializes a new instance of the SelVarComparisonCommonFieldEditorVM class.
        /// </summary>
        public SelVarComparisonCommonFieldEditorVM(IVariableComponentNameSelector variableSelector, IFieldProperty<string> columnName, IEditorComponentContext context)
            : base(variableSelector, columnName)
		{
            _context = context;
            // The context must not be null, because the constructor subscribes to its event
            // immediately.
            _context.ComponentCollectionChanged += new System.EventHandler<Platform.Components.ComponentCollectionChangedEventArgs>(_context_ComponentCollectionChanged);
		}

        private void _context_ComponentCollectionChanged(object sender, Platform.Components.ComponentCollectionChangedEventArgs e)
        {
            // Any change may add, remove or rename the option source, so the properties are
            // recomputed (this version declares no Unknown action to ignore).
            UpdateOptionSourceProperties();
        }

        protected override  Platform.Components.Component FindComponent(string name, CompMask mask)
        {
            // Base-class lookups are routed to the same repository that the context exposes.
            return _context.ComponentRepositoryContext.FindComponent(name, mask);
        }

        protected override IOptionSourceComponent GetOptionSource()
        {
            SelectionVariable svar = GetSelectionVariable();
            // If no variable is selected, or the name does not resolve, there is no option source.
            if (svar == null ) { return null; }
            // The literal BUILTIN means the variable's own BuiltIn value is used and no repository
            // lookup is made.
            if (svar.OptionSource == "BUILTIN") { return svar.BuiltIn; }
            string name = svar.OptionSource;
            // Any other non-empty name is searched across all option source kinds. An empty name
            // gives null, and so does a found component that is not an IOptionSourceComponent,
            // because of the as cast.
            if (!string.IsNullOrEmpty(name)) { return _context.ComponentRepositoryContext.FindComponent(name, CompMask.M_ALL_OPTION_SOURCES) as IOptionSourceComponent; }
            return null;
        }

        protected override SelectionVariable GetSelectionVariable()
        {
            // OR-ing the two masks lets a single lookup match either single-select or multi-select
            // variables. Any other kind of component, or no match, gives null.
            return _context.ComponentRepositoryContext.FindComponent(_variableSelector.ComponentName, (CompMask.M_SINGLE_SELECT_VAR | CompMask.M_MULTI_SELECT_VAR)) as SelectionVariable;
        }
	}
}
