/*
 * Defines the true/false kind of Variable, adding one display flag to the inherited settings. The
 * flag is false unless the two-argument constructor or the copy constructor sets it. DeepCopy goes
 * through the copy constructor, which passes readOnly on to the base copy.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;
using System;
using System.ComponentModel;

namespace EvmeDex.Platform.Components
{
	public class TrueFalseVariable : Variable
	{
		private bool _trueFalseSameLine = false;

		public TrueFalseVariable() { _trueFalseSameLine = false; }

		public TrueFalseVariable(string name) : base(name) { _trueFalseSameLine = false; }

		public TrueFalseVariable(string name, bool trueFalseSameLine) : base(name) { _trueFalseSameLine = trueFalseSameLine; }

		public TrueFalseVariable(TrueFalseVariable other, bool readOnly = false) : base(other, readOnly) { _trueFalseSameLine = other._trueFalseSameLine; }

		public override Component DeepCopy(bool readOnly = false) { return new TrueFalseVariable(this, readOnly); }

		public override CompType CompType { get { return CompType.trueFalseVarType; } }

		public override DialogItemType Type { get { return DialogItemType.TrueFalseVariable; } }

		[Browsable(false)]
		public override ValType ValType { get { return ValType.TrueFalse; } }

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("TF_TrueFalseSameLine_DisplayName")]
		[LocalizedDescription("TF_TrueFalseSameLine_Description")]
		public bool TrueFalseSameLine
		{
			get { return _trueFalseSameLine; }
			set { SetValue(ref _trueFalseSameLine, value, "TrueFalseSameLine"); }
		}
	}
}
