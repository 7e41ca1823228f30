namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Implementation and wrapper of the editing dialog.
    /// </summary>
    public interface IEditDoc
    {
        /// <summary>
        /// Returns whether the template has been modified or not
        /// </summary>
        /// <returns>true if modified</returns>
        bool IsTemplateModified();
        /// <summary>
        /// Internal EVMEDEX call to save the template.
        /// </summary>
        /// <returns>error code if unsuccesful</returns>
        int SaveTemplate();  // return TRUE if template was closed successfully. this needs to write hdt file or not, use IsTemplateModified to check
        /// <summary>
        /// Internal EVMEDEX call to close the template.
        /// </summary>
        /// <returns>error code or 0 for success</returns>
        int CloseTemplate(); // if options.li.b_SaveLog is true, call SaveLogMessage before return... return TRUE if template was closed successfully.
	    /// <summary>
	    /// Create a new template based on the wizard's settings.
	    /// </summary>
	    /// <param name="filename">the new file for the wizard to open.</param>
	    /// <returns>error code</returns>
	    int CreateTemplate(string filename); // returns ERROR_CONTROL_SELFAILED if user hits cancel button on control selection dialog
	    /// <summary>
	    /// The interview name and default-interview flag can also be read per template path through
	    /// IAssembly.
	    /// </summary>
	    int SetIntvwName(string szIntvw);
	    int SetDfltIntvw(bool b);
	    void GetIntvwName(out string szIntvw);
	    bool GetDfltIntvw();
        /// <summary>
        /// Lets a caller choose format-specific handling before saving.
        /// </summary>
        bool IsHD2005OrEarlierFormat();
        void InvalidateIntvw();
        /// <summary>
        /// Display the dialog box for variables field insertion
        /// </summary>
        /// <param name="selectedText">text of selected variable.</param>
        /// <returns>error code</returns>
        int DisplayVariableDlg(string selectedText);
        int DisplayAskDlg();
        int DisplayRepeatDlg();
        int DisplayIfDlg( string fieldText );
        int DisplayInsertDlg();
        int DisplayFieldDlg( string fieldText );
        int DisplayWizardDlg(string fieldText); // this is interview wizard
        int DisplayCustomInterviewDlg(string fieldText);
        int DisplayComponentStudioDlg();
        int DisplayTemplatePropertiesDlg();
        int DisplayEditComponentDlg(string selectedText);  
    }

}
