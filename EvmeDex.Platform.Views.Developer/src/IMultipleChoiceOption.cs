#region

using EvmeDex.Platform.Components;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interface containing properties that describe a multiple choice option.
	/// </summary>
	public interface IMultipleChoiceOption
	{
		#region Properties

		/// <summary>
		/// A template valid bookmark name (name + prompt) that uniquely identifies the option.
		/// </summary>
		string Name { get; set; }

		/// <summary>
		/// The text that the user sees in the interview when selecting from the multiple choice options.
		/// </summary>
		string Prompt { get; set; }

		/// <summary>
		/// A resource identifier which describes where to retrieve
		/// the option's merge text.
		/// </summary>
		Resource Resource { get; set; }

		/// <summary>
		/// The option's merge text.
		/// </summary>
		/// <remarks>
		/// The underlying get/set property bound to the control in the view. However, when retrieving
		/// the merge text, <see cref="EffectiveMergeText"/> should be used instead (in most cases).
		/// This is because <see cref="MergeText"/> stores the value of a textbox that is not
		/// visually enabled in all cases. If we want to get the text from <see cref="MergeText"/>, we would
		/// first have to check which radio button is selected to know if we really need to get that value or not.
		/// To help with this higher-level code, we have a <see cref="EffectiveMergeText"/> property that
		/// returns one of two possible values depending on which radio button is selected (i.e., the setting
		/// of the underlying <see cref="Resource"/>).
		/// </remarks>
		string? MergeText { get; set; }

		/// <summary>
		/// Read-only version of <see cref="MergeText"/>.
		/// </summary>
		string? EffectiveMergeText { get; }

		/// <summary>
		/// Option's fallback merge text, used if <see cref="Resource"/> is
		/// <see cref="MergeText"/>, but no merge text is provided.
		/// </summary>
		string? FallbackMergeText { get; set; }

		/// <summary>
		/// Determines if a comboBox item can be edited.
		/// </summary>
		bool FallbackMergeTextActive { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Reset all of the entered values in the multiple choice option.
		/// </summary>
		void Reset();

		#endregion
	}
}
