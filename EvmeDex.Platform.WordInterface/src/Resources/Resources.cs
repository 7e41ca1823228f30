namespace EvmeDex.Platform.WordInterface.Resources {
	/// <summary>
	/// The Word interface's messages (no .resx or Designer file came with it: the text is written from the names).
	/// </summary>
	internal static class Resources {
		internal static string DuplicateFieldErrorMessage => "The template contains more than one field with the same ID. Duplicate fields:\n";
	}

	internal static class WordInterfaceResources {
		internal static string UnsupportedFieldLocationException => "A field cannot be inserted at this location.";
	}
}
