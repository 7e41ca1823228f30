/*
 * Moves keyboard focus and the caret to a saved position inside a data-grid cell's editor. The
 * cell entry point takes the first visual child control and dispatches on its type to the text box
 * or expression editor overloads. Those overloads share one rule: a field number of zero or less
 * places the caret at a plain offset, and a positive field number places it through GetFieldOffset
 * within that field.
 */
using System.Windows;
using System.Windows.Controls;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Controls.Extensions;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer.Extensions {
    public static class FocusExtensions {

        public static void SetFocus(this DataGridCell cell, FocusedProperty focusedProperty) {

            // first look to see if there are any expressable templatable type controls
            var firstControl = cell.GetFirstVisualChild<Control>();
            if (firstControl != null) {

                if (firstControl is TemplatableTextPropertyView) {
                    (firstControl as TemplatableTextPropertyView).SetFocus(focusedProperty);
                    return;
                }
                if (firstControl is TextBox) {
                    SetFocus(firstControl as TextBox, focusedProperty);
                    return;
                }
                if (firstControl is ExpressionOrTextEditor) {
                    SetFocus(firstControl as ExpressionOrTextEditor, focusedProperty);
                    return;
                }
                // Any other control just receives focus; no caret position is applied.
                firstControl.Focus();
                return;
            }

            cell.Focus();
        }

        public static void SetFocus(this TextBox textBox, FocusedProperty focusedProperty) {

            if (textBox == null) return;

            if (!textBox.IsFocused)
                FocusUtilities.SetKeyboardFocus(textBox);

            // A negative Offset is clamped to zero, so an offset of -3 puts the caret at the
            // start.
            if (focusedProperty.FieldNumber <= 0) {
                textBox.CaretIndex = focusedProperty.Offset > 0 ? focusedProperty.Offset : 0;
            }
            else {
                textBox.CaretIndex = textBox.Text.GetFieldOffset(focusedProperty.FieldNumber, focusedProperty.FieldOffset);
            }
        }

        public static void SetFocus(this ExpressionOrTextEditor expressText, FocusedProperty focusedProperty) {
            if (expressText == null) return;

            // check if it's the expression view which is just a textbox
            var component = expressText.Content as TextBox;
            if (component != null) {
                if (!component.IsFocused)
                    FocusUtilities.SetKeyboardFocus(component);

                if (focusedProperty.FieldNumber <= 0) {
                    component.CaretIndex = focusedProperty.Offset > 0 ? focusedProperty.Offset : 0;
                }
                else {
                    component.CaretIndex = component.Text.GetFieldOffset(focusedProperty.FieldNumber,
                        focusedProperty.FieldOffset);
                }
            }
            else {

                var scriptEditor = expressText.Content as HDScriptEditor;
                if (!scriptEditor.IsFocused) {
                    scriptEditor.Focus();
                    FocusUtilities.SetKeyboardFocus(scriptEditor);
                }

                if (focusedProperty.FieldNumber <= 0) {
                    // In this branch FieldNumber is at most zero. The first form applies only when
                    // it is exactly zero and Offset is positive, giving the first line at that
                    // offset; otherwise the caret goes to the very start.
                    scriptEditor.Caret.Position =
                        focusedProperty.Offset > 0 && focusedProperty.FieldNumber >= 0
                            ? new ActiproSoftware.Text.TextPosition(focusedProperty.FieldNumber, focusedProperty.Offset)
                            : new ActiproSoftware.Text.TextPosition(0, 0);
                }
                else {

                    // the SEs use a zero based line number....
                    scriptEditor.Caret.Position = new ActiproSoftware.Text.TextPosition(
                        focusedProperty.FieldNumber, scriptEditor.Text.GetFieldOffset(focusedProperty.FieldNumber,
                            focusedProperty.FieldOffset));
                }
            }

        }
    }
}
