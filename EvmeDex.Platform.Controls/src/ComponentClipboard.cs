/*
 * Moves component collections to and from the clipboard as a DataObject with two entries. One
 * entry is a plain-text list of component names; the other is XML from ComponentXmlSerializer,
 * stored under the custom format name. Reading works either through an IClipboardManager or
 * directly on a DataObject. Both reading paths deserialise the XML and yield deep copies. If the
 * format is absent or the XML is empty, they return an empty sequence rather than null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Controls
{
    public static class ComponentClipboard
    {
        /// <summary>
        /// Clipboard format name for EvmeDex Developer components.
        /// </summary>
        public const string HDClipboardFormat = "EvmeDex.Components.12";

        /// <summary>
        /// Copy components to clipboard.
        /// </summary>
        public static void CopyToClipboard(this IEnumerable<Component> components, IClipboardManager clipboardManager)
        {
            if (components == null) throw new ArgumentNullException("components");
            clipboardManager.SetDataObject(components.ToDataObject(), true);
        }

        /// <summary>
        /// Make a DataObject containing the components.
        /// </summary>
        private static DataObject ToDataObject(this IEnumerable<Component> components)
        {
            if (components == null) throw new ArgumentNullException("components");
            // The text entry lists names sorted, one per line; for components named B and A, the
            // text is A, a newline, then B.
            var text = string.Join(Environment.NewLine, components.OrderBy(c => c.Name).Select(c => c.Name).ToList());
            var cmpXml = ComponentXmlSerializer.ToXml(components);
            return CreateDataObject(text, cmpXml);
        }

        private static DataObject CreateDataObject(string text, string cmpXml)
        {
            var dataObject = new DataObject();
            dataObject.SetText(text);
            dataObject.SetData(HDClipboardFormat, cmpXml, false); //don't automatically convert to other formats such as string 
            return dataObject;
        }

        /// <summary>
        /// Test whether clipboard contains EvmeDex components
        /// </summary>
        public static bool ContainsComponents(IClipboardManager clipboardManager)
        {
            // Reports true as soon as ContainsData finds the format. Otherwise it tries to read
            // the data itself, and any exception from that read counts as no components.
            if (clipboardManager.ContainsData(HDClipboardFormat))
                return true;
            try { return clipboardManager.GetData(HDClipboardFormat) != null; } catch { return false; }
        }

        /// <summary>
        /// Copy components from clipboard.
        /// </summary>
        public static IEnumerable<Component> CopyFromClipboard(IClipboardManager clipboardManager)
        {
            if (ContainsComponents(clipboardManager))
            {
                // Data that is not a string becomes null here and falls through to the empty
                // result.
                var xml = clipboardManager.GetData(HDClipboardFormat) as string;
                // Select is deferred, so DeepCopy runs again each time the returned sequence is
                // enumerated, and each enumeration yields new copies.
                if (!string.IsNullOrEmpty(xml))
                    return ComponentXmlSerializer.FromXml(xml).Select(c => c.DeepCopy(false));
            }
            return Enumerable.Empty<Component>();
        }

        public static bool ContainsEvmeDexComponents(this DataObject dObj)
        {
            if (dObj == null) throw new ArgumentNullException("dObj");
            // With autoConvert false, only data stored in exactly this format counts, not data
            // that could be converted to it.
            return dObj.GetDataPresent(HDClipboardFormat, false);
        }

        public static IEnumerable<Component> ToEvmeDexComponents(this DataObject dObj)
        {
            if (dObj == null) throw new ArgumentNullException("dObj");
            if (ContainsEvmeDexComponents(dObj))
            {
                var xml = dObj.GetData(HDClipboardFormat, false) as string;
                if (!string.IsNullOrEmpty(xml))
                    return ComponentXmlSerializer.FromXml(xml).Select(c => c.DeepCopy(false));
            }
            return Enumerable.Empty<Component>();
        }
    }
}
