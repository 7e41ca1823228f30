/*
 * Forms the abstract base for non-variable dialog items. It fixes CompType to static text and
 * leaves Type and SetPrompt to each subclass. It keeps one flag for automatic naming, which new
 * elements start with false and copies inherit.
 */
using System;
using System.ComponentModel;

namespace EvmeDex.Platform.Components.DialogElements
{
	public abstract class DialogElement : Component, IDialogItem
	{
		#region Construction

		protected DialogElement()
		{
			_generateNameAutomatically = false;
		}

		protected DialogElement(string name) : base(name)
		{
			_generateNameAutomatically = false;
		}

		protected DialogElement(DialogElement other, bool readOnly = false) : base(other, readOnly)
		{
			_generateNameAutomatically = other.GenerateNameAutomatically;
		}

		#endregion

		#region Component Members

		[Browsable(false)]
		public override CompType CompType
		{
			get { return CompType.staticTextType; }
		}

		#endregion Component Members

		#region IDialogItem Members

		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("Type_DisplayName")]
		[LocalizedDescription("Type_Description")]
		public abstract DialogItemType Type { get; }

		[Browsable(false)]
		public bool GenerateNameAutomatically
		{
			get { return _generateNameAutomatically; }
			set { SetValue(ref _generateNameAutomatically, value, "GenerateNameAutomatically"); }
		}

		/// <summary>
		/// Overridden only to hide Title from property browsing; reads and writes still go straight
		/// to the base.
		/// </summary>
		[Browsable(false)]
		public override string Title
		{
			get
			{
				return base.Title;
			}
			set
			{
				base.Title = value;
			}
		}

		#endregion

		#region Public Abstract Methods

		/// <summary>
		/// Each subclass decides which of its own text properties, if any, receives the prompt.
		/// </summary>
		public abstract void SetPrompt(string prompt);

		#endregion

		#region Instance Data

		private bool _generateNameAutomatically;

		#endregion Instance Data
	}
}
