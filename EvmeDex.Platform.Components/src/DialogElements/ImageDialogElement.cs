/*
 * Describes an image shown in a dialog, holding an image file name and a justification. It has no
 * text, so its SetPrompt ignores the prompt. Defaults are an empty file name and left
 * justification, and the three-argument constructor takes both values as given.
 */
using System;

namespace EvmeDex.Platform.Components.DialogElements
{
	public class ImageDialogElement : DialogElement
	{
		#region Construction

		public ImageDialogElement() : base()
		{
			_imageFile = String.Empty;
			_justification = Justification.Left;
		}

		public ImageDialogElement(string name) : base(name)
		{
			_imageFile = String.Empty;
			_justification = Justification.Left;
		}

		/// <summary>
		/// imageFile is stored unchanged, so a null argument is kept as null rather than the empty
		/// default.
		/// </summary>
		public ImageDialogElement(string name, string imageFile, Justification justification = Justification.Left) : base(name)
		{
			_imageFile = imageFile;
			_justification = justification;
		}

		/// <summary>
		/// Copies both fields directly from the source; the name-generation flag and readOnly are
		/// handled by the base copy constructor.
		/// </summary>
		public ImageDialogElement(ImageDialogElement elem, bool readOnly = false) : base(elem, readOnly)
		{
			_imageFile = elem._imageFile;
			_justification = elem._justification;
		}

		public override Component DeepCopy(bool readOnly = false)
		{
			return new ImageDialogElement(this, readOnly);
		}

		#endregion

		#region Component Members

		/// <summary>
		/// Returns the same value as the base DialogElement.
		/// </summary>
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
				return DialogItemType.ImageDialogElement;
			}
		}

		#endregion

		#region Public Properties

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DE_ImageFile_DisplayName")]
		[LocalizedDescription("DE_ImageFile_Description")]
		public string ImageFile
		{
			get { return _imageFile; }
			set { SetValue(ref _imageFile, value, "ImageFile"); }
		}

		/// <summary>
		/// Uses its own localized name and description keys, separate from those of the divider's
		/// Justification.
		/// </summary>
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DE_IMG_Justification_DisplayName")]
		[LocalizedDescription("DE_IMG_Justification_Description")]
		public Justification Justification
		{
			get { return _justification; }
			set { SetValue(ref _justification, value, "Justification"); }
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Satisfies base class requirement.  Nothing is done.
		/// </summary>
		/// <param name="prompt"></param>
		public override void SetPrompt(string prompt)
		{
			// nothing is done
		}

		#endregion

		#region Instance Data

		private string _imageFile;
		private Justification _justification;

		#endregion Instance Data
	}
}
