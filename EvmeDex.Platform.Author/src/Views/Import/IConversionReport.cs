/*
 * A conversion report is an enumerable of conversion logs. Logs can be reached by index or section
 * name, or added per section, and the report offers error queries, an auxiliary flag and a
 * settable result.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Author.Views.Import
{
    public interface IConversionReport : IEnumerable<IConversionLog>
    {
        string FileName { get; }
        IConversionLog GetOrAddSection(string sectionName);
        IConversionLog this[long index] { get; }
        IConversionLog this[string sectionName] { get; }
        IEnumerable<string> GetErrors();
        bool HasErrors();
        bool IsAuxiliary { get; set; }
        void SetResult(bool isSuccessful);
    }
}
