using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using EvmeDex.Platform.Database.Contexts;
using EvmeDex.Platform.Database.Migrations;
using Xunit;

namespace EvmeDex.Tests.Database
{
	public class MigrationTests
	{
		private static readonly XNamespace Ssdl = "http://schemas.microsoft.com/ado/2009/11/edm/ssdl";

		private static XElement StoreModel(Action<XmlWriter> write)
		{
			var stream = new MemoryStream();
			using (var writer = XmlWriter.Create(stream)) write(writer);
			stream.Position = 0;
			return XDocument.Load(stream).Descendants(Ssdl + "Schema").Single();
		}

		// The migration's snapshot as EF reads it: base64 of the gzipped EDMX.
		private static XElement StoreModel(IMigrationMetadata migration) => StoreModel(w =>
		{
			using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(migration.Target)), CompressionMode.Decompress))
				XDocument.Load(gzip).Save(w);
		});

		// The context's own configuration, built for the provider that LocalDB reports, with no connection.
		private class CurrentModel : ComponentTrackingContext
		{
			public CurrentModel() : base(new SqlConnection()) { }

			public XElement Build() => StoreModel(w =>
			{
				var builder = new DbModelBuilder();
				OnModelCreating(builder);
				EdmxWriter.WriteEdmx(builder.Build(new DbProviderInfo("System.Data.SqlClient", "2012")), w);
			});
		}

		[Fact]
		public void Each_migration_holds_its_model_and_the_last_one_is_the_contexts()
		{
			bool HasTranslationError(XElement model) => model.Elements(Ssdl + "EntityType").Single(e => (string)e.Attribute("Name") == "Template")
					.Elements(Ssdl + "Property").Any(p => (string)p.Attribute("Name") == "TranslationError");

			XElement initialModel = StoreModel(new initial()), lastModel = StoreModel(new TranslationError());
			Assert.False(HasTranslationError(initialModel));
			Assert.True(HasTranslationError(lastModel));
			Assert.True(XNode.DeepEquals(new CurrentModel().Build(), lastModel));
		}
	}
}
