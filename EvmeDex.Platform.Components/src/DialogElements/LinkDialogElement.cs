/*
 * Holds the display settings shared by the application, script, web and interview-event link
 * elements: display type and style, the environments it shows in, button size, an image file and a
 * caption. New elements start as text links shown on both desktop and server, with an empty image
 * and caption. Derived classes add the link target itself and route prompts to Caption.
 */
using System;
using System.Linq;

namespace EvmeDex.Platform.Components.DialogElements
{
	public abstract class LinkDialogElement : DialogElement
	{
		#region Construction

		/// <summary>
		/// LinkDisplayType, ButtonWidth and ButtonHeight are not set here, so they hold the zero
		/// default of their types.
		/// </summary>
		protected LinkDialogElement() : base()
		{
			_linkDisplayStyle = LinkDisplayStyle.Text;
			// The two flags are combined with a bitwise OR, so the element counts for both
			// environments at once.
			_linkDisplayEnvironment = LinkDisplayEnvironment.Desktop | LinkDisplayEnvironment.Server;
			_imageFile = String.Empty;
			_caption = String.Empty;
		}

		protected LinkDialogElement(string name) : base(name)
		{
			_linkDisplayStyle = LinkDisplayStyle.Text;
			_linkDisplayEnvironment = LinkDisplayEnvironment.Desktop | LinkDisplayEnvironment.Server;
			_imageFile = String.Empty;
			_caption = String.Empty;
		}

		/// <summary>
		/// Copies every link field, including display type and button size, straight from the
		/// source without clamping.
		/// </summary>
		protected LinkDialogElement(LinkDialogElement elem, bool readOnly = false) : base(elem, readOnly)
		{
			_linkDisplayType = elem._linkDisplayType;
			_linkDisplayStyle = elem._linkDisplayStyle;
			_linkDisplayEnvironment = elem._linkDisplayEnvironment;
			_buttonWidth = elem._buttonWidth;
			_buttonHeight = elem._buttonHeight;
			_imageFile = elem._imageFile;
			_caption = elem._caption;
		}

		#endregion Construction

		#region Public Properties

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DE_LinkDisplayType_DisplayName")]
		[LocalizedDescription("DE_LinkDisplayType_Description")]
		public LinkDisplayType LinkDisplayType
		{
			get { return _linkDisplayType; }
			set { SetValue(ref _linkDisplayType, value, "LinkDisplayType"); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DE_LinkDisplayStyle_DisplayName")]
		[LocalizedDescription("DE_LinkDisplayStyle_Description")]
		public LinkDisplayStyle LinkDisplayStyle
		{
			get { return _linkDisplayStyle; }
			set { SetValue(ref _linkDisplayStyle, value, "LinkDisplayStyle"); }
		}

		/// <summary>
		/// Hidden from property browsing, unlike the other link settings.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public LinkDisplayEnvironment LinkDisplayEnvironment
		{
			get { return _linkDisplayEnvironment; }
			set { SetValue(ref _linkDisplayEnvironment, value, "LinkDisplayEnvironment"); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DE_ButtonWidth_DisplayName")]
		[LocalizedDescription("DE_ButtonWidth_Description")]
		public int ButtonWidth
		{
			get { return _buttonWidth; }
			// Clamps to 0..5000: -10 becomes Math.Max(0, -10) = 0, and 6000 becomes Math.Min(6000,
			// 5000) = 5000. Zero is allowed here, unlike the divider's font size.
			set { SetValue(ref _buttonWidth, Math.Max(0, Math.Min(value, 5000)), "ButtonWidth"); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DE_ButtonHeight_DisplayName")]
		[LocalizedDescription("DE_ButtonHeight_Description")]
		public int ButtonHeight
		{
			get { return _buttonHeight; }
			// Uses the same 0..5000 range as ButtonWidth.
			set { SetValue(ref _buttonHeight, Math.Max(0, Math.Min(value, 5000)), "ButtonHeight"); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DE_ImageFile_DisplayName")]
		[LocalizedDescription("DE_ImageFile_Description")]
		public string ImageFile
		{
			get { return _imageFile; }
			set { SetValue(ref _imageFile, value, "ImageFile"); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DE_Caption_DisplayName")]
		[LocalizedDescription("DE_Caption_Description")]
		public string Caption
		{
			get { return _caption; }
			set { SetValue(ref _caption, value, "Caption"); }
		}

		#endregion Public Properties

		#region Instance Data

		private LinkDisplayType _linkDisplayType;
		private LinkDisplayStyle _linkDisplayStyle;
		private LinkDisplayEnvironment _linkDisplayEnvironment;
		private int _buttonWidth;
		private int _buttonHeight;
		private string _imageFile;
		private string _caption;

		#endregion Instance Data
	}
}
