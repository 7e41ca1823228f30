/*
 * Checks three parts of the tracking database: how a workspace path becomes a database name, and
 * how that name and the workspace's database folder go into the connection string. It also checks
 * how the row comparers decide equality between stored and freshly parsed rows. Everything runs on
 * strings and in-memory objects; no database is opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvmeDex.Platform;
using EvmeDex.Platform.Database.Models;
using Xunit;
using TrackingDatabase = EvmeDex.Platform.Database.Database;

namespace EvmeDex.Tests.Database
{
	public class DatabaseTests
	{
		[Fact]
		public void A_workspace_database_is_named_after_its_parent_and_folder_plus_a_hash_of_the_path_and_user()
		{
			// The apostrophe and semicolon are dropped from the folder name ("Acme's;Templates"
			// gives "AcmesTemplates"), and parent and folder are joined with hyphens ahead of the
			// hash.
			string name = TrackingDatabase.GenerateDataBaseName("/data/Clients/Acme's;Templates");
			Assert.StartsWith("Clients-AcmesTemplates-", name);
			string hash = name.Substring("Clients-AcmesTemplates-".Length);
			// The name is stable for one path. A different path with the same last two segments
			// keeps the readable part but gets a different hash.
			Assert.Equal(name, TrackingDatabase.GenerateDataBaseName("/data/Clients/Acme's;Templates"));
			Assert.NotEqual(hash, TrackingDatabase.GenerateDataBaseName("/other/Clients/Acme's;Templates").Substring("Clients-AcmesTemplates-".Length));

			// The readable part keeps at most 22 characters of the parent and 46 in all.
			string longName = TrackingDatabase.GenerateDataBaseName("/data/" + new string('p', 30) + "/" + new string('w', 40));
			// Tracing a 30-character parent and a 40-character folder gives 22 p, a hyphen, 22 w
			// and a hyphen: 46 characters before the hash.
			Assert.StartsWith(new string('p', 22) + "-" + new string('w', 22) + "-", longName);
			// A path with no parent segment gives just the folder name and a hyphen.
			Assert.StartsWith("Workspace-", TrackingDatabase.GenerateDataBaseName("/Workspace"));
			// Only rooted paths are accepted.
			Assert.Throws<ArgumentException>(() => TrackingDatabase.GenerateDataBaseName("relative/Workspace"));
		}

		[Fact]
		public void The_connection_string_attaches_the_database_file_in_the_workspace()
		{
			string workspace = "/data/Clients/Acme";
			string name = TrackingDatabase.GenerateDataBaseName(workspace);
			string connectionString = TrackingDatabase.CreateConnectionString(workspace);

			string file = Path.Combine(AuthorWorkspaceUtilities.GetDatabasePath(workspace), name + ".mdf");
			// The file is the workspace's database folder plus the name and ".mdf", quoted in the
			// string. The string ends with a catalog of the same name.
			Assert.Contains($"AttachDbFilename=\"{file}\"", connectionString);
			Assert.EndsWith("initial catalog=" + name, connectionString);
		}

		[Fact]
		public void Stored_and_parsed_rows_match_by_the_comparers_rules()
		{
			var stored = new List<AdditionalFile> { new AdditionalFile { FileName = "Logo.PNG" }, new AdditionalFile { FileName = "Old.txt" } };
			var parsed = new List<AdditionalFile> { new AdditionalFile { FileName = "logo.png" }, new AdditionalFile { FileName = "New.txt" } };
			var comparer = new AdditionalFileComparer();
			// File names compare case-insensitively. Intersect returns the element from the first
			// sequence, so the stored spelling "Logo.PNG" comes back.
			Assert.Equal(new[] { "Logo.PNG" }, stored.Intersect(parsed, comparer).Select(f => f.FileName));
			// Except keeps only parsed rows with no stored match, here "New.txt".
			Assert.Equal(new[] { "New.txt" }, parsed.Except(stored, comparer).Select(f => f.FileName));

			Error MakeError(string message, params string[] stacks)
			{
				var error = new Error { ErrorMsg = message };
				// Each stack entry's Ordinal is its position in the argument list.
				error.StackEntries.AddRange(stacks.Select((s, i) => new ErrorStackEntry { Ordinal = i, ParseContextStack = s }));
				return error;
			}
			var errors = new ErrorComparer();
			// Errors match only with the same message, compared case-sensitively, and stack
			// entries equal in content, order and count.
			Assert.True(errors.Equals(MakeError("Unknown variable", "<a/>", "<b/>"), MakeError("Unknown variable", "<a/>", "<b/>")));
			Assert.False(errors.Equals(MakeError("Unknown variable", "<a/>", "<b/>"), MakeError("Unknown variable", "<b/>", "<a/>")));
			Assert.False(errors.Equals(MakeError("Unknown variable", "<a/>"), MakeError("unknown variable", "<a/>")));
			Assert.False(errors.Equals(MakeError("Unknown variable", "<a/>"), MakeError("Unknown variable", "<a/>", "<b/>")));
		}
	}
}
