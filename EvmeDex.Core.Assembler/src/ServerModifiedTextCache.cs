using EvmeDex.Platform.Answers;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;

namespace EvmeDex.Core.Assembler
{
    /*----------------------------------------------------------------------------
	Class:	ServerModifiedTextCache

	Description:	Cache used by the server to save assembled cached text.  Stores any error
        messages after ASSEMBLY/ALTER completes.
    ----------------------------------------------------------------------------*/
    public class ServerModifiedTextCache : ModifiedTextCache
    {
        /// <summary>
        /// Nothing to set up beyond the base cache; the server variant differs only in how
        /// InsertIntoFormProc reports failure.
        /// </summary>
        public ServerModifiedTextCache() : base() { }

        /*--------------------------------------------------------
            Function:	InsertIntoFormProc().
	
            Description:	Inserts a cached string using the formproc
                insert file functions.
	
            Return Value:	True on success, false on failure.
	
            Parameters:		docTextValue  The cached string.
                szInsertTrailer  The insert trailer field text.
        --------------------------------------------------------*/
        public override bool InsertIntoFormProc(ITextFormProc textFormProc, AnswerKey answerKey, DocTextValue docTextValue, FormProcMode formProcMode, 
            string szInsertTrailer, out IFormMarker ppStartPos, INSERT_FILE_OPTIONS options = INSERT_FILE_OPTIONS.KEEP_NONE)
        {
            // Assigned before any return so the out parameter is set even when no form processor
            // is given.
            ppStartPos = null;
            if (textFormProc == null)
            {
                return false;
            }

            // The whole cached text is inserted; the length passed is the length of that same
            // text.
            var bResult = textFormProc.InsertFileBuf(docTextValue.GetText(),
                                     docTextValue.GetText().Length, out ppStartPos);

            if (bResult)
            {
                // The trailer is set only after a successful insert, so a failed insert leaves the
                // trailer field untouched.
                textFormProc.SetInsertTrailerField(szInsertTrailer);
                return true;
            }

            // The form processor's own error text is kept on this cache so the server can report
            // it after assembly.
            SetError(textFormProc.GetErrorText());
            return false;
        }

    }
}
