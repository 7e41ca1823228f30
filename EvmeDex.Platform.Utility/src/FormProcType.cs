/*
 * Identifies form processors by number; each First/Last marker shares its value with a real
 * member, so range checks can bracket a family: 6 to 10 for WordPerfect and 23 to 26 for Word.
 */
namespace EvmeDex.Platform.Utility
{
    public enum FormProcType
    {
        UnknownFormProc 	    =  0,

        FirstWPFormProc		    = 6,
        WordPerfect13		    = 6,
        WordPerfect14		    = 7,
        WordPerfect15		    = 8,
        WordPerfect16		    = 9,
        WordPerfect17		    = 10,
        LastWPFormProc		    = 10,

        FirstWordFormProc	    = 23,
        MSWord2003			    = 23,
        MSWord2007			    = 24,
        MSWord2010			    = 25,
        MSWord2013              = 26,
        LastWordFormProc	    = 26,

        Automator6			    = 40,
        Filler6				    = 50,

        PlainTextFormProc	    = 200,

        /// <summary>
        /// Implicit numbering continues from PlainTextFormProc's 200, so FastWordMerge is 201 and
        /// Platform is 205.
        /// </summary>
        FastWordMerge,
        Vref2000,
        Vref2000FormFill,
        Docugraphics,
        Platform
    }
}
