/*
 * Declares template queries, each keyed by a template file path; string results come back through
 * out parameters, GetFillerComponentInfo returns an int and GetDfltIntvw a bool.
 */
namespace EvmeDex.Platform.Utility
{
    public interface IAssembly
    {
        int GetFillerComponentInfo(string tmplFilePath, string fieldText);
        void GetVarDefFmt(string tmplFilePath, string varName, out string defFmt);
        void GetVarMergeText(string tmplFilePath, string fieldText, out string mergeText);
        void GetIntvwName(string tmplFilePath, out string intvwName);
        bool GetDfltIntvw(string tmplFilePath);
    }
}
