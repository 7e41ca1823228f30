namespace EvmeDex.Platform.Ipc.Payload
{
	/// <summary>
	/// Payload of IpcMessageType.TrackingDatabaseUpdated: which template and component files of a
	/// workspace the tracking database changed for (file names relative to the workspace folder).
	/// </summary>
	public class TrackingDatabaseUpdated
	{
		public string WorkspaceFolderPath { get; set; }
		public string EffectedTemplateFileName { get; set; }
		public string[] EffectedComponentFileNames { get; set; }
	}
}
