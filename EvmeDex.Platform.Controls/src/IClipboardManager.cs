using System.Windows;

namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// The clipboard as the editors use it (so that it can be replaced, e.g. by an in-memory one).
	/// </summary>
	public interface IClipboardManager
	{
		IDataObject GetDataObject();

		void SetData(string format, object data);

		object GetData(string format);

		void SetText(string text);

		string GetText();

		bool ContainsText();

		void SetDataObject(object data, bool copy);

		bool ContainsData(string format);
	}
}
