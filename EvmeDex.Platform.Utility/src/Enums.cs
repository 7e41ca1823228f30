using System;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Bit flags that may be combined, for example EmbedFonts | PdfA = 3.
    /// </summary>
    [Flags]
    public enum PdfOutputFlags
    {
        None = 0,
        EmbedFonts = 1,
        PdfA = 2,
        TaggedPdf = 4,
        KeepFillablePdf = 8,
        TruncateFields = 16
    }

    public enum PdfPermissions
    {
        None  = 0,
        Print = 0x4,      // Print the document.
        Copy  = 0x10,     // Extract text or graphics.
        /// <summary>
        /// Mod sets two bits (0x8 | 0x20 = 0x28). All is 0x4 | 0x10 | 0x28 = 0x3C.
        /// </summary>
        Mod   = 0x8 | 0x20, // Modify the document's contents, plus add or modify annotations, fill
                            //   in form fields, and, if the Copy bit is set, Extract text and graphics
                            //   in support of accessibility to disabled users or for other purposes.
        All   = Print | Copy | Mod
    }

    /// <summary>
    /// Conversion options applied when a document is saved.
    /// </summary>
    public enum HF_CONVERT
    {
        /// <summary>Check string via extensions. If the extension is not correct, add hpd</summary>
		CHECKEXT = 0,	

        /// <summary>
        /// Don't convert the document.
        /// </summary>
		NONE,	
        
        /// <summary> 
        /// Convert answers to an HFD file
        /// </summary>
		HFD,

        /// <summary>
        /// Remove instructional text to produce an HPD interview pacakge.
        /// </summary>
        HPD,

        /// <summary>
        /// Placed after HPD, so PDF = 4, FILLABLE_PDF = 5 and PRINTABLE_PDF = 6. Inserting a member
        /// earlier would renumber these values.
        /// </summary>
        PDF,
        FILLABLE_PDF,
        PRINTABLE_PDF
    }

    /// <summary>
    /// Enum to detail the type of settings available within the Settings type.
    /// </summary>
    public enum SettingType
    {
        /// <summary>
        /// None of the value holders in SettingVal applies to this type.
        /// </summary>
        NoType = 0,

        /// <summary>
        /// Setting value will have a raw string as its value.
        /// </summary>
        StringType = 1,

        /// <summary>
        /// Setting value will have an int as its value.
        /// </summary>
        IntType = 2,

        /// <summary>
        /// Setting value will have a bool as its value.
        /// </summary>
        BoolType = 3
    }

    /// <summary>
    /// Enum describing what the type of the answer is.
    /// </summary>
    public enum HF_DSPTYPE { 
        /// <summary>
        /// Answer will be text.
        /// </summary>
        TEXT, 
        /// <summary>
        /// Answer will be an image.
        /// </summary>
        IMAGE, 
        /// <summary>
        /// Answer will be a barcode.
        /// </summary>
        BARCODE,
        /// <summary>
        /// Answer will be text with a strikethrough.
        /// </summary>
        STRIKETHROUGH,
        /// <summary>
        /// Answer will be text with a circle around it.
        /// </summary>
        CIRCLED,
        /// <summary>
        /// Type is unknown.
        /// </summary>
        UNKNOWN }

    /// <summary>
    /// Enum describing what the types of answer choice to insert.
    /// </summary>
	[Flags]
    public enum HF_DSPTYPES
    {
        /// <summary>
        /// No types of answer choice.
        /// </summary>
        NONE = 0,
        /// <summary>
        /// Text answer.
        /// </summary>
        TEXT = 1,
        /// <summary>
        /// Image answer.
        /// </summary>
        IMAGE = 2,
        /// <summary>
        /// Barcode answer.
        /// </summary>
        BARCODE = 4,
        /// <summary>
        /// Text with strikethrough answer.
        /// </summary>
        STRIKETHROUGH = 8,
        /// <summary>
        /// Text with circle around answer.
        /// </summary>
        CIRCLED = 16
    }

    /// <summary>
    /// Enum describing the type of the field.
    /// </summary>
    public enum HF_FLDTYPE { 
        /// <summary>
        /// Field is a variable field.
        /// </summary>
        EDIT, 
        /// <summary>
        /// Field is a checkbox.
        /// </summary>
        CHECKBOX, 
        /// <summary>
        /// Field is a resource field.
        /// </summary>
        RESOURCE, 
        /// <summary>
        /// Field is a conditional.
        /// </summary>
        CONTROL, 
        /// <summary>
        /// Field type is unknown.
        /// </summary>
        UNKNOWN }

	/// <summary>
	/// Enum describing what field types are allowed in an template.
	/// </summary>
	[Flags]
	public enum HF_FLDTYPES
	{
        /// <summary>
        /// No field types defined so no tokens inserted..
        /// </summary>
        NONE = 0,
        /// <summary>
        /// Variable field type.
        /// </summary>
        EDIT = 1,
        /// <summary>
        /// Checkbox field type.
        /// </summary>
        CHECKBOX = 2,
        /// <summary>
        /// Resource field type.
        /// </summary>
        RESOURCE = 4,
        /// <summary>
        /// Control field type.
        /// </summary>
        CONTROL = 8
    }

    /// <summary>
    /// Enum for determining what kind of messages the print engine should send.
    /// </summary>
    public enum HF_FPKIND {
        /// <summary>
        /// Messages received should be for text area updating.
        /// </summary>
        UPDATE = 1, 
        /// <summary>
        /// Messages being received should be for spell checking.
        /// </summary>
        SPELLCHECK = 2, 
        /// <summary>
        /// Messages being received should be for interview translation.
        /// </summary>
        INTERVIEW_TRANSLATION = 3, 
        /// <summary>
        /// Messages being received should be for interviews.
        /// </summary>
        INTERVIEW = 4, 
        /// <summary>
        /// Messages being received should be for search and replace.
        /// </summary>
        SEARCHANDREPLACE = 5}

    /// <summary>
    /// Enum for what types of applications the API can work with.
    /// </summary>
    /// <remarks>
    /// All types use the latest version of the Wizard API.
    /// </remarks>
    public enum HF_STYPE 
    {
        /// <summary>
        /// The Automator product.
        /// </summary>
        AUTOMATOR = 0,
        /// <summary>
        /// The Automator Control product.
        /// </summary>
        AUTOMATORCONTROL = 1,
        /// <summary>
        /// The Filler product.
        /// </summary>
        FILLER = 2,
        /// <summary>
        /// The Filler Control product.
        /// </summary>
        FILLERCONTROL = 3,	/* Use FC80 (set by Automator before 3.1 */
        /// <summary>
        /// The Filler Lite control.
        /// </summary>
        FILLERLITE = 4,
        /// <summary>
        /// the Filler Lite Control.
        /// </summary>
        FILLERLITECONTROL = 5,	/* Use FC80 (set by Automator before 3.1 */
        /// <summary>
        /// The Server type is not used. Load the latest Automator Control
        /// </summary>
        NSPLUGIN = 6,
    };

    /// <summary>
    /// Members are numbered in order from 0. NumberOfDirectories is a count of the members before
    /// it, not a directory, and must stay last.
    /// </summary>
    public enum EvmeDexDirectories
    {
        ProgramFiles = 0,
        JavaScript,
        Help,
        SpellingDictionary,
        Workspaces,
        TemplateSets,
        FormDocuments,
        AnswerFiles,
        UploadAnswerFiles,
        TemplateFiles,
        PublishSettings,
        MyDocuments,
        AllUsersDocuments,
        CatalogFiles,
        BaseProgramFiles,
        LocalAppData,
        NumberOfDirectories,
    };
}
