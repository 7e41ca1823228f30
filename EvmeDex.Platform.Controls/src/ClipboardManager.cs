/*
 * Implements IClipboardManager by passing each call straight to the matching member of the WPF
 * static Clipboard class, with arguments and results unchanged. Callers such as the combo box and
 * ComponentClipboard can therefore work with an interface instance instead of the static
 * clipboard.
 */
using System.Windows;

namespace EvmeDex.Platform.Controls
{
    public class ClipboardManager : IClipboardManager
    {
        public IDataObject GetDataObject()
        {
            return Clipboard.GetDataObject();
        }

        public void SetData(string format, object data)
        {
            Clipboard.SetData(format, data);
        }

        public object GetData(string format)
        {
            return Clipboard.GetData(format);
        }

        public void SetText(string text)
        {
            Clipboard.SetText(text);
        }

        public string GetText()
        {
            return Clipboard.GetText();
        }

        public bool ContainsText()
        {
            return Clipboard.ContainsText();
        }

        public void SetDataObject(object data, bool copy)
        {
            // Passing copy as true asks the system to keep the data on the clipboard after the
            // application exits.
            Clipboard.SetDataObject(data, copy);
        }

        public bool ContainsData(string format)
        {
            return Clipboard.ContainsData(format);
        }
    }
}
