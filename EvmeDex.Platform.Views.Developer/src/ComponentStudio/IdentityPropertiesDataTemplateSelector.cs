/*
 * Picks the identity-properties template for a component view model by testing the runtime type of
 * its wrapped component against a chain of type checks. Each template is a settable property, and
 * any one left unset makes the selector return null for the components it matches.
 */
using System.Windows;
using System.Windows.Controls;
using D = EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class IdentityPropertiesDataTemplateSelector : DataTemplateSelector
	{
		public DataTemplate ComputedIdentityProperties { get; set; }
		public DataTemplate WebLinkIdentityProperties { get; set; }
		public DataTemplate ScriptLinkIdentityProperties { get; set; }
		public DataTemplate InterviewEventIdentityProperties { get; set; }
		public DataTemplate VariableIdentityProperties { get; set; }
		public DataTemplate SelectionVariableIdentityProperties { get; set; }
		public DataTemplate DialogIdentityProperties { get; set; }
		public DataTemplate MultipleChoiceIdentityProperties { get; set; }
		public DataTemplate BasicIdentityProperties { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			// Items that are not a BaseComponentViewModel, null included, skip the type checks and
			// fall through to the base selector below.
			var control = item as BaseComponentViewModel;

			if (control != null)
			{
				var component = control.Component;
				// The first matching check wins, so a component that matches several of these
				// types gets the earliest template listed. Components matching none of them get
				// BasicIdentityProperties.
				if (component is D.ComputedVariable)
					return ComputedIdentityProperties;
				else if (component is D.DialogElements.WebLinkDialogElement)
					return WebLinkIdentityProperties;
				else if (component is D.DialogElements.ScriptLinkDialogElement)
					return ScriptLinkIdentityProperties;
				else if (component is D.DialogElements.InterviewEventDialogElement)
					return InterviewEventIdentityProperties;
				else if (component is D.SelectionVariable)
					return SelectionVariableIdentityProperties;
				else if (component is D.Dialog)
					return DialogIdentityProperties;
				else if (component is D.MultipleChoiceVariable)
					return MultipleChoiceIdentityProperties;
				else if (component is D.TextVariable ||
						 component is D.NumberVariable || 
						 component is D.DateVariable ||
						 component is D.TrueFalseVariable ||
						 component is D.TableVariable ||
						 component is D.ImageVariable)
					return VariableIdentityProperties;
				else
					return BasicIdentityProperties;
			}

			return base.SelectTemplate(item, container);
		}
	}
}
