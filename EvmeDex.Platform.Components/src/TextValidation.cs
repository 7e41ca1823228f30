namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Text Validation component.
	/// </summary>
	public class TextValidation : Component
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public TextValidation() : base() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name"></param>
		public TextValidation(string name) : base(name) { }

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="other"></param>
		/// <param name="readOnly"></param>
		public TextValidation(TextValidation other, bool readOnly = false)
			: base(other, readOnly)
		{
		}

		/// <summary>
		/// Make a deep copy
		/// </summary>
		/// <param name="readOnly"></param>
		public override Component DeepCopy(bool readOnly = false) { return new TextValidation(this, readOnly); }

		/// <summary>
		/// The component type.
		/// </summary>
		public override CompType CompType { get { return CompType.textValidationType; } }

	}
}
