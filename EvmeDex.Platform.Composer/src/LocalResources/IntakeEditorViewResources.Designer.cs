namespace EvmeDex.Platform.Composer.LocalResources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class IntakeEditorViewResources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal IntakeEditorViewResources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("EvmeDex.Platform.Composer.LocalResources.IntakeEditorViewResources", typeof(IntakeEditorViewResources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to About Composer.
        /// </summary>
        public static string AboutDialog_Title {
            get {
                return ResourceManager.GetString("AboutDialog_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All Files.
        /// </summary>
        public static string AllFiles {
            get {
                return ResourceManager.GetString("AllFiles", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Answer Intake Templates.
        /// </summary>
        public static string AnswerIntakes {
            get {
                return ResourceManager.GetString("AnswerIntakes", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Composer.
        /// </summary>
        public static string ApplicationName {
            get {
                return ResourceManager.GetString("ApplicationName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Composer could not start: {0}.
        /// </summary>
        public static string ApplicationStartupError {
            get {
                return ResourceManager.GetString("ApplicationStartupError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Choose a template to open.
        /// </summary>
        public static string ChooseTemplatePrompt {
            get {
                return ResourceManager.GetString("ChooseTemplatePrompt", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The template '{0}' could not be created: {1}.
        /// </summary>
        public static string CreateTemplateError {
            get {
                return ResourceManager.GetString("CreateTemplateError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The template '{0}' could not be opened: {1}.
        /// </summary>
        public static string EditTemplateError {
            get {
                return ResourceManager.GetString("EditTemplateError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The workspace could not be opened in Author: {0}.
        /// </summary>
        public static string GoToWorkspaceError {
            get {
                return ResourceManager.GetString("GoToWorkspaceError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Plain Text Templates.
        /// </summary>
        public static string PlainTextTemplates {
            get {
                return ResourceManager.GetString("PlainTextTemplates", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Do you want to save the changes to '{0}'?.
        /// </summary>
        public static string SaveChangesPrompt {
            get {
                return ResourceManager.GetString("SaveChangesPrompt", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The template could not be saved: {0}.
        /// </summary>
        public static string SaveTemplateError {
            get {
                return ResourceManager.GetString("SaveTemplateError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The template could not be saved: {0}
        ///Your changes were written to the recovery file '{1}'..
        /// </summary>
        public static string SaveTemplateErrorWithRecovery {
            get {
                return ResourceManager.GetString("SaveTemplateErrorWithRecovery", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to (Read-Only).
        /// </summary>
        public static string TemplateWindowTitle_ReadOnlyText {
            get {
                return ResourceManager.GetString("TemplateWindowTitle_ReadOnlyText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The template could not be tested: {0}.
        /// </summary>
        public static string TestInterviewError {
            get {
                return ResourceManager.GetString("TestInterviewError", resourceCulture);
            }
        }
    }
}
