/*
 * Declares a log with three entry levels plus a HasError query.
 */
namespace EvmeDex.Platform.Utility
{
    public interface IConversionLog
    {
        void AddInfoEntry(string entry);
        void AddWarningEntry(string entry);
        void AddErrorEntry(string entry);

        bool HasError();
    }
}
