/*
 * A variable whose item, value and component types all report image, leaving naming and copying to
 * the base Variable.
 */
using System;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Components
{
	public class ImageVariable : Variable
	{
		public ImageVariable() {}
		public ImageVariable(string name) : base(name) {}
		public ImageVariable(ImageVariable other, bool readOnly = false) : base(other, readOnly) {}

		public override DialogItemType Type
		{
			get { return DialogItemType.ImageVariable; }
		}

		public override EvmeDex.Platform.Answers.ValType ValType
		{
			get { return EvmeDex.Platform.Answers.ValType.Image; }
		}

		public override CompType CompType
		{
			get { return CompType.imageVarType; }
		}

		/// <summary>
		/// Copies through the copy constructor, so the result stays an ImageVariable and takes the
		/// given read-only flag.
		/// </summary>
		public override Component DeepCopy(bool readOnly = false)
		{
			return new ImageVariable(this, readOnly);
		}
	}
}
