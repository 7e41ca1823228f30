/*
 * Converts a file dependency kind into the localized tooltip text for a one-way binding. The two
 * insert kinds share one tooltip and the two assemble kinds share another.
 */
using System;
using System.Globalization;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Common.Converters;
using EvmeDex.Platform.Views.Developer.LocalResources;

namespace EvmeDex.Platform.Views.Developer.Converters {
    public class FileDependencyToToolTipConverter : OneWaySelfMarkupExtensionConverterBase {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Throws ArgumentException for null or any other type, and a plain exception for a
            // dependency kind without a tooltip case, so new kinds need a case here.
            if (value == null || value.GetType() != typeof(FileDependencyType))
                throw new System.ArgumentException("value", "Not type FileDependencyType");
            var dependencyType = (FileDependencyType)value;
            switch (dependencyType) {
                case FileDependencyType.TemplateInsert:
                case FileDependencyType.ClauseInsert:
                    return TemplateInformationViewResources.InsertDependencyToolTip;
                case FileDependencyType.Assemble:
                case FileDependencyType.AssembleWithInterview:
                    return TemplateInformationViewResources.AssembleDependencyToolTip;
                default:
                    throw new Exception($"No ToolTip defined for the file dependency type of '{dependencyType}'.");
            }
        }
    }
}
