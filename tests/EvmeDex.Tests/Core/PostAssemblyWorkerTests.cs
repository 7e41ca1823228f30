/*
 * Drives PostAssemblyWorker through a content-path provider that returns one temporary folder for
 * every package and uses it as both working paths. With that shared folder, the tests can check
 * that a conversion leaves nothing behind. Each test builds a fresh worker over the folder, which
 * the constructor creates and Dispose deletes with its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using EvmeDex.Core;
using EvmeDex.Core.PostProcessor;
using EvmeDex.Core.Types;
using Xunit;

namespace EvmeDex.Tests.Core
{
	/// <summary>Conversion of assembled documents, as WorkspaceServices' document assembly calls it.</summary>
	public class PostAssemblyWorkerTests : IDisposable
	{
		/// <summary>
		/// An empty marker type; the provider never looks at which package it is given.
		/// </summary>
		private sealed class Package : IPackageIdentifier { }

		private sealed class Folders : IContentPathProvider<Package>
		{
			/// <summary>
			/// Assembly and conversion share the one folder, so a file left by either step shows up
			/// in the emptiness checks.
			/// </summary>
			public Folders(string path) { ConversionWorkingPath = AssemblyWorkingPath = path; }
			public string AssemblyWorkingPath { get; }
			public string ConversionWorkingPath { get; }
			public Task<string> GetContentFolderAsync(Package packageIdentifier) => Task.FromResult(AssemblyWorkingPath);
			public Task RemoveUnusedContentFoldersAsync(IEnumerable<Package> inUsePackages) => Task.CompletedTask;
		}

		private readonly string _folder = Path.Combine(Path.GetTempPath(), "core-conv-" + Guid.NewGuid().ToString("N"));

		public PostAssemblyWorkerTests() => Directory.CreateDirectory(_folder);

		public void Dispose() => Directory.Delete(_folder, true);

		private PostAssemblyWorker<Package> Worker() => new PostAssemblyWorker<Package>(new Folders(_folder));

		private static Stream Text(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

		[Fact]
		public async Task PlainTextToHtmlFragment_GivesTheTextAsHtmlAndLeavesNoWorkingFiles()
		{
			// The folder is checked only after the returned stream has been disposed.
			using (var html = await Worker().ConvertDocument(DocumentType.PlainText, Text("Dear Ann Smith,\r\nThank you.\r\n"), DocumentType.HTMLwDataURIs, new FileConversionOptionsDTO { Encoding = "UTF-8" }))
			{
				var text = new StreamReader(html).ReadToEnd();
				Assert.Contains("Dear Ann Smith,", text);
				Assert.Contains("Thank you.", text);
				Assert.Contains("<html>", text);
			}
			Assert.Empty(Directory.GetFileSystemEntries(_folder));
		}

		[Fact]
		public async Task Conversions_RefuseTypesTheyCannotHandle()
		{
			// An Undefined source type and field updates on RTF are refused directly with
			// ArgumentOutOfRangeException, unlike the WordPerfect case below, which arrives
			// wrapped.
			await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => Worker().ConvertDocument(DocumentType.Undefined, Text("x"), DocumentType.PDF, new FileConversionOptionsDTO()));
			await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => Worker().UpdateDocumentFields(DocumentType.RTF, Text("{\\rtf1}")));
			// A type with no converter is reported as a failed conversion, with the reason inside.
			var failure = await Assert.ThrowsAsync<Exception>(() => Worker().ConvertDocument(DocumentType.WordPerfect, Text("x"), DocumentType.PDF, new FileConversionOptionsDTO()));
			Assert.IsType<ArgumentOutOfRangeException>(failure.InnerException);
			// The failed conversion also leaves the folder empty.
			Assert.Empty(Directory.GetFileSystemEntries(_folder));
		}
	}
}
