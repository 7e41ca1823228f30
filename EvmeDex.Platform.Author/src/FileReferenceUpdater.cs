using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Author.LocalResources;
using EvmeDex.Platform.Author.Views.Workspace;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Author
{
	/// <summary>
	/// Before a template (and perhaps its component file) is renamed, points the workspace's template
	/// configurations at the new names: an additional template (ADDITIONAL_TEMPLATES) naming a renamed
	/// template, and a pointed-to component file (POINTED TO CMP) naming a renamed component file.
	/// The renamed template's own configuration is not read from disk: its properties are updated in
	/// memory, and the caller writes them under the new name.
	/// </summary>
	internal sealed class FileReferenceUpdater
	{
		/// <summary>
		/// <paramref name="renames"/> pairs each old file path with its new one. Returns false, after
		/// reporting the file, when a configuration cannot be read or written; configurations already
		/// written by then keep the new names.
		/// </summary>
		internal async Task<bool> UpdateAsync(string workspaceFolderPath, IList<Tuple<string, string>> renames, string configFilePath,
			TemplateProperties templateProperties, RenameFileProgress progress, CancellationToken cancellationToken)
		{
			UpdateReferences(templateProperties, renames);

			var otherConfigFilePaths = Directory.GetFiles(workspaceFolderPath, "*" + Util.CONFIG_FILE_EXT)
				.Where(p => !Util.EqualFilePath(p, configFilePath))
				.ToList();
			foreach (var otherConfigFilePath in otherConfigFilePaths)
			{
				cancellationToken.ThrowIfCancellationRequested();

				TemplateProperties properties;
				try
				{
					properties = await TemplatePropertiesXmlSerializer.DeserializeTemplatePropertiesAsync(otherConfigFilePath);
				}
				catch (Exception e)
				{
					progress.FileError(otherConfigFilePath, string.Format(WorkspaceViewResources.ReadFileFailed, Path.GetFileName(otherConfigFilePath), e.Message));
					return false;
				}

				var changed = UpdateReferences(properties, renames);
				if (changed.Count == 0)
					continue;

				progress.AddToTotalCount(1);
				try
				{
					Util.MakeFileWritable(otherConfigFilePath);
					await TemplatePropertiesXmlSerializer.SerializeTemplatePropertiesAsync(otherConfigFilePath, properties);
				}
				catch (Exception e)
				{
					progress.FileError(otherConfigFilePath, string.Format(WorkspaceViewResources.WriteFileFailed, Path.GetFileName(otherConfigFilePath), e.Message));
					return false;
				}
				progress.FileDone(otherConfigFilePath, string.Join(", ", changed));
			}
			return true;
		}

		/// <summary>
		/// Renames the references in one template's properties; returns the new names written.
		/// </summary>
		private static List<string> UpdateReferences(TemplateProperties properties, IList<Tuple<string, string>> renames)
		{
			var changed = new List<string>();

			var additionalTemplates = properties.AdditionalTemplates ?? new string[0];
			var updatedTemplates = additionalTemplates.Select(name =>
			{
				var rename = renames.FirstOrDefault(r => string.Equals(Path.GetFileName(r.Item1), name, StringComparison.OrdinalIgnoreCase));
				if (rename == null)
					return name;
				changed.Add(Path.GetFileName(rename.Item2));
				return Path.GetFileName(rename.Item2);
			}).ToArray();
			if (changed.Count > 0)
				properties.AdditionalTemplates = updatedTemplates;

			var pointedToCmp = properties.PointedToCmp;
			var cmpRename = string.IsNullOrEmpty(pointedToCmp) ? null : renames.FirstOrDefault(r =>
				string.Equals(Path.GetExtension(r.Item1), Util.COMPONENT_FILE_EXT, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(Path.GetFileNameWithoutExtension(r.Item1), Path.GetFileNameWithoutExtension(pointedToCmp), StringComparison.OrdinalIgnoreCase));
			if (cmpRename != null)
			{
				properties.PointedToCmp = Path.GetFileNameWithoutExtension(cmpRename.Item2);
				changed.Add(Path.GetFileName(cmpRename.Item2));
			}
			return changed;
		}
	}
}
