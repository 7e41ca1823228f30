/*
 * Carries template-selection requests from code to markup. SelectTemplateRequest.Raise fires
 * SelectTemplate with the template and its new selected state, and SelectTemplateTrigger binds to
 * that event by a name kept in sync through nameof.
 */
using System;
using Microsoft.Xaml.Behaviors;

using EvmeDex.Platform.Author.Views.Templates;

namespace EvmeDex.Platform.Author.Triggers
{
    public class SelectTemplateEventArgs : EventArgs
    {
        public SelectTemplateEventArgs(CheckableTemplateViewModel template, bool isSelected)
        {
            Template = template ?? throw new ArgumentNullException(nameof(template));
            IsSelected = isSelected;
        }

        public CheckableTemplateViewModel Template { get; }

        public bool IsSelected { get; }
    }

    public class SelectTemplateRequest
    {
        public event EventHandler<SelectTemplateEventArgs> SelectTemplate;

        /// <summary>
        /// isSelected defaults to true, so Raise(template) requests selection and passing false
        /// requests deselection. A null template throws here, and the event args constructor checks
        /// it again.
        /// </summary>
        public void Raise(CheckableTemplateViewModel template, bool isSelected = true)
        {
            if (template == null)
                throw new ArgumentNullException(nameof(template));

            SelectTemplate?.Invoke(this, new SelectTemplateEventArgs(template, isSelected));
        }
    }

    public class SelectTemplateTrigger : EventTrigger
    {
        protected override string GetEventName() => nameof(SelectTemplateRequest.SelectTemplate);
    }
}
