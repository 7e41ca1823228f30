namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// First and Last markers share values with real members, so range checks use
    /// FirstTemplateType..LastTemplateType (1..11) and FirstFileType..LastFileType (1..56).
    /// </summary>
    public enum FileType
    {
		UnknownFileType			    =  0,
		FirstFileType				= 1,

		FirstTemplateType			= 1,

		WP52Template				= 1,
		WP6Template					= 2,
		MSWordTemplate				= 3,
		RichTextTemplate			= 4,
		PlainTextTemplate			= 5,
		AutomatorTemplate			= 6,
		AutomatorPdfTemplate		= 7,
		HtmlTemplate				= 8,
        MSWordTemplateX				= 9,
        MSWordTemplateM             = 10,
        IntakeTemplate              = 11,

		/// <summary>
		/// Must be raised when a template type is added after IntakeTemplate.
		/// </summary>
		LastTemplateType			= 11,

		/// <summary>
		/// Values 12 to 15 are unused between templates and other files.
		/// </summary>
		LibraryFile					= 16,
		ComponentFile				= 17,
		BinaryAnswerFile			= 18,
		XMLAnswerFile				= 19,
		TextAnswerFile				= 20,
		AutoInstallFile				= 21,
		AutoAssembleFile			= 22,

		ClauseFile					= 23,
		JavaScriptInterviewFile		= 24,
		VarCollectionFile			= 25,

		WPDocument					= 26,
		MSWordDocument				= 27,
		RichTextDocument			= 28,
		PlainTextDocument			= 29,
		AutomatorDocument			= 30,
		AutomatorPdfDocument		= 31,
		PdfDocument					= 32,
		EnvoyDocument				= 33,
		PublishSettingsFile			= 34,
		HtmlDocument				= 35,
		UpdateCatalogFile			= 36,
		PublisherMapFile			= 37,
		UserMapFile					= 38,
		MSWordDocumentX				= 39,
        MSWordDocumentM             = 40,
        CSharpFile                  = 41,
        FillablePdfDocument         = 42,
        JpgFile                     = 43,
        PngFile                     = 44,
        GifFile                     = 45,
        ProgramDatabaseFile         = 46,
        DynamicLinkLibraryFile      = 47,
        ConfigFile                  = 48,
        TemplateManifestFile        = 49,
        DCX                         = 50,
        ZIPPEDDCX                   = 51,
        CustomDCX                   = 52,
        ZippedCustomDCX             = 53,
        /// <summary>
        /// A zipped package that find/replace (EvmeDex.Platform.Parser) leaves unimplemented; no extension maps to it.
        /// </summary>
        CPZip                       = 54,
        /// <summary>
        /// The template and template package kinds the JavaScript translation (EvmeDex.Platform.Parser) tests for; no
        /// extension maps to them.
        /// </summary>
        HDTMPL                      = 55,
        HDPKG                       = 56,

		/// <summary>
		/// Must track the highest member when a file type is added.
		/// </summary>
		LastFileType				= 56
    }
}
