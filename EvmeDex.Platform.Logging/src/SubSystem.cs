namespace EvmeDex.Platform.Logging
{
    /// <summary>
    /// The part of the product a log message comes from. Logger indexes its subsystem names table by
    /// the member's value, so the members stay in the table's order.
    /// </summary>
    public enum SubSystem
    {
        AuthorProcess,
        WordProcess,
        ComposerProcess,
        AutomatorProcess,
        WorkspaceServices,
        ComponentStudio,
        Components,
        FormProcessor,
        Parsing,
        IPC,
        FieldEditor,
        TemplatePackaging,
        TemplateEditing,
        ComponentDatabase,
        DocumentAssembly,
        PostDocumentAssembly,
        InterviewService,
        AssemblyService,
        Converter,
        Language,
        Answers,
        A11yPostProcessor,
        UnitTesting,
        TestBrowser,
        Metrics
    }
}
