/*
 * Describes a link dialog element that opens a URL, along with a string of window features. Both
 * start empty, and copies take the source's values. A prompt becomes the inherited link caption,
 * not the URL.
 */
using System;

namespace EvmeDex.Platform.Components.DialogElements
{
	public class WebLinkDialogElement : LinkDialogElement
	{
		#region Construction

		public WebLinkDialogElement() : base()
		{
			_url = String.Empty;
			_windowOpenFeatures = String.Empty;
		}

		public WebLinkDialogElement(string name) : base(name)
		{
			_url = String.Empty;
			_windowOpenFeatures = String.Empty;
		}

		/// <summary>
		/// Copies the URL and window features directly; link display settings come through the
		/// LinkDialogElement copy constructor.
		/// </summary>
		public WebLinkDialogElement(WebLinkDialogElement elem, bool readOnly = false) : base(elem, readOnly)
		{
			_url = elem._url;
			_windowOpenFeatures = elem._windowOpenFeatures;
		}

		public override Component DeepCopy(bool readOnly = false)
		{
			return new WebLinkDialogElement(this, readOnly);
		}

		#endregion

		#region Component Members

		public override CompType CompType
		{
			get { return CompType.staticTextType; }
		}

		#endregion Component Members

		#region DialogElement Members

		public override DialogItemType Type
		{
			get
			{
				return DialogItemType.WebLinkDialogElement;
			}
		}

		#endregion

		#region Public Properties

		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("DE_Url_DisplayName")]
		[LocalizedDescription("DE_Url_Description")]
		public string Url
		{
			get { return _url; }
			// Stored as given; nothing here checks the URL's format.
			set { SetValue(ref _url, value, "Url"); }
		}

		/// <summary>
		/// Placed in the window options category, apart from the display settings the link
		/// inherits.
		/// </summary>
		[LocalizedCategory("WindowOptions_Category")]
		[LocalizedDisplayName("DE_WindowOpenFeatures_DisplayName")]
		[LocalizedDescription("DE_WindowOpenFeatures_Description")]
		public string WindowOpenFeatures
		{
			get { return _windowOpenFeatures; }
			set { SetValue(ref _windowOpenFeatures, value, "WindowOpenFeatures"); }
		}


		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// The URL is left unchanged; only Caption receives the prompt.
		/// </summary>
		public override void SetPrompt(string prompt)
		{
			Caption = prompt;
		}

		#endregion

		#region Instance Data

		private string _url;
		private string _windowOpenFeatures;

		#endregion Instance Data
	}


}
