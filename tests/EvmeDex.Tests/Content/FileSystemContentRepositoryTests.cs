/*
 * Drives FileSystemContentRepository on .cmp component files in a per-test temp folder. Component
 * files are created, opened with an access mode and a collection mode, filled, saved and released.
 * They are then read back through a fresh repository instance. Repeated opens of one path share
 * one repository and are counted until each reference is released. Template properties name their
 * component file by its bare name, and the template context resolves it beside the template.
 */
using System;
using System.IO;
using System.Linq;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Utility;
using Xunit;

namespace EvmeDex.Tests.Content
{
	public class FileSystemContentRepositoryTests : IDisposable
	{
		/// <summary>
		/// A GUID-named folder keeps parallel test instances apart; Dispose deletes it with
		/// everything in it.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "evmedex-content-" + Guid.NewGuid().ToString("N"));

		public FileSystemContentRepositoryTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void Repository_SavesComponentsAndListsThemAfterLoadingTheFileAgain()
		{
			string cmpPath = Path.Combine(_folder, "Shared.cmp");
			// The first instance is disposed before the second opens the file, so the read-back
			// goes through a separate instance.
			using (var content = new FileSystemContentRepository())
			{
				// The file must exist before GetComponentRepository can open it.
				content.CreateComponentRepository(cmpPath);
				IComponentRepository repository = content.GetComponentRepository(cmpPath, AccessMode.ReadWrite, ComponentCollectionMode.Primary);
				repository.Add(new TextVariable("Client Name"));
				repository.Add(new NumberVariable("Fee"));
				repository.SaveChanges();
				// Releasing balances the Get above; the next test shows what the count does.
				content.ReleaseComponentRepository(repository);
			}

			using (var content = new FileSystemContentRepository())
			{
				IComponentRepository repository = content.GetComponentRepository(cmpPath, AccessMode.ReadOnly, ComponentCollectionMode.Primary);
				// An empty query with M_ALL_VARIABLES lists every variable; names are sorted
				// because the test does not rely on listing order.
				var names = repository.QueryComponents("", CompMask.M_ALL_VARIABLES).Items.Select(d => d.Name).OrderBy(n => n).ToList();
				Assert.Equal(new[] { "Client Name", "Fee" }, names);
				// The text "Client" matches "Client Name" but not "Fee", so Single succeeds.
				Assert.Equal(CompType.textVarType, repository.QueryComponents("Client").Items.Single().Type);
				// A read-only repository writes no changes (unchanged, it has none to save).
				repository.Add(new TextVariable("Matter"));
				Assert.Throws<InvalidOperationException>(() => repository.SaveChanges());
			}
		}

		[Fact]
		public void Repository_SharesOpenRepositoriesUntilTheLastReferenceIsReleased()
		{
			string cmpPath = Path.Combine(_folder, "Letter.cmp");
			using (var content = new FileSystemContentRepository())
			{
				content.CreateComponentRepository(cmpPath);
				IComponentRepository first = content.GetComponentRepository(cmpPath, AccessMode.ReadOnly, ComponentCollectionMode.Primary);
				IComponentRepository second = content.GetComponentRepository(cmpPath, AccessMode.ReadOnly, ComponentCollectionMode.Primary);
				// Same path, access mode and collection mode give back the same instance rather
				// than a second copy.
				Assert.Same(first, second);
				// Each Get adds a reference and each Release drops one: 2 → 1 → 0, and at 0
				// TryGetComponentRepository no longer finds it and returns null.
				Assert.Equal(2, content.GetComponentRepositoryReferenceCount(first));
				content.ReleaseComponentRepository(first);
				Assert.Equal(1, content.GetComponentRepositoryReferenceCount(second));
				content.ReleaseComponentRepository(second);
				Assert.Null(content.TryGetComponentRepository(cmpPath, AccessMode.ReadOnly, ComponentCollectionMode.Primary));
			}
		}

		[Fact]
		public void TemplateContext_ReadsTheTemplatesPropertiesAndThePointedToComponentFile()
		{
			string templatePath = Path.Combine(_folder, "Letter.docx");
			// The template body stays empty; only its saved properties and its path are used.
			File.WriteAllBytes(templatePath, new byte[0]);
			string cmpPath = Path.Combine(_folder, "Shared.cmp");
			using (var content = new FileSystemContentRepository())
			{
				content.CreateComponentRepository(cmpPath);
				IComponentRepository repository = content.GetComponentRepository(cmpPath, AccessMode.ReadWrite, ComponentCollectionMode.Primary);
				repository.Add(new TextVariable("Client Name"));
				repository.SaveChanges();
				content.ReleaseComponentRepository(repository);

				var properties = new TemplateProperties();
				properties.TemplateTitle = "Engagement letter";
				// A bare name with no folder or extension; the assertion on FilePath below expects
				// it to resolve to Shared.cmp beside the template.
				properties.PointedToCmp = "Shared";
				content.SaveTemplateProperties(templatePath, properties);
			}

			// The template context is opened read-only and disposed together with its repository
			// instance.
			using (var content = new FileSystemContentRepository())
			using (ITemplateRepositoryContext template = content.GetTemplateRepositoryContext(templatePath, AccessMode.ReadOnly))
			{
				Assert.Equal("Engagement letter", template.TemplateProperties.TemplateTitle);
				Assert.Equal(cmpPath, template.ComponentRepositoryContext.Repository.FilePath);
				Assert.NotNull(template.ComponentRepositoryContext.Repository.FindComponent("Client Name", CompType.textVarType));
			}
		}
	}
}
