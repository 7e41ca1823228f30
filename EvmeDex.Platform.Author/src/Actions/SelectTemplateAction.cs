/*
 * Two behavior actions that react to trigger event arguments. One keeps a ListBox's selected items
 * and each template's IsChecked flag in step, and the other sets or appends text on a TextBox.
 * Each action ignores a parameter of any other argument type.
 */
using System.Windows.Controls;
using EvmeDex.Platform.Author.Triggers;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Author.Actions
{
	public class SelectTemplateAction : TriggerAction<ListBox>
	{
		protected override void Invoke(object parameter)
		{
			if (!(parameter is SelectTemplateEventArgs args)) return;

			if (args.IsSelected)
			{
				// IList.Add returns the new index; the item is checked wherever it lands.
				if (this.AssociatedObject.SelectedItems.Add(args.Template) >= 0) args.Template.IsChecked = true;
			}
			else if(this.AssociatedObject.SelectedItems.Contains(args.Template))
			{
				// Deselection only acts on a template that is currently selected, so IsChecked is
				// cleared only for items actually removed.
				this.AssociatedObject.SelectedItems.Remove(args.Template);
				args.Template.IsChecked = false;
			}
		}
	}
    
	public sealed class UpdateTextAction : TriggerAction<TextBox>
	{
		protected override void Invoke(object parameter)
		{
                var t = this.AssociatedObject;
                // AssociatedObject is null while the action is detached from its TextBox.
                if (t == null) return;

                var args = parameter as UpdateTextEventArgs;

                if (args == null) return;

                var context = args.Context;

                // Append also scrolls to the end so the newest text stays visible; unknown
                // operations do nothing.
                switch (context.Operation)
                {
                    case UpdateOperation.Set:
                        t.Text = context.Text;
                        break;
                    case UpdateOperation.Append:
                        t.AppendText(context.Text);
                        t.ScrollToEnd();
                        break;
                }
        }
	}
}
