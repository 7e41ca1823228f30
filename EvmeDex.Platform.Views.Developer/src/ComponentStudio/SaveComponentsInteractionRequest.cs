/*
 * Carries the component file name and title for a save prompt, along with a result that starts as
 * DontSave and can be set by whoever answers the request.
 */
using System;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio {
	public class SaveComponentsInteractionRequest : RequestContextBase {
		public SaveComponentsInteractionRequest(string componentFileName, string title) : base() {
			// An empty name is rejected as well as a null one, and both throw
			// ArgumentNullException.
			if (string.IsNullOrEmpty(componentFileName))
				throw new ArgumentNullException("componentFileName");
			ComponentFileName = componentFileName;
			// The result stays DontSave unless whoever answers the request changes it.
			SaveComponentsResult = SaveComponentsResult.DontSave;
			Title = title;
		}

		public override string Title { get; }
		public string ComponentFileName { get; private set; }
		public SaveComponentsResult SaveComponentsResult { get; set; }
	}
}
