/*
 * Code-behind for a modal dialog that edits template properties. ShowModalDialog creates the view
 * and can hook Loaded to open the interview tab and focus CustomInterviewName. It then passes an
 * EditTemplatePropertiesRequestContext, with the combined template path and the read-only flag, to
 * the view model's dialog service, and returns that context's Confirmed flag. When the view loads,
 * it subscribes to the view model's EditTemplateProperty event. Each parenthesized token is mapped
 * to a bound property name and a tab, and FocusUtilities then focuses the matching control.
 */
using System;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using Prism.Ioc;
using Microsoft.Win32;
using Prism.Services.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvmeDex.Platform.Views.Developer {
    /// <summary>
    /// Interaction logic for the template properties dialog.
    /// </summary>
    public partial class TemplatePropertiesView : UserControl {
        /// <summary>
        /// Static, so every instance shares one accessor over the "TemplateChooserViewResources"
        /// strings.
        /// </summary>
        private static ResourceAccessor s_resourceAccessor = new ResourceAccessor("TemplateChooserViewResources");

        public TemplatePropertiesView() {
            InitializeComponent();
        }

        private void TemplatePropertiesView_Loaded(object sender, RoutedEventArgs ev) {
            // The cast requires the control to be the direct content of a Window; any other parent
            // throws here.
            Window window = (Window)Parent;
            window.HideMinimizeAndMaximizeButtons();

            // set up the handler for the edit template property request
            TemplatePropertiesViewModel viewModel = (TemplatePropertiesViewModel)this.DataContext;
            // The handler reads the DataContext at load time, so the view model must already be
            // assigned when Loaded fires.
            viewModel.EditTemplateProperty += (s, e) => {
                // set a default focused property
                string propertyName = e.PropertyName;

                // select the appropriate tab
                TemplatePropertyTabs.SelectedIndex = 0;

                // Tab 0 is set before the switch, so tokens that match no case keep tab 0 and pass
                // their raw name to focus. Interview settings live on tab 1, and assembly and
                // output settings on tab 2. For example, "(ASSEMBLY_LOCALE_DECIMAL_SEPARATOR)"
                // becomes AssemblyLocaleDecimalSeparator on tab 2.
                switch (e.PropertyName) {
                case "(OTHER_ADDITIONAL_FILES)":
                    propertyName = "AddFilesVM";
                    break;
                case "(ADDITIONAL_TEMPLATES)":
                    propertyName = "AddTemplatesVM";
                    break;
                case "(TEMPLATE_ID)":
                    propertyName = "TemplateId";
                    break;
                case "(REPEAT_CONTEXT)":
                    // the RepeatedDialogsComboBox can't be focused by name, so do it manually
                    Keyboard.Focus(RepeatedDialogsComboBox);
                    RepeatedDialogsComboBox.Focus();
                    // Returning here skips SetFocusFromBinding, because focus has already been
                    // placed on the combo box directly.
                    return;
                case "(INTERVIEW LOCALE)":
                    propertyName = "InterviewLocale";
                    TemplatePropertyTabs.SelectedIndex = 1;
                    break;
                case "(TARGET INTERVIEW VERSION)":
                    propertyName = "SelectedInterviewVersion";
                    TemplatePropertyTabs.SelectedIndex = 1;
                    break;
                case "(ASSEMBLY_LOCALE)":
                    propertyName = "AssemblyLocale";
                    TemplatePropertyTabs.SelectedIndex = 2;
                    break;
                case "(ASSEMBLY_LOCALE_THOUSANDS_SEPARATOR)":
                    propertyName = "AssemblyLocaleThousandsSeparator";
                    TemplatePropertyTabs.SelectedIndex = 2;
                    break;
                case "(ASSEMBLY_LOCALE_DECIMAL_SEPARATOR)":
                    propertyName = "AssemblyLocaleDecimalSeparator";
                    TemplatePropertyTabs.SelectedIndex = 2;
                    break;
                case "(CUSTOM_INTERVIEW)":
                    propertyName = "CustomInterviewName";
                    TemplatePropertyTabs.SelectedIndex = 1;
                    break;
                case "(DOCUMENT_TITLE_COMPUTATION)":
                    propertyName = "DocumentTitleComputationName";
                    TemplatePropertyTabs.SelectedIndex = 2;
                    break;
                case "(OUTPUT_AS_PDF_CONDITION)":
                    propertyName = "OutputAsPDFCondition";
                    TemplatePropertyTabs.SelectedIndex = 2;
                    break;
                default:
                    break;
                }

                // FocusData carries the event's Index through to the focus helper alongside the
                // resolved name.
                FocusUtilities.SetFocusFromBinding(this, new FocusedProperty() {
                    PropertyName = propertyName,
                    ContainerTag = ExpanderTag.None,
                    Offset = 0,
                    FocusData = e.Index
                });
            };
        }

        /// <summary>
        /// Returns true only when the request context reports Confirmed inside the dialog service
        /// callback.
        /// </summary>
        public static bool ShowModalDialog(string templatePath, string templateDirectory, TemplateProperties properties,
            FileType templateType, bool focusInterviewComputation, IComponentRepositoryContext context = null, IContentRepository contentRepository = null) {
            // Stays false if the callback never runs.
            bool confirmed = false;

            TemplatePropertiesView view = new TemplatePropertiesView();
            TemplatePropertiesViewModel viewModel = (TemplatePropertiesViewModel)view.DataContext;

            if (focusInterviewComputation) {
                // When requested, the interview tab (index 1) is selected and focus goes straight
                // to the CustomInterviewName control once the view loads.
                view.Loaded += (object sender, RoutedEventArgs e) => {
                    view.TemplatePropertyTabs.SelectedIndex = 1;
                    FocusUtilities.SetFocusFromBinding(view.CustomInterviewName, new FocusedProperty() {
                        PropertyName = "CustomInterviewName",
                        ContainerTag = ExpanderTag.None,
                        Offset = 0
                    });
                };
            }

            string title = s_resourceAccessor.GetLocalizedString("TemplateProperties");

            // For read-only properties the title becomes the localized title, a space, then the
            // localized "ReadOnly" text.
            if (properties.IsReadOnly) {
                title += " ";
                title += s_resourceAccessor.GetLocalizedString("ReadOnly");
            }

            // The dialog's view model reads an EditTemplatePropertiesRequestContext (the view shown is a new one, so focus goes by name).
            var requestContext = new EditTemplatePropertiesRequestContext(System.IO.Path.Combine(templateDirectory, templatePath), properties,
                properties.IsReadOnly, contentRepository, true, focusInterviewComputation ? "(CUSTOM_INTERVIEW)" : null);

            // The lambda writes the captured local, so the returned value reflects Confirmed only
            // if this callback has run before ShowNotification returns.
            viewModel.DialogService.ShowNotification(nameof(TemplatePropertiesView), requestContext, r => {
                confirmed = requestContext.Confirmed;
            });

            return confirmed;
        }
    }
}
