using System;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Checks the process, then machine, then user scope, and returns the first non-null value. A
    /// process value overrides both others.
    /// </summary>
    public static class EnvironmentVariableReader
    {
        /// <summary>
        /// Gets the environment variable.
        /// </summary>
        /// <param name="varName">The variable.</param>
        /// <returns>Entire environment variable string, or null if not set.</returns>
		public static string GetEnvironmentVariable(string varName) {
			// look at the Process first
			string value = Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.Process);

			if (value == null) {
				// next is the Machine
				value = Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.Machine);
			}

			if (value == null) {
				// next is the User
				value = Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.User);
			}

			return value;
		}
	}
}
