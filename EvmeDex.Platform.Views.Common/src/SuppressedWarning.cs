/*
 * Represents one user-facing warning whose suppression state can be persisted to one of two
 * registry stores, chosen by InSuppressedWarnings. RegKey names the value in whichever store is
 * used. Suppressed only holds the state in memory until WriteToReg is called.
 */
using EvmeDex.Platform.Utility;
using LocRes=EvmeDex.Platform.Views.Common.LocalResources.OptionsViewResources;

namespace EvmeDex.Platform.Views.Common
{
    public class SuppressedWarning
    {
        private bool _suppressed;

        public SuppressedWarning(bool inSuppressedWarnings, string name, string description, bool suppressed)
        {
            InSuppressedWarnings = inSuppressedWarnings;
            RegKey = name;
            Description = description;
            Suppressed = suppressed;                     
        }

        public bool InSuppressedWarnings { get; set; }
        public string RegKey { get; set; }
        public string Description { get; set; }
        public bool Suppressed
        {
            get
            {
                return _suppressed;
            }

            set
            {
                // Plain assignment with no notification, so the change check has no further
                // effect.
                if (_suppressed != value)
                {
                    _suppressed = value;
                }
            }
        }

        public void WriteToReg()
        {
            if (InSuppressedWarnings)
            {
                // This store records suppression directly: suppressed writes "true".
                Util.WriteHDRegString("Suppressed Warnings", RegKey, _suppressed ? "true" : "false");
            }
            else
            {
                // This store uses the inverted sense: suppressed writes "NO" and unsuppressed
                // writes "YES".
                Util.SetShlwapiDontWarnKey(LocRes.ShlwapiDLLRegPath, RegKey, _suppressed ? "NO" : "YES");
            }
        }
    }
}
