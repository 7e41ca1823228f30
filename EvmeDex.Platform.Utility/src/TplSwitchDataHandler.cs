namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Specifies the setting structure.
    /// </summary>
    public struct SettingVal
    {
        /// <summary>
        /// Holder for setting string value.
        /// </summary>
        public string _szVal;

        /// <summary>
        /// Holder for setting int value.
        /// </summary>
        public int _nVal;

        /// <summary>
        /// Holder for setting boolean value.
        /// </summary>
        public bool _bVal;
    }

    /// <summary>
    /// Added new Enum for TSV 
    /// </summary>
    public enum TemplateSwitchEnum
    {
        /// <summary>
        /// How newly-created (qd) files will handle a request for the initial state of ask statements.
        /// </summary>
        InitialAskState = 200,

        /// <summary>
        /// How field text will be output.
        /// </summary>
        OutputFieldType = 201,

        /// <summary>
        /// Path and file name of the folder-level FormProc.dll override.
        /// </summary>
        FormProc = 202,

        /// <summary>
        /// Path and file name of the template to open.
        /// </summary>
        TemplatePath = 203,

        /// <summary>
        /// Path and file name of the answer file to open.
        /// </summary>
        AnswerFile = 204,

        /// <summary>
        /// Nonexistent option: formerly affected how answer summaries are displayed.
        /// </summary>
        AnswerSummary = 205,

        /// <summary>
        /// Specifies the name of the clause within the template file to use as the template instead of the whole file.
        /// </summary>
        ClauseName = 206,

        /// <summary>
        /// File name (not path) of an answer file that should be open automatically.
        /// </summary>
        NewAnswerFile = 207,

        /// <summary>
        /// File name (not path) of an output file that should be saved automatically.
        /// </summary>
        OutputFile = 208,

        /// <summary>
        /// Path and file name of the HTML document to open.
        /// </summary>
        HdiFile = 209,

        /// <summary>
        /// Path and file name of the HTML document to open.
        /// </summary>
        HdaFile = 210,

        /// <summary>
        /// Path and file name of a default answer file to load into the Automator interview for this template.
        /// </summary>
        DefaultAnswerFile = 211,

        /// <summary>
        /// Sets the printer tray.
        /// </summary>
        PaperTray = 212,

        /// <summary>
        /// Sets the paper size.
        /// </summary>
        PageSize = 213,

        /// <summary>
        /// Defines text to put just after the object.
        /// </summary>
        Description = 214,

        /// <summary>
        /// Defines text to place just after the path and separator (if any).
        /// </summary>
        PathDescription = 215,

        /// <summary>
        /// Defines text to replace the entire filename except extension).
        /// </summary>
        NameDescription = 216,

        /// <summary>
        /// Defines text to replace the file extension.
        /// </summary>
        TypeDescription = 217,

        /// <summary>
        /// Synonym for the wv switch - automatically opens the wizard.
        /// </summary>
        EditFile = 218,

        /// <summary>
        /// Number of copies to print.
        /// </summary>
        PrintCopies = 219,

        /// <summary>
        /// Skips displaying the interview.
        /// </summary>
        NoInterview = 220,

        /// <summary>
        /// Specifies whether to save answers to an auto-named file.
        /// </summary>
        SaveAnswers = 221,

        /// <summary>
        /// Specifies whether to prompt the user for a file into which to save answers.
        /// </summary>
        SaveAnswersPrompt = 222,

        /// <summary>
        /// Disables Save Answers.
        /// </summary>
        LockAnswerFile = 223,

        /// <summary>
        /// Specifies that /q answers should ignore any default answer file stored in the template and start with no answers at all.
        /// </summary>
        NewAnswer = 224,

        /// <summary>
        /// Specifies that /q will not show any message box if any variable have been left unanswered.
        /// </summary>
        SuppressUnansweredWarning = 225,

        /// <summary>
        /// Specifies that the splash screen will not be displayed.
        /// </summary>
        SuppressSplashScreen = 226,

        /// <summary>
        /// Specifies that the document is to be printed.
        /// </summary>
        IsPrint = 227,

        /// <summary>
        /// Specifies that the document is to be printed as both the form and the data.
        /// </summary>
        PrintBoth = 228,

        /// <summary>
        /// Specifies that the form portion of the document is to be printed.
        /// </summary>
        PrintFormOnly = 229,

        /// <summary>
        /// Specifies that the data portion of the document is to be printed.
        /// </summary>
        PrintAnswersOnly = 230,

        /// <summary>
        /// Specifies that the document is to have duplex printing.
        /// </summary>
        PrintDuplex = 231,

        /// <summary>
        /// Specifies that the document is to be printed without any dialogs.
        /// </summary>
        PrintWithoutDialogs = 232,

        /// <summary>
        /// Automatically figures output filename from template name.
        /// </summary>
        CurrentDocument = 233,

        /// <summary>
        /// Removes save file name and answer file.
        /// </summary>
        DiscardAnswers = 234,

        /// <summary>
        /// Prevents Quick Draft from showing the Assembly window.
        /// </summary>
        NoAssemblyWindow = 235,

        /// <summary>
        /// Causes the resulting document to be sent to a WordPerfect application. Presence implies "true" value.
        /// </summary>
        SendToWP = 236,

        /// <summary>
        /// Specifies that a form should be opened and all interview screens shown
        /// </summary>
        FormInterview = 237,

        /// <summary>
        /// Specifies that a form should be opened and filled out by pressing the Tab key
        /// </summary>
        FieldFill = 238,

        /// <summary>
        /// The user will be asked to save the document if there are unsaved answers.
        /// </summary>
        SuggestSave = 239,

        /// <summary>
        /// The user will be asked if he/she wants to SaveAs if there are unsaved answers.
        /// </summary>
        SuggestSaveNew = 240,

        /// <summary>
        /// Sets the options for the action to take when the user finishes the interview
        /// </summary>
        FinishInterviewAction = 241,

        /// <summary>
        /// Sets the options for the method to start the interview
        /// </summary>
        StartInterviewGroup = 242,

        /// <summary>
        /// Sets the options for whether or not to keep a group in the interview
        /// </summary>
        KeepInterviewGroup = 243,

        /// <summary>
        /// Consider the template being opened a model document
        /// </summary>
        ModelDocument = 244,

        /// <summary>
        /// Specify the Output plugin token ID.
        /// </summary>
        OutputPluginTokenId = 245,

        /// <summary>
        /// Indicate that the program is running in Automation.
        /// </summary>
        IsAutomation = 246,

        /// <summary>
        /// Indicate whether the template is being run by renderClause to embed the result in another template.
        /// </summary>
        IsEmbedding = 247,

        /// <summary>
        /// Indicate whether the a default GUAnswerFile should be overlaid with an answer file at the time of instantiation.
        /// </summary>
        OverlayAnswerFile = 248,

        /// <summary>
        /// With the /F switch, specifies opening the file with the /FS switch only when there are unanswered variables in the
        /// file. If there are no unanswered variables, the file is opened in whatever mode is called for by the /CM switch.
        /// </summary>
        OFQuestionSummary = 249,

        /// <summary>
        /// Indicate whether should repeat 
        /// </summary>
        RepeatContext = 250,
        AbbreviateAssembleCurrencySymbols,
        DisableDefaultAnswerMapRecords,
        ClientID,
        DiscardUnusedAnswers,
        DisableFormatDirective,
        DisableFilterDirective,
        PerformAsidesDensity,
        InterviewAsidesDensity,
        InteractiveStatusMessageDialogsStyle,
        DisableMostRecentAnswers,
        DisableTimedWaitDialog,
        DoNotUseAnswers,
        NoInterviewAnswerFilenamePrompt,
        ForcePostAssemblyClauseOnCancel,
        OutputFileFormat,
        SavedAnswersOverride,
        DisableProgressIndicators,
        DisablePercentageBasedProgress,
        DisableOverwritePrompt,
        DisableAllPrompting,
        PromptContext,
        DisableShowManyToOnePrompting,
        StartPrompt,
        TerminalPrompt,
        DisableOtherPeopleDictionaryPrompt,
        DisableWaitingForCtrlAltShiftQuit,
        SaveAllAnswers,
        SaveAnswersAfterPostAssemblyClause,
        SaveSelectedAnswers,
        SaveSelectedAnswersWithNonAnswerInfo,
        DisableTimedWaitForAttachments,
        SystemTrayProgressAndMessageWindows,
        DBCS,
        FormInAnAsideMode,
        ExclusionDirective,
        ShowInternalGunslinger,
        KillInternalGunslinger,
        MonolithicMode,
        StatusOverride
    }
}
