/*
 * Exercises AuthorWorkspaceUtilities against real folders under a fresh temp root, which the
 * constructor creates and Dispose deletes with all its contents. MakeWorkspace marks a folder as a
 * workspace with an empty file named WorkspaceConfigFileName, which is enough for the checks
 * below. The tests cover finding workspaces above and below a path, the tutorial workspace,
 * generated-file paths, and the rules for template and workspace paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvmeDex.Platform;
using Xunit;

namespace EvmeDex.Tests.Platform
{
	public class AuthorWorkspaceUtilitiesTests : IDisposable
	{
		/// <summary>
		/// The GUID in the name keeps repeated runs from sharing a folder.
		/// </summary>
		private readonly string _root = Path.Combine(Path.GetTempPath(), "awu-" + Guid.NewGuid().ToString("N"));

		public AuthorWorkspaceUtilitiesTests()
		{
			Directory.CreateDirectory(_root);
		}

		public void Dispose()
		{
			Directory.Delete(_root, true);
		}

		private string MakeWorkspace(string name)
		{
			string folder = Path.Combine(_root, name);
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, AuthorWorkspaceUtilities.WorkspaceConfigFileName), "");
			return folder;
		}

		[Fact]
		public void WorkspaceFolders_AreFoundAboveAndBelowAPath()
		{
			string workspace = MakeWorkspace("Sales");
			string inside = Path.Combine(workspace, "sub");
			Directory.CreateDirectory(inside);

			Assert.True(AuthorWorkspaceUtilities.IsWorkspaceFolder(workspace));
			// A workspace folder is neither its own descendant nor its own ancestor.
			Assert.False(AuthorWorkspaceUtilities.IsDescendantOfWorkspace(workspace));
			Assert.True(AuthorWorkspaceUtilities.IsDescendantOfWorkspace(inside));
			Assert.True(AuthorWorkspaceUtilities.IsAncestorOfWorkspace(_root));
			Assert.False(AuthorWorkspaceUtilities.IsAncestorOfWorkspace(workspace));
			// The config file lies in the workspace, not in sub, so checking the subfolder throws
			// instead of finding the parent's file.
			Assert.Throws<FileNotFoundException>(() => AuthorWorkspaceUtilities.VerifyWorkspaceConfigExists(inside));
		}

		[Fact]
		public void TutorialWorkspace_IsKnownByItsFolderName_FromAnyPathInIt()
		{
			string tutorial = MakeWorkspace("Tutorial Workspace");
			string other = MakeWorkspace("Contracts");

			// The path names a file that does not exist, so the check goes by the folder names in
			// the path.
			Assert.True(AuthorWorkspaceUtilities.IsTutorialWorkspace(Path.Combine(tutorial, "Sales Agreement.docx")));
			Assert.False(AuthorWorkspaceUtilities.IsTutorialWorkspace(other));
			Assert.False(AuthorWorkspaceUtilities.IsTutorialWorkspace(string.Empty));
		}

		[Fact]
		public void GeneratedFiles_LieInTheHiddenFolder_NamedAfterTheTemplate()
		{
			string workspace = Path.Combine(_root, "ws");
			string manifest = AuthorWorkspaceUtilities.GetTemplateManifestFilePath(workspace, "Letter.docx");

			Assert.Equal(Path.Combine(workspace, ".evmedex", "GeneratedFiles", "Letter.docx.manifest.xml"), manifest);
			Assert.Equal(Path.GetDirectoryName(manifest), AuthorWorkspaceUtilities.GetGeneratedFilesPath(workspace));
		}

		[Fact]
		public void TemplateFilePath_MustExistAndFitTheLengthLimits()
		{
			string workspace = MakeWorkspace("ws");
			string template = Path.Combine(workspace, "Letter.docx");
			File.WriteAllText(template, "x");
			string missing = Path.Combine(workspace, "Missing.docx");
			// A 255-character file name, 250 characters plus .docx, which the check refuses as too
			// long.
			string longName = Path.Combine(workspace, new string('n', 250) + ".docx");

			Assert.True(AuthorWorkspaceUtilities.IsTemplateFilePathValid(template, out string message));
			Assert.Null(message);

			Assert.False(AuthorWorkspaceUtilities.IsTemplateFilePathValid(missing, out message));
			Assert.Contains(missing, message);

			var errors = new List<string>();
			// This overload adds its messages to the list it is given; passing null instead of a
			// list still gives false.
			Assert.False(AuthorWorkspaceUtilities.IsTemplateFilePathValid(longName, errors));
			Assert.Contains(errors, e => e.StartsWith("Template file name is longer than"));
			Assert.False(AuthorWorkspaceUtilities.IsTemplateFilePathValid(longName, null));
		}

		[Fact]
		public void WorkspaceFolderPath_MustBeGivenAndAtMost230Characters()
		{
			Assert.False(AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(" ", out string message));
			Assert.Equal("A folder path is required.", message);

			// The name's length makes root, separator and name total 231 characters, one over the
			// limit; a 40-character root gives a 190-character name.
			string tooLong = Path.Combine(_root, new string('w', 231 - _root.Length - 1));
			Assert.Equal(231, tooLong.Length);
			Assert.False(AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(tooLong, out message));
			Assert.StartsWith("Workspace folder path is longer than 230 (231)", message);
			// The limit is inclusive: 230 characters pass.
			Assert.True(AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(tooLong.Substring(0, 230), out _));
		}
	
		[Fact]
		public void WorkspaceLocation_MustBeARootedFolderBelowTheRoot()
		{
			Assert.True(AuthorWorkspaceUtilities.ValidateWorkspaceFolder(_root, out string message));
			Assert.False(AuthorWorkspaceUtilities.ValidateWorkspaceFolder("", out message));
			Assert.Equal("A folder path is required.", message);
			Assert.False(AuthorWorkspaceUtilities.ValidateWorkspaceFolder("relative" + Path.DirectorySeparatorChar + "ws", out message));
			Assert.Contains("is either not rooted or otherwise invalid", message);
			// The bare root of the temp path is refused with the drive-letter message.
			Assert.False(AuthorWorkspaceUtilities.ValidateWorkspaceFolder(Path.GetPathRoot(_root), out message));
			Assert.Contains("cannot be just a drive letter", message);
		}
}
}
