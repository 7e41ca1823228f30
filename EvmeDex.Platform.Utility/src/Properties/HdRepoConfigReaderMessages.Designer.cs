namespace EvmeDex.Platform.Utility.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class HdRepoConfigReaderMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal HdRepoConfigReaderMessages() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvmeDex.Platform.Utility.Properties.HdRepoConfigReaderMessages", typeof(HdRepoConfigReaderMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ClientIdError {
            get {
                return ResourceManager.GetString("ClientIdError", resourceCulture);
            }
        }
        
        internal static string DisplayNameError {
            get {
                return ResourceManager.GetString("DisplayNameError", resourceCulture);
            }
        }
        
        internal static string InvalidConfig {
            get {
                return ResourceManager.GetString("InvalidConfig", resourceCulture);
            }
        }
        
        internal static string InvalidRedirectUrl {
            get {
                return ResourceManager.GetString("InvalidRedirectUrl", resourceCulture);
            }
        }
        
        internal static string InvalidSessionUrl {
            get {
                return ResourceManager.GetString("InvalidSessionUrl", resourceCulture);
            }
        }
        
        internal static string InvalidUploadUrl {
            get {
                return ResourceManager.GetString("InvalidUploadUrl", resourceCulture);
            }
        }
        
        internal static string InvalidUserServiceUrl {
            get {
                return ResourceManager.GetString("InvalidUserServiceUrl", resourceCulture);
            }
        }
        
        internal static string MismatchedSessionUploadUri {
            get {
                return ResourceManager.GetString("MismatchedSessionUploadUri", resourceCulture);
            }
        }
        
        internal static string SessionUrlError {
            get {
                return ResourceManager.GetString("SessionUrlError", resourceCulture);
            }
        }
        
        internal static string UIUrlError {
            get {
                return ResourceManager.GetString("UIUrlError", resourceCulture);
            }
        }
        
        internal static string UnrecognizedSessionUrl {
            get {
                return ResourceManager.GetString("UnrecognizedSessionUrl", resourceCulture);
            }
        }
        
        internal static string UnrecognizedUploadUri {
            get {
                return ResourceManager.GetString("UnrecognizedUploadUri", resourceCulture);
            }
        }
        
        internal static string UploadUrlError {
            get {
                return ResourceManager.GetString("UploadUrlError", resourceCulture);
            }
        }
        
        internal static string UserServiceUrlError {
            get {
                return ResourceManager.GetString("UserServiceUrlError", resourceCulture);
            }
        }
    }
}
