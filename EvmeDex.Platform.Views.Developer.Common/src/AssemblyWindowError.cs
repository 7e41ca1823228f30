using System;

namespace EvmeDex.Platform.Views.Developer.Common
{
	// An assembly window error.  Tracks a descriptive message and a long description.  Long description may contain information specific
	// to the instance of the error, such as the name of an assembly, interview file, or local variable which caused the error.
	public class AssemblyWindowError
	{
		private readonly string _errorMessage;
		private readonly string _errorDescription;

		/// <summary>
		/// Both texts are required; null or empty input throws ArgumentNullException, even though
		/// an empty string is not null.
		/// </summary>
		public AssemblyWindowError(string errorMessage, string errorDescription)
		{
			if (string.IsNullOrEmpty(errorMessage))
			{
				throw new ArgumentNullException(nameof(errorMessage));
			}

			if (string.IsNullOrEmpty(errorDescription))
			{
				throw new ArgumentNullException(nameof(errorDescription));
			}

			_errorMessage = errorMessage;
			_errorDescription = errorDescription;
		}

		public string ErrorMessage { get => _errorMessage; }

		public string ErrorDescription { get => _errorDescription; }
	}
}
