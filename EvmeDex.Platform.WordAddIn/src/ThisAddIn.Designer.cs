// The add-in's host-item parts and Globals: Word's host creates ThisAddIn with the VSTO factory and Word's
// application, then calls OnConnection, which runs the add-in's start (InternalStartup) and makes its ribbon;
// Globals hands the add-in, the factory and the loaded ribbons to the add-in's classes.
namespace EvmeDex.Platform.WordAddIn
{
	public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
	{
		internal Microsoft.Office.Interop.Word.Application Application;

		public ThisAddIn(Microsoft.Office.Tools.Word.ApplicationFactory factory, Microsoft.Office.Interop.Word.Application application)
		{
			Globals.Factory = factory;
			Globals.ThisAddIn = this;
			Application = application;
		}

		protected override void Initialize()
		{
			this.InternalStartup();
		}

		partial void InternalStartup();

		protected override Microsoft.Office.Tools.Ribbon.RibbonBase[] CreateRibbonObjects()
		{
			return new Microsoft.Office.Tools.Ribbon.RibbonBase[] { new Ribbon() };
		}
	}

	internal sealed partial class Globals
	{
		internal static ThisAddIn ThisAddIn { get; set; }

		internal static Microsoft.Office.Tools.Word.ApplicationFactory Factory { get; set; }

		internal static ThisRibbonCollection Ribbons => new ThisRibbonCollection(Factory.GetRibbonFactory());
	}
}
