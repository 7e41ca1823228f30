using System.Collections.Generic;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Wizard interface for the options model
    /// </summary>
    public interface IOptionsModel
    {
        /// <summary>
        /// Retrieves the value from the location given. If the location isn't found null
        /// will be returned or if the defValue was given that will be returned
        /// </summary>
        /// <param name="section">Section to retrieve from</param>
        /// <param name="entry">Entry within the section to retrieve from</param>
        /// <param name="defValue">Default value to return if section/entry don't exist</param>
        /// <returns>The value from the settings if exists. Null if not and defValue is null.</returns>
        string GetRegString(string section, string entry, string defValue = null);

        /// <summary>
        /// Writes specified value to the specified section/entry in settings.
        /// </summary>
        /// <param name="section">Section to write</param>
        /// <param name="entry">Entry within the section to write</param>
        /// <param name="value">Value to write to section/entry</param>
        void WriteRegString(string section, string entry, string value);

        /// <summary>
        /// Reads a section/entry and attempts to parse it out as a boolean and return the result. 
        /// </summary>
        /// <param name="section">Section to retrieve from</param>
        /// <param name="entry">Entry within the section to retrieve from</param>
        /// <param name="defValue">Default value to return if section/entry don't exist</param>
        /// <returns>If found returns the boolean found if it could be parsed. If not found or parse fails it returns default provided or false if none.</returns>
        bool GetRegBool(string section, string entry, bool defValue = false);
        
        /// <summary>
        /// Writes a boolean to a given section/entry
        /// </summary>
        /// <param name="section">Section to write</param>
        /// <param name="entry">Entry within the section to write</param>
        /// <param name="value">Value to write to section/entry</param>
        void WriteRegBool(string section, string entry, bool value);

        /// <summary>
        /// Returns a UInt32 read from the given section/entry. If not found the default value will be returned
        /// if given or zero.
        /// </summary>
        /// <param name="section">Section to read from</param>
        /// <param name="entry">Entry within the section to read from</param>
        /// <param name="value">Default value if not found</param>
        /// <returns>The value found at specified section/entry if exists. If not exists, it will return
        /// the default value if provided or zero if not.</returns>
        uint GetRegInt(string section, string entry, uint value = 0);

        /// <summary>
        /// Writes an unsigned int to a given section/entry
        /// </summary>
        /// <param name="section">Section to write</param>
        /// <param name="entry">Entry within the section to write</param>
        /// <param name="value">Value to write to section/entry</param>
        void WriteRegInt(string section, string entry, uint value);

        /// <summary>
        /// Reads the MRU entries from the settings section/entries
        /// </summary>
        /// <param name="section">Section to read</param>
        /// <param name="entryTemplate">Entry template for reading entries</param>
        /// <param name="maxEntriesToRead">Maximum entries to accept</param>
        /// <returns>Collection of MRU's read in</returns>
        IEnumerable<MRUEntry> ReadMRUEntries(string section, string entryTemplate, int maxEntriesToRead);
    }
}
