/*
 * Provides one process-wide options store, created in the static constructor and returned by
 * GetStaticInstance; the private constructor blocks other instances. Reads and writes of string,
 * bool and unsigned int values are delegated to Util's registry helpers, keyed by section and
 * entry. Each write raises OptionChanged only after the Util call returns, so a throwing write
 * raises nothing. Reads never raise the event. MRU lists are also read through Util.
 */
using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Names only the section and entry that were written; no value is carried, so a handler must
    /// read the value back.
    /// </summary>
    public class OptionChangedEventArg : EventArgs
    {
        public OptionChangedEventArg(string section, string entry)
        {
            Section = section;
            Entry = entry;
        }

        public string Section { get; private set; }
        public string Entry { get; private set; }
    }

    public class OptionsModel : IOptionsModel
    {
        private static OptionsModel s_optionsModel;

        /// <summary>
        /// Runs once before first use, so GetStaticInstance never returns null.
        /// </summary>
        static OptionsModel()
        {
            s_optionsModel = new OptionsModel();
        }

        public static OptionsModel GetStaticInstance()
        {
            return s_optionsModel;
        }

        private OptionsModel()
        {
        }

        public string GetRegString(string section, string entry, string defValue = null)
        {
            return Util.GetHDRegString(section, entry, defValue);
        }

        public void WriteRegString(string section, string entry, string value)
        {
            Util.WriteHDRegString(section, entry, value);

            // The null check skips raising the event when no handler is attached.
            if (OptionChanged != null)
            {
                OptionChanged(this, new OptionChangedEventArg(section, entry));
            }
        }

        public bool GetRegBool(string section, string entry, bool defValue = false)
        {
            return Util.GetHDRegBool(section, entry, defValue);
        }

        public void WriteRegBool(string section, string entry, bool value)
        {
            Util.WriteHDRegBool(section, entry, value);

            if (OptionChanged != null)
            {
                OptionChanged(this, new OptionChangedEventArg(section, entry));
            }
        }

        /// <summary>
        /// The default value is 0 when the caller gives none.
        /// </summary>
        public uint GetRegInt(string section, string entry, uint defValue = 0)
        {
            return Util.GetHDRegInt(section, entry, defValue);
        }

        public void WriteRegInt(string section, string entry, uint value)
        {
            Util.WriteHDRegInt(section, entry, value);

            if (OptionChanged != null)
            {
                OptionChanged(this, new OptionChangedEventArg(section, entry));
            }
        }

        public event EventHandler<OptionChangedEventArg> OptionChanged;

        /// <summary>
        /// entryTemplate and maxEntriesToRead are interpreted entirely by Util.
        /// </summary>
        public IEnumerable<MRUEntry> ReadMRUEntries(string section, string entryTemplate, int maxEntriesToRead)
        {
            return Util.ReadHDRegMRUEntries(section, entryTemplate, maxEntriesToRead);
        }
    }
}
