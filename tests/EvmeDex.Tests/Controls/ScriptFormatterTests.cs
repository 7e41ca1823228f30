using System.Threading;
using ActiproSoftware.Text;
using EvmeDex.Platform.Controls;
using Xunit;

namespace EvmeDex.Tests.Controls
{
	/// <summary>
	/// The script editor's format command re-indenting a script, as HDScriptTextFormatter.Format does.
	/// </summary>
	public class ScriptFormatterTests
	{
		[Fact]
		public void Script_IsIndentedByItsBlocks()
		{
			string formatted = null;
			// Run apart so that a line the formatter never finishes fails the test instead of hanging the run.
			var worker = new Thread(() => formatted = new HDScriptTextFormatter().FormatText("IF Married\r\n  SET Fee TO 1\r\nELSE\r\nSET Fee TO 2\r\nEND IF")) { IsBackground = true };
			worker.Start();
			Assert.True(worker.Join(10000));
			Assert.Equal("IF Married\r\n\tSET Fee TO 1\r\nELSE\r\n\tSET Fee TO 2\r\nEND IF", formatted);
		}

		[Fact]
		public void EditorDocument_IsIndentedByItsBlocks()
		{
			var document = new CodeDocument();
			document.SetText("IF Married\n  SET Fee TO 1\nEND IF");
			// As HDScriptEditor.FormatDocument calls it: the whole document, whose snapshot has \n line ends.
			var worker = new Thread(() => new HDScriptTextFormatter().Format(document.CurrentSnapshot.SnapshotRange)) { IsBackground = true };
			worker.Start();
			Assert.True(worker.Join(10000));
			Assert.Equal("IF Married\n\tSET Fee TO 1\nEND IF", document.CurrentSnapshot.GetText());
		}
	}
}
