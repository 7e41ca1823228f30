using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc
{
    /// <summary>
    /// Provides the overridded implemenation of an extracted field interpretation form procedure for
    /// text based templates.
    /// </summary>
    public class CTxtExtractedFldProc : EvmeDex.Platform.FormProc.CTxtFormProc
    {
        #region Constructor

        /// <summary>
        /// Constructs an extracted field interpretation CTxtExtractedFldProc object.
        /// </summary>
        /// <param name="szTxt">Passed to the base class constructor. Specifies the text of the form procedure.</param>
        public CTxtExtractedFldProc(string szTxt)
            : base(szTxt, FormProcMode.BASED_ON_TEMPLATE_INTERVIEW_TRANSLATION, false)
        {
        }

        #endregion //Constructor

        #region Overridden CFormProc Methods

        /// <summary>
        /// Gets the specific form procedure type for an extracted field interpretation procedure.
        /// </summary>
        /// <returns>FORMPROC_SPECIFIC_TYPE.FORMPROC_SPECIFIC_TYPE_EXT_FLD_INTERP</returns>
        public override FORMPROC_SPECIFIC_TYPE GetSpecificType()
        {
            // This value is what tells callers the procedure holds an extracted-field
            // interpretation rather than another text form procedure. The base constructor is
            // always given the template interview translation mode and false, so callers cannot
            // choose a different mode for this type.
            return FORMPROC_SPECIFIC_TYPE.FST_EXT;
        } //GetSpecificType()

        #endregion //Overridden CFormProc Methods
    } //CTxtExtractedFldProc
}
