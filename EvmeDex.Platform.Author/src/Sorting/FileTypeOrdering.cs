using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Author.Sorting;

public static class FileTypeOrdering
{
    public static int GetOrderPosition(this FileType templateType)
    {
        switch (templateType)
        {
            case FileType.HtmlTemplate:         return 0; // HTML templates should be first
            case FileType.MSWordTemplate:           return 1; // Legacy Document Assembly should be second
            case FileType.PlainTextTemplate:       return 2; // Plain text templates should be third
            case FileType.RichTextTemplate: return 3; // RTF templates should be fourth
            default:
                // Any other type sorts after the four listed ones, and such types tie with each
                // other.
                return int.MaxValue;
        }
    }

    public static int Compare(FileType x, FileType y)
    {
        // A negative result puts x first and zero is a tie. Positions are 0 to 3 or int.MaxValue,
        // so subtracting cannot overflow: 0 - int.MaxValue = -int.MaxValue.
        return x.GetOrderPosition() - y.GetOrderPosition();
    }
}
