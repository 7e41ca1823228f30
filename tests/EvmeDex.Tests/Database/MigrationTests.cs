/*
 * Checks the EF6 migrations by reducing three schemas to sorted lists of one-line strings. The
 * first is what the migrations' Up() operations create, the second what each migration's snapshot
 * stores, and the third what the context's current configuration builds. Column and ForeignKey
 * render every line in one shape, so the lists compare with Assert.Equal. Snapshot and
 * configuration are read from the SSDL part of an EDMX; the migrations' operations are read back
 * by reflection after Up() has run.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.Entity.Migrations.Model;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using EvmeDex.Platform.Database.Contexts;
using EvmeDex.Platform.Database.Migrations;
using Xunit;

namespace EvmeDex.Tests.Database
{
	public class MigrationTests
	{
		/// <summary>
		/// The EF6 store-model namespace; every SSDL element lookup below needs it.
		/// </summary>
		private static readonly XNamespace Ssdl = "http://schemas.microsoft.com/ado/2009/11/edm/ssdl";

		/// <summary>
		/// Example: table "dbo.T", column "Name", type "nvarchar", length 100, not nullable, no
		/// identity gives "dbo.T.Name nvarchar(100) not null".
		/// </summary>
		private static string Column(string table, string name, string type, object maxLength, bool nullable, bool identity) =>
				$"{table}.{name} {type}{(maxLength == null ? "" : $"({maxLength})")}{(nullable ? "" : " not null")}{(identity ? " identity" : "")}";

		/// <summary>
		/// Example: dependent "dbo.A" with column "BId", principal "dbo.B", cascade on, gives
		/// "dbo.A(BId) -&gt; dbo.B cascade".
		/// </summary>
		private static string ForeignKey(string table, IEnumerable<string> columns, string principal, bool cascade) =>
				$"{table}({string.Join(",", columns)}) -> {principal}{(cascade ? " cascade" : "")}";

		// A store model reduced to its schema: columns, primary keys and foreign keys, one line each.
		private static IEnumerable<string> Schema(XElement model)
		{
			// Maps "Self." plus the entity-set name, the form association ends use in their Type,
			// to the dbo-qualified table name.
			var tables = model.Descendants(Ssdl + "EntitySet").ToDictionary(s => "Self." + (string)s.Attribute("Name"), s => "dbo." + (string)s.Attribute("Table"));
			IEnumerable<string> Names(XElement e) => e.Elements(Ssdl + "PropertyRef").Select(p => (string)p.Attribute("Name"));
			return model.Elements(Ssdl + "EntityType").SelectMany(t =>
			{
				string table = tables["Self." + (string)t.Attribute("Name")];
				// A column without a Nullable attribute counts as nullable; only an explicit false
				// gives "not null".
				return t.Elements(Ssdl + "Property").Select(p => Column(table, (string)p.Attribute("Name"), (string)p.Attribute("Type"), (string)p.Attribute("MaxLength"),
								(bool?)p.Attribute("Nullable") != false, (string)p.Attribute("StoreGeneratedPattern") == "Identity"))
						.Append($"{table} key {string.Join(",", Names(t.Element(Ssdl + "Key")))}");
			}).Concat(model.Elements(Ssdl + "Association").Select(a =>
			{
				// Each association becomes one line from the dependent end's table and key columns
				// and the principal end's table. The line says cascade when the principal end
				// carries OnDelete.
				var ends = a.Elements(Ssdl + "End").ToDictionary(e => (string)e.Attribute("Role"));
				XElement principal = ends[(string)a.Descendants(Ssdl + "Principal").Single().Attribute("Role")], dependent = a.Descendants(Ssdl + "Dependent").Single();
				return ForeignKey(tables[(string)ends[(string)dependent.Attribute("Role")].Attribute("Type")], Names(dependent),
						tables[(string)principal.Attribute("Type")], principal.Element(Ssdl + "OnDelete") != null);
			})).OrderBy(s => s, StringComparer.Ordinal);
		}

		// The migration's snapshot as EF reads it: base64 of the gzipped EDMX.
		private static IEnumerable<string> SchemaInTarget(IMigrationMetadata migration)
		{
			// Target is base64 text of a gzipped EDMX, so it is decoded and decompressed before
			// loading.
			using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(migration.Target)), CompressionMode.Decompress))
				return Schema(XDocument.Load(gzip).Descendants(Ssdl + "Schema").Single());
		}

		/// <summary>
		/// Store type names for operation columns that carry no explicit StoreType. A column of any
		/// other kind without one throws KeyNotFoundException in StoreType.
		/// </summary>
		private static readonly Dictionary<PrimitiveTypeKind, string> StoreTypes = new Dictionary<PrimitiveTypeKind, string>
		{
			[PrimitiveTypeKind.Int32] = "int", [PrimitiveTypeKind.Int64] = "bigint", [PrimitiveTypeKind.Boolean] = "bit",
			[PrimitiveTypeKind.DateTimeOffset] = "datetimeoffset", [PrimitiveTypeKind.String] = "nvarchar",
		};

		// The schema that running these migrations' Up() creates, from the operations each one collects.
		private static IEnumerable<string> SchemaCreatedBy(params DbMigration[] migrations)
		{
			var operations = migrations.SelectMany(m =>
			{
				// Up() only collects operations into DbMigration's non-public Operations property,
				// which is read here by reflection. Each assertion therefore builds fresh
				// migration instances.
				m.Up();
				return (IEnumerable<MigrationOperation>)typeof(DbMigration).GetProperty("Operations", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m);
			}).ToList();
			var creates = operations.OfType<CreateTableOperation>().ToList();
			// Example: a string column with no MaxLength and no StoreType becomes "nvarchar(max)".
			string StoreType(ColumnModel c) => c.StoreType ?? StoreTypes[c.Type] + (c.Type == PrimitiveTypeKind.String && c.MaxLength == null ? "(max)" : "");
			// Columns of created tables and added columns share one format. IsNullable left unset
			// counts as nullable, as in the SSDL reading above.
			return creates.SelectMany(t => t.Columns.Select(c => (t.Name, c))).Concat(operations.OfType<AddColumnOperation>().Select(a => (a.Table, a.Column)))
					.Select(tc => Column(tc.Item1, tc.Item2.Name, StoreType(tc.Item2), tc.Item2.MaxLength, tc.Item2.IsNullable != false, tc.Item2.IsIdentity))
					.Concat(creates.Select(t => $"{t.Name} key {string.Join(",", t.PrimaryKey.Columns)}"))
					.Concat(operations.OfType<AddForeignKeyOperation>().Select(f => ForeignKey(f.DependentTable, f.DependentColumns, f.PrincipalTable, f.CascadeDelete)))
					.OrderBy(s => s, StringComparer.Ordinal);
		}

		// The context's own configuration, built for the provider that LocalDB reports, with no connection.
		private class CurrentModel : ComponentTrackingContext
		{
			/// <summary>
			/// A blank SqlConnection satisfies the base constructor; Schema never opens it.
			/// </summary>
			public CurrentModel() : base(new SqlConnection()) { }

			public IEnumerable<string> Schema()
			{
				var builder = new DbModelBuilder();
				// OnModelCreating runs on a fresh builder, so the model comes only from the
				// context's configuration, with no database.
				OnModelCreating(builder);
				var stream = new MemoryStream();
				using (var writer = XmlWriter.Create(stream))
					EdmxWriter.WriteEdmx(builder.Build(new DbProviderInfo("System.Data.SqlClient", "2012")), writer);
				// The stream is rewound so XDocument reads the EDMX from its start.
				stream.Position = 0;
				return MigrationTests.Schema(XDocument.Load(stream).Descendants(Ssdl + "Schema").Single());
			}
		}

		[Fact]
		public void EachSnapshot_HoldsTheSchemaItsMigrationsCreate_AndTheLastLeavesTheRestToAutomaticMigration()
		{
			// A snapshot must equal the combined result of its own migration and all earlier ones,
			// hence both migrations in the second check.
			Assert.Equal(SchemaCreatedBy(new initial()), SchemaInTarget(new initial()));
			Assert.Equal(SchemaCreatedBy(new initial(), new TranslationError()), SchemaInTarget(new TranslationError()));
			// EF compares the last snapshot with the context's model and migrates the difference.
			Assert.NotEqual(new CurrentModel().Schema(), SchemaInTarget(new TranslationError()));
		}
	}
}
