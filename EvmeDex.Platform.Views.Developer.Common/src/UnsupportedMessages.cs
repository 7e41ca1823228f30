/*
 * Holds constant error messages for unsupported source and target types, shared as plain strings.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public struct UnsupportedMessages
	{
		public const string SourceType = "Unsupported source type.";
		public const string TargetType = "Unsupported target type.";
	}
}
