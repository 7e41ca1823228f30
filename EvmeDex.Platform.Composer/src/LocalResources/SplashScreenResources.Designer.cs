namespace EvmeDex.Platform.Composer.LocalResources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class SplashScreenResources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal SplashScreenResources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("EvmeDex.Platform.Composer.LocalResources.SplashScreenResources", typeof(SplashScreenResources).Assembly);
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
        ///   Looks up a localized string similar to Opening the Composer window....
        /// </summary>
        public static string InitializingComposerWindow {
            get {
                return ResourceManager.GetString("InitializingComposerWindow", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Initializing workspace services....
        /// </summary>
        public static string InitializingWorkspaceServices {
            get {
                return ResourceManager.GetString("InitializingWorkspaceServices", resourceCulture);
            }
        }
    }
}
