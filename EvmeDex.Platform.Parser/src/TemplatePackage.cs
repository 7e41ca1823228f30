using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using EvmeDex.Platform.Parser.Manifest;
using Newtonsoft.Json;

namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// A template package (.hdpkg): a zip archive of a template and the files it brings along, with the package
	/// manifest (<see cref="ManifestEntryName"/>, JSON of <see cref="PackageManifest"/>) and the variable manifest
	/// (<see cref="VariableManifestEntryName"/>, JSON text) as entries. Author opens a package to upload it to a hub.
	/// </summary>
	public sealed class TemplatePackage : IDisposable
	{
		public const string ManifestEntryName = "PackageManifest.json";
		public const string VariableManifestEntryName = "VariableManifest.json";

		private byte[] _content;

		public PackageManifest Manifest { get; private set; }

		public string VariableManifest { get; private set; }

		/// <summary>
		/// Reads the package file and its manifests. Packages are not encrypted; the password is empty.
		/// </summary>
		public async Task OpenAsync(string packageFilePath, string password)
		{
			if (packageFilePath == null)
			{
				throw new ArgumentNullException(nameof(packageFilePath));
			}
			using (var file = File.OpenRead(packageFilePath))
			using (var buffer = new MemoryStream())
			{
				await file.CopyToAsync(buffer).ConfigureAwait(false);
				_content = buffer.ToArray();
			}
			using (var archive = new ZipArchive(new MemoryStream(_content), ZipArchiveMode.Read))
			{
				var manifestEntry = archive.GetEntry(ManifestEntryName)
					?? throw new InvalidDataException($"'{packageFilePath}' has no {ManifestEntryName}.");
				Manifest = JsonConvert.DeserializeObject<PackageManifest>(ReadEntry(manifestEntry));
				var variableEntry = archive.GetEntry(VariableManifestEntryName);
				VariableManifest = variableEntry == null ? string.Empty : ReadEntry(variableEntry);
			}
		}

		/// <summary>
		/// Writes a package: its manifests, then each file (value: its path) under its entry name (key).
		/// </summary>
		public static async Task CreateAsync(string packageFilePath, PackageManifest manifest, string variableManifest, IEnumerable<KeyValuePair<string, string>> files)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(packageFilePath));
			using (var archive = new ZipArchive(File.Create(packageFilePath), ZipArchiveMode.Create))
			{
				WriteEntry(archive, ManifestEntryName, JsonConvert.SerializeObject(manifest));
				WriteEntry(archive, VariableManifestEntryName, variableManifest);
				foreach (var file in files)
				{
					using (var source = File.OpenRead(file.Value))
					using (var entry = archive.CreateEntry(file.Key).Open())
					{
						await source.CopyToAsync(entry).ConfigureAwait(false);
					}
				}
			}
		}

		/// <summary>The whole package file as read by <see cref="OpenAsync"/>.</summary>
		public byte[] ToByteArray() => _content ?? throw new InvalidOperationException("The package is not open.");

		public void Dispose()
		{
			_content = null;
		}

		private static void WriteEntry(ZipArchive archive, string entryName, string text)
		{
			using (var writer = new StreamWriter(archive.CreateEntry(entryName).Open()))
			{
				writer.Write(text);
			}
		}

		private static string ReadEntry(ZipArchiveEntry entry)
		{
			using (var reader = new StreamReader(entry.Open()))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
