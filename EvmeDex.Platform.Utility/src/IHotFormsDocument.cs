/*
 * Declares a form field and a form document. A field links back to its session and document, and
 * its type and display type use HF_FLDTYPE and HF_DSPTYPE. Fields are reached by iteration:
 * GetFirstField, then GetNextField with the previous field. Most document operations report
 * success as a bool and return data or error text through out parameters.
 */
using System.Collections.Generic;
using System;

namespace EvmeDex.Platform.Utility
{
    public interface IHotFormsField
    {
        IHotFormsSession Session { get; }

        IHotFormsDocument Document { get; }

        int PageNum { get; }
        bool IsTopLevel { get; }
        bool IsGroup { get; }
        bool IsTable { get; }
        HF_FLDTYPE FldType { get; set; }
        HF_DSPTYPE DspType { get; set; }
        string Variable { get; set; }
        string Condition { get; set; }
        string Wizard { get; set; }
        string Example { get; set; }


    }

    /// <summary>
    /// Extending IEquatable means each implementer defines how two documents compare as equal.
    /// </summary>
    public interface IHotFormsDocument : IEquatable<IHotFormsDocument>
    {
        IHotFormsSession Session { get; }
        bool GetFileName(out string filename);
        bool GetTitle(out string title);
        bool IsTemplate();
        bool IsFilled();
        bool IsDocument();
        bool MakeFilled(out IHotFormsDocument newpdoc, out string errmsg);
        bool HasInterview();
        bool HasOldFormWizard();
        bool IsModified();
        bool SetModified(bool modified);
        bool MayNeedUpdate();
        bool CanSaveAsFillablePDF();
        string GetAddendumText(bool forceAdm, bool fillable);
        bool GetSaveAsInfo(out string filter, out string dfltext, out int fillableFilterIndex);
        bool Save(out string errmsg);
        bool SaveAs(string filename, out string errmsg);
        /// <summary>
        /// The Ex variants add an HF_CONVERT option, a forceAdm flag and an owner window handle;
        /// SaveCopyAsEx also takes PDF security data.
        /// </summary>
        bool SaveAsEx(string filename, out string errmsg, HF_CONVERT convOpt, bool forceAdm, nint hwndOwner);
        bool SaveCopyAs(string filename, out string errmsg);
        bool SaveCopyAsEx(string filename, out string errmsg, HF_CONVERT convOpt, bool forceAdm, nint hwndOwner, HDPDFSecurityData psec);
        bool Close();
        bool SetMetadata(string name, string value);
        bool GetMetadata(string name, out string value);
        int PageCount();
        /// <summary>
        /// Takes a page range from another document, given by a start page and a count, and inserts
        /// it at pagenum, with failure text in errmsg.
        /// </summary>
        bool InsertPages(int pagenum, IHotFormsDocument pdocFrom, int frompagenum, int nrpages, out string errmsg);
        IHotFormsField GetFirstField();
        IHotFormsField GetNextField(IHotFormsField pfield);
        bool SetEvmeDexEditCallbacks(IEditDoc peditdoc);
        string ExtractTranslationFields();
        /// <summary>
        /// This overload fills the caller's lists instead of returning one string.
        /// </summary>
        void ExtractTranslationFields(List<string> fieldTexts, List<bool> insertAllowed, List<string> fieldLocations);
        void EndCommand();
    }

}
