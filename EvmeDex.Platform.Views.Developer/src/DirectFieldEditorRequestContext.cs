using EvmeDex.Platform.Views.Common;
using System.Windows;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Request data for the direct field editor dialog; the field text starts empty, never null.
	/// </summary>
	public class DirectFieldEditorRequestContext : RequestContextBase
	{
		/// <summary>
		/// Initializes a new instance of the DirectFieldEditorRequestContext class
		/// </summary>
		/// <param name="title">The title of the view</param>
		public DirectFieldEditorRequestContext(string title)
		{
			Title = title;
			FieldText = string.Empty;
		}

		/// <summary>
		/// Gets the title of the view
		/// </summary>
		public override string Title { get; }

		/// <summary>
		/// Gets or sets the field text to be edited
		/// </summary>
		public string FieldText { get; set; }

		public bool IsNewField { get; set; }

		/// <summary>
		/// The size of the control, as defined by its aspect ratio and how the user dragged it out.
		/// </summary>
		public Rect ManualSize { get; set; }

		/// <summary>
		/// The position of the control, as defined by its aspect ratio and how the user dragged it out.
		/// </summary>
		public Point ManualPosition { get; set; }

		/// <summary>
		/// Left, Top, Width and Height read from ManualSize, not ManualPosition.
		/// </summary>
		public double Left => ManualSize.Left;
		public double Top => ManualSize.Top;
		public double Width => ManualSize.Width;
		public double Height => ManualSize.Height;
	}
}
