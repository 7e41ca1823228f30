/*
 * Declares checks of merge field settings against their defaults, the defaults derived for a given
 * Variable, and a conversion from MergeAlignment to TextualField.Align.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer.Services
{
    public interface IAdvancedMergeFieldService
    {
        bool IsDefaultFormat(string f);

        bool IsDefaultUnAnsText(string t);

        bool IsDefaultFieldWidth(int w);

        /// <summary>
        /// The fill character is tested here as an int, while DefaultFillCharacter returns a char.
        /// </summary>
        bool IsDefaultFillChar(int c);

        bool IsDefaultAlignment(TextualField.Align a);

        bool IsDefaultAlignment(MergeAlignment a);

        bool IsDefaultFontName(string f);

        int DefaultFieldWidthEx(Variable v);

        char DefaultFillCharacter(Variable v);

        TextualField.Align DefaultAlignment(Variable v);

        TextualField.Align ConvertAlignment(MergeAlignment a);
        
        bool VariableHasNonDefaultAdvancedProperties(Variable v);

        bool VariableHasNonDefaultFieldProperties(Variable v);
    }
}
