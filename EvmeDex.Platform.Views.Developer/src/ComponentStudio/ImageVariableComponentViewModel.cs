/*
 * Component-studio view model for image variables. It adds to VariableComponentViewModel a type
 * check, a typed ImageVariable accessor and the image component mask. Construction and
 * UpdateComponentAsync both throw ArgumentOutOfRangeException unless the component is an
 * ImageVariable.
 */
using System;
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Events;
using Prism.Services.Dialogs;
using ValType = EvmeDex.Platform.Answers.ValType;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class ImageVariableComponentViewModel : VariableComponentViewModel
    {
        #region "constructors"

        public ImageVariableComponentViewModel(Component component, IDialogService dialogService,
            IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService,
            IComponentManagementService componentManagementService, IEventAggregator eventAggregator,
            IComponentRepositoryContext context, IComponentTranslationService componentTranslationService,
            ITestBrowserService testBrowserService, ISchedulerProvider schedulerProvider, bool isModal)
            : base(component, dialogService, mergeTextService, advancedMergeFieldService,
                componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService,
                schedulerProvider, isModal)
        {
            // The check runs after the base constructor, so base setup has already happened for a
            // wrong component type before the exception is thrown.
            if (!(component is ImageVariable))
                throw new ArgumentOutOfRangeException(nameof(component));
        }

        #endregion

        #region "properties"

        public ImageVariable ImageVariable => Component as ImageVariable;

        /// <summary>
        /// This reads through the ImageVariable accessor, which is null if Component is not an
        /// ImageVariable.
        /// </summary>
        public ValType VariableAnswerType => ImageVariable.ValType;

        #endregion

        #region UpdateComponent

        public override async Task UpdateComponentAsync()
        {
            // Component is checked again before delegating, because it is read afresh at update
            // time.
            if (!(Component is ImageVariable))
                throw new ArgumentOutOfRangeException();

            await base.UpdateComponentAsync();
        }

        #endregion

        protected override CompMask GetVariableFormatCompMask()
        {
            // Replaces the base class's variable format mask with the image-variable mask.
            return CompMask.M_IMAGE_VAR;
        }
    }
}
