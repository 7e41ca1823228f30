namespace EvmeDex.Platform.Utility.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvmeDex.Platform.Utility.Properties.Resources", typeof(Resources).Assembly);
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

        /// <summary>
        ///   Looks up a localized string similar to component.
        /// </summary>
        internal static string IDS_COMPONENT {
            get {
                return ResourceManager.GetString("IDS_COMPONENT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to parameter.
        /// </summary>
        internal static string IDS_PARAMETER {
            get {
                return ResourceManager.GetString("IDS_PARAMETER", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to local variable.
        /// </summary>
        internal static string IDS_LOCALVAR {
            get {
                return ResourceManager.GetString("IDS_LOCALVAR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to record field.
        /// </summary>
        internal static string IDS_RECORDFIELD {
            get {
                return ResourceManager.GetString("IDS_RECORDFIELD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to table column.
        /// </summary>
        internal static string IDS_TABLECOLUMN {
            get {
                return ResourceManager.GetString("IDS_TABLECOLUMN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A {0} name must begin with a letter..
        /// </summary>
        internal static string IDS_VARBEGINSWRONG {
            get {
                return ResourceManager.GetString("IDS_VARBEGINSWRONG", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to "{1}" is not a valid {0} name. {2}.
        /// </summary>
        internal static string IDS_INVALIDNAME {
            get {
                return ResourceManager.GetString("IDS_INVALIDNAME", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A {0} name cannot contain the reserved character '{1}'..
        /// </summary>
        internal static string IDS_HASRESERVEDCHAR {
            get {
                return ResourceManager.GetString("IDS_HASRESERVEDCHAR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A {0} name cannot contain the character '{1}'..
        /// </summary>
        internal static string IDS_INVALIDCHAR {
            get {
                return ResourceManager.GetString("IDS_INVALIDCHAR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The {0} name cannot be empty..
        /// </summary>
        internal static string IDS_EMPTY_VARNAME {
            get {
                return ResourceManager.GetString("IDS_EMPTY_VARNAME", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The {0} name "{1}" cannot begin with a space..
        /// </summary>
        internal static string IDS_VARNAME_WHITESPACE_START {
            get {
                return ResourceManager.GetString("IDS_VARNAME_WHITESPACE_START", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The {0} name "{1}" cannot end with a space..
        /// </summary>
        internal static string IDS_VARNAME_WHITESPACE_END {
            get {
                return ResourceManager.GetString("IDS_VARNAME_WHITESPACE_END", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The {0} name "{1}" is longer than {2} characters..
        /// </summary>
        internal static string IDS_MAXIMUMLENGTH_EXCEEDED {
            get {
                return ResourceManager.GetString("IDS_MAXIMUMLENGTH_EXCEEDED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Switches are not allowed after this file name..
        /// </summary>
        internal static string NO_SWITCHES_ALLOWED {
            get {
                return ResourceManager.GetString("NO_SWITCHES_ALLOWED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The URL is not valid..
        /// </summary>
        internal static string InvalidUrl {
            get {
                return ResourceManager.GetString("InvalidUrl", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No file name was given..
        /// </summary>
        internal static string EMPTY_FILE_REFERENCE {
            get {
                return ResourceManager.GetString("EMPTY_FILE_REFERENCE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to "{0}" is not a valid file name..
        /// </summary>
        internal static string INVALID_FILE_REFERENCE {
            get {
                return ResourceManager.GetString("INVALID_FILE_REFERENCE", resourceCulture);
            }
        }
    }
}
