/*
 * Defines a link dialog element that carries an executable file path on top of the shared link
 * settings. Each constructor leaves the path empty except the copy constructor, which takes the
 * source's path, and DeepCopy goes through that copy constructor.
 */
using System;

namespace EvmeDex.Platform.Components.DialogElements
{
	public class ApplicationLinkDialogElement : LinkDialogElement
	{
		#region Construction

		public ApplicationLinkDialogElement() : base()
		{
			_executableFile = String.Empty;
		}

		public ApplicationLinkDialogElement(string name) : base(name)
		{
			_executableFile = String.Empty;
		}

		/// <summary>
		/// Copies the path field directly, so the copy does not pass through SetValue. readOnly is
		/// passed on to the base copy.
		/// </summary>
		public ApplicationLinkDialogElement(ApplicationLinkDialogElement elem, bool readOnly = false) : base(elem, readOnly)
		{
			_executableFile = elem._executableFile;
		}

		public override Component DeepCopy(bool readOnly = false)
		{
			return new ApplicationLinkDialogElement(this, readOnly);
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
				return DialogItemType.ApplicationLinkDialogElement;
			}
		}

		#endregion

		#region Public Properties

		public string ExecutableFile
		{
			get { return _executableFile; }
			set { SetValue(ref _executableFile, value, "ExecutableFile"); }
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// The prompt becomes the link caption inherited from LinkDialogElement.
		/// </summary>
		public override void SetPrompt(string prompt)
		{
			Caption = prompt;
		}

		#endregion

		#region Instance Data

		private string _executableFile;

		#endregion Instance Data
	}
}
