using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Author.Sorting;

public static class TemplateStatusOrdering
{
    public static int GetOrderPosition(this TemplateStatus status)
    {
        switch (status)
        {
            case TemplateStatus.CheckedOutToMe:    return 0; // Locked by the current user should be first
            case TemplateStatus.CheckedOutToOther: return 1; // Locked by another user should be second
            case TemplateStatus.Available:         return 2; // Not locked should be third
        }

        // Unlisted statuses sort after all listed ones and tie with each other.
        return int.MaxValue;
    }

    public static int Compare(TemplateStatus x, TemplateStatus y)
    {
        // CheckedOutToOther against Available gives 1 - 2 = -1, so the template locked by another
        // user sorts first.
        return x.GetOrderPosition() - y.GetOrderPosition();
    }
}
