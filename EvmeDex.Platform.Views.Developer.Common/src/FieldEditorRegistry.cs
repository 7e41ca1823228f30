using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer.Common
{
    /// <summary>
    /// Reads/writes various registry settings for the Field Editor
    /// </summary>
    public class FieldEditorRegistry : IFieldEditorRegistry
    {
        #region Public methods
        /// <summary>
        /// Returns the persisted value of the Wizard's "Use auto-selected variable type" option
        /// </summary>
        /// <returns>Boolen value indicating if "Use auto-selected variable type" was previously persisted</returns>
        public bool ReadAutoChoose()
        {
            // Defaults to false when the entry is not stored.
            return Util.GetHDRegBool("Field Editor", "Auto-choose", false);
        }

        /// <summary>
        /// Persists the value of the Wizard's "Use auto-selected variable type" option
        /// </summary>
        /// <param name="autoChoose"> Value to persist for the "Use auto-selected variable type" option</param>
        public void WriteAutoChoose(bool autoChoose)
        {
            Util.WriteHDRegBool("Field Editor", "Auto-choose", autoChoose);

        }
        /// <summary>
        /// Returns the persisted value of the Wizard's "Show provisional display name suggestions" option
        /// </summary>
        /// <returns>Boolen value indicating if "Show provisional display name suggestions" was previously persisted</returns>
        public bool ReadShowSuggestion()
        {
            // Defaults to false when the entry is not stored.
            return Util.GetHDRegBool("Field Editor", "ShowProvisionalNameSuggestions", false);
        }
        /// <summary>
        /// Calls the static utility method Util.WriteHDRegBool
        /// </summary>
        /// <param name="section">The section name</param>
        /// <param name="entry">The entry name</param>
        /// <param name="val">The value to persists</param>
        public void WriteHDRegBool(string section, string entry, bool val)
        {
            Util.WriteHDRegBool(section, entry, val);

        }
        #endregion

    }
}
