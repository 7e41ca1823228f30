using System;
using System.Windows.Input;

using ActiproSoftware.Text;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Controls.LocalResources;

namespace EvmeDex.Platform.Controls
{
    /// <summary>
    /// Similar to <see cref="HDScriptEditor"/> 
    /// but handles a simple expression entry, only (not writ assembly with semi-colon termination, paste, etc.)
    /// used for basic parameter entry
    /// </summary>
    public class HDSingleLineScriptEditor : HDScriptEditor
    {
        public HDSingleLineScriptEditor()
        {
            IsMultiLine = false;
        }

        // Override the behavior of some keyboard shortcuts so they don't behave as they did in the ActiproSoftware.SyntaxEditor example.
        protected override void RemoveUnwantedInputBindings()
        {
            _unwantedKeyBindings.Add(new Tuple<Key, ModifierKeys>(Key.Return, ModifierKeys.None));
            _unwantedKeyBindings.Add(new Tuple<Key, ModifierKeys>(Key.I, ModifierKeys.Control));

            base.RemoveUnwantedInputBindings();
        }

        protected override void DisplayValidationResultAsync(HDScriptValidationResult validationResult)
        {
            //Here, we're using return types as a proxy for defining whether this is a parameter editor, or a widgetstyle editor
            //for backward compatibility with existing uses of this class.
            if (ScriptEditContext.RequiredValueType == ValType.None)
            {
                var errTagger = default(PositionSquiggleTagger);
                if (Document.Properties.TryGetValue(typeof(PositionSquiggleTagger), out errTagger))
                {
                    errTagger.ClearTags();
                    // The tag spans from 0 to the snapshot length, covering the entire entry.
                    errTagger.TagPositions.Add(new Tuple<int, int, string>(0, Document.CurrentSnapshot.Length, ControlsResources.UnexpectedParameter));
                    InvalidateViews();
                }
            }
            else
                base.DisplayValidationResultAsync(validationResult);
        }
    }
}
