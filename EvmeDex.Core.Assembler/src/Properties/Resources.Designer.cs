// Strings class of the assembler: its text lives in Resources.resx (embedded as
// EvmeDex.Core.Assembler.Properties.Resources.resources).
namespace EvmeDex.Core.Assembler.Properties {
    using System;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("EvmeDex.Core.Assembler.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An unexpected error occurred during assembly: {0}.
        /// </summary>
        internal static string Assembly_Error_Unexpected {
            get {
                return ResourceManager.GetString("Assembly_Error_Unexpected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The second parameter of {0} must be a number..
        /// </summary>
        internal static string BAD_2ND_PARAM_1 {
            get {
                return ResourceManager.GetString("BAD_2ND_PARAM_1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} cannot make a valid date of these values..
        /// </summary>
        internal static string BAD_DATE_CREATE {
            get {
                return ResourceManager.GetString("BAD_DATE_CREATE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A template cannot be inserted here inside a REPEAT..
        /// </summary>
        internal static string DA_INSERT_IN_REPEAT {
            get {
                return ResourceManager.GetString("DA_INSERT_IN_REPEAT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expecting INSERT or a value to merge..
        /// </summary>
        internal static string DA_INSERT_OR_MERGE {
            get {
                return ResourceManager.GetString("DA_INSERT_OR_MERGE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A column cannot be used here..
        /// </summary>
        internal static string DA_NO_COLUMN_SUPPORTED_YET {
            get {
                return ResourceManager.GetString("DA_NO_COLUMN_SUPPORTED_YET", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An index cannot be used with the COUNT of a dialog..
        /// </summary>
        internal static string INDEX_NOT_VALID_ON_DIALOG_COUNT {
            get {
                return ResourceManager.GetString("INDEX_NOT_VALID_ON_DIALOG_COUNT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A graphical form template cannot be inserted into this template..
        /// </summary>
        internal static string INS_INVALID_GRAPHICAL_FORM_INSERT {
            get {
                return ResourceManager.GetString("INS_INVALID_GRAPHICAL_FORM_INSERT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} cannot be used in a script when assembling on the server..
        /// </summary>
        internal static string INVALID_KEYWORD_SCRIPT_SERVER {
            get {
                return ResourceManager.GetString("INVALID_KEYWORD_SCRIPT_SERVER", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} cannot be used when assembling on the server..
        /// </summary>
        internal static string INVALID_KEYWORD_SERVER {
            get {
                return ResourceManager.GetString("INVALID_KEYWORD_SERVER", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to COUNT expects a repeated dialog or a list..
        /// </summary>
        internal static string IVALID_COUNT_PARAMETER {
            get {
                return ResourceManager.GetString("IVALID_COUNT_PARAMETER", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Missing END SPAN..
        /// </summary>
        internal static string NO_END_SPAN {
            get {
                return ResourceManager.GetString("NO_END_SPAN", resourceCulture);
            }
        }
    }
}
